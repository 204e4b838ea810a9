// Stand-in for the card-reader SDK (MTUSDKNET): its types, enums and builders, written only from the project's callers,
// not the maker's code. The device is simulated in MTUSDKNET.Device.cs from the file that Simulation.cs reads.
// Encryption is not simulated: "encrypted" fields carry the clear bytes and every EncryptionType is 0.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DeviceSimulation;
using MagTek;

namespace MTUSDKNET
{
    public enum EventType
    {
        ConnectionChange, ConnectionState, CONNECTION_STATE, CMD_RESPONSE, MTUSDK_EVENT_RAW_DATA, DEVICE_RESPONSE, Data,
        NotificationReceived, OperationStatus, MTUSDK_EVENT_FEATURE_STATUS, MTUSDK_EVENT_OPERATION_STATUS, FEATURE_STATUS,
        OPERATION_STATUS, FEATURE_STATUS_UPDATED, OPERATION_STATUS_UPDATED, MTUSDK_EVENT_TRANSACTION, TransactionStatus,
        TransactionDataARQC, TransactionDataBatch, TRANSACTION_STATUS, MANUAL_ENTRY_ARQC, MANUAL_ENTRY_CARD_DATA,
        MTUSDK_EVENT_PAN_DATA_RCV, MTUSDK_EVENT_PIN_DATA_RCV, MSR_CARD_DATA, PIN_DATA, SIGNATURE_DATA, BARCODE_DATA
    }

    // Task must be 0 or 1: DynaPro.cs sends it as the device byte of a block transfer.
    public enum DeviceType
    {
        UNKNOWN, Task, MMS, MPPSCRA, PPSCRA, PP_SCRA, IDTECH, MTDEVICE_TYPE_TDYNAMO, MTDEVICE_TYPE_TDYNAMO_BLUETOOTH,
        MTUSDKDYNAFLEX, MTUSDKDYNAMAX, MTUSDKDYNAPAD, MTUSDKDYNAPRO
    }

    public enum ConnectionType
    {
        USB, BLUETOOTH, BLUETOOTH_EMV, BLUETOOTH_EMV_TRUST, TCP, TCP_TLS, TCP_TLS_TRUST, WEBSOCKET, SERIAL
    }

    // One state under the names the callers compare with: DeviceManager wants READY, the business logic Connected.
    public enum ConnectionState
    {
        Disconnected, Disconnect = Disconnected, DISCONNECT = Disconnected, Connected, READY = Connected
    }

    public enum FeatureStatus
    {
        Ok, Error, NoChange, Cancel, Timeout, SUCCESS, FAILURE, CANCEL, TIMEOUT, ERROR, TIME_OUT, REMOVED, APDU_ERR,
        NotConfigured, Unknown, UnknownWithMessage, Unsupported, Disabled, Success, Unrecognized
    }

    public enum DeviceFeature
    {
        None, SIGNATURE_CAPTURE
    }

    public enum OperationStatus
    {
        Start, End, Error, Success, ERROR, OP_ERROR
    }

    public enum TransactionStatus
    {
        Complete, QuickChipDeferred, Approved, Declined, Timeout, Cancelled, WaitForCardTimeout, CommunicationError, EMVError,
        ICCCancelled, SAFForwardRequest, SAFRejected, SAFComplete, OnlineRequest, OtherInterface, SensitiveDataFail,
        UseMagStripe, UseOtherMethod, Unrecognized, TRANS_CANCELED, TRANSACTION_ONGOING, AMOUNT_CONFIRMED, CANCEL_CONFIRMED,
        INVALID_OPERATION, DATA_CONFIRMED, APPROVED, DECLINED, TIME_OUT, AMOUNT_CANCELED, DATA_CANCELED, TRANS_FAILED,
        INVALID_CARD, PIN_TOO_SHORT
    }

    // SmartCardRequest tests the bits 1, 2 and 4; the short names are the same methods.
    public enum PaymentMethod
    {
        MagneticStripe = 1, ContactIntegratedCircuitCard = 2, ContactlessIntegratedCircuitCard = 4, Swiped = 8, ManualEntry = 16,
        MSR = MagneticStripe, Contact = ContactIntegratedCircuitCard, Contactless = ContactlessIntegratedCircuitCard
    }

    public enum BarCodeType
    {
        QRCODE
    }

    public enum BarCodeFormat
    {
        RAW
    }

    public enum StatusCode
    {
        Success, Timeout
    }

    // Success is the device's OK byte; the others are codes that DynaPro.GetOpStatusString names.
    public enum StatusCodeDevice
    {
        Success = 0, DeviceTimeout = 2, Unknown = 0x80, ParameterOutOfRange = 0x82, EMVDataBufferOverFlow = 0x83,
        DeviceDisconnected = 0x8A
    }

    public enum DeviceMessageType
    {
        EMVTagDataType = 1
    }

    public interface IData
    {
        string StringValue { get; }
        byte[] ByteArray { get; }
    }

    public interface IResult
    {
        StatusCode Status { get; }
        IData Data { get; }
    }

    public interface IEventSubscriber
    {
        void OnEvent(EventType eventType, IData data);
    }

    public interface IDevice
    {
        string Name { get; }
        void subscribeAll(IEventSubscriber subscriber);
        void unsubscribeAll(IEventSubscriber subscriber);
        IDeviceControl getDeviceControl();
        ConnectionState getConnectionState();
        ConnectionInfo getConnectionInfo();
        bool startTransaction(Transaction transaction);
        bool cancelTransaction();
        bool sendAuthorization(BaseData data);
        bool requestPIN(PINRequest request);
        bool requestPAN(PANRequest panRequest, PINRequest pinRequest);
        bool requestSignature(byte waitTime);
    }

    public interface IDeviceControl
    {
        bool open();
        bool close();
        bool send(BaseData data);
        IResult sendSync(BaseData data);
        bool endSession();
        bool displayMessage(byte messageId, byte waitTime);
        bool showBarCode(BarCodeRequest request, byte waitTime, BaseData prompt);
        bool startBarCodeReader(byte waitTime, byte encryption);
    }

    /// <summary>Bytes, or text: a hex string stands for its bytes, any other text for its UTF-8 bytes.</summary>
    public class BaseData : IData
    {
        public BaseData(byte[] data)
        {
            ByteArray = data ?? new byte[0];
            StringValue = ByteArray.ByteArrayToHexString();
        }

        public BaseData(string text)
        {
            StringValue = text ?? "";
            bool hex = StringValue.Length % 2 == 0 && StringValue.All(Uri.IsHexDigit);
            ByteArray = hex ? utils.HexStringToByteArray(StringValue) : Encoding.UTF8.GetBytes(StringValue);
        }

        public string StringValue { get; }
        public byte[] ByteArray { get; }
    }

    public class ConnectionInfo
    {
        private readonly DeviceType deviceType;
        private readonly ConnectionType connectionType;
        private readonly string address;

        internal ConnectionInfo(DeviceType deviceType, ConnectionType connectionType, string address)
        {
            this.deviceType = deviceType;
            this.connectionType = connectionType;
            this.address = address ?? "";
        }

        public DeviceType getDeviceType() { return deviceType; }
        public ConnectionType getConnectionType() { return connectionType; }
        public string getAddress() { return address; }
    }

    /// <summary>A TLS client certificate; the simulated connection needs none.</summary>
    public class CertificateInfo
    {
        public CertificateInfo(string format, byte[] data, string password)
        {
        }
    }

    public static class CoreAPI
    {
        private static readonly List<SimulatedDevice> devices = new List<SimulatedDevice>();

        /// <summary>The device of that type at that address (the same object for the same device).</summary>
        public static IDevice createDevice(DeviceType deviceType, ConnectionType connectionType, string address, string parameter1,
            string parameter2, string parameter3, CertificateInfo certificate)
        {
            lock (devices)
            {
                var device = devices.FirstOrDefault(d => d.Is(deviceType, connectionType, address ?? ""));
                if (device == null)
                {
                    devices.Add(device = new SimulatedDevice(new ConnectionInfo(deviceType, connectionType, address)));
                }
                return device;
            }
        }

        /// <summary>The attached devices of that type that the simulation file lists.</summary>
        public static List<IDevice> getDeviceList(DeviceType deviceType)
        {
            var list = new List<IDevice>();
            foreach (var d in Simulation.Devices().Where(d => d[0].Equals(deviceType.ToString(), StringComparison.OrdinalIgnoreCase)))
            {
                ConnectionType connection;
                if (Enum.TryParse(d[1], true, out connection))
                {
                    list.Add(createDevice(deviceType, connection, d[2], "", "", "", null));
                }
            }
            return list;
        }
    }

    public class Transaction
    {
        public Transaction(byte timeout, List<PaymentMethod> paymentMethods, string amount, string cashBack, bool quickChip,
            bool ableToProceedWithDebitneedIPEK, int option)
            : this(paymentMethods, amount, cashBack, quickChip, ableToProceedWithDebitneedIPEK)
        {
            Timeout = timeout;
        }

        public Transaction(List<PaymentMethod> paymentMethods, string amount, string cashBack, bool quickChip,
            bool ableToProceedWithDebitneedIPEK)
        {
            PaymentMethods = paymentMethods ?? new List<PaymentMethod>();
            Amount = N12(amount);
            CashBack = N12(cashBack);
            QuickChip = quickChip;
        }

        /// <summary>An amount as the caller wrote it, as the n12 BCD with two decimals that the ARQC carries; none is 0.</summary>
        private static string N12(string amount)
        {
            long cents = (long)Math.Round(string.IsNullOrEmpty(amount) ? 0 : decimal.Parse(amount) * 100);
            if (cents < 0 || cents > 999999999999)
            {
                throw new ArgumentOutOfRangeException(nameof(amount));
            }
            return cents.ToString("D12");
        }

        internal List<PaymentMethod> PaymentMethods { get; }
        internal string Amount { get; }
        internal string CashBack { get; }
        internal bool QuickChip { get; }
        public byte Timeout { get; set; }
        public byte TransactionType { get; set; }
        public byte ManualEntryType { get; set; }
        public byte ManualEntrySound { get; set; }
        public byte[] MerchantCustomData { get; set; }
        public byte[] CurrencyCode { get; set; }
        public byte[] CurrencyExponent { get; set; }
        public byte[] TransactionCategory { get; set; }
        public byte[] MerchantCategory { get; set; }
        public byte[] MerchantID { get; set; }
    }

    public class PINRequest
    {
        public PINRequest(byte waitTime, byte pinMode, byte minLength, byte maxLength, byte tones, byte format, string pan)
        {
            Mode = pinMode;
            Format = format;
            PAN = pan ?? "";
        }

        internal byte Mode { get; }
        internal byte Format { get; }
        internal string PAN { get; }
    }

    public class PANRequest
    {
        public byte Timeout { get; set; }
        public List<PaymentMethod> PaymentMethods { get; set; }
    }

    public class BarCodeRequest
    {
        public BarCodeRequest(BarCodeType type, BarCodeFormat format, byte[] data, byte[] blockColor, byte[] backgroundColor,
            byte position, byte brightness, byte weight, byte level)
        {
        }
    }

    public class PANData
    {
        public byte[] KSN { get; set; }
        public byte[] Data { get; set; }
        public byte EncryptionType { get; set; }
    }

    public class PINData
    {
        public byte[] KSN { get; set; }
        public byte[] PINBlock { get; set; }
        public byte Format { get; set; }
        public byte EncryptionType { get; set; }
    }

    public class BarCodeData
    {
        public byte[] KSN { get; set; }
        public byte[] Data { get; set; }
        public bool Encrypted { get; set; }
        public byte EncryptionType { get; set; }
    }

    // PAN, PIN and barcode events carry: flag byte (PIN format / barcode encrypted), KSN length, KSN, data.
    public static class PANDataBuilder
    {
        public static PANData GetPANData(DeviceType deviceType, byte[] data)
        {
            return new PANData { KSN = data.Skip(2).Take(data[1]).ToArray(), Data = data.Skip(2 + data[1]).ToArray() };
        }
    }

    public static class PINDataBuilder
    {
        public static PINData GetPINData(DeviceType deviceType, byte[] data)
        {
            return new PINData { Format = data[0], KSN = data.Skip(2).Take(data[1]).ToArray(), PINBlock = data.Skip(2 + data[1]).ToArray() };
        }
    }

    public static class BarCodeDataBuilder
    {
        public static BarCodeData GetBarCodeData(DeviceType deviceType, byte[] data)
        {
            return new BarCodeData { Encrypted = data[0] != 0, KSN = data.Skip(2).Take(data[1]).ToArray(), Data = data.Skip(2 + data[1]).ToArray() };
        }
    }

    // Status events carry the status name as text, after "FEATURE," for a feature status that names its feature.
    internal static class StatusText
    {
        internal static T Parse<T>(string text, T fallback, bool first = false) where T : struct
        {
            var parts = (text ?? "").Split(',');
            T value;
            return Enum.TryParse(first ? parts[0] : parts[parts.Length - 1], out value) ? value : fallback;
        }
    }

    public static class ConnectionStateBuilder
    {
        public static ConnectionState GetValue(string text) { return StatusText.Parse(text, ConnectionState.Connected); }
    }

    public static class FeatureStatusBuilder
    {
        public static DeviceFeature GetDeviceFeature(string text) { return StatusText.Parse(text, DeviceFeature.None, true); }
        public static FeatureStatus GetFeatureStatus(string text) { return StatusText.Parse(text, FeatureStatus.Unrecognized); }
    }

    public static class OperationStatusBuilder
    {
        public static OperationStatus GetStatusCode(string text) { return StatusText.Parse(text, OperationStatus.Start); }
    }

    public static class TransactionStatusBuilder
    {
        public static TransactionStatus GetStatusCode(string text) { return StatusText.Parse(text, TransactionStatus.Unrecognized); }
    }

    public class TLVObject
    {
        private readonly TLV tlv;

        internal TLVObject(TLV tlv) { this.tlv = tlv; }

        public string getTagHexString() { return tlv.Tag; }
        public byte[] getValueByteArray() { return utils.HexStringToByteArray(tlv.Value); }
    }

    public static class TLVParser
    {
        public static List<TLVObject> parseTLVHexString(string hex)
        {
            return TLV.parseTLVData(hex).Select(t => new TLVObject(t)).ToList();
        }
    }
}
