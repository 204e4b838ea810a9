// Stand-in for the card-reader SDK's MTPPSCRANET (class MTPPSCRA, its events and structures) and MTLIB namespaces,
// and for the PIN pad itself: written only from the project's callers (MTPPSCRAHelper.cs), not the maker's code.
// The device and the person at it come from the simulation file (see Simulation.cs); answers arrive on another thread.
// Encryption is not simulated: a field a real device encrypts (EncTrack1-3, DFDF59, the PIN block) carries the clear bytes.
// Formats chosen here: device URIs "USB://addr", "IP://addr" (TCP), "TLS12://addr", "TLS12TRUST://addr", "BLE://addr";
// PIN data "KSN,PINBlock,Status" (ISO 9564 format 0 block, separator from the request, "," by default);
// card data string Track1..3, EncTrack1..3, KSN joined by the request's separator; a manual entry gives Track2
// ";PAN=YYMM?" and the CVV as Track3; EMV data are a 2-byte big-endian length and flat BER-TLV; statuses 0 OK,
// 1 user cancel, 2 time-out (EMV: DFDF1A 13 / 12, amount confirmation cancelled / timed out); a special command
// "01 cc ..." is answered "01 00 cc"; EMV tags set are kept per device and database, a get names tags as TLV ("9F1A00").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DeviceSimulation;
using MagTek;

namespace MTLIB
{
    public enum MTConnectionState
    {
        Disconnected, Connecting, Connected, Error
    }
}

namespace MTPPSCRANET
{
    public struct DEV_STATE_STAT
    {
        public byte nDeviceState, nSessionState, nDeviceStatus, nDevCertStatus, nHWStatus, nICCMasterSessKeyStatus;
    }

    public struct CLEAR_TEXT_USER_ENTRY_DATA
    {
    }

    public class CARD_DATA
    {
        public byte CardOperationStatus, CardStatus, CardType, DataType, EncMPLength, EncMPStatus, EncTrack1Length,
            EncTrack1Status, EncTrack2Length, EncTrack2Status, EncTrack3Length, EncTrack3Status, MSStatus, PANInfoLength,
            Track1Length, Track1Status, Track2Length, Track2Status, Track3Length, Track3Status;
        public string CBCMAC, EncMP, EncTrack1, EncTrack2, EncTrack3, KSN, MPSTS, PANInfo, SerialNumber, Track1, Track2, Track3;

        public CARD_DATA()
        {
            clear();
        }

        public void clear()
        {
            CardOperationStatus = CardStatus = CardType = DataType = EncMPLength = EncMPStatus = EncTrack1Length =
                EncTrack1Status = EncTrack2Length = EncTrack2Status = EncTrack3Length = EncTrack3Status = MSStatus =
                PANInfoLength = Track1Length = Track1Status = Track2Length = Track2Status = Track3Length = Track3Status = 0;
            CBCMAC = EncMP = EncTrack1 = EncTrack2 = EncTrack3 = KSN = MPSTS = PANInfo = SerialNumber = Track1 = Track2 = Track3 = "";
        }
    }

    public class MTPPSCRA
    {
        private static readonly Dictionary<string, byte[]> s_Tags = new Dictionary<string, byte[]>();
        private volatile string m_Uri;
        private volatile int m_Request;
        private int m_Status;

        public static bool GetDeviceInfo { get; set; }
        public CARD_DATA card { get; } = new CARD_DATA();

        public event Action<string> onCardRequestComplete, onPinRequestComplete;
        public event Action<byte, byte[]> onEMVDataComplete, onEmvTransactionComplete, onSignatureArrived, onPowerUpICC,
            onAPDUArrived, onEMVTagsComplete, onGetCAPublicKey;
        public event Action<DEV_STATE_STAT> onDeviceStateUpdated;
        public event Action<byte> onDisplayRequestComplete;
        public event Action<MTLIB.MTConnectionState> onDeviceConnectionStateChanged;
        public event Action<CLEAR_TEXT_USER_ENTRY_DATA> onClearTextUserDataEntry;
        public event Action<byte, byte> onKeyInput;
        public event Action<byte, int, double> onProgressUpdated;
        public event Action<byte[]> onDataReady;

        public string getDeviceList()
        {
            return string.Join(",", Simulation.Devices().Where(d => d[0].ToUpperInvariant() == "MPPSCRA" || d[0].ToUpperInvariant() == "PP_SCRA")
                .Select(d => Scheme(d[1].ToUpperInvariant()) + "://" + d[2]));
        }

        private static string Scheme(string connection)
        {
            switch (connection)
            {
                case "TCP": return "IP";
                case "TCP_TLS": return "TLS12";
                case "TCP_TLS_TRUST": return "TLS12TRUST";
                default: return connection.StartsWith("BLUETOOTH") ? "BLE" : connection;
            }
        }

        public bool isDeviceOpened()
        {
            return m_Uri != null;
        }

        public int openDevice(string uri)
        {
            if (m_Uri != null)
            {
                return string.Equals(uri, m_Uri, StringComparison.OrdinalIgnoreCase) ? 0 : 1;
            }
            if (uri == null || !getDeviceList().Split(',').Contains(uri.Trim(), StringComparer.OrdinalIgnoreCase))
            {
                return 1;
            }
            m_Uri = uri.Trim();
            onDeviceConnectionStateChanged?.Invoke(MTLIB.MTConnectionState.Connected);
            return 0;
        }

        // The state changes before the event, so a handler that closes the device again finds it closed.
        public int closeDevice()
        {
            if (m_Uri == null)
            {
                return 1;
            }
            m_Uri = null;
            m_Request++;
            onDeviceConnectionStateChanged?.Invoke(MTLIB.MTConnectionState.Disconnected);
            return 0;
        }

        public int endSession(int msg)
        {
            m_Request++;
            return m_Uri == null ? 1 : 0;
        }

        public int getStatusCode()
        {
            return m_Status;
        }

        /// <summary>
        /// Ignores the format, data and password and always returns 0 in this stub, so no
        /// certificate is loaded and no bad certificate or password is refused; the SDK's method
        /// loads a client certificate for the TLS connections and can report a failure.
        /// </summary>
        public int loadClientCertificate(string format, byte[] data, string password)
        {
            return 0;
        }

        /// <summary>
        /// Empty in this stub, so nothing is discarded; the SDK's clearBuffer empties the data the
        /// library has buffered from the device.
        /// </summary>
        public void clearBuffer()
        {
        }

        /// <summary>
        /// The wait time, message and tones are ignored in this stub: the delay and whether the
        /// person times out come from the simulation file, and no prompt or beep is given, unlike a
        /// real PIN pad, which shows the message and times out after the wait.
        /// </summary>
        public int requestCard(int wait, int msg, int tones, string fieldSep)
        {
            return Ask(() => CardRead(fieldSep, Simulation.Get("track1"), Simulation.Get("track2"), Simulation.Get("track3")));
        }

        public int requestManualCardData(int wait, int tones, int options, ref int status)
        {
            status = Ask(() =>
            {
                string pan = Simulation.Get("manual.pan");
                CardRead(",", "", pan == "" ? "" : ";" + pan + "=" + Simulation.Get("manual.expiry") + "?", Simulation.Get("manual.cvv"));
            });
            return status;
        }

        private void CardRead(string fieldSep, string t1, string t2, string t3)
        {
            var c = card;
            c.clear();
            c.CardOperationStatus = Person();
            if (c.CardOperationStatus == 0)
            {
                c.Track1 = t1;
                c.Track2 = t2;
                c.Track3 = t3;
                c.Track1Length = c.EncTrack1Length = (byte)t1.Length;
                c.Track2Length = c.EncTrack2Length = (byte)t2.Length;
                c.Track3Length = c.EncTrack3Length = (byte)t3.Length;
                c.Track1Status = c.EncTrack1Status = (byte)(t1 == "" ? 1 : 0);
                c.Track2Status = c.EncTrack2Status = (byte)(t2 == "" ? 1 : 0);
                c.Track3Status = c.EncTrack3Status = (byte)(t3 == "" ? 1 : 0);
                c.CardStatus = (byte)(t1 + t2 + t3 == "" ? 0x0E : 0);
                c.EncTrack1 = Encoding.ASCII.GetBytes(t1).ByteArrayToHexString();
                c.EncTrack2 = Encoding.ASCII.GetBytes(t2).ByteArrayToHexString();
                c.EncTrack3 = Encoding.ASCII.GetBytes(t3).ByteArrayToHexString();
                c.KSN = Simulation.Get("ksn").ToUpperInvariant();
                c.SerialNumber = Simulation.Get("serial");
                int end = t2.IndexOf('=');
                c.PANInfo = end > 1 ? t2.Substring(1, end - 1) : "";
                c.PANInfoLength = (byte)c.PANInfo.Length;
            }
            string sep = string.IsNullOrEmpty(fieldSep) ? "," : fieldSep;
            onCardRequestComplete?.Invoke(string.Join(sep, c.Track1, c.Track2, c.Track3, c.EncTrack1, c.EncTrack2, c.EncTrack3, c.KSN));
        }

        /// <summary>
        /// Only the field separator is used in this stub: the wait, mode, minimum and maximum
        /// length, tones and options are ignored, so a PIN of any length from the simulation file
        /// is accepted, unlike a real PIN pad, which enforces the length limits and its own
        /// time-out.
        /// </summary>
        public int requestPIN(int wait, int mode, int min, int max, int tones, int options, string fieldSep)
        {
            return Ask(() =>
            {
                byte status = Person();
                string sep = string.IsNullOrEmpty(fieldSep) ? "," : fieldSep;
                string ksn = status == 0 ? Simulation.Get("ksn").ToUpperInvariant() : "";
                string block = status == 0 ? Simulation.PinBlock(Simulation.Get("pin"), Simulation.Get("pan")).ByteArrayToHexString() : "";
                onPinRequestComplete?.Invoke(ksn + sep + block + sep + status);
            });
        }

        /// <summary>
        /// The wait time, tones and options are ignored in this stub; the time-out comes only from
        /// the simulation file's action and not from the wait argument as on a real device.
        /// </summary>
        public int requestSignature(int wait, int tones, int options)
        {
            return Ask(() =>
            {
                byte status = Person();
                onSignatureArrived?.Invoke(status, status == 0 ? Hex(Simulation.Get("signature")) : null);
            });
        }

        // Reserved byte 15 = 1 asks for QuickChip: the batch follows the ARQC without an acquirer response.
        public int requestSmartCard(int cardType, int confirmTime, int pinTime, int tones, int options, byte[] amount6, int txnType,
            byte[] cashback6, byte[] reserved)
        {
            // Apart from the amounts, the transaction type and this reserved byte, the stub
            // ignores the card type, the confirmation and PIN times, tones and options, so no
            // amount confirmation or PIN prompt takes place as it would on a real device.
            bool quickChip = reserved != null && reserved.Length > 15 && reserved[15] == 1;
            return Ask(() =>
            {
                byte status = Person();
                if (status != 0)
                {
                    Batch((byte)(status == 1 ? 0x13 : 0x12), null);
                    return;
                }
                var tags = CardTags();
                Tlv(tags, "9F02", amount6);
                Tlv(tags, "9F03", cashback6);
                Tlv(tags, "9C", new[] { (byte)txnType });
                onEMVDataComplete?.Invoke(0, Framed(tags));
                if (quickChip)
                {
                    int request = m_Request;
                    Simulation.Later(() => Answer(request, () => Batch(0, null)));
                }
            });
        }

        // The issuer's answer is tag 8A of the ARPC (framed by a 2-byte length or not, nested or not): "00" approves.
        public int sendAcquirerResponse(byte[] data, int len)
        {
            byte[] code = null;
            try
            {
                byte[] arpc = data.Take(len).ToArray();
                int framed = arpc[0] << 8 | arpc[1];
                code = utils.HexStringToByteArray(TLV.getTagValue(TLV.parseTLVData(framed <= arpc.Length - 2 ? arpc.Skip(2).Take(framed).ToArray() : arpc), "8A"));
            }
            catch (Exception)
            {
            }
            return Ask(() => Batch((byte)(code != null && code.SequenceEqual(new byte[] { 0x30, 0x30 }) ? 0 : 1), code));
        }

        private void Batch(byte transactionStatus, byte[] code)
        {
            var tags = new List<byte>();
            Tlv(tags, "DFDF1A", new[] { transactionStatus });
            if (transactionStatus < 2)
            {
                tags.AddRange(CardTags());
            }
            Tlv(tags, "8A", code);
            onEmvTransactionComplete?.Invoke(0, Framed(tags));
        }

        // DFDF59 (encrypted on a real device) holds the clear PAN (5A) and expiry (5F24).
        private static List<byte> CardTags()
        {
            string pan = Simulation.Get("pan"), expiry = Simulation.Get("expiry");
            var clear = new List<byte>();
            Tlv(clear, "5A", Hex(pan.Length % 2 == 1 ? pan + "F" : pan));
            if (expiry.Length == 4)
            {
                int days = DateTime.DaysInMonth(2000 + int.Parse(expiry.Substring(0, 2)), int.Parse(expiry.Substring(2)));
                Tlv(clear, "5F24", Hex(expiry + days));
            }
            var tags = new List<byte>();
            Tlv(tags, "DFDF25", Encoding.ASCII.GetBytes(Simulation.Get("serial")));
            Tlv(tags, "DFDF56", Hex(Simulation.Get("ksn")));
            Tlv(tags, "DFDF58", new byte[1]);
            Tlv(tags, "DFDF59", clear.ToArray());
            Tlv(tags, "5F20", Encoding.ASCII.GetBytes(Simulation.Get("name")));
            Tlv(tags, "9F06", Hex(Simulation.Get("aid")));
            if (pan.Length > 10)
            {
                string masked = pan.Substring(0, 6) + new string('0', pan.Length - 10) + pan.Substring(pan.Length - 4);
                Tlv(tags, "DFDF4D", Encoding.ASCII.GetBytes(";" + masked + "=" + expiry + "?"));
            }
            return tags;
        }

        public int requestGetEMVTags(int tagType, int tagOp, byte[] data, int len, byte database, byte txnType, byte[] reserved)
        {
            return EMVTags(data, len, database, false);
        }

        public int requestSetEMVTags(int tagType, int tagOp, byte[] data, int len, byte database, byte txnType, byte[] reserved)
        {
            return EMVTags(data, len, database, true);
        }

        // Answers the tags named (all the device holds when none are named), after storing them for a set.
        private int EMVTags(byte[] data, int len, byte database, bool set)
        {
            List<KeyValuePair<string, byte[]>> named;
            try
            {
                named = ParseTlv((data ?? new byte[0]).Take(len).ToArray());
            }
            catch (Exception)
            {
                return m_Status = 0x82;
            }
            string prefix = m_Uri?.ToUpperInvariant() + "|" + database + "|";
            return Ask(() =>
            {
                var tags = new List<byte>();
                lock (s_Tags)
                {
                    foreach (var tag in named)
                    {
                        if (set)
                        {
                            s_Tags[prefix + tag.Key] = tag.Value;
                        }
                    }
                    var keys = named.Count == 0 ? s_Tags.Keys.Where(k => k.StartsWith(prefix)).ToList() : named.Select(t => prefix + t.Key).ToList();
                    foreach (string key in keys.Where(s_Tags.ContainsKey))
                    {
                        Tlv(tags, key.Substring(prefix.Length), s_Tags[key]);
                    }
                }
                onEMVTagsComplete?.Invoke(0, tags.ToArray());
            });
        }

        public DEV_STATE_STAT requestDeviceStatus(ref int status)
        {
            status = m_Uri == null ? 1 : 0;
            string state = Simulation.Get("state");
            return new DEV_STATE_STAT
            {
                nDeviceState = state == "" ? (byte)0 : Convert.ToByte(state, 16),
                nICCMasterSessKeyStatus = (byte)(Simulation.Get("cardpresent").ToLowerInvariant() == "true" ? 0x10 : 0)
            };
        }

        public int sendSpecialCommand(string hex)
        {
            byte[] answer = getSpecialCommand(hex);
            return answer == null && m_Uri != null ? m_Status = 0x82 : Ask(() => onDataReady?.Invoke(answer));
        }

        public byte[] getSpecialCommand(string hex)
        {
            try
            {
                byte[] command = Hex(hex);
                return m_Uri == null || command.Length == 0 ? null : new byte[] { 1, 0, command[command.Length > 1 ? 1 : 0] };
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Starts a request: the device answers after the simulation's delay unless the session ends first.
        private int Ask(Action answer)
        {
            if (m_Uri == null)
            {
                return m_Status = 1;
            }
            int request = ++m_Request;
            Simulation.Later(() => Answer(request, answer));
            return m_Status = 0;
        }

        private void Answer(int request, Action answer)
        {
            if (request != m_Request || m_Uri == null)
            {
                return;
            }
            try
            {
                answer();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Simulated PIN pad: " + e.Message);
            }
        }

        // What the person does when prompted: 0 presents, 1 cancels, 2 lets it time out.
        private static byte Person()
        {
            switch (Simulation.Action())
            {
                case "cancel": return 1;
                case "timeout": return 2;
                default: return 0;
            }
        }

        private static void Tlv(List<byte> output, string tag, byte[] value)
        {
            if (value == null || value.Length == 0)
            {
                return;
            }
            output.AddRange(Hex(tag));
            if (value.Length > 255)
            {
                output.Add(0x82);
                output.Add((byte)(value.Length >> 8));
            }
            else if (value.Length > 127)
            {
                output.Add(0x81);
            }
            output.Add((byte)value.Length);
            output.AddRange(value);
        }

        private static byte[] Framed(List<byte> tags)
        {
            return new[] { (byte)(tags.Count >> 8), (byte)tags.Count }.Concat(tags).ToArray();
        }

        private static List<KeyValuePair<string, byte[]>> ParseTlv(byte[] data)
        {
            var list = new List<KeyValuePair<string, byte[]>>();
            for (int i = 0; i < data.Length;)
            {
                int start = i;
                if ((data[i++] & 0x1F) == 0x1F)
                {
                    while ((data[i++] & 0x80) != 0)
                    {
                    }
                }
                string tag = data.Skip(start).Take(i - start).ToArray().ByteArrayToHexString();
                int length = data[i++];
                for (int n = length > 0x80 ? length & 0x7F : 0, k = 0; k < n; k++)
                {
                    length = (k == 0 ? 0 : length << 8) | data[i++];
                }
                if (i + length > data.Length)
                {
                    throw new FormatException("TLV length");
                }
                list.Add(new KeyValuePair<string, byte[]>(tag, data.Skip(i).Take(length).ToArray()));
                i += length;
            }
            return list;
        }

        private static byte[] Hex(string hex)
        {
            hex = (hex ?? "").Replace(" ", "");
            if (hex.Length % 2 == 1)
            {
                throw new FormatException("odd hex string");
            }
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }
    }
}
