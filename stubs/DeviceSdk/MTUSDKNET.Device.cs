// Stand-in for a card reader behind the card-reader SDK (MTUSDKNET), written only from the project's callers: not the
// maker's code. What it holds and what the person at it does come from the simulation file (Simulation.cs). Asked for
// something, it answers after the file's delay on its own thread with the events the callers parse. Encryption is not
// simulated: "encrypted" fields carry the clear bytes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using DeviceSimulation;
using MagTek;

namespace MTUSDKNET
{
    internal class SimulatedDevice : IDevice, IDeviceControl
    {
        private readonly ConnectionInfo info;
        private readonly List<IEventSubscriber> subscribers = new List<IEventSubscriber>();
        private readonly Dictionary<string, string> writtenTags = new Dictionary<string, string>();
        private byte[] upload = new byte[0];
        private string emvCard;
        private bool opened;

        internal SimulatedDevice(ConnectionInfo info)
        {
            this.info = info;
        }

        public string Name
        {
            get { return info.getAddress() != "" ? info.getAddress() : info.getDeviceType().ToString(); }
        }

        internal bool Is(DeviceType type, ConnectionType connection, string address)
        {
            return info.getDeviceType() == type && info.getConnectionType() == connection
                && string.Equals(info.getAddress(), address, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether the simulation file lists this device (any address of its type and connection when it has none).</summary>
        private bool Attached()
        {
            Func<string, object, bool> same = (a, b) => string.Equals(a, b.ToString(), StringComparison.OrdinalIgnoreCase);
            return Simulation.Devices().Any(d => same(d[0], info.getDeviceType()) && same(d[1], info.getConnectionType())
                && (info.getAddress() == "" || same(d[2], info.getAddress())));
        }

        public void subscribeAll(IEventSubscriber subscriber)
        {
            lock (subscribers)
            {
                if (!subscribers.Contains(subscriber))
                {
                    subscribers.Add(subscriber);
                }
            }
        }

        public void unsubscribeAll(IEventSubscriber subscriber)
        {
            lock (subscribers)
            {
                subscribers.Remove(subscriber);
            }
        }

        public IDeviceControl getDeviceControl() { return this; }
        public ConnectionInfo getConnectionInfo() { return info; }

        public ConnectionState getConnectionState()
        {
            return opened && Attached() ? ConnectionState.READY : ConnectionState.Disconnected;
        }

        /// <summary>
        /// Opens no connection in this stub: it only checks that the simulation file lists the
        /// device, unlike the SDK's open, which opens the USB, TCP or Bluetooth link to the reader.
        /// </summary>
        public bool open()
        {
            opened = Attached();
            return opened;
        }

        public bool close()
        {
            if (!opened)
            {
                return false;
            }
            opened = false;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                foreach (var type in new[] { EventType.ConnectionChange, EventType.ConnectionState, EventType.CONNECTION_STATE })
                {
                    Emit(type, new BaseData("Disconnected"));
                }
            });
            return true;
        }

        public bool endSession() { return Attached(); }

        public bool cancelTransaction()
        {
            emvCard = null;
            return Attached();
        }

        private void Emit(EventType type, IData data)
        {
            IEventSubscriber[] list;
            lock (subscribers)
            {
                list = subscribers.ToArray();
            }
            foreach (var subscriber in list)
            {
                try
                {
                    subscriber.OnEvent(type, data);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Simulated device: a subscriber failed on " + type + ": " + e.Message);
                }
            }
        }

        private void Emit(EventType type, string text) { Emit(type, new BaseData(text)); }
        private void Emit(EventType type, byte[] bytes) { Emit(type, new BaseData(bytes)); }

        /// <summary>Runs the device's answer after the delay; a bad value in the simulation file leaves it unanswered.</summary>
        private void Answer(Action answer)
        {
            Simulation.Later(() =>
            {
                try
                {
                    answer();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Simulated device: no answer (" + e.Message + ")");
                }
            });
        }

        /// <summary>Prompts the person: the data when they present it, else statusEvent with the cancel or time-out status.</summary>
        private bool Prompt(EventType statusEvent, string cancel, string timeout, Action present)
        {
            if (!Attached())
            {
                return false;
            }
            Answer(() =>
            {
                string action = Simulation.Action();
                if (action == "cancel")
                {
                    Emit(statusEvent, cancel);
                }
                else if (action == "timeout")
                {
                    Emit(statusEvent, timeout);
                }
                else
                {
                    present();
                }
            });
            return true;
        }

        public bool startTransaction(Transaction transaction)
        {
            var methods = transaction.PaymentMethods;
            string amounts = T("9F02", transaction.Amount) + T("9F03", transaction.CashBack);
            if (methods.Contains(PaymentMethod.Swiped))
            {
                return Prompt(EventType.MTUSDK_EVENT_FEATURE_STATUS, "Cancel", "Timeout", () => Emit(EventType.MTUSDK_EVENT_TRANSACTION,
                    CardData(Get("track1"), Get("track2"), Get("track3"), PaymentMethod.Swiped)));
            }
            if (methods.Contains(PaymentMethod.ManualEntry))
            {
                return Prompt(EventType.TRANSACTION_STATUS, "DATA_CANCELED", "TIME_OUT", () =>
                {
                    string pan = Get("manual.pan"), expiry = Get("manual.expiry");
                    Emit(EventType.MANUAL_ENTRY_ARQC, EmvMessage(CardTags(pan, expiry, "", "", PaymentMethod.ManualEntry) + amounts));
                    Emit(EventType.MANUAL_ENTRY_CARD_DATA, CardData("", ";" + pan + "=" + expiry + "?", Get("manual.cvv"), PaymentMethod.ManualEntry));
                });
            }
            return Prompt(EventType.TransactionStatus, "Cancelled", "Timeout", () =>
            {
                string pan, expiry, aid;
                var type = Present(methods, out pan, out expiry, out aid);
                string tags = CardTags(pan, expiry, Get("name"), aid, type);
                emvCard = transaction.QuickChip ? null : tags;
                Emit(EventType.TransactionDataARQC, EmvMessage(tags + amounts));
                if (transaction.QuickChip)
                {
                    Emit(EventType.TransactionStatus, "QuickChipDeferred");
                }
            });
        }

        /// <summary>Takes the issuer's answer (tag 8A: 3030 approves) and completes the EMV transaction with its status and batch.</summary>
        public bool sendAuthorization(BaseData data)
        {
            string card = emvCard, code = null;
            foreach (int offset in new[] { 0, 2 })
            {
                var list = new List<TLV>();
                try
                {
                    TLV.Parse(data.ByteArray, offset, data.ByteArray.Length, list);
                }
                catch (Exception)
                {
                    // DynaPro's payload starts with a 2-byte length and ends in padding: keep what was read
                }
                code = code ?? TLV.getTagValue(list, "8A");
            }
            if (card == null || code == null || !Attached())
            {
                return false;
            }
            emvCard = null;
            bool approved = code == "3030";
            Answer(() =>
            {
                Emit(EventType.TransactionStatus, approved ? "Approved" : "Declined");
                Emit(EventType.TransactionDataBatch, EmvMessage(card + T("8A", code) + T("DFDF1A", approved ? "00" : "01")));
            });
            return true;
        }

        public bool requestPIN(PINRequest request)
        {
            if (request.Mode >= 0xFD)
            {
                return Attached(); // ends the PIN session: nothing to send back
            }
            return Prompt(EventType.MTUSDK_EVENT_FEATURE_STATUS, "Cancel", "Timeout",
                () => Emit(EventType.MTUSDK_EVENT_PIN_DATA_RCV, PinData(request, request.PAN)));
        }

        public bool requestPAN(PANRequest panRequest, PINRequest pinRequest)
        {
            if (pinRequest.Mode >= 0xFD)
            {
                return Attached();
            }
            return Prompt(EventType.MTUSDK_EVENT_FEATURE_STATUS, "Cancel", "Timeout", () =>
            {
                string pan, expiry, aid;
                Present(panRequest.PaymentMethods ?? new List<PaymentMethod>(), out pan, out expiry, out aid);
                Emit(EventType.MTUSDK_EVENT_PAN_DATA_RCV, Pack(0, utils.HexStringToByteArray(Bcd(pan))));
                Emit(EventType.MTUSDK_EVENT_PIN_DATA_RCV, PinData(pinRequest, pan));
            });
        }

        /// <summary>
        /// The wait time is ignored in this stub; the time-out comes from the simulation file's
        /// action instead of after waitTime seconds as on a real device.
        /// </summary>
        public bool requestSignature(byte waitTime)
        {
            return Prompt(EventType.FEATURE_STATUS, "SIGNATURE_CAPTURE,CANCEL", "SIGNATURE_CAPTURE,TIME_OUT",
                () => Emit(EventType.SIGNATURE_DATA, utils.HexStringToByteArray(Get("signature"))));
        }

        /// <summary>
        /// The wait time is ignored in this stub, and the encryption byte is only echoed as the
        /// flag; the barcode bytes stay clear instead of being encrypted as on a real reader.
        /// </summary>
        public bool startBarCodeReader(byte waitTime, byte encryption)
        {
            return Prompt(EventType.FEATURE_STATUS, "CANCEL", "TIME_OUT",
                () => Emit(EventType.BARCODE_DATA, Pack(encryption, Encoding.UTF8.GetBytes(Get("barcode")))));
        }

        /// <summary>
        /// The request, wait time and prompt are ignored in this stub: no barcode is shown, and a
        /// presented answer is always "SUCCESS", unlike a real device, which displays the barcode
        /// and prompt.
        /// </summary>
        public bool showBarCode(BarCodeRequest request, byte waitTime, BaseData prompt)
        {
            return Prompt(EventType.FEATURE_STATUS_UPDATED, "CANCEL", "TIMEOUT", () => Emit(EventType.FEATURE_STATUS_UPDATED, "SUCCESS"));
        }

        /// <summary>
        /// The message id is ignored in this stub, so nothing is displayed; waitTime only chooses
        /// between the "End" and "Ok" events and does not set how long a message stays up as it
        /// would on a real device.
        /// </summary>
        public bool displayMessage(byte messageId, byte waitTime)
        {
            return Prompt(EventType.MTUSDK_EVENT_FEATURE_STATUS, "Cancel", "Timeout", () =>
            {
                if (waitTime == 0)
                {
                    Emit(EventType.MTUSDK_EVENT_OPERATION_STATUS, "End");
                }
                else
                {
                    Emit(EventType.MTUSDK_EVENT_FEATURE_STATUS, "Ok");
                }
            });
        }

        /// <summary>Acknowledges a command (endpoint, 00, command id); status (01 08) and end session (01 02) also get
        /// the state notification 20 (state) 00 00 00 00 (10 when a card is present).</summary>
        public bool send(BaseData data)
        {
            byte[] command = data.ByteArray;
            if (command.Length == 0 || !Attached())
            {
                return false;
            }
            Answer(() =>
            {
                Emit(EventType.DEVICE_RESPONSE, Ack(command));
                Emit(EventType.CMD_RESPONSE, Ack(command));
                if (command.Length > 1 && command[0] == 1 && (command[1] == 0x08 || command[1] == 0x02))
                {
                    bool card = Get("cardpresent").Equals("true", StringComparison.OrdinalIgnoreCase);
                    Emit(EventType.MTUSDK_EVENT_RAW_DATA, new byte[] { 0x20, Convert.ToByte(Get("state", "00"), 16), 0, 0, 0, 0, (byte)(card ? 0x10 : 0) });
                }
            });
            return true;
        }

        /// <summary>Takes EMV tag data in blocks (01 10) and reads or writes EMV tags (01 A1): the tags go back in
        /// Data events, 29 blocks (start with the length, data blocks, end 63), or 2A 00 when there are none.</summary>
        public IResult sendSync(BaseData data)
        {
            byte[] c = data.ByteArray;
            if (c.Length < 2 || !Attached())
            {
                return new Result(StatusCode.Timeout, new byte[0]);
            }
            if (c[0] == 1 && c[1] == 0x10 && c.Length > 4)
            {
                if (c[3] == 0)
                {
                    upload = new byte[c.Length > 7 ? c[4] | c[5] << 8 | c[6] << 16 : 0];
                }
                else
                {
                    int at = (c[3] - 1) * 60, count = Math.Min(Math.Min(c[4], c.Length - 5), upload.Length - at);
                    if (count > 0)
                    {
                        Array.Copy(c, 5, upload, at, count);
                    }
                }
            }
            if (c[0] == 1 && c[1] == 0xA1 && c.Length > 3)
            {
                EmvTags(c[3]);
            }
            return new Result(StatusCode.Success, Ack(c));
        }

        private void EmvTags(byte operation)
        {
            var given = new List<TLV>();
            try
            {
                TLV.Parse(upload, 0, upload.Length, given);
            }
            catch (Exception)
            {
                // keep the tags read before the bad data
            }
            upload = new byte[0];
            string reply = "";
            lock (writtenTags)
            {
                if (operation == 1)
                {
                    given.ForEach(t => writtenTags[t.Tag] = t.Value);
                }
                else
                {
                    string pan = Get("pan");
                    var tags = new Dictionary<string, string> { { "5A", Bcd(pan) }, { "5F20", Ascii(Get("name")) }, { "9F06", Get("aid") } };
                    foreach (var pair in writtenTags)
                    {
                        tags[pair.Key] = pair.Value;
                    }
                    var wanted = operation == 0 && given.Count > 0 ? given.Select(t => t.Tag) : tags.Keys;
                    reply = string.Concat(wanted.Distinct().Where(k => tags.ContainsKey(k) && tags[k] != "").Select(k => T(k, tags[k])));
                }
            }
            byte[] bytes = utils.HexStringToByteArray(reply);
            Answer(() =>
            {
                if (bytes.Length == 0)
                {
                    Emit(EventType.Data, new byte[] { 0x2A, 0 });
                    return;
                }
                Emit(EventType.Data, new byte[] { 0x29, 0, 0, 0, (byte)bytes.Length, (byte)(bytes.Length >> 8) });
                for (int i = 0; i * 60 < bytes.Length; i++)
                {
                    var block = bytes.Skip(i * 60).Take(60).ToArray();
                    Emit(EventType.Data, new byte[] { 0x29, 0, (byte)(i + 1), (byte)block.Length }.Concat(block).ToArray());
                }
                Emit(EventType.Data, new byte[] { 0x29, 0, 0x63 });
            });
        }

        private static string Get(string key, string fallback = "") { return Simulation.Get(key, fallback); }
        private static string T(string tag, string hex) { return new TLV(tag, hex).ToString(); }
        private static string Ascii(string text) { return Encoding.ASCII.GetBytes(text ?? "").ByteArrayToHexString(); }
        private static string Bcd(string digits) { return digits.Length % 2 == 0 ? digits : digits + "F"; }
        private static byte[] Ack(byte[] command) { return new[] { command[0], (byte)0 }.Concat(command.Skip(1).Take(1)).ToArray(); }

        /// <summary>The card the person presents and its type: the chip card when the methods allow a chip and the
        /// file has a pan, else the swiped card's track 2 (;PAN=YYMM...?).</summary>
        private static PaymentMethod Present(List<PaymentMethod> methods, out string pan, out string expiry, out string aid)
        {
            var chip = methods.Contains(PaymentMethod.ContactIntegratedCircuitCard) ? PaymentMethod.ContactIntegratedCircuitCard
                : methods.Contains(PaymentMethod.ContactlessIntegratedCircuitCard) ? PaymentMethod.ContactlessIntegratedCircuitCard
                : PaymentMethod.MagneticStripe;
            pan = Get("pan");
            expiry = Get("expiry");
            aid = Get("aid");
            if (chip != PaymentMethod.MagneticStripe && pan != "")
            {
                return chip;
            }
            string track2 = Get("track2").Trim(';', '?');
            int equals = track2.IndexOf('=');
            pan = equals < 0 ? track2 : track2.Substring(0, equals);
            expiry = equals < 0 ? "" : new string(track2.Skip(equals + 1).Take(4).ToArray());
            aid = "";
            return PaymentMethod.MagneticStripe;
        }

        /// <summary>The card's tags in an ARQC or batch (DFDF59, the data a real device encrypts, holds 5A and 57).</summary>
        private static string CardTags(string pan, string expiry, string name, string aid, PaymentMethod type)
        {
            string masked = pan.Length > 10 ? pan.Substring(0, 6) + new string('*', pan.Length - 10) + pan.Substring(pan.Length - 4) : pan;
            return T("DFDF52", ((int)type).ToString("X2")) + T("5F20", Ascii(name)) + T("DFDF4D", Ascii(";" + masked + "=" + expiry + "?"))
                + (aid == "" ? "" : T("9F06", aid)) + T("DFDF56", Get("ksn"))
                + T("DFDF59", T("5A", Bcd(pan)) + T("57", Bcd(pan + "D" + expiry)));
        }

        /// <summary>ARQC and batch layout: 2-byte big-endian length, then F9 { DFDF54 KSN, DFDF55, DFDF25 serial, FA { 70 { tags } } }.</summary>
        private static byte[] EmvMessage(string cardTags)
        {
            byte[] tlv = utils.HexStringToByteArray(T("F9", T("DFDF54", Get("ksn")) + T("DFDF55", "00") + T("DFDF25", Ascii(Get("serial")))
                + T("FA", T("70", cardTags))));
            return new[] { (byte)(tlv.Length >> 8), (byte)tlv.Length }.Concat(tlv).ToArray();
        }

        /// <summary>Swiped or keyed card data: DFDF25 serial, F4 { per track: status (00 read, 01 empty), track, the same
        /// track as "encrypted"; DFDF50 KSN; DFDF52 card type }.</summary>
        private static byte[] CardData(string track1, string track2, string track3, PaymentMethod type)
        {
            string[] tracks = { track1, track2, track3 };
            string msr = "";
            for (int i = 0; i < 3; i++)
            {
                msr += T("DFDF" + (0x30 + 2 * i).ToString("X2"), tracks[i] == "" ? "01" : "00") + T("DFDF" + (0x31 + 2 * i).ToString("X2"), Ascii(tracks[i]))
                    + T("DFDF" + (0x37 + 2 * i).ToString("X2"), Ascii(tracks[i]));
            }
            msr += T("DFDF50", Get("ksn")) + T("DFDF52", ((int)type).ToString("X2"));
            return utils.HexStringToByteArray(T("DFDF25", Ascii(Get("serial"))) + T("F4", msr));
        }

        /// <summary>PIN event data: ISO 9564 format 0 PIN block.</summary>
        private static byte[] PinData(PINRequest request, string pan)
        {
            return Pack(request.Format, Simulation.PinBlock(Get("pin"), pan));
        }

        /// <summary>PAN, PIN and barcode event data: flag, KSN length, KSN, data (read by the builders in MTUSDKNET.cs).</summary>
        private static byte[] Pack(byte flag, byte[] data)
        {
            byte[] ksn = utils.HexStringToByteArray(Get("ksn"));
            return new[] { flag, (byte)ksn.Length }.Concat(ksn).Concat(data).ToArray();
        }

        private class Result : IResult
        {
            internal Result(StatusCode status, byte[] data)
            {
                Status = status;
                Data = new BaseData(data);
            }

            public StatusCode Status { get; }
            public IData Data { get; }
        }
    }
}
