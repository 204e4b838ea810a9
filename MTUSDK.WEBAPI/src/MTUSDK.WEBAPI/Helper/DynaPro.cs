/*
 * Talks to a MagTek device through an IDevice. Static helpers build an authorization payload
 * string, unpack card TLV data into an MTPPSCRACardInfo, send an end-session command and translate
 * status codes, while instance methods exchange EMV tag data. In requestEMVTagsSync, any input TLV
 * is first pushed through sendBigBlockDataSync: a start block from sendStartBlockData, then
 * 60-byte blocks from sendOneBlockData. It then sends the request and waits for a reply event.
 * Events reach it because the instance subscribes itself as an IEventSubscriber, and OnEvent
 * forwards them to eventCallback, which is set only during that call. Multi-block replies are
 * reassembled by _defProcessBigBlockData in the _bigBlock fields, which keep their state between
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MagTek;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.Helper
{
    public class DynaPro : IEventSubscriber
    {
        /// <summary>
        /// Outer tag that buildAuthorizationPayload wraps around the TLV holding the ARPC.
        /// </summary>
        protected const string TAG_GENERIC_DATA = "FA";

        /// <summary>
        /// The tags below are looked up as hex strings in parsed TLV data, mostly by GetCardData;
        /// the device serial number tag is also copied from the ARQC into the authorization
        /// payload.
        /// </summary>
        protected const string TAG_DEVICE_SN = "DFDF25";
        protected const string TAG_MSR_DATA = "F4";
        protected const string TAG_TRACK1 = "DFDF31";
        protected const string TAG_TRACK2 = "DFDF33";
        protected const string TAG_TRACK3 = "DFDF35";
        protected const string TAG_TRACK1_STATUS = "DFDF30";
        protected const string TAG_TRACK2_STATUS = "DFDF32";
        protected const string TAG_TRACK3_STATUS = "DFDF34";
        protected const string TAG_ENC_TRACK1 = "DFDF37";
        protected const string TAG_ENC_TRACK2 = "DFDF39";
        protected const string TAG_ENC_TRACK3 = "DFDF3B";
        protected const string TAG_ENC_MP = "DFDF3C";
        protected const string TAG_ENC_MP_STATUS = "DFDF43";
        protected const string TAG_KSN = "DFDF50";
        protected const string TAG_CARD_TYPE = "DFDF52";

        /// <summary>
        /// Device given to the constructor; every command in this class goes through its device
        /// control.
        /// </summary>
        protected IDevice dynaProDevice;
        /// <summary>
        /// Handler that OnEvent forwards to; requestEMVTagsSync sets it before subscribing and
        /// clears it in finally, so events outside that call are dropped.
        /// </summary>
        protected Action<EventType, IData> eventCallback;
        /// <summary>
        /// Received reply blocks keyed by block ID; a repeated ID overwrites the earlier bytes, and
        /// the map is cleared on a start block and after assembly.
        /// </summary>
        private Dictionary<Int32, Byte[]> _bigBlockDataList = new Dictionary<Int32, Byte[]>();
        /// <summary>
        /// Reply bytes: a zero-filled buffer of the announced size after a start block, replaced by
        /// the joined blocks once all of them have arrived.
        /// </summary>
        private Byte[] _bigBlockData;
        /// <summary>
        /// Total reply size announced by the start block, compared with the summed block lengths to
        /// decide when assembly can happen.
        /// </summary>
        private Int32 _bigBlockDataBufferLength;
        private Int32 _bigBlockDataLength;



        public DynaPro(IDevice dynaPro)
        {
            this.dynaProDevice = dynaPro;
        }

        /// <summary>
        /// Builds a hex string: the ARPC goes into a 70 TLV inside a TAG_GENERIC_DATA TLV, and that
        /// is placed after the DFDF54, DFDF55 and device serial TLVs copied from the ARQC, all
        /// inside one F9 TLV. Any exception, such as a null ARQC or one shorter than four
        /// characters, yields an empty string.
        /// </summary>
        public static string buildAuthorizationPayload(string ARQC, string ARPC)
        {
            try
            {
                TLV t1 = new TLV("70", ARPC);
                TLV t2 = new TLV(TAG_GENERIC_DATA, t1);

                // The first four hex characters (two bytes) of the ARQC are skipped before
                // parsing.
                var tlvData = TLV.parseTLVData(ARQC.Substring(4));
                TLV t3 = new TLV(TAG_DEVICE_SN, TLV.getTagValue(tlvData, TAG_DEVICE_SN));
                TLV t4 = new TLV("DFDF54", TLV.getTagValue(tlvData, "DFDF54"));
                TLV t5 = new TLV("DFDF55", TLV.getTagValue(tlvData, "DFDF55"));
                TLV t6 = new TLV("F9", t4 + t5 + t3 + t2);
                // Prefixes the F9 TLV with its length in bytes as four uppercase hex digits; hex
                // text has two characters per byte, so a 40-character TLV gets the prefix 0014.
                string sRet = (t6.ToString().Length / 2).ToString("X4") + t6;
                // Pads with '0' to the next multiple of 16 plus 8: a 50-character string becomes
                // 72 ((50+15)/16 = 4, 4*16+8 = 72), and one already 72 long grows to 88.
                sRet = sRet.PadRight(((sRet.Length + 15) / 16) * 16 + 8, '0');
                return sRet;
            }
            catch
            {
            }
            return "";
        }
        /// <summary>
        /// Parses the raw bytes once and copies each track, encrypted track, status, KSN, serial
        /// number and card type into cd. Lengths are byte counts taken from hex string lengths, so
        /// a track of "3B41" gets length 2, cast to byte.
        /// </summary>
        public static void GetCardData(byte[] data, ref MTPPSCRACardInfo cd)
        {
            var tlvData = TLV.parseTLVData(data);
            cd.Track1 = TLV.getTagValue(tlvData, TAG_TRACK1);
            cd.Track1Length = (byte)(cd.Track1.Length / 2);
            cd.Track2 = TLV.getTagValue(tlvData, TAG_TRACK2);
            cd.Track2Length = (byte)(cd.Track2.Length / 2);
            cd.Track3 = TLV.getTagValue(tlvData, TAG_TRACK3);
            cd.Track3Length = (byte)(cd.Track3.Length / 2);
            // Status values are parsed as hex. A value that byte.Parse cannot read throws out of
            // this method. Each encrypted status is copied from the matching plain one.
            cd.Track1Status = byte.Parse(TLV.getTagValue(tlvData, TAG_TRACK1_STATUS), System.Globalization.NumberStyles.HexNumber);
            cd.EncryptedTrack1Status = cd.Track1Status;
            cd.Track2Status = byte.Parse(TLV.getTagValue(tlvData, TAG_TRACK2_STATUS), System.Globalization.NumberStyles.HexNumber);
            cd.EncryptedTrack2Status = cd.Track2Status;
            cd.Track3Status = byte.Parse(TLV.getTagValue(tlvData, TAG_TRACK3_STATUS), System.Globalization.NumberStyles.HexNumber);
            cd.EncryptedTrack3Status = cd.Track3Status;
            cd.EncryptedTrack1 = TLV.getTagValue(tlvData, TAG_ENC_TRACK1);
            cd.EncryptedTrack1Length = (byte)(cd.EncryptedTrack1.Length / 2);
            cd.EncryptedTrack2 = TLV.getTagValue(tlvData, TAG_ENC_TRACK2);
            cd.EncryptedTrack2Length = (byte)(cd.EncryptedTrack2.Length / 2);
            cd.EncryptedTrack3 = TLV.getTagValue(tlvData, TAG_ENC_TRACK3);
            cd.EncryptedTrack3Length = (byte)(cd.EncryptedTrack3.Length / 2);
            cd.KSN = TLV.getTagValue(tlvData, TAG_KSN);
            // The serial number tag holds hex text that is converted to ASCII before it is stored.
            cd.TelsaLioSerialNumber = utils.HexToASCIIString(TLV.getTagValue(tlvData, TAG_DEVICE_SN));
            cd.CardType = byte.Parse(TLV.getTagValue(tlvData, TAG_CARD_TYPE), System.Globalization.NumberStyles.HexNumber); 
            cd.CardData = TLV.getTagValue(tlvData, TAG_MSR_DATA);
            cd.EncryptedMagnePrint = TLV.getTagValue(tlvData, TAG_ENC_MP);
            // Only the MagnePrint status has a fallback: if it cannot be read, 0 is stored instead
            // of throwing.
            try
            {
                cd.EncryptedMagnePrintStatus = byte.Parse(TLV.getTagValue(tlvData, TAG_ENC_MP_STATUS), System.Globalization.NumberStyles.HexNumber);
            }
            catch 
            {
                cd.EncryptedMagnePrintStatus = 0;
            }
        }
        /// <summary>
        /// Sends the command 01 02 followed by MessageID; for example, MessageID 0x1F gives the hex
        /// string 01021F. It uses send rather than sendSync, so no reply is checked.
        /// </summary>
        public static void EndSession(IDevice Device, byte MessageID)
        {
            Device.getDeviceControl().send(new BaseData(utils.HexStringToByteArray(string.Format("0102{0:X2}", MessageID))));
        }

        /// <summary>
        /// Maps a feature result to a status byte: Success gives 0, Timeout 1 and Cancel 2, while
        /// Unrecognized and any other value give 0x80.
        /// </summary>
        public static byte GetOpStatus(MTUSDKNET.FeatureStatus status)
        {
            switch (status)
            {
                case FeatureStatus.Success:
                    return 0;
                case FeatureStatus.Timeout:
                    return 1;
                case FeatureStatus.Cancel:
                    return 2;
                case FeatureStatus.Unrecognized:
                    return 0x80;
                default:
                    return 0x80;
            }
        }
        /// <summary>
        /// Maps a transaction outcome to a byte: Approved gives 3, Declined 1, OnlineRequest 2 and
        /// the five listed outcomes 0x80. Values not listed fall to the default and give 0, unlike
        /// in the FeatureStatus overload.
        /// </summary>
        public static byte GetOpStatus(MTUSDKNET.TransactionStatus status)
        {
            switch (status)
            {
                case TransactionStatus.Approved:
                    return 0x03;
                case TransactionStatus.Declined:
                    return 0x01;
                case TransactionStatus.OnlineRequest:
                    return 0x02;
                case TransactionStatus.OtherInterface:
                case TransactionStatus.SensitiveDataFail:
                case TransactionStatus.UseMagStripe:
                case TransactionStatus.UseOtherMethod:
                case TransactionStatus.Unrecognized:
                    return 0x80;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Announces a multi-block transfer with block ID 0 and the total length. It returns
        /// Success only when the reply is longer than two bytes and its second byte is the device
        /// Success code.
        /// </summary>
        private Int32 sendStartBlockData(Int32 dataTypeID, Int32 length, Int32 deviceType)
        {
            // Device type 0 transfers over 0x10000 bytes and any device type above 1 are rejected
            // with code 7 before anything is sent.
            if (deviceType == 0 && length > 0x10000)
            {
                return 7;
            }
            if (deviceType > 1)
            {
                return 7;
            }
            // The 32-bit length is written little-endian in bytes 4 to 7, so 300 (0x12C) becomes
            // 2C 01 00 00.
            Byte[] startBlockData = new Byte[]{
                                1,                  //Endpoint ID
                                0x10,                //Command ID
                                (Byte)dataTypeID,   //Data Type
                                0,                 //Block ID
                                (Byte)(length),   //Block Length LSB
                                (Byte)(length >> 8),   //Block Length 
                                (Byte)(length >> 16), // Block Length
                                (Byte)(length >> 24), //Block Length MSB
                                (Byte)deviceType
                            };
            IResult result = dynaProDevice.getDeviceControl().sendSync(new BaseData(startBlockData));
            if (result.Status == StatusCode.Success)
            {
                Byte[] recvData = result.Data.ByteArray;
                if (recvData.Length > 2
                        && recvData[1] == (Byte)StatusCodeDevice.Success)
                {
                    return (int)StatusCodeDevice.Success;
                }
                else
                {
                    // A short reply or a failing status byte is reported as EMVDataBufferOverFlow
                    // rather than passing the device's own code through.
                    return (int)StatusCodeDevice.EMVDataBufferOverFlow;
                }
            }
            else if (result.Status == StatusCode.Timeout)
            {
                return (int)StatusCodeDevice.DeviceTimeout;
            }
            else
            {
                return (int)StatusCodeDevice.DeviceDisconnected;
            }
        }

        /// <summary>
        /// Sends one block in a fixed 65-byte frame: a 5-byte header holding the block ID and
        /// length, then up to 60 payload bytes, with unused bytes left zero.
        /// </summary>
        private Int32 sendOneBlockData(Int32 dataTypeID, Int32 packetId, Byte[] packageData, Int32 packetLength)
        {
            Byte[] oneBlockData = new Byte[]{
                                1,                   //Endpoint ID
                                0x10,                //Command ID
                                (Byte)dataTypeID,    //Data Type
                                (Byte)packetId,      //Block ID
                                (Byte)packetLength, //Block Length,
                            };
            Byte[] sendBuffer = new Byte[65];

            Array.Copy(oneBlockData, 0, sendBuffer, 0, oneBlockData.Length);
            // Block IDs must be 1 to 255 and lengths 1 to 60, so both fit their one-byte header
            // fields and the payload fits the frame.
            if (packageData == null || packetLength > 60 || packetLength <= 0 || packetId < 1 || packetId > 255)
            {
                return (Int32)StatusCodeDevice.ParameterOutOfRange;
            }
            Array.Copy(packageData, 0, sendBuffer, 5, packageData.Length);

            IResult result = dynaProDevice.getDeviceControl().sendSync(new BaseData(sendBuffer));
            if (result.Status == StatusCode.Success)
            {
                Byte[] recvData = result.Data.ByteArray;
                if (recvData.Length > 2
                        && recvData[1] == (Byte)StatusCodeDevice.Success)
                {
                    return (Int32)StatusCodeDevice.Success;
                }
                else
                {
                    // Unlike the start block, a failing reply here returns the device's own status
                    // byte.
                    return recvData[1];
                }
            }
            else if (result.Status == StatusCode.Timeout)
            {
                return (Int32)StatusCodeDevice.DeviceTimeout;
            }
            else
            {
                return (Int32)StatusCodeDevice.DeviceDisconnected;
            }

        }

        /// <summary>
        /// Sends data as a start block followed by 60-byte (0x3C) blocks, stopping at the first
        /// block that does not return Success; the result is the last status seen. Blocks are
        /// copied from data using dataLength, so dataLength must not exceed data.Length.
        /// </summary>
        public Int32 sendBigBlockDataSync(Int32 dataTypeID, Byte[] data, Int32 dataLength, Int32 deviceType)
        {
            Int32 result = (Int32)StatusCodeDevice.Unknown;
            if (data == null || dataLength == 0)
            {
                return (Int32)StatusCodeDevice.ParameterOutOfRange;
            }
            Int32 dataPointer = 0;
            result = sendStartBlockData(dataTypeID, dataLength, deviceType);
            if (result == (int)StatusCodeDevice.Success)
            {
                // Rounds up to whole blocks: 130 bytes gives (130+59)/60 = 3 blocks.
                Int64 blockCount = (dataLength + 59) / 60, blocksLeft = blockCount;
                Int32 blockID = 0x01;
                do
                {
                    // Block IDs run from 1 to 255 and then wrap back to 1, so transfers of more
                    // than 255 blocks reuse IDs.
                    if (blockID > 255)
                    {
                        blockID = 0x01;
                    }
                    // Every block but the last carries 60 bytes. The last carries the remainder,
                    // or a full 60 when dataLength is an exact multiple: 130 bytes are sent as 60,
                    // 60, 10 and 120 bytes as 60, 60.
                    Int32 blockSendDataLength = blocksLeft > 1 ? 0x3C : dataLength % 0x3C;
                    if (blockSendDataLength == 0)
                    {
                        blockSendDataLength = 0x3C;
                    }
                    Byte[] sendBuffer = new Byte[blockSendDataLength];
                    Array.Copy(data, dataPointer, sendBuffer, 0, sendBuffer.Length);

                    result = sendOneBlockData(dataTypeID, blockID++, sendBuffer, sendBuffer.Length);
                    dataPointer += 0x3C;
                } while (--blocksLeft > 0 && result == (Int32)StatusCodeDevice.Success);
            }
            return result;
        }


        /// <summary>
        /// Sends an EMV tag request (command A1), optionally preceded by input TLV data, and blocks
        /// for up to 10 seconds for a reply event. It returns a device status, DeviceTimeout,
        /// DeviceDisconnected or Unknown; tlvData is set only when a multi-block reply was
        /// reassembled.
        /// </summary>
        public Int32 requestEMVTagsSync(Int32 tagType, Int32 tagOperation, Byte[] inputTLVData, Int32 inputDataLength, Byte database, Byte transactionType, Byte[] reserved,
            out Byte[] tlvData)
        {
            Byte[] emvRequestData = new Byte[]{
                                1,                   //Endpoint ID
                                0xA1,                //Command ID
                                (Byte)tagType,     //EMV Transaction ID
                                (Byte)tagOperation,//Operation
                                database,          //Data Base
                                transactionType, //Transaction Type
                                0,                 //Reserved
                                0,                 //Reserved
                                0,                 //Reserved
                                0                  //Reserved
                                };
            Int32 result = (Int32)StatusCodeDevice.Success;
            tlvData = null;
            // Translates the caller's operation code 0 to 8 into the device's code: 0, 2 and 6
            // become 0; 4, 5 and 7 become 1; 1, 3 and 8 become 15. Codes 1 and 3 also drop any
            // input TLV, and other values pass through unchanged.
            if (tagOperation == 0)
            {
                tagOperation = 0;
            }
            else if (tagOperation == 1)
            {
                tagOperation = 15;
                inputDataLength = 0;
            }
            else if (tagOperation == 2)
            {
                tagOperation = 0;
            }
            else if (tagOperation == 3)
            {
                tagOperation = 15;
                inputDataLength = 0;
            }
            else if (tagOperation == 4)
            {
                tagOperation = 1;
            }
            else if (tagOperation == 5)
            {
                tagOperation = 1;
            }
            else if (tagOperation == 6)
            {
                tagOperation = 0;
            }
            else if (tagOperation == 7)
            {
                tagOperation = 1;
            }
            else if (tagOperation == 8)
            {
                tagOperation = 15;
            }

            Boolean willResponse = (tagOperation == 0
                || tagOperation == 15);
            // The request array was built with the untranslated code, so byte 3 is overwritten
            // here with the translated one.
            emvRequestData[3] = (Byte)tagOperation;
            try
            {
                // Up to four reserved bytes fill positions 6 to 9; an array shorter than four
                // makes the copy throw, which is swallowed and leaves those bytes zero.
                if (reserved != null)
                {
                    Array.Copy(reserved, 0, emvRequestData, 6, 4);
                }
            }
            catch
            {

            }

            // inputDataLength only decides whether an upload happens; the whole inputTLVData array
            // is sent as EMV tag data.
            if (inputTLVData != null && inputDataLength > 0)
            {
                result = sendBigBlockDataSync((int)DeviceMessageType.EMVTagDataType, inputTLVData, inputTLVData.Length, (int)DeviceType.Task);
            }
            if (result == (Int32)StatusCodeDevice.Success)
            {
                var delayed = new TaskCompletionSource<Byte[]>();
                // The callback is installed and the instance subscribed before the request is
                // sent, so an event arriving during sendSync is not missed. An event whose first
                // byte is 42 completes the wait directly. One whose first byte is 41 goes to
                // _defProcessBigBlockData and completes the wait only when that call returns
                // Success.
                this.eventCallback = (e, d) =>
                {

                    if (e == EventType.Data)
                    {
                        Byte[] data = d.ByteArray;
                        if (data[0] == 42)
                        {
                            delayed.TrySetResult(data);
                        }
                        else if (data[0] == 41)
                        {
                            Byte[] rawData;
                            if (_defProcessBigBlockData(data, data.Length, out rawData) == (Int32)StatusCodeDevice.Success)
                            {
                                delayed.TrySetResult(rawData);
                            }
                        }
                    }
                };
                dynaProDevice.subscribeAll(this);
                try
                {
                    IResult iResult = dynaProDevice.getDeviceControl().sendSync(new BaseData(emvRequestData));
                    if (iResult.Status == StatusCode.Success)
                    {
                        Byte[] recvData = iResult.Data.ByteArray;
                        if (recvData.Length > 2
                                && recvData[1] == (Byte)StatusCodeDevice.Success)
                        {
                            // Waits at most 10000 ms; TrySetResult keeps only the first completion
                            // if more events arrive.
                            delayed.Task.Wait(10000);

                            if (delayed.Task.IsCompleted)
                            {
                                Byte[] resultData = delayed.Task.Result;
                                if (resultData[0] == 42)
                                {

                                    // A direct reply carries its status in byte 1, which becomes
                                    // the result, and tlvData stays null.
                                    return resultData[1];
                                }
                                else
                                {
                                    tlvData = resultData;
                                    return (int)StatusCodeDevice.Success;
                                }
                            }
                            else
                            {
                                return (int)StatusCodeDevice.DeviceTimeout;
                            }
                        }
                        else
                        {
                            result = recvData[1];
                        }
                    }
                    else
                    {
                        result = iResult.Status == StatusCode.Timeout ? (int)StatusCodeDevice.DeviceTimeout : (int)StatusCodeDevice.DeviceDisconnected;
                    }
                }
                catch (Exception)
                {
                    result = (int)StatusCodeDevice.Unknown;
                }
                finally
                {
                    // Runs on every path, including the returns above, so later device events no
                    // longer reach this instance's callback.
                    eventCallback = null;
                    dynaProDevice.unsubscribeAll(this);
                }
            }
            return result;
        }

        /// <summary>
        /// Collects reply blocks across successive events, keeping its state in the _bigBlock
        /// fields. Byte 2 is the block ID, byte 3 the block length, and the payload starts at byte
        /// 4. It returns the announced length for block 0, 0 for block 0x63 with the data in
        /// bigBlock, and the block ID otherwise.
        /// </summary>
        private Int32 _defProcessBigBlockData(byte[] dataBuffer, Int32 dataLength, out Byte[] bigBlock)
        {
            Int32 blockID = dataBuffer[2];
            Int32 result = -1;
            bigBlock = null;
            // Block 0 starts a new reply: it discards any earlier buffer and blocks and reads the
            // total length little-endian from bytes 4 and 5, so 2C 01 means 300.
            if (blockID == 0)
            {
                if (_bigBlockData != null)
                {
                    _bigBlockData = null;
                }
                _bigBlockDataBufferLength = 0;
                var dataLen = (dataBuffer[5] << 8) + dataBuffer[4];
                if (dataLen > 0)
                {
                    _bigBlockData = new byte[dataLen];
                    _bigBlockDataBufferLength = dataLen;
                }
                _bigBlockDataLength = 0;
                _bigBlockDataList.Clear();
                result = dataLen;
            }
            else if (blockID == 0x63)
            {
                // Block 0x63 hands back whatever _bigBlockData holds: the assembled bytes, or the
                // zero-filled buffer if assembly has not yet happened.
                bigBlock = _bigBlockData;
                result = 0;
            }
            if (blockID != 0x63)
            {
                Int32 packetLength = dataBuffer[3];
                if (_bigBlockDataList != null)
                {
                    if (blockID > 0)
                    {
                        // Copies at most packetLength bytes from offset 4; Take stops early if the
                        // event is shorter.
                        _bigBlockDataList[blockID] = dataBuffer.Skip(4).Take(packetLength).ToArray();
                    }
                    // Assembly waits until the stored lengths add up to the announced total and
                    // the IDs are exactly 1 to n, shown by the count equalling the highest key.
                    // For example, a total of 100 sent as block 1 of 60 bytes and block 2 of 40 is
                    // assembled after block 2.
                    if (_bigBlockDataList.Sum((x) => x.Value.Length) == _bigBlockDataBufferLength)
                    {
                        if (_bigBlockDataList.Count == _bigBlockDataList.Max((x) => x.Key))
                        {
                            IEnumerable<Byte> combinedData = new List<Byte>();
                            // Blocks are joined in ID order, so the order in which they arrive
                            // does not matter.
                            var sortedValue = _bigBlockDataList.OrderBy((x) => x.Key).ToList();
                            foreach (var value in sortedValue)
                            {
                                combinedData = combinedData.Concat(value.Value);
                            }
                            _bigBlockData = combinedData.ToArray();
                            _bigBlockDataList.Clear();
                        }
                    }
                }

                if (blockID != 0)
                {
                    result = blockID;
                }
            }
            return result;
        }
        /// <summary>
        /// Receives device events while the instance is subscribed and forwards them only when
        /// eventCallback is set, that is, during requestEMVTagsSync.
        /// </summary>
        public void OnEvent(MTUSDKNET.EventType eventType, IData data)
        {
            if (eventCallback != null)
            {
                eventCallback(eventType, data);
            }
        }
        /// <summary>
        /// Turns a device status byte into a message; codes not listed return "Unknown".
        /// </summary>
        public static string GetOpStatusString(Byte opStatus)
        {
            switch (opStatus)
            {
                case 0x00:
                    return "Success";
                case 0x01:
                    return "Cardholder cancel";
                case 0x02:
                    return "Timeout";
                case 0x03:
                    return "Host cancel";
                case 0x04:
                    return "Verify failed";
                case 5:
                    return "Keypad security";
                case 6:
                    return "Calibration done";
                case 7:
                    return "RID and index are duplicated";
                case 8:
                    return "Write with corrupted key";
                case 9:
                    return "EMV CA Public Key reached maximum capacity";
                case 10:
                    return "EMV CA Public Key read with invalid RID or Index";
                case 16:
                    return "Quick initial response";
                case 21:
                    return "RID is not exist";
                case 0x80:
                    return "Device error";
                case 0x81:
                    return "Device is not idle";
                case 130:
                    return "Data error";
                case 0x83:
                    return "Data length error";
                case 132:
                    return "PAN exist";
                case 0x85:
                    return "Key is not exist";
                case 0x86:
                    return "Device busy";
                case 0x87:
                    return "Device locked";
                case 0x88:
                    return "Authentication is required";
                case 0x89:
                    return "Authentication failed";
                case 0x8a:
                    return "Device is not available";
                case 0x8b:
                    return "Amout is needed";
                case 140:
                    return "Battery Low";
                case 0x8d:
                    return "Resetting";
                case 0x8e:
                    return "Updating firmware is not allowed";
                case 0x8f:
                    return "Value is too large";
                case 0x90:
                    return "Certificate is not exist";
                case 0x91:
                    return "Certificate is expired";
                case 0x92:
                    return "Certificate is invalid";
                case 0x93:
                    return "Certificate is revoked";
                case 0x94:
                    return "Certificate list is not exist";
                case 0x95:
                    return "Certificate is exist";
                case 150:
                    return "KSN or Key is duplicated";
                case 0x9a:
                    return "Admin required but cancelled";
            }
            return "Unknown";
        }

    }
}
