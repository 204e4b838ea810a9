/*
 * Wraps one MTPPSCRANET.MTPPSCRA device object and turns its event callbacks into blocking
 * request/response calls for a service layer. Most Request* methods refuse to start while
 * m_OperationStatus is BUSY. Otherwise they mark it BUSY, clear the shared result buffers, replace
 * a ManualReset wait handle, issue the device call and block on that handle. The ev* handlers
 * wired in the constructor fill the buffers and set the handle. Timeouts and failures reset the
 * flag to IDLE and surface as MTPPSCRAFaultException with string codes 101 to 106; the smart-card
 * paths also end the session and close the device.
 */
using CreditCardValidator;
using NSMTEMVTLVParser;
using MTPPSCRANET;
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;

namespace SOLRILIO.WEBAPI
{
    using static MTPPSCRACommon;

    /// <summary>
    /// Class that handles TelsaLio PPSCRA Device
    /// </summary>
    class MTPPSCRAHelper
    {
        /// <summary>
        /// MTPPSCRANET.MTPPSCRA interface
        /// </summary>
        private MTPPSCRANET.MTPPSCRA m_MTPPSCRA = new MTPPSCRANET.MTPPSCRA();
        /// <summary>
        /// Shared helper that every method here uses for debug logging and for hex-string and
        /// byte-array conversions through byteToHex, hexToByteArray and stringTo6Bytes. One
        /// instance is created with this object and kept for its lifetime.
        /// </summary>
        private MTPPSCRACommon m_MTPPSCRACommon = new MTPPSCRACommon();
        /// <summary>
        /// MTPPSCRA Device Response data
        /// </summary>
        public MTPPSCRACommon.MTPPSCRADeviceResponseData m_DeviceResponseData = new MTPPSCRADeviceResponseData();

        /// <summary>
        /// MTPPSCRA Card Response data
        /// </summary>
        public MTPPSCRACommon.MTPPSCRACardInfo m_CardData = new MTPPSCRACardInfo();
        /// <summary>
        /// MTPPSCRA Signature Response Data
        /// </summary>
        public MTPPSCRACommon.MTPPSCRASignatureInfo m_SignatureData = new MTPPSCRASignatureInfo();
        /// <summary>
        /// MTPPSCRA PIN Response Data
        /// </summary>
        public MTPPSCRACommon.MTPPSCRAPINInfo m_PINData = new MTPPSCRAPINInfo();
        /// <summary>
        /// MTPPSCRA EMV Tags Response Data
        /// </summary>
        public MTPPSCRACommon.MTPPSCRAEMVTagInfo m_EMVTagData = new MTPPSCRAEMVTagInfo();

        /// <summary>
        /// Completion signals, one per kind of device request, all in ManualReset mode. A request
        /// method replaces its handle with a fresh unset instance just before calling the device,
        /// then waits on it. The matching ev* handler sets whatever instance the field holds when
        /// the event arrives. A Set that happened before the replacement lands on the discarded
        /// instance and cannot release the new wait. ManualReset means a handle stays set once
        /// signalled, so a second WaitOne on the same instance returns at once.
        /// </summary>
        private EventWaitHandle m_HandleCardDataWaitComplete;
        private EventWaitHandle m_HandleSignatureWaitComplete;
        private EventWaitHandle m_HandlePINWaitComplete;
        private EventWaitHandle m_HandleSendCommandWaitComplete;
        private EventWaitHandle m_HandleSetEMVTagWaitComplete;
        private EventWaitHandle m_HandleSmartCardWaitComplete;
        /// <summary>
        /// Busy flag shared by the request methods: BUSY while a device request runs, IDLE
        /// otherwise. The smart-card, card, PIN, signature, command, tag and acquirer methods
        /// reject a new call with fault 102 while it is BUSY. Their normal and failure exits set it
        /// back to IDLE, and closeDevice and endSession also force it to IDLE.
        /// </summary>
        private OperationStatus m_OperationStatus;
        /// <summary>
        /// Identifier of the device this helper considers open. SetDeviceParameter sets it only
        /// after a successful open, and closeDevice and endSession set it to null. getDeviceID
        /// returns it when set and otherwise falls back to the device list; RequestOperationStatus
        /// reports it as it is.
        /// </summary>
        private String m_DeviceID;
        /// <summary>
        /// Local record of whether SetDeviceParameter opened the device; SetDeviceParameter tests
        /// it to choose between opening and switching devices. cleanUp and closeDevice clear it.
        /// Most other methods ignore it and ask m_MTPPSCRA.isDeviceOpened() for the live state
        /// instead.
        /// </summary>
        private bool m_Opened;
        /// <summary>
        /// Last request passed to RequestSmartCard, kept so that evEMVDataComplete can read its
        /// QwickChipMode flag. If this is null, or holds a request whose QwickChipMode is false,
        /// the ARQC event releases the smart-card wait. RequestSmartCard clears it to null only on
        /// its normal return; RequestSmartCardEx neither sets nor clears it.
        /// </summary>
        private RequestSmartCardRequest deviceEMVRequest;

        /// <summary>
        /// Start, field-separator and end characters for track 1 and track 2. getPAN uses the
        /// literals ';', '=' and '?', which equal _SS2, _FS2 and _ES2, rather than these names.
        /// </summary>
        private const char _SS1 = '%';
        private const char _FS1 = '^';
        private const char _ES1 = '?';
        private const char _SS2 = ';';
        private const char _FS2 = '=';
        private const char _ES2 = '?';

        /// <summary>
        /// Availability check that openDevice raises through isDeviceAvailable when a new
        /// connection is requested; a false return aborts the open with fault 104. With no handler
        /// attached the event field is null, so invoking it throws NullReferenceException, which
        /// openDevice's catch rethrows.
        /// </summary>
        public delegate bool DeviceAvailable(string DeviceID);

        public event DeviceAvailable isDeviceAvailable;

        /// <summary>
        /// Raised by evDeviceConnectionStateChange, only while reuseConnection is false. It carries
        /// isConnected true on Connected and false on Disconnected, together with currentDeviceID.
        /// It is invoked without a null check, so a subscriber has to be attached before connection
        /// events arrive whenever new connections are used.
        /// </summary>
        public event EventHandler<ConnectionInfo> deviceConnectionHasChanged;

        /// <summary>
        /// Event arguments for deviceConnectionHasChanged: the connection flag and the device
        /// identifier string as given to SetDeviceParameter or RequestEndEMVSession.
        /// </summary>
        public class ConnectionInfo : EventArgs
        {
            public ConnectionInfo(bool connected, string deviceAddress)
            {
                isConnected = connected;
                DeviceAddress = deviceAddress;
            }
            public string DeviceAddress { get; set; }

            public bool isConnected { get; set; }
        }

        /// <summary>
        /// Card read status values. Each error value is a distinct single bit (0x02, 0x04, 0x08,
        /// 0x10), so several can be combined in one byte; for example, 0x06 marks both a track 1
        /// and a track 2 error. getMTPPSCRACardStatusMessage only distinguishes zero from non-zero.
        /// </summary>
        public enum CardStatus : byte
        {
            OK = 0x00,
            Track1Error = 0x02,
            Track2Error = 0x04,
            Track3Error = 0x08,
            ICCError = 0x10
        }

        /// <summary>
        /// Device result codes. The values below 0x80 are named for user, host, timeout and
        /// verification outcomes, and those from 0x80 up are named as errors. Among these values, a
        /// test of the high bit (status &amp; 0x80) therefore separates the error group from the
        /// rest.
        /// </summary>
        public enum DeviceStatus : byte
        {
            OK = 0x00,
            UserCancel = 0x01,
            Timeout = 0x02,
            HostCancel = 0x03,
            VerifyFail = 0x04,
            KBSecurity = 0x05,
            SecurityError = 0x80,
            NotIdleError = 0x81,
            DataError = 0x82,
            LengthEror = 0x83,
            PANExistsError = 0x84
        }

        /// <summary>
        /// Device state masks. SysErr, NotAuth and Tamper are single bits, but PINKey (0x03) covers
        /// bits 0 and 1 and MSRKey (0x0C) covers bits 2 and 3. Those two must therefore be tested
        /// by masking, for example (state &amp; 0x0C), rather than by equality.
        /// </summary>
        public enum DeviceState : byte
        {
            SysErr = 0x80,
            NotAuth = 0x40,
            Tamper = 0x10,
            PINKey = 0x03,
            MSRKey = 0x0C
        }
        /// <summary>
        /// Seconds of slack added to a caller's wait time before a blocking request gives up. For a
        /// WaitTime of 30 the wait is (30 + 2) * 1000 = 32000 ms. RequestSmartCard multiplies this
        /// value by 500, and RequestSendAcquirerResponse leaves it out, so those two use different
        /// margins.
        /// </summary>
        private int THREAD_WAIT_TIME = 2;
        /// <summary>
        /// Device identifier recorded just before an open attempt by SetDeviceParameter and
        /// RequestEndEMVSession, and reported in ConnectionInfo when a connection event is
        /// forwarded. It keeps its value even when the open fails.
        /// </summary>
        private string currentDeviceID = string.Empty;
        /// <summary>
        /// Inverse of the createNewConnection flag from the last openDevice call. While it is true,
        /// connection state changes are handled locally but not forwarded through
        /// deviceConnectionHasChanged. A bool field starts false, so connection events are
        /// forwarded until openDevice is called with createNewConnection false.
        /// </summary>
        bool reuseConnection;
        /// <summary>
        /// Single result buffer for RequestSmartCard and RequestSendAcquirerResponse.
        /// evEMVDataComplete writes the ARQC fields, evEMVTransactionComplete writes the batch
        /// fields, and clearEMVData resets both. RequestSmartCard hands this same instance back in
        /// its response, so the caller's object changes when the next request clears or refills the
        /// buffer.
        /// </summary>
        private SmartCardTransactionOutput m_SmartCardTransactionOutput = new SmartCardTransactionOutput();
        /// <summary>
        /// Two-slot result buffer for RequestSmartCardEx: index 0 holds the ARQC and index 1 the
        /// batch data. RequestSmartCardEx returns this array reference itself, so the slots a
        /// caller receives are the same objects the next request clears and refills.
        /// </summary>
        private SmartCardTransactionExOutput[] m_SmartCardTransactionExOutput = new SmartCardTransactionExOutput[2];
        /// <summary>
        /// Constructor
        /// </summary>
        public MTPPSCRAHelper()
        {
            m_MTPPSCRACommon.debugMessage("MTPPSCRAHelper");
            // The two slots are created and given their DataType only here. clearEMVData resets
            // their other fields but not DataType, and the event handlers write back the same
            // values. Slot 0 therefore stays ARQC and slot 1 stays BATCH for the object's
            // lifetime.
            m_SmartCardTransactionExOutput[0] = new SmartCardTransactionExOutput();
            m_SmartCardTransactionExOutput[1] = new SmartCardTransactionExOutput();
            m_SmartCardTransactionExOutput[0].DataType = SmartCardDataType.ARQC;
            m_SmartCardTransactionExOutput[1].DataType = SmartCardDataType.BATCH;
            // All handles start unset. Request methods later replace them with new instances, but
            // they are never set back to null, so cleanUp, which works on whatever instances are
            // current, always finds a handle to test and set.
            m_HandleCardDataWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
            m_HandleSignatureWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
            m_HandlePINWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
            m_HandleSendCommandWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
            m_HandleSetEMVTagWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
            m_HandleSmartCardWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);

            // Every SDK callback is routed to an ev* method. Only the handlers for card data, ARQC
            // and batch data, EMV tags, PIN, signature, raw data and connection state change this
            // object's state; the rest only log.
            m_MTPPSCRA.onCardRequestComplete += evCardSwipeComplete;
            m_MTPPSCRA.onEMVDataComplete += evEMVDataComplete;
            m_MTPPSCRA.onEmvTransactionComplete += evEMVTransactionComplete;
            m_MTPPSCRA.onSignatureArrived += evSignatureCaptureComplete;
            m_MTPPSCRA.onPowerUpICC += evPowerUpICCComplete;
            m_MTPPSCRA.onAPDUArrived += evAPDUComplete;
            m_MTPPSCRA.onEMVTagsComplete += evEMVTagsComplete;
            m_MTPPSCRA.onGetCAPublicKey += evCAPublicKeyComplete;
            m_MTPPSCRA.onPinRequestComplete += evPINComplete;
            m_MTPPSCRA.onDeviceStateUpdated += evDeviceStateChange;
            m_MTPPSCRA.onDisplayRequestComplete += evDisplayComplete;
            m_MTPPSCRA.onDeviceConnectionStateChanged += evDeviceConnectionStateChange;
            m_MTPPSCRA.onClearTextUserDataEntry += evClearTextDataRequestComplete;
            m_MTPPSCRA.onKeyInput += evKeyComplete;
            m_MTPPSCRA.onProgressUpdated += evProgressUpdated;
            m_MTPPSCRA.onDataReady += evDataReady;
            m_MTPPSCRA.getDeviceList();
        }

        /// <summary>
        /// Reports m_openDeviceId, which openDevice records before it tries to open, together with
        /// the live open state from the SDK. The identifier can name a device whose open failed;
        /// only the bool tells whether a device is open now.
        /// </summary>
        public bool getOpenedDeviceID(out string deviceId)
        {
            deviceId = m_openDeviceId;
            return m_MTPPSCRA.isDeviceOpened();
        }

        public bool IsDeviceExist(string deviceid = "")
        {
            try
            {
                if (string.IsNullOrWhiteSpace(deviceid))
                {
                    if (m_MTPPSCRA.isDeviceOpened())
                        return true;
                    var deviceList = m_MTPPSCRA.getDeviceList();
                    if (!string.IsNullOrWhiteSpace(deviceList))
                    {
                        var devices = deviceList.Split(',');
                        return devices.Any(x => x.StartsWith("USB://", StringComparison.CurrentCultureIgnoreCase));
                    }
                    return false;
                }
                else
                {
                    if (deviceid.StartsWith("USB://", StringComparison.CurrentCultureIgnoreCase))
                        return true;
                    if (deviceid.StartsWith("IP://", StringComparison.CurrentCultureIgnoreCase))
                        return true;
                    if (deviceid.StartsWith("TLS12://", StringComparison.CurrentCultureIgnoreCase))
                        return true;
                    if (deviceid.StartsWith("TLS12TRUST://", StringComparison.CurrentCultureIgnoreCase))
                        return true;
                    if (deviceid.StartsWith("BLE://", StringComparison.CurrentCultureIgnoreCase))
                        return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// RequestOperationStatus web method of MTPPSCRAWCFService
        /// </summary>
        /// <returns>RequestOperationStatusResponse</returns>
        public RequestOperationStatusResponse RequestOperationStatus()
        {

            // Reads the busy flag and the device identifier without contacting the device, so it
            // answers even while another request is blocked waiting. The catch blocks turn any
            // exception into FaultException<MTPPSCRAException>, keeping the code of an
            // MTPPSCRAFaultException and using 101 otherwise.
            RequestOperationStatusResponse RequestOperationStatusResponse = new RequestOperationStatusResponse();
            try
            {
                RequestOperationStatusResponse.OperationStatus = m_OperationStatus;
                RequestOperationStatusResponse.DeviceID = m_DeviceID;
            }
            catch (MTPPSCRAFaultException ex)
            {
                MTPPSCRAException exs = new MTPPSCRAException();
                exs.AdditionalData = ex.AdditionalData;
                exs.TransactionUTCTimestamp = ex.TransactionUTCTimestamp;
                throw new FaultException<MTPPSCRAException>(exs, ex.Message, ex.Code);
            }
            catch (FaultException ex)
            {
                MTPPSCRAException exs = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(exs, ex.Message, new FaultCode(Convert.ToString(101)));
            }
            catch (Exception ex)
            {
                MTPPSCRAException exs = new MTPPSCRAException();
                throw new FaultException<MTPPSCRAException>(exs, ex.Message, new FaultCode(Convert.ToString(101)));
            }
            return RequestOperationStatusResponse;
        }

        /// <summary>
        /// Set device parameters to local settings and get the device status
        /// </summary>
        /// <param name="lpDeviceID">Device Identifier</param>
        public void SetDeviceParameter(string lpDeviceID, bool createNewConnection)
        {
            m_MTPPSCRACommon.debugMessage("MTPPSCRAHelper:setDeviceParameter");
            try
            {
                // m_Opened, not the SDK's live state, decides the branch. When it is false, the
                // requested device is opened. When it is true and the identifier differs, the
                // current device is closed with its session ended and the new one is opened. When
                // the identifier matches, nothing is done. The outer catch swallows every failure,
                // so callers learn the outcome only through isDeviceOpened or a later fault 104.
                if (!m_Opened)//check if not open
                {
                    m_MTPPSCRACommon.debugMessage("MTPPSCRAHelper:setDeviceParameter:Not Opened");
                    try
                    {
                        currentDeviceID = lpDeviceID;
                        openDevice(lpDeviceID, createNewConnection);
                        m_Opened = isDeviceOpened();
                        // m_DeviceID changes only after the SDK confirms the open. On failure,
                        // closeDevice(true) runs; it does nothing when no device is open, and
                        // m_Opened stays false so the next call tries to open again.
                        if (m_Opened)
                            m_DeviceID = lpDeviceID;
                        else
                            closeDevice(true);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from openDevice, including its fault 104 for an unavailable
                        // device, stop here after the close attempt and do not reach the caller.
                        m_Opened = false;
                        closeDevice(true);
                    }
                }
                else//if Opened and device id is different, close and open new device
                {
                    m_MTPPSCRACommon.debugMessage("MTPPSCRAHelper:setDeviceParameter:Opened");
                    // When the same identifier is requested again, the open device is kept as it
                    // is, even if its connection was lost, because only m_Opened is consulted.
                    if (m_DeviceID != lpDeviceID)
                    {
                        try
                        {
                            m_MTPPSCRACommon.debugMessage("MTPPSCRAHelper:setDeviceParameter:Trying to Open Different Device:DeviceID=" + lpDeviceID);
                            closeDevice(true);
                            openDevice(lpDeviceID, createNewConnection);
                            m_Opened = isDeviceOpened();
                            if (m_Opened)
                                m_DeviceID = lpDeviceID;
                            else
                                closeDevice(true);
                        }
                        catch (Exception ex)
                        {
                            m_Opened = false;
                            closeDevice(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Tears down after a disconnect, a timeout or an end-of-session request. It marks the
        /// device closed and closes it through closeDevice, which ends the session first when
        /// endSession is true and does nothing if the SDK reports no open device. It then sets
        /// every completion handle that is not yet set. Any request thread blocked in WaitOne is
        /// released at once and returns whatever the shared buffers hold at that moment, so a
        /// released wait does not prove that data arrived.
        /// </summary>
        private void cleanUp(bool endSession = true, int endSessionDisplayMessage = 0)
        {
            m_Opened = false;
            closeDevice(endSession, endSessionDisplayMessage);

            // WaitOne(0, true) tests the handle without blocking; on a ManualReset handle the test
            // does not reset it, so a handle already set by an event stays set.
            bool isSet = this.m_HandleCardDataWaitComplete.WaitOne(0, true);
            if (!isSet)
                this.m_HandleCardDataWaitComplete.Set();
            isSet = this.m_HandleSignatureWaitComplete.WaitOne(0, true);
            if (!isSet)
                this.m_HandleSignatureWaitComplete.Set();
            isSet = this.m_HandlePINWaitComplete.WaitOne(0, true);
            if (!isSet)
                this.m_HandlePINWaitComplete.Set();
            isSet = this.m_HandleSendCommandWaitComplete.WaitOne(0, true);
            if (!isSet)
                this.m_HandleSendCommandWaitComplete.Set();
            isSet = this.m_HandleSetEMVTagWaitComplete.WaitOne(0, true);
            if (!isSet)
                this.m_HandleSetEMVTagWaitComplete.Set();
            isSet = this.m_HandleSmartCardWaitComplete.WaitOne(0, true);
            if (!isSet)
                this.m_HandleSmartCardWaitComplete.Set();
        }

        /// <summary>
        /// Live state from the SDK, as opposed to m_Opened, which only SetDeviceParameter, cleanUp
        /// and closeDevice maintain.
        /// </summary>
        public bool isDeviceOpened()
        {
            return m_MTPPSCRA.isDeviceOpened();
        }




        /// <summary>
        /// Request Smart Card Data
        /// </summary>
        /// <param name="lpRequest">RequestSmartCardRequest</param>
        /// <returns>RequestSmartCardResponse</returns>
        public RequestSmartCardExResponse RequestSmartCardEx(RequestSmartCardRequest lpRequest)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:RequestSmartCardEx");
            RequestSmartCardExResponse response = new RequestSmartCardExResponse();
            // The busy test sits before the try, so a rejected call throws fault 102 without
            // reaching the catch blocks below. Those blocks would otherwise reset the running
            // request's status to IDLE and end its session.
            if (m_OperationStatus == OperationStatus.BUSY)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardEx");
                throw new MTPPSCRAFaultException(Convert.ToString(102), "Busy With Device[" + getDeviceID() + "]");
            }
            try
            {
                m_OperationStatus = OperationStatus.BUSY;
                clearAllData();

                if (m_MTPPSCRA.isDeviceOpened())
                {
                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx Device Opened");
                    // Because a fresh unset handle is created before requestSmartCard, only a Set
                    // made after this point can release the wait below. evEMVDataComplete and
                    // evEMVTransactionComplete make that Set, and so does cleanUp on a disconnect.
                    m_HandleSmartCardWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
                    byte[] amount = new byte[6];
                    byte[] cashback = new byte[6];
                    bool isValidData = false;

                    try
                    {
                        // Amounts are sent as digit strings without a decimal point.
                        // InvariantCulture fixes the separator as '.', so the Replace works under
                        // any locale: 12.5 formats as "12.50", which becomes "1250" before
                        // stringTo6Bytes packs it into the 6-byte buffer. A false return rejects
                        // the request with fault 105, and the same happens with fault 106 for
                        // cashback below.
                        string strAmount = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", lpRequest.Amount);
                        strAmount = strAmount.Replace(".", "");
                        isValidData = this.m_MTPPSCRACommon.stringTo6Bytes(0, strAmount, ref amount);
                        if (isValidData == false)
                        {
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardEx" + "Invalid Amount");
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(105), "Invalid Amount");
                        }

                        string strCashback = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", lpRequest.CashBack);
                        strCashback = strCashback.Replace(".", "");
                        isValidData = this.m_MTPPSCRACommon.stringTo6Bytes(0, strCashback, ref cashback);
                        if (isValidData == false)
                        {
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardEx" + "Invalid Cashback");
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(106), "Invalid Cashback");
                        }

                        byte[] reserved;
                        var qwickChipMode = lpRequest.QwickChipMode;
                        // Reserved bytes come from one of three sources. A non-empty hex string is
                        // decoded as given, and if its byte 15 equals 0x01, qwickChipMode is
                        // switched on. An empty string gives 29 zero bytes. Null gives 29 zero
                        // bytes, with byte 15 set to 0x01 when QwickChipMode was requested. The
                        // flag can only be turned on here, never off. A supplied string must
                        // decode to at least 16 bytes; otherwise the index throws, and the request
                        // ends as fault 101 after the session is ended and the device closed.
                        if (lpRequest.Reserved != null)
                        {
                            if (lpRequest.Reserved.Length > 0)
                                reserved = this.m_MTPPSCRACommon.hexToByteArray(lpRequest.Reserved);
                            else
                                reserved = new byte[29];
                            if (reserved[15] == 0x01)
                                qwickChipMode = true;
                        }
                        else
                        {
                            reserved = new byte[29];
                            if (qwickChipMode)
                                reserved[15] = 0x01;
                        }
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:CardType=" + lpRequest.CardType.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:QwickChipMode=" + qwickChipMode.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:ConfirmationTime=" + lpRequest.ConfirmationWaitTime.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:PINEntryWaitTime=" + lpRequest.PINEntryWaitTime.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:Tones=" + lpRequest.Tones.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:Options=" + lpRequest.Options.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:Amount=" + lpRequest.Amount.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:CashBack=" + lpRequest.CashBack.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:TransactionType=" + lpRequest.TransactionType.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:" + "+ requestSmartCard");
                        // The SDK call returns at once, and results arrive later through the ARQC
                        // and batch events. A non-zero status from getStatusCode means the device
                        // did not accept the request. The method then returns a one-slot
                        // TransactionOutput holding only that code, without throwing or waiting,
                        // and leaves the device open.
                        m_MTPPSCRA.requestSmartCard(lpRequest.CardType, lpRequest.ConfirmationWaitTime, lpRequest.PINEntryWaitTime, lpRequest.Tones, lpRequest.Options, amount,
                            lpRequest.TransactionType, cashback, reserved);

                        var statusCode = m_MTPPSCRA.getStatusCode();
                        if (statusCode != 0)
                        {
                            response.TransactionOutput = new SmartCardTransactionExOutput[1];
                            response.TransactionOutput[0] = new SmartCardTransactionExOutput()
                            {
                                OperationStatus = statusCode,
                            };
                            m_OperationStatus = OperationStatus.IDLE;
                            return response;
                        }


                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:" + "- requestSmartCard");
                        // Waits up to ConfirmationWaitTime plus THREAD_WAIT_TIME seconds; a
                        // ConfirmationWaitTime of 60 gives (60 + 2) * 1000 = 62000 ms. The wait
                        // ends on the batch event, on cleanUp, or on the ARQC event when the
                        // stored request is absent or not in qwick chip mode.
                        if (m_HandleSmartCardWaitComplete.WaitOne((lpRequest.ConfirmationWaitTime + THREAD_WAIT_TIME) * 1000))
                        {
                            this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:Wait for requestSmartCard complete");
                            // Parsing below writes into the shared slots in place. A slot whose
                            // RawData is still null is returned with only the fields its event
                            // handler set.
                            response.TransactionOutput = m_SmartCardTransactionExOutput;
                            if (response.TransactionOutput != null)
                            {
                                // Slot 0 is parsed only when the ARQC event delivered raw data.
                                // The Ex overload of ParseTLVResponse fills KSN, serial number,
                                // encryption type and the other fields on that same slot instance
                                // and returns it.
                                if (response.TransactionOutput[0].RawData != null)
                                {
                                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:" + " ARQC Received");
                                    response.TransactionOutput[0] = ParseTLVResponse(response.TransactionOutput[0], response.TransactionOutput[0].DataType, response.TransactionOutput[0].RawData);
                                }
                                // A batch that has already arrived is parsed now. If the first
                                // wait ended without batch data, for instance on the ARQC event,
                                // qwick chip mode starts a second wait for the batch; outside
                                // qwick chip mode, slot 1 is returned unparsed.
                                if (response.TransactionOutput[1].RawData != null)
                                {
                                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:" + " Batch Received");
                                    response.TransactionOutput[1] = ParseTLVResponse(response.TransactionOutput[1], response.TransactionOutput[1].DataType, response.TransactionOutput[1].RawData);
                                }
                                //Qwick chip mode: wait again for the batch data
                                else if(qwickChipMode)
                                {
                                    m_HandleSmartCardWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);

                                    // a batch that came before this handle has set the one before it: its data is here already
                                    if (response.TransactionOutput[1].RawData != null || m_HandleSmartCardWaitComplete.WaitOne((lpRequest.ConfirmationWaitTime + THREAD_WAIT_TIME) * 1000))
                                    {
                                        // Checked again because the second wait can also end
                                        // through cleanUp on a disconnect, which brings no batch
                                        // data; slot 1 then comes back with RawData null and
                                        // unparsed. The second wait uses the same timeout as the
                                        // first.
                                        if (response.TransactionOutput[1].RawData != null)
                                        {
                                            this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCardEx:" + " Batch Received");
                                            response.TransactionOutput[1] = ParseTLVResponse(response.TransactionOutput[1], response.TransactionOutput[1].DataType, response.TransactionOutput[1].RawData);
                                        }
                                    }
                                    else                                    
                                    {
                                        // Timeout on the batch wait: the session is ended and the
                                        // device closed directly through the SDK, and cleanUp runs
                                        // only when closeDevice returns 0. cleanUp's own
                                        // closeDevice then finds no open device and returns early,
                                        // but cleanUp still clears m_Opened and releases every
                                        // handle. The fault 103 thrown next passes through both
                                        // catch layers below, each of which ends the session and
                                        // closes the device again before rethrowing.
                                        m_OperationStatus = OperationStatus.IDLE;
                                        m_MTPPSCRA.endSession(lpRequest.EndSessionDisplayMessage);
                                        var ret = m_MTPPSCRA.closeDevice();
                                        if (ret == 0)
                                        {
                                            cleanUp();
                                        }
                                        this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardEx" + "Device Operation Timeout");
                                        throw new MTPPSCRAFaultException(Convert.ToString(103), "Device Operation Timeout");
                                    }
                                }
                            }
                        }
                        else
                        {
                            m_OperationStatus = OperationStatus.IDLE;
                            m_MTPPSCRA.endSession(lpRequest.EndSessionDisplayMessage);
                            var ret = m_MTPPSCRA.closeDevice();
                            if (ret == 0)
                            {
                                cleanUp();
                            }
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardEx" + "Device Operation Timeout");
                            throw new MTPPSCRAFaultException(Convert.ToString(103), "Device Operation Timeout");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches every failure of the steps above, including the faults 103, 105
                        // and 106 thrown inside this try. It ends the session, closes the device
                        // and rethrows, so the outer handlers can log, clear the buffers and end
                        // the session once more.
                        m_OperationStatus = OperationStatus.IDLE;
                        m_MTPPSCRA.endSession(lpRequest.EndSessionDisplayMessage);
                        var ret = m_MTPPSCRA.closeDevice();
                        if (ret == 0)
                        {

                            cleanUp();
                        }
                        this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardEx" + ":Excpetion:" + ex.Message);
                        throw ex;
                    }
                }
                else
                {
                    // No open attempt is made here. The device must already be open, for example
                    // through SetDeviceParameter, or the call fails with fault 104.
                    m_OperationStatus = OperationStatus.IDLE;
                    this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardEx" + "Device Open Failed");
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
            }
            catch (MTPPSCRAFaultException ex)
            {
                // Faults from the inner try and the 104 thrown above end here: the buffers are
                // cleared, the session is ended and the device closed once more, and the same
                // fault is rethrown.
                clearAllData();
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardEx");
                m_OperationStatus = OperationStatus.IDLE;
                m_MTPPSCRA.endSession(lpRequest.EndSessionDisplayMessage);
                var ret = m_MTPPSCRA.closeDevice();
                if (ret == 0)
                {
                    cleanUp();
                }
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other exception becomes fault 101 carrying its message. On this path the
                // close result is not checked and cleanUp does not run, so m_Opened and the
                // completion handles stay as they were.
                clearAllData();
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardEx");
                m_OperationStatus = OperationStatus.IDLE;
                m_MTPPSCRA.endSession(lpRequest.EndSessionDisplayMessage);
                m_MTPPSCRA.closeDevice();

                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            // On success the session is not ended and the device stays open; only the busy flag is
            // reset.
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardEx");
            m_OperationStatus = OperationStatus.IDLE;
            return response;
        }

        /// <summary>
        /// Request Smart Card Data
        /// </summary>
        /// <param name="lpRequest">RequestSmartCardRequest</param>
        /// <returns>RequestSmartCardResponse</returns>
        public RequestSmartCardResponse RequestSmartCard(RequestSmartCardRequest lpRequest)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:RequestSmartCard");
            RequestSmartCardResponse response = new RequestSmartCardResponse();
            // The request is stored before the busy check, so a call rejected as busy still
            // replaces the stored request that evEMVDataComplete consults. A null request leaves
            // the previous one in place.
            if (lpRequest != null)
            {
                deviceEMVRequest = lpRequest;
            }
            if (m_OperationStatus == OperationStatus.BUSY)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCard");
                throw new MTPPSCRAFaultException(Convert.ToString(102), "Busy With Device[" + getDeviceID() + "]");
            }
            try
            {
                m_OperationStatus = OperationStatus.BUSY;
                clearAllData();

                if (m_MTPPSCRA.isDeviceOpened())
                {
                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard Device Opened");
                    m_HandleSmartCardWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
                    byte[] amount = new byte[6];
                    byte[] cashback = new byte[6];
                    bool isValidData = false;

                    try
                    {
                        string strAmount = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", lpRequest.Amount);
                        strAmount = strAmount.Replace(".", "");
                        isValidData = this.m_MTPPSCRACommon.stringTo6Bytes(0, strAmount, ref amount);
                        if (isValidData == false)
                        {
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardInvalid Amount");
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(105), "Invalid Amount");
                        }

                        string strCashback = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", lpRequest.CashBack);
                        strCashback = strCashback.Replace(".", "");
                        isValidData = this.m_MTPPSCRACommon.stringTo6Bytes(0, strCashback, ref cashback);
                        if (isValidData == false)
                        {
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCardInvalid Cashback");
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(106), "Invalid Cashback");
                        }
                        // Same reserved-byte rules as in RequestSmartCardEx, but with a 43-byte
                        // buffer. When no hex string is given, a non-zero DefaultMessageDisplay is
                        // also written, cast to a byte, into byte 36.
                        byte[] reserved;
                        var qwickChipMode = lpRequest.QwickChipMode;
                        if (lpRequest.Reserved != null)
                        {
                            if (lpRequest.Reserved.Length > 0)
                                reserved = this.m_MTPPSCRACommon.hexToByteArray(lpRequest.Reserved);
                            else
                                reserved = new byte[43];
                            if (reserved[15] == 0x01)
                                qwickChipMode = true;
                        }
                        else
                        {
                            reserved = new byte[43];
                            if (qwickChipMode)
                                reserved[15] = 0x01;
                            if (lpRequest.DefaultMessageDisplay != 0)
                                reserved[36] = (byte)lpRequest.DefaultMessageDisplay;
                        }
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:CardType=" + lpRequest.CardType.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:QwickChipMode=" + qwickChipMode.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:ConfirmationTime=" + lpRequest.ConfirmationWaitTime.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:PINEntryWaitTime=" + lpRequest.PINEntryWaitTime.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:Tones=" + lpRequest.Tones.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:Options=" + lpRequest.Options.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:Amount=" + lpRequest.Amount.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:CashBack=" + lpRequest.CashBack.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:TransactionType=" + lpRequest.TransactionType.ToString());
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:+ requestSmartCard");
                        m_MTPPSCRA.requestSmartCard(lpRequest.CardType, lpRequest.ConfirmationWaitTime, lpRequest.PINEntryWaitTime, lpRequest.Tones, lpRequest.Options, amount,
                            lpRequest.TransactionType, cashback, reserved);

                        // A non-zero status means the device refused the request. The method then
                        // returns a response whose TransactionOutput holds only that status,
                        // without throwing, and leaves the device open.
                        var statusCode = m_MTPPSCRA.getStatusCode();
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:- requestSmartCard return code :" + statusCode.ToString());
                        if (statusCode != 0)
                        {
                            response.TransactionOutput = new SmartCardTransactionOutput()
                            {
                                OperationStatus = statusCode,
                            };
                            m_OperationStatus = OperationStatus.IDLE;
                            return response;
                        }

                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:" + "- requestSmartCard");
                        // Operator precedence makes the margin THREAD_WAIT_TIME * 500 = 1000
                        // seconds. For a ConfirmationWaitTime of 30, the wait is (30 + 1000) *
                        // 1000 = 1,030,000 ms, about 17 minutes. In qwick chip mode for the stored
                        // request, the ARQC event does not set the handle, so the wait normally
                        // ends on the batch event.
                        if (m_HandleSmartCardWaitComplete.WaitOne((lpRequest.ConfirmationWaitTime + THREAD_WAIT_TIME * 500) * 1000))
                        {
                            this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:Wait for requestSmartCard complete");
                            // The response shares the single m_SmartCardTransactionOutput
                            // instance. ARQC data is parsed first and batch data second, so fields
                            // both parses write, such as KSN, serial number and merchant data, end
                            // up with the batch values. The padded-byte count and the EMV SRED
                            // data from the batch go to the separate ForBatch fields instead.
                            response.TransactionOutput = m_SmartCardTransactionOutput;
                            if (response.TransactionOutput != null)
                            {
                                if (response.TransactionOutput.RawARQCData != null)
                                {
                                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:" + " ARQC Received");
                                    response = ParseTLVResponse(response, response.TransactionOutput.RawARQCData, false);
                                }
                                if (response.TransactionOutput.RawBatchData != null)
                                {
                                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSmartCard:" + " Batch Received");
                                    response = ParseTLVResponse(response, response.TransactionOutput.RawBatchData, true);
                                }
                            }
                        }
                        else
                        {
                            // Timeout: the session is ended here, and cleanUp(true) then closes
                            // the device. That ends the session a second time inside closeDevice,
                            // with display message 0, and releases every handle before fault 103
                            // is thrown.
                            m_OperationStatus = OperationStatus.IDLE;
                            m_MTPPSCRA.endSession(lpRequest.EndSessionDisplayMessage);
                            cleanUp(true);
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCard" + "Device Operation Timeout");
                            throw new MTPPSCRAFaultException(Convert.ToString(103), "Device Operation Timeout");
                        }
                    }
                    catch (Exception ex)
                    {
                        // This path closes through cleanUp without checking a close result, so
                        // m_Opened and the handles are reset on each failure exit, unlike in
                        // RequestSmartCardEx.
                        m_OperationStatus = OperationStatus.IDLE;
                        m_MTPPSCRA.endSession(lpRequest.EndSessionDisplayMessage);
                        cleanUp(true);
                        this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCard" + ":Excpetion:" + ex.Message);
                        throw ex;
                    }
                }
                else
                {
                    m_OperationStatus = OperationStatus.IDLE;
                    m_MTPPSCRA.endSession(lpRequest.EndSessionDisplayMessage);
                    cleanUp(true);
                    this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCard" + "Device Open Failed");
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
            }
            catch (MTPPSCRAFaultException ex)
            {
                clearAllData();
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCard");
                m_OperationStatus = OperationStatus.IDLE;
                m_MTPPSCRA.endSession(lpRequest.EndSessionDisplayMessage);
                cleanUp(true);
                throw ex;
            }
            catch (Exception ex)
            {
                clearAllData();
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCard");
                m_OperationStatus = OperationStatus.IDLE;
                m_MTPPSCRA.endSession(lpRequest.EndSessionDisplayMessage);
                cleanUp(true);
                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            // The stored request is cleared only on this normal return. After a failure it stays
            // until the next RequestSmartCard call replaces it, and evEMVDataComplete keeps
            // reading it until then.
            deviceEMVRequest = null;
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSmartCard");
            m_OperationStatus = OperationStatus.IDLE;
            return response;

        }

        /// <summary>
        /// Identifier from the most recent openDevice call. It is written before the open is
        /// attempted and never cleared, and getOpenedDeviceID reports it.
        /// </summary>
        private string m_openDeviceId = "";
        /// <summary>
        /// RequestManualCard web method of MTPPSCRAWCFService
        /// </summary>
        /// <param name="lpRequest">RequestManualCardRequest</param>
        /// <returns>RequestManualCardResponse</returns>
        public RequestManualCardResponse RequestManualCard(RequestManualCardRequest lpRequest)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:RequestManualCard");
            RequestManualCardResponse response = new RequestManualCardResponse();
            response.CardManualOutput = new MTPPSCRACommon.MTPPSCRACardInfo();
            if (m_OperationStatus == OperationStatus.BUSY)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestManualCard");
                throw new MTPPSCRAFaultException(Convert.ToString(102), "Busy With Device[" + getDeviceID() + "]");
            }
            try
            {
                m_OperationStatus = OperationStatus.BUSY;
                if (m_MTPPSCRA.isDeviceOpened())
                {
                    clearAllData();
                    // requestManualCardData fills StatusCode through ref during the call itself,
                    // and the later card event does not change it. The response's StatusCode
                    // therefore reflects the SDK call, while the other fields come from the event.
                    Int32 StatusCode = 0;
                    m_HandleCardDataWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
                    m_MTPPSCRA.requestManualCardData(lpRequest.WaitTime, lpRequest.Tones, lpRequest.Options, ref StatusCode);
                    // Only evCardSwipeComplete and cleanUp set this handle, so a completed manual
                    // entry arrives through the same handler and buffer as a swipe. The wait lasts
                    // WaitTime + 2 seconds.
                    if (m_HandleCardDataWaitComplete.WaitOne((lpRequest.WaitTime + THREAD_WAIT_TIME) * 1000))
                    {
                        // Each field is copied into the response's own object because
                        // clearAllData, called right after this block, resets m_CardData. Handing
                        // out the shared instance would return an emptied record.
                        response.CardManualOutput.StatusCode = StatusCode;
                        response.CardManualOutput.CardData = m_CardData.CardData;
                        response.CardManualOutput.CardOperationStatus = m_CardData.CardOperationStatus;
                        response.CardManualOutput.CardStatus = m_CardData.CardStatus;
                        response.CardManualOutput.CardType = m_CardData.CardType;
                        response.CardManualOutput.CBCMAC = m_CardData.CBCMAC;
                        response.CardManualOutput.DataType = m_CardData.DataType;
                        response.CardManualOutput.EncryptedMagnePrint = m_CardData.EncryptedMagnePrint;
                        response.CardManualOutput.EncryptedMagnePrintLength = m_CardData.EncryptedMagnePrintLength;
                        response.CardManualOutput.EncryptedMagnePrintStatus = m_CardData.EncryptedMagnePrintStatus;
                        response.CardManualOutput.EncryptedTrack1 = m_CardData.EncryptedTrack1;
                        response.CardManualOutput.EncryptedTrack1Length = m_CardData.EncryptedTrack1Length;
                        response.CardManualOutput.EncryptedTrack1Status = m_CardData.EncryptedTrack1Status;
                        response.CardManualOutput.EncryptedTrack2 = m_CardData.EncryptedTrack2;
                        response.CardManualOutput.EncryptedTrack2Length = m_CardData.EncryptedTrack2Length;
                        response.CardManualOutput.EncryptedTrack2Status = m_CardData.EncryptedTrack2Status;
                        response.CardManualOutput.EncryptedTrack3 = m_CardData.EncryptedTrack3;
                        response.CardManualOutput.EncryptedTrack3Length = m_CardData.EncryptedTrack3Length;
                        response.CardManualOutput.EncryptedTrack3Status = m_CardData.EncryptedTrack3Status;
                        response.CardManualOutput.KSN = m_CardData.KSN;
                        response.CardManualOutput.MagnePrintStatus = m_CardData.MagnePrintStatus;
                        response.CardManualOutput.MagStripeStatus = m_CardData.MagStripeStatus;
                        response.CardManualOutput.PANData = m_CardData.PANData;
                        response.CardManualOutput.PANDataLength = m_CardData.PANDataLength;
                        response.CardManualOutput.TelsaLioSerialNumber = m_CardData.TelsaLioSerialNumber;
                        response.CardManualOutput.Track1 = m_CardData.Track1;
                        response.CardManualOutput.Track1Length = m_CardData.Track1Length;
                        response.CardManualOutput.Track1Status = m_CardData.Track1Status;
                        response.CardManualOutput.Track2 = m_CardData.Track2;
                        response.CardManualOutput.Track2Length = m_CardData.Track2Length;
                        response.CardManualOutput.Track2Status = m_CardData.Track2Status;
                        response.CardManualOutput.Track3 = m_CardData.Track3;
                        response.CardManualOutput.Track3Length = m_CardData.Track3Length;
                        response.CardManualOutput.Track3Status = m_CardData.Track3Status;
                    }
                    else
                    {
                        // Timeouts on the card, PIN and signature paths only clear the buffers and
                        // reset the flag. Unlike the smart-card paths, they do not end the session
                        // or close the device.
                        clearAllData();
                        m_OperationStatus = OperationStatus.IDLE;
                        throw new MTPPSCRAFaultException(Convert.ToString(103), "Device Operation Timeout");
                    }
                }
                else
                {
                    clearAllData();
                    m_OperationStatus = OperationStatus.IDLE;
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
                clearAllData();
            }
            catch (MTPPSCRAFaultException ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestManualCard");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw ex;
            }
            catch (Exception ex)
            {
                clearAllData();
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestManualCard");
                m_OperationStatus = OperationStatus.IDLE;
                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            m_OperationStatus = OperationStatus.IDLE;
            return response;
        }

        /// <summary>
        /// RequestSendCommand web method of MTPPSCRAWCFService
        /// </summary>
        /// <param name="lpRequest"></param>
        /// <returns>RequestSendCommandResponse</returns>
        public RequestSendCommandResponse RequestSendCommand(RequestSendCommandRequest lpRequest)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:RequestSendCommand");
            RequestSendCommandResponse response = new RequestSendCommandResponse();

            if (m_OperationStatus == OperationStatus.BUSY)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSendCommand");
                throw new MTPPSCRAFaultException(Convert.ToString(102), "Busy With Device[" + getDeviceID() + "]");
            }
            try
            {
                m_OperationStatus = OperationStatus.BUSY;
                if (m_MTPPSCRA.isDeviceOpened())
                {
                    // Before any command is sent, the device status is read. Bit 4 of
                    // nICCMasterSessKeyStatus marks a seated card, and nDeviceState is rendered as
                    // two hex digits. A card present with a state other than "00" refuses the
                    // command with ResultStatus false and no exception. If the status read fails,
                    // CardPresent keeps its default of false and the command goes ahead.
                    if (m_MTPPSCRA.isDeviceOpened())
                    {
                        Int32 StatusCode = -1;
                        var ret = m_MTPPSCRA.requestDeviceStatus(ref StatusCode);
                        if (StatusCode == 0)
                        {
                            response.CardPresent = IsBitSet(ret.nICCMasterSessKeyStatus, 4);
                            response.DeviceState = ret.nDeviceState.ToString("X2");
                        }
                        if (response.CardPresent && response.DeviceState != "00")
                        {
                            response.ResultMessage = "EMV Session active with ICC Card seated.";
                            response.ResultStatus = false;
                            m_OperationStatus = OperationStatus.IDLE;
                            return response;
                        }
                        response.ResultStatus = true;
                    }
                    else
                    {
                        this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEndEMVSession");
                        throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                    }

                    // clearAllData resets WaitForReport to an empty string, so the SET branch must
                    // assign it after this call. In the other order, evDataReady's prefix filter
                    // would be empty, and StartsWith("") accepts any report.
                    clearAllData();
                    m_HandleCardDataWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
                    m_HandleSendCommandWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
                    if (lpRequest.RequestType == RequestType.SET)
                    {
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSendCommand:CommandType.SET");
                        m_DeviceResponseData.WaitForReport = lpRequest.WaitForReport;
                        // sendSpecialCommand answers synchronously with a status, while the report
                        // itself comes back through evDataReady. A non-zero status becomes fault
                        // 102 with "Device Operation Failed", the same code used for busy.
                        Int32 StatusCode = m_MTPPSCRA.sendSpecialCommand(lpRequest.Data);
                        if (StatusCode != 0)
                        {
                            clearAllData();
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSendCommand OperationStatus =" + StatusCode.ToString());
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(102), "Device Operation Failed");
                        }
                        // Waits WaitTime + 2 seconds for evDataReady to accept a report that
                        // passes its filter. Reports that fail the filter do not set the handle,
                        // so the wait runs on until it times out with fault 103.
                        if (m_HandleSendCommandWaitComplete.WaitOne((lpRequest.WaitTime + THREAD_WAIT_TIME) * 1000))
                            response.Data = m_DeviceResponseData.Data;
                        else
                        {
                            clearAllData();
                            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:RequestSendCommand:Timeout");
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(103), "Device Operation Timeout");
                        }
                    }
                    else if (lpRequest.RequestType == RequestType.GET)
                    {
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSendCommand:CommandType.GET");
                        // GET commands are synchronous: getSpecialCommand returns the reply
                        // directly, and no handle is waited on. A null reply is not an error; the
                        // response simply carries no Data.
                        byte[] commandResponse = m_MTPPSCRA.getSpecialCommand(lpRequest.Data);
                        if (commandResponse != null)
                            response.Data = this.m_MTPPSCRACommon.byteToHex(commandResponse);
                        else
                            clearAllData();
                    }
                    else
                    {
                        this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSendCommand:Invalid Command Type");
                        clearAllData();
                        m_OperationStatus = OperationStatus.IDLE;
                        throw new MTPPSCRAFaultException(Convert.ToString(102), "Invalid Request Type");
                    }
                }
                else
                {
                    // The status is not reset here because the catch below resets it for every
                    // fault thrown inside the try.
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
            }
            catch (MTPPSCRAFaultException ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSendCommand");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw ex;
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSendCommand");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSendCommand");
            m_OperationStatus = OperationStatus.IDLE;
            return response;
        }

        /// <summary>
        /// RequestCardSwipe web method of MTPPSCRAWCFService
        /// </summary>
        /// <param name="lpRequest">RequestCardSwipeRequest</param>
        /// <returns>RequestCardSwipeResponse</returns>
        public RequestCardSwipeResponse RequestCardSwipe(RequestCardSwipeRequest lpRequest)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:RequestCardSwipe");
            RequestCardSwipeResponse response = new RequestCardSwipeResponse();
            response.CardSwipeOutput = new MTPPSCRACommon.MTPPSCRACardInfo();
            if (m_OperationStatus == OperationStatus.BUSY)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestCardSwipe");
                throw new MTPPSCRAFaultException(Convert.ToString(102), "Busy With Device[" + getDeviceID() + "]");
            }
            try
            {
                m_OperationStatus = OperationStatus.BUSY;
                if (m_MTPPSCRA.isDeviceOpened())
                {
                    clearAllData();
                    m_HandleCardDataWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
                    // requestCard passes the display message, tones and field separator straight
                    // to the SDK, and completion comes through evCardSwipeComplete. The rest
                    // mirrors RequestManualCard: a field-by-field copy before clearAllData wipes
                    // m_CardData, and fault 103 on timeout without closing the device.
                    m_MTPPSCRA.requestCard(lpRequest.WaitTime, lpRequest.DisplayMessage, lpRequest.Tones, lpRequest.FieldSeparator);
                    if (m_HandleCardDataWaitComplete.WaitOne((lpRequest.WaitTime + THREAD_WAIT_TIME) * 1000))
                    {
                        response.CardSwipeOutput.CardData = m_CardData.CardData;
                        response.CardSwipeOutput.CardOperationStatus = m_CardData.CardOperationStatus;
                        response.CardSwipeOutput.CardStatus = m_CardData.CardStatus;
                        response.CardSwipeOutput.CardType = m_CardData.CardType;
                        response.CardSwipeOutput.CBCMAC = m_CardData.CBCMAC;
                        response.CardSwipeOutput.DataType = m_CardData.DataType;
                        response.CardSwipeOutput.EncryptedMagnePrint = m_CardData.EncryptedMagnePrint;
                        response.CardSwipeOutput.EncryptedMagnePrintLength = m_CardData.EncryptedMagnePrintLength;
                        response.CardSwipeOutput.EncryptedMagnePrintStatus = m_CardData.EncryptedMagnePrintStatus;
                        response.CardSwipeOutput.EncryptedTrack1 = m_CardData.EncryptedTrack1;
                        response.CardSwipeOutput.EncryptedTrack1Length = m_CardData.EncryptedTrack1Length;
                        response.CardSwipeOutput.EncryptedTrack1Status = m_CardData.EncryptedTrack1Status;
                        response.CardSwipeOutput.EncryptedTrack2 = m_CardData.EncryptedTrack2;
                        response.CardSwipeOutput.EncryptedTrack2Length = m_CardData.EncryptedTrack2Length;
                        response.CardSwipeOutput.EncryptedTrack2Status = m_CardData.EncryptedTrack2Status;
                        response.CardSwipeOutput.EncryptedTrack3 = m_CardData.EncryptedTrack3;
                        response.CardSwipeOutput.EncryptedTrack3Length = m_CardData.EncryptedTrack3Length;
                        response.CardSwipeOutput.EncryptedTrack3Status = m_CardData.EncryptedTrack3Status;
                        response.CardSwipeOutput.KSN = m_CardData.KSN;
                        response.CardSwipeOutput.MagnePrintStatus = m_CardData.MagnePrintStatus;
                        response.CardSwipeOutput.MagStripeStatus = m_CardData.MagStripeStatus;
                        response.CardSwipeOutput.PANData = m_CardData.PANData;
                        response.CardSwipeOutput.PANDataLength = m_CardData.PANDataLength;
                        response.CardSwipeOutput.TelsaLioSerialNumber = m_CardData.TelsaLioSerialNumber;
                        response.CardSwipeOutput.Track1 = m_CardData.Track1;
                        response.CardSwipeOutput.Track1Length = m_CardData.Track1Length;
                        response.CardSwipeOutput.Track1Status = m_CardData.Track1Status;
                        response.CardSwipeOutput.Track2 = m_CardData.Track2;
                        response.CardSwipeOutput.Track2Length = m_CardData.Track2Length;
                        response.CardSwipeOutput.Track2Status = m_CardData.Track2Status;
                        response.CardSwipeOutput.Track3 = m_CardData.Track3;
                        response.CardSwipeOutput.Track3Length = m_CardData.Track3Length;
                        response.CardSwipeOutput.Track3Status = m_CardData.Track3Status;
                    }
                    else
                    {
                        clearAllData();
                        m_OperationStatus = OperationStatus.IDLE;
                        throw new MTPPSCRAFaultException(Convert.ToString(103), "Device Operation Timeout");
                    }
                }
                else
                {
                    clearAllData();
                    m_OperationStatus = OperationStatus.IDLE;
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
                clearAllData();
            }
            catch (MTPPSCRAFaultException ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestCardSwipe");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw ex;
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestCardSwipe");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestCardSwipe");
            m_OperationStatus = OperationStatus.IDLE;
            return response;
        }

        /// <summary>
        /// RequestPIN web method of MTPPSCRAWCFService
        /// </summary>
        /// <param name="lpRequest">RequestPINRequest</param>
        /// <returns>RequestPINResponse</returns>
        public RequestPINResponse RequestPIN(RequestPINRequest lpRequest)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:RequestPIN");
            RequestPINResponse response = new RequestPINResponse();
            response.PINOutput = new MTPPSCRACommon.MTPPSCRAPINInfo();
            if (m_OperationStatus == OperationStatus.BUSY)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestPIN");
                throw new MTPPSCRAFaultException(Convert.ToString(102), "Busy With Device[" + getDeviceID() + "]");
            }
            try
            {
                m_OperationStatus = OperationStatus.BUSY;
                if (m_MTPPSCRA.isDeviceOpened())
                {
                    clearAllData();
                    m_HandlePINWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
                    // The PIN parameters go to the SDK unchanged, and evPINComplete stores the PIN
                    // string and sets the handle. Only PINData is copied into the response.
                    // Because it is a string reference, it keeps its value after clearPINData
                    // assigns "" to the buffer field.
                    m_MTPPSCRA.requestPIN(lpRequest.WaitTime, lpRequest.PINMode, lpRequest.MinPINLength, lpRequest.MaxPINLength, lpRequest.Tones, lpRequest.Options, lpRequest.FieldSeparator);
                    if (m_HandlePINWaitComplete.WaitOne((lpRequest.WaitTime + THREAD_WAIT_TIME) * 1000))
                        response.PINOutput.PINData = m_PINData.PINData;
                    else
                    {
                        clearAllData();
                        m_OperationStatus = OperationStatus.IDLE;
                        throw new MTPPSCRAFaultException(Convert.ToString(103), "Device Operation Timeout");
                    }
                }
                else
                {
                    clearAllData();
                    m_OperationStatus = OperationStatus.IDLE;
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
                clearAllData();
            }
            catch (MTPPSCRAFaultException ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestPIN");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw ex;
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestPIN");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestPIN");
            m_OperationStatus = OperationStatus.IDLE;
            return response;
        }

        /// <summary>
        /// RequestSignature web method of MTPPSCRAWCFService
        /// </summary>
        /// <param name="lpRequest">RequestSignatureRequest</param>
        /// <returns>RequestSignatureResponse</returns>
        public RequestSignatureResponse RequestSignature(RequestSignatureRequest lpRequest)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:RequestSignature");
            RequestSignatureResponse response = new RequestSignatureResponse();
            response.SignatureOutput = new MTPPSCRACommon.MTPPSCRASignatureInfo();
            if (m_OperationStatus == OperationStatus.BUSY)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSignature");
                throw new MTPPSCRAFaultException(Convert.ToString(102), "Busy With Device[" + getDeviceID() + "]");
            }
            try
            {
                m_OperationStatus = OperationStatus.BUSY;
                if (m_MTPPSCRA.isDeviceOpened())
                {
                    clearAllData();
                    m_HandleSignatureWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
                    m_MTPPSCRA.requestSignature(lpRequest.WaitTime, lpRequest.Tones, lpRequest.Options);
                    if (m_HandleSignatureWaitComplete.WaitOne((lpRequest.WaitTime + THREAD_WAIT_TIME) * 1000))
                    {
                        response.SignatureOutput.SignatureOperationStatus = m_SignatureData.SignatureOperationStatus;
                        // SignatureData is a byte array, and only its reference is copied.
                        // clearSignatureData afterwards assigns null to the buffer field without
                        // changing the array, so the response keeps the captured bytes.
                        response.SignatureOutput.SignatureData = m_SignatureData.SignatureData;
                    }
                    else
                    {
                        clearAllData();
                        m_OperationStatus = OperationStatus.IDLE;
                        throw new MTPPSCRAFaultException(Convert.ToString(103), "Device Operation Timeout");
                    }
                }
                else
                {
                    clearAllData();
                    m_OperationStatus = OperationStatus.IDLE;
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
                clearAllData();
            }
            catch (MTPPSCRAFaultException ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSignature");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw ex;
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSignature");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSignature");
            m_OperationStatus = OperationStatus.IDLE;
            return response;
        }

        /// <summary>
        /// Request EMV Tags web method of MTPPSCRAWCFService
        /// </summary>
        /// <param name="lpSmartCardTransactionExOutput">SmartCardTransactionExOutput</param>
        /// <param name="DataType">SmartCardDataType</param>
        /// <param name="lpData">byte[]</param>
        /// <returns>SmartCardTransactionExOutput</returns>
        public SmartCardTransactionExOutput ParseTLVResponse(SmartCardTransactionExOutput lpSmartCardTransactionExOutput, SmartCardDataType DataType, byte[] lpData)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:ParseTLVResponse");
            // Fills the given slot in place and returns the same instance. All fields are
            // extracted only when the data contains EMV SRED bytes; otherwise the slot comes back
            // unchanged. Each getter may return null, and a null leaves that field as it was.
            SmartCardTransactionExOutput SmartCardTransactionExOutput = lpSmartCardTransactionExOutput;
            MTEMVTLVParser EMVTLVParser = new MTEMVTLVParser(lpData, true);
            byte[] rspDataBytes = null;

            byte[] KSN = null;

            byte[] EMVSREDBytes = EMVTLVParser.getEMVSREDBytes();
            if (EMVSREDBytes != null)
            {
                KSN = EMVTLVParser.getKSN();
                if (KSN != null)
                {
                    SmartCardTransactionExOutput.KSN = this.m_MTPPSCRACommon.byteToHex(KSN);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:KSN=" + SmartCardTransactionExOutput.KSN);
                }
                rspDataBytes = EMVTLVParser.getDeviceSerial();
                if (rspDataBytes != null)
                {
                    SmartCardTransactionExOutput.DeviceSerialNumber = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:DSN=" + SmartCardTransactionExOutput.DeviceSerialNumber);
                }
                rspDataBytes = EMVTLVParser.getTransactionDataEncryptionType();
                if (rspDataBytes != null)
                {
                    SmartCardTransactionExOutput.EncryptionType = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:EncryptionType=" + SmartCardTransactionExOutput.EncryptionType);
                }
                rspDataBytes = EMVTLVParser.getNumberOfPaddedBytes();
                if (rspDataBytes != null)
                {
                    // Only the first byte of the padded-byte value is kept, so the parser's array
                    // must hold at least one byte or the indexing throws.
                    SmartCardTransactionExOutput.NumberOfPaddedBytes = rspDataBytes[0];
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:NumberOfPaddedBytes=" + SmartCardTransactionExOutput.NumberOfPaddedBytes.ToString());
                }
                rspDataBytes = EMVTLVParser.getEMVSREDBytes();
                if (rspDataBytes != null)
                {
                    SmartCardTransactionExOutput.EMVSREDData = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:EMVSREDBytes=" + SmartCardTransactionExOutput.EMVSREDData);
                }
                rspDataBytes = EMVTLVParser.getMerchantData();
                if (rspDataBytes != null)
                {
                    SmartCardTransactionExOutput.MerchantData = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:MerchantData=" + SmartCardTransactionExOutput.MerchantData);
                }
                rspDataBytes = EMVTLVParser.getCardHolderName();
                if (rspDataBytes != null)
                {
                    // The card holder name is stored as hex, and only its length is logged,
                    // whereas the other fields are logged in full.
                    SmartCardTransactionExOutput.CardHolderName = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:CardHolderName length=" + rspDataBytes.Length);
                }
                rspDataBytes = EMVTLVParser.getCardType();
                if (rspDataBytes != null)
                {
                    SmartCardTransactionExOutput.CardType = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:CardType=" + SmartCardTransactionExOutput.CardType);
                }
                rspDataBytes = EMVTLVParser.getFallBackIndicator();
                if (rspDataBytes != null)
                {
                    SmartCardTransactionExOutput.FallbackIndicator = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:FallBackIndicator=" + SmartCardTransactionExOutput.FallbackIndicator);
                }
                rspDataBytes = EMVTLVParser.getServiceCode();
                if (rspDataBytes != null)
                {
                    SmartCardTransactionExOutput.ServiceCode = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:ServiceCode=" + SmartCardTransactionExOutput.ServiceCode);
                }
                rspDataBytes = EMVTLVParser.getMaskedICCTrack2();
                if (rspDataBytes != null)
                {
                    SmartCardTransactionExOutput.MaskedICCTrack2 = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:MaskedICCTrack2=" + SmartCardTransactionExOutput.MaskedICCTrack2);
                }
            }

            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:ParseTLVResponse");
            return SmartCardTransactionExOutput;
        }

        /// <summary>
        /// Request EMV Tags web method of MTPPSCRAWCFService
        /// </summary>
        /// <param name="lpSmartCardResponse"></param>
        /// <param name="lpData">byte[]</param>
        /// <returns>RequestSmartCardResponse</returns>
        public RequestSmartCardResponse ParseTLVResponse(RequestSmartCardResponse lpSmartCardResponse, byte[] lpData, bool isBatchData = false)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:ParseTLVResponse");

            // Same extraction as the slot overload, applied in place to the single
            // TransactionOutput of the response. isBatchData routes the padded-byte count and the
            // EMV SRED data into the ForBatch fields, so a batch parse does not overwrite the ARQC
            // values. Every other field is written by whichever parse runs last. This overload
            // also derives ApplicationIdentifier and CardBrand.
            RequestSmartCardResponse response = lpSmartCardResponse;
            MTEMVTLVParser EMVTLVParser = new MTEMVTLVParser(lpData, true);
            byte[] rspDataBytes = null;
            byte[] KSN = null;

            byte[] EMVSREDBytes = EMVTLVParser.getEMVSREDBytes();
            if (EMVSREDBytes != null)
            {
                KSN = EMVTLVParser.getKSN();
                if (KSN != null)
                {
                    response.TransactionOutput.KSN = this.m_MTPPSCRACommon.byteToHex(KSN);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:KSN=" + response.TransactionOutput.KSN);
                }
                rspDataBytes = EMVTLVParser.getDeviceSerial();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.DeviceSerialNumber = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:DSN=" + response.TransactionOutput.DeviceSerialNumber);
                }
                rspDataBytes = EMVTLVParser.getTransactionDataEncryptionType();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.EncryptionType = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:EncryptionType=" + response.TransactionOutput.EncryptionType);
                }
                rspDataBytes = EMVTLVParser.getNumberOfPaddedBytes();
                if (rspDataBytes != null)
                {
                    if (!isBatchData)
                    {
                        response.TransactionOutput.NumberOfPaddedBytes = rspDataBytes[0];
                        this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:NumberOfPaddedBytes=" + response.TransactionOutput.NumberOfPaddedBytes.ToString());
                    }
                    else
                    {
                        response.TransactionOutput.NumberOfPaddedBytesForBatch = rspDataBytes[0];
                    }
                }
                rspDataBytes = EMVTLVParser.getEMVSREDBytes();
                if (rspDataBytes != null)
                {
                    if (!isBatchData)
                        response.TransactionOutput.EMVSREDData = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    else
                        response.TransactionOutput.EMVSREDDataForBatch = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:EMVSREDBytes=" + response.TransactionOutput.EMVSREDData);
                }
                rspDataBytes = EMVTLVParser.getMerchantData();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.MerchantData = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:MerchantData=" + response.TransactionOutput.MerchantData);
                }
                rspDataBytes = EMVTLVParser.getCardHolderName();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.CardHolderName = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:CardHolderName length=" + rspDataBytes.Length);
                }
                rspDataBytes = EMVTLVParser.getCardType();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.CardType = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:CardType=" + response.TransactionOutput.CardType);
                }
                rspDataBytes = EMVTLVParser.getFallBackIndicator();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.FallbackIndicator = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:FallBackIndicator=" + response.TransactionOutput.FallbackIndicator);
                }
                rspDataBytes = EMVTLVParser.getServiceCode();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.ServiceCode = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:ServiceCode=" + response.TransactionOutput.ServiceCode);
                }
                rspDataBytes = EMVTLVParser.getMaskedICCTrack2();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.MaskedICCTrack2 = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:MaskedICCTrack2=" + response.TransactionOutput.MaskedICCTrack2);
                }

                // When tag 9F06 (the application identifier) is present, the brand comes from its
                // first 10 hex characters, that is, its first 5 bytes; a shorter identifier makes
                // Substring throw. When it is absent, the brand is taken from track data under tag
                // DFDF4D, or under DFDF33 when DFDF4D is absent, and parsed by getPAN.
                if (EMVTLVParser.getValueForTag("9F06") != null)
                {
                    response.TransactionOutput.ApplicationIdentifier = this.m_MTPPSCRACommon.byteToHex(EMVTLVParser.getValueForTag("9F06"));
                    response.TransactionOutput.CardBrand = getCardBrandByAID(this.m_MTPPSCRACommon.byteToHex(EMVTLVParser.getValueForTag("9F06")));
                }
                else
                {
                    var trackData = EMVTLVParser.getValueForTag("DFDF4D") != null ? EMVTLVParser.getValueForTag("DFDF4D") : EMVTLVParser.getValueForTag("DFDF33");

                    if(trackData != null)
                        response.TransactionOutput.CardBrand = getCardBrand(trackData);
                }
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:ParseTLVResponse");
            return response;
        }


        /// <summary>
        /// Get Card Brand from track data
        /// </summary>
        /// <param name="trackData"></param>
        /// <returns></returns>
        private string getCardBrand(byte[] trackData)
        {
            // Extracts the PAN from the track data and asks CreditCardDetector for its brand name.
            // Any parsing exception from getPAN propagates to the caller.
            var track2 = getPAN(trackData);

            CreditCardDetector cardDetector = new CreditCardDetector(track2.PAN);

            string cardBrand = cardDetector.BrandName;

            return cardBrand;
        }

        private string getCardBrandByAID (string AID)
        {
            // Only the first 10 characters of the hex identifier are passed, together with the
            // detector's two extra flags set to false and true. The brand name is returned as the
            // detector gives it.
            CreditCardDetector cardDetector = new CreditCardDetector(AID.Substring(0, 10), false, true);

            string cardBrand = cardDetector.BrandName;

            return cardBrand;
        }

        /// <summary>
        /// Parses track-2 style text delimited by ';' and '?' and split on '='. For
        /// ";1234567890=25121010?", the start index is 0 and the end index 20, so the track is the
        /// 19 characters between them. The split gives PAN "1234567890", expiration "2512", service
        /// code "101" and discretionary data "0", and SourceString keeps the whole string,
        /// including both sentinels. More than 40 characters between the sentinels are rejected,
        /// and text without '=' makes track2Data[1] throw.
        /// </summary>
        private TrackTwoModel getPAN(byte[] trackData)
        {
            string trackTwoData = Encoding.UTF8.GetString(trackData);


            // If ';' is missing, IndexOf gives -1, so the track starts at index 0 and runs up to
            // the last '?'. If '?' is missing as well, the length is -1 - (-1) - 1 = -1 and
            // Substring throws.
            string track = trackTwoData.Substring(trackTwoData.IndexOf(';') + 1, trackTwoData.LastIndexOf('?') - trackTwoData.IndexOf(';') - 1);
            if (track.Length > 40)
                throw new Exception("Track data exced maximum length");
            var track2Data = track.Split('=');

            return new TrackTwoModel()
            {
                PAN = track2Data[0],
                ExpirationDate = new string(track2Data[1].Take(4).ToArray()),
                ServiceCode = new string(track2Data[1].Skip(4).Take(3).ToArray()),
                DiscretionaryData = new string(track2Data[1].Skip(7).ToArray()),
                SourceString = trackTwoData.Substring(trackTwoData.IndexOf(';'), trackTwoData.LastIndexOf('?') - trackTwoData.IndexOf(';') + 1)
            };
        }

        /// <summary>
        /// Parsed fields of one track-2 string from getPAN. All values are kept as text, and only
        /// PAN is read within this class.
        /// </summary>
        public class TrackTwoModel
        {
            public string PAN { get; set; }
            public string ExpirationDate { get; set; }
            public string ServiceCode { get; set; }
            public string DiscretionaryData { get; set; }
            public string SourceString { get; set; }
        }

        /// <summary>
        /// Request End EMV Session
        /// </summary>
        /// <param name="request">RequestEndEMVSessionRequest</param>
        /// <returns>RequestEndEMVSessionResponse</returns>

        public RequestEndEMVSessionResponse RequestEndEMVSession(RequestEndEMVSessionRequest request)
        {
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEndEMVSession");
            RequestEndEMVSessionResponse MTPPSCRARequestEndEMVSessionResponse = new RequestEndEMVSessionResponse();
            try
            {
                // Any status other than IDLE means a request is still waiting on the device. The
                // call then returns ResultStatus false, without throwing and without touching the
                // device.
                if (m_OperationStatus != OperationStatus.IDLE)
                {
                    MTPPSCRARequestEndEMVSessionResponse.ResultMessage = "EMV Session active, waiting for card.";
                    MTPPSCRARequestEndEMVSessionResponse.ResultStatus = false;
                    return MTPPSCRARequestEndEMVSessionResponse;
                }
                Int32 StatusCode = -1;
                // The open goes straight to the SDK rather than through openDevice. There is no
                // availability check and no TLS client certificate, and m_openDeviceId and
                // reuseConnection keep their previous values.
                if (!m_MTPPSCRA.isDeviceOpened())
                {
                    currentDeviceID = request.DeviceID;
                    var open = m_MTPPSCRA.openDevice(request.DeviceID);
                    if (open != 0)
                    {
                        throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                    }
                }
                if (m_MTPPSCRA.isDeviceOpened())
                {

                    // A failed status read leaves CardPresent false, which the checks below treat
                    // as no card, so the session is then ended.
                    var ret = m_MTPPSCRA.requestDeviceStatus(ref StatusCode);
                    if (StatusCode == 0)
                    {
                        MTPPSCRARequestEndEMVSessionResponse.CardPresent = IsBitSet(ret.nICCMasterSessKeyStatus, 4);
                        MTPPSCRARequestEndEMVSessionResponse.DeviceState = ret.nDeviceState.ToString("X2");
                    }
                    // The else-if condition covers every case the first branch leaves: a card
                    // present with state "00", or no card at all. The session is therefore ended
                    // whenever the call does not refuse.
                    if (MTPPSCRARequestEndEMVSessionResponse.CardPresent && MTPPSCRARequestEndEMVSessionResponse.DeviceState != "00")
                    {
                        MTPPSCRARequestEndEMVSessionResponse.ResultMessage = "EMV Session active with ICC Card seated.";
                        MTPPSCRARequestEndEMVSessionResponse.ResultStatus = false;

                    }
                    else if ((MTPPSCRARequestEndEMVSessionResponse.CardPresent && MTPPSCRARequestEndEMVSessionResponse.DeviceState == "00")
                        || !MTPPSCRARequestEndEMVSessionResponse.CardPresent)
                    {//nothing in session
                        MTPPSCRARequestEndEMVSessionResponse.ResultMessage = "EMV Session ended, ready for next transaction.";
                        MTPPSCRARequestEndEMVSessionResponse.ResultStatus = true;
                        m_OperationStatus = OperationStatus.IDLE;
                        m_MTPPSCRA.endSession(request.EndSessionDisplayMessage);
                        // The status is read again after endSession, so the response reports the
                        // state that follows the session end rather than the one before it.
                        ret = m_MTPPSCRA.requestDeviceStatus(ref StatusCode);
                        if (StatusCode == 0)
                        {
                            MTPPSCRARequestEndEMVSessionResponse.CardPresent = IsBitSet(ret.nICCMasterSessKeyStatus, 4);
                            MTPPSCRARequestEndEMVSessionResponse.DeviceState = ret.nDeviceState.ToString("X2");
                        }
                    }

                    // cleanUp always runs on this path and closes the device. With ResultStatus
                    // true, the session is ended a second time inside closeDevice with the
                    // caller's display message, or with 0 if that message is negative. With false,
                    // the device is closed without ending the session.
                    cleanUp(MTPPSCRARequestEndEMVSessionResponse.ResultStatus, request.EndSessionDisplayMessage);
                }
                else
                {
                    this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEndEMVSession");
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
            }
            catch (MTPPSCRAFaultException ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEndEMVSession Exception With Message: " + ex.Message);
                throw ex;
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEndEMVSession Exception With Message: " + ex.Message);
                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            return MTPPSCRARequestEndEMVSessionResponse;
        }
        private bool IsBitSet(byte b, int pos)
        {
            // Tests one bit by mask: pos 4 gives mask 0x10, so 0x14 yields true and 0x0F false.
            return (b & (1 << pos)) != 0;
        }





        /// <summary>
        /// Request Device Status
        /// </summary>
        /// <param name="request">RequestDeviceStatusRequest</param>
        /// <returns>RequestDeviceStatusResponse</returns>
        public RequestDeviceStatusResponse RequestDeviceStatus(RequestDeviceStatusRequest request)
        {
            RequestDeviceStatusResponse MTPPSCRARequestDeviceStatusResponse = new RequestDeviceStatusResponse();
            try
            {
                Int32 StatusCode = -1;
                // Opens the device if needed, reads its status and then closes it, whether or not
                // it was open before the call; later requests that require an open device fail
                // with 104 until it is reopened. The busy flag is neither checked nor changed, so
                // this can run while another request waits.
                if (!m_MTPPSCRA.isDeviceOpened())
                {
                    var open = m_MTPPSCRA.openDevice(request.DeviceID);
                    if (open != 0)
                    {
                        throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                    }
                }
                if (m_MTPPSCRA.isDeviceOpened())
                {

                    var ret = m_MTPPSCRA.requestDeviceStatus(ref StatusCode);
                    if (StatusCode == 0)
                    {
                        MTPPSCRARequestDeviceStatusResponse.CardPresent = IsBitSet(ret.nICCMasterSessKeyStatus, 4);
                        MTPPSCRARequestDeviceStatusResponse.DeviceState = ret.nDeviceState.ToString("X2");
                    }

                    // cleanUp runs only when the SDK close returns 0; otherwise m_Opened and the
                    // completion handles stay as they were.
                    var iret = m_MTPPSCRA.closeDevice();
                    if (iret == 0)
                    {
                        cleanUp();
                    }

                }
                else
                {
                    this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:" + "SendAcquirerResponse");
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
            }
            catch (MTPPSCRAFaultException ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:" + "SendAcquirerResponse");
                throw ex;
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("-MTPPSCRAHelper: " + "SendAcquirerResponse");
                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            return MTPPSCRARequestDeviceStatusResponse;
        }

        /// <summary>
        /// Request Send Acquirer Response
        /// </summary>
        /// <param name="RequestSendAcquirerResponseRequest">RequestSendAcquirerResponseRequest</param>
        /// <returns>RequestSendAcquirerResponseResponse</returns>
        public RequestSendAcquirerResponseResponse RequestSendAcquirerResponse(RequestSendAcquirerResponseRequest RequestSendAcquirerResponseRequest)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:RequestSendAcquirerResponse");
            byte[] KSN = null;
            byte[] DeviceSerials = null;
            byte[] IssuerAuthenticationData = null;
            byte[] IssuerScriptTemplate1 = null;
            byte[] IssuerScriptTemplate2 = null;
            byte[] builtARPC;
            RequestSendAcquirerResponseResponse response = new RequestSendAcquirerResponseResponse();
            response.TransactionOutput = new SendAcquirerResponseTransactionOutput();
            try
            {
                if (m_OperationStatus == OperationStatus.BUSY)
                {
                    this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestSendAcquirerResponse");
                    throw new MTPPSCRAFaultException(Convert.ToString(102), "Busy With Device[" + getDeviceID() + "]");
                }
                else
                {
                    m_OperationStatus = OperationStatus.BUSY;

                }

                // As in RequestEndEMVSession, the open goes directly through the SDK when no
                // device is open, without the availability check or certificate loading of
                // openDevice.
                if (!m_MTPPSCRA.isDeviceOpened())
                {
                    var open = m_MTPPSCRA.openDevice(RequestSendAcquirerResponseRequest.DeviceID);
                    if (open != 0)
                    {
                        throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                    }
                }

                if (m_MTPPSCRA.isDeviceOpened())
                {
                    try
                    {

                        MTAcquireResponseCodeManager acquirerResponseCodeManager = new MTAcquireResponseCodeManager();
                        // KSN and device serial number are mandatory and must be non-empty hex; a
                        // missing one clears the EMV buffers and fails with fault 101. Issuer
                        // authentication data may be null, but an empty string for it is an error.
                        // Both script templates are optional.
                        if (RequestSendAcquirerResponseRequest.KSN != null)
                        {
                            if (RequestSendAcquirerResponseRequest.KSN.Length > 0)
                                KSN = this.m_MTPPSCRACommon.hexToByteArray(RequestSendAcquirerResponseRequest.KSN);
                            else
                            {
                                this.clearEMVData();
                                m_OperationStatus = OperationStatus.IDLE;
                                throw new MTPPSCRAFaultException(Convert.ToString(101), "Error Building ARPC Data:Missing KSN");
                            }
                        }
                        else
                        {
                            this.clearEMVData();
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(101), "Error Building ARPC Data:Missing KSN");
                        }
                        if (RequestSendAcquirerResponseRequest.DeviceSerialNumber != null)
                        {
                            if (RequestSendAcquirerResponseRequest.DeviceSerialNumber.Length > 0)
                                DeviceSerials = this.m_MTPPSCRACommon.hexToByteArray(RequestSendAcquirerResponseRequest.DeviceSerialNumber);
                            else
                            {
                                this.clearEMVData();
                                m_OperationStatus = OperationStatus.IDLE;
                                throw new MTPPSCRAFaultException(Convert.ToString(101), "Error Building ARPC Data:Missing Device Serial");
                            }
                        }
                        else
                        {
                            this.clearEMVData();
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(101), "Error Building ARPC Data:Missing Device Serial");
                        }
                        try
                        {
                            if (RequestSendAcquirerResponseRequest.IssuerAuthenticationData != null)
                            {
                                if (RequestSendAcquirerResponseRequest.IssuerAuthenticationData.Length > 0)
                                {
                                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSendAcquirerResponse:IssuerAuthenticationDataRaw:" + RequestSendAcquirerResponseRequest.IssuerAuthenticationData);
                                    IssuerAuthenticationData = this.m_MTPPSCRACommon.hexToByteArray(RequestSendAcquirerResponseRequest.IssuerAuthenticationData);
                                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSendAcquirerResponse:IssuerAuthenticationData:" + RequestSendAcquirerResponseRequest.IssuerAuthenticationData);
                                }
                                else
                                {
                                    this.clearEMVData();
                                    m_OperationStatus = OperationStatus.IDLE;
                                    throw new MTPPSCRAFaultException(Convert.ToString(101), "Error Building ARPC Data:Missing Issuer Authentication Data");
                                }
                            }
                            // Template 1 is decoded once before its length test and again after
                            // it, so an empty string still goes through hexToByteArray. Template 2
                            // is decoded only when it is non-empty.
                            if (RequestSendAcquirerResponseRequest.IssuerScriptTemplate1 != null)
                            {
                                this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSendAcquirerResponse:IssuerScriptTemplate1:" + RequestSendAcquirerResponseRequest.IssuerScriptTemplate1);
                                IssuerScriptTemplate1 = this.m_MTPPSCRACommon.hexToByteArray(RequestSendAcquirerResponseRequest.IssuerScriptTemplate1);
                                if (RequestSendAcquirerResponseRequest.IssuerScriptTemplate1.Length > 0)
                                    IssuerScriptTemplate1 = this.m_MTPPSCRACommon.hexToByteArray(RequestSendAcquirerResponseRequest.IssuerScriptTemplate1);
                            }
                            if (RequestSendAcquirerResponseRequest.IssuerScriptTemplate2 != null)
                            {
                                this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestSendAcquirerResponse:IssuerScriptTemplate2:" + RequestSendAcquirerResponseRequest.IssuerScriptTemplate2);
                                if (RequestSendAcquirerResponseRequest.IssuerScriptTemplate2.Length > 0)
                                    IssuerScriptTemplate2 = this.m_MTPPSCRACommon.hexToByteArray(RequestSendAcquirerResponseRequest.IssuerScriptTemplate2);
                            }

                        }
                        catch (Exception ex)
                        {
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:" + "SendAcquirerResponse");
                            this.clearEMVData();
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(101), "Error Building ARPC Data:" + ex.Message);
                        }
                        try
                        {
                            Boolean TLVTagFormat = true;
                            // ConstructARPCFromIssuerRespData builds the ARPC in TLV tag format
                            // from the KSN, device serial, approval status and issuer data. A null
                            // result is turned into a fault below.
                            builtARPC = acquirerResponseCodeManager.ConstructARPCFromIssuerRespData(KSN, DeviceSerials, TLVTagFormat, RequestSendAcquirerResponseRequest.ApprovalStatus, IssuerAuthenticationData, IssuerScriptTemplate1, IssuerScriptTemplate2);
                            if (builtARPC != null)
                            {

                                m_HandleSmartCardWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);


                                this.m_MTPPSCRACommon.debugMessage("+  MTPPSCRAHelper:SendAcquirerResponse:AcquirerResponse 2");
                                this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:SendAcquirerResponse:AcquirerResponse:" + this.m_MTPPSCRACommon.byteToHex(builtARPC));

                                // The handle was replaced just before sendAcquirerResponse, and
                                // completion is detected only through the wait below. That wait is
                                // WaitTime * 1000 ms with no THREAD_WAIT_TIME margin. WaitTime 10
                                // means 10000 ms, and WaitTime 0 returns at once unless the handle
                                // is already set.
                                var ret = m_MTPPSCRA.sendAcquirerResponse(builtARPC, builtARPC.Length);
                                this.m_MTPPSCRACommon.debugMessage("-  MTPPSCRAHelper:SendAcquirerResponse:AcquirerResponse 2");
                                if (m_HandleSmartCardWaitComplete.WaitOne(RequestSendAcquirerResponseRequest.WaitTime * 1000))
                                {
                                    // The batch fields are copied from the shared buffer that
                                    // evEMVTransactionComplete filled. ParseTLVResponse then adds
                                    // KSN, serial number, encryption type and merchant data from
                                    // the raw batch bytes, overwriting the copied values where the
                                    // batch carries them.
                                    response.TransactionOutput.BatchData = m_SmartCardTransactionOutput.BatchData;
                                    response.TransactionOutput.KSN = m_SmartCardTransactionOutput.KSN;
                                    response.TransactionOutput.DeviceSerialNumber = m_SmartCardTransactionOutput.DeviceSerialNumber;
                                    response.TransactionOutput.OperationStatus = m_SmartCardTransactionOutput.OperationStatus;
                                    response.TransactionOutput.RawBatchData = m_SmartCardTransactionOutput.RawBatchData;
                                    response.TransactionOutput.MerchantData = m_SmartCardTransactionOutput.MerchantData;
                                    response.TransactionOutput.EncryptionType = m_SmartCardTransactionOutput.EncryptionType;
                                    response.TransactionOutput.TransactionStatus = m_SmartCardTransactionOutput.TransactionStatus;
                                    response.TransactionOutput.TransactionType = m_SmartCardTransactionOutput.TransactionType;
                                    response = this.ParseTLVResponse(response, m_SmartCardTransactionOutput.RawBatchData);
                                    // An optional pause of WaitTimeBeforeTransactionComplete
                                    // seconds blocks this thread after the batch arrives. The busy
                                    // flag is still set, so other requests are rejected during the
                                    // pause.
                                    if (RequestSendAcquirerResponseRequest.WaitTimeBeforeTransactionComplete != 0)
                                        Thread.Sleep(RequestSendAcquirerResponseRequest.WaitTimeBeforeTransactionComplete*1000);
                                }
                                else
                                {
                                    // On timeout the session is ended but the device is not
                                    // closed. The catch just below rewraps this fault, so callers
                                    // see "Error Building ARPC Data:Device Operation Timeout:Send
                                    // Acquirer Response" with code 101.
                                    this.clearEMVData();
                                    m_MTPPSCRA.endSession(RequestSendAcquirerResponseRequest.EndSessionDisplayMessage);
                                    this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:SendAcquirerResponse:Timeout");
                                    m_OperationStatus = OperationStatus.IDLE;
                                    throw new MTPPSCRAFaultException(Convert.ToString(101), "Device Operation Timeout:Send Acquirer Response");
                                }
                            }
                            else
                            {
                                // This fault is also rewrapped below and reaches the caller as
                                // "Error Building ARPC Data:No ARPC Data".
                                throw new MTPPSCRAFaultException(Convert.ToString(101), "No ARPC Data");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Every failure of the ARPC build, send or wait ends here, clears the
                            // EMV buffers and becomes fault 101. The two outer catches then reset
                            // the busy flag and rethrow it unchanged.
                            this.clearEMVData();
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:" + "SendAcquirerResponse");
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(101), "Error Building ARPC Data:" + ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:" + "SendAcquirerResponse");
                        m_OperationStatus = OperationStatus.IDLE;
                        throw ex;
                    }
                }
                else
                {
                    this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:" + "SendAcquirerResponse");
                    m_OperationStatus = OperationStatus.IDLE;
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
            }
            catch (MTPPSCRAFaultException ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:" + "SendAcquirerResponse");
                m_OperationStatus = OperationStatus.IDLE;
                throw ex;
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("-MTPPSCRAHelper: " + "SendAcquirerResponse");
                m_OperationStatus = OperationStatus.IDLE;
                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:" + "SendAcquirerResponse");
            m_OperationStatus = OperationStatus.IDLE;
            return response;
        }

        /// <summary>
        /// Request Get/Set EMV Tags
        /// </summary>
        /// <param name="lpRequest">RequestEMVTagsRequest</param>
        /// <returns>RequestEMVTagsResponse</returns>
        public RequestEMVTagsResponse RequestEMVTags(RequestEMVTagsRequest lpRequest)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:RequestEMVTags");
            RequestEMVTagsResponse RequestEMVTagsResponse = new RequestEMVTagsResponse();
            RequestEMVTagsResponse.EMVTagOutput = new MTPPSCRACommon.MTPPSCRAEMVTagInfo();
            try
            {
                if (m_OperationStatus == OperationStatus.BUSY)
                {
                    this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEMVTags");
                    throw new MTPPSCRAFaultException(Convert.ToString(102), "Busy With Device[" + getDeviceID() + "]");
                }
                else
                {
                    m_OperationStatus = OperationStatus.BUSY;
                }
                if (m_MTPPSCRA.isDeviceOpened())
                {
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:RequestEMVTags Device Opened:");
                    clearAllData();
                    m_HandleSetEMVTagWaitComplete = new EventWaitHandle(false, EventResetMode.ManualReset);
                    // The hex Data is decoded before the request type is checked, and it is passed
                    // with its length to both the GET and the SET call.
                    byte[] data = this.m_MTPPSCRACommon.hexToByteArray(lpRequest.Data);
                    if (lpRequest.RequestType == RequestType.GET)
                    {
                        this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:RequestEMVTags GET:");
                        // Failures are reported at two levels. A non-zero return from the SDK call
                        // becomes fault 102, while a non-zero getStatusCode is put in the response
                        // as EMVTagOperationStatus, cast to byte, with no wait and no exception.
                        // The method waits for evEMVTagsComplete only when both are zero.
                        Int32 ret = m_MTPPSCRA.requestGetEMVTags(lpRequest.TagType, lpRequest.TagOperation, data, data.Length, lpRequest.DataBase, lpRequest.TransactionType, null);
                        if (ret != 0)
                        {
                            clearAllData();
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEMVTags Operation Status=" + ret.ToString());
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(102), "Device Operation Failed");
                        }
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:RequestEMVTags Operation Status=" + m_MTPPSCRA.getStatusCode().ToString());
                        if (m_MTPPSCRA.getStatusCode() != 0)
                        {
                            RequestEMVTagsResponse.EMVTagOutput.EMVTagOperationStatus = (byte)m_MTPPSCRA.getStatusCode();
                        }
                        else
                        {
                            if (m_HandleSetEMVTagWaitComplete.WaitOne((lpRequest.WaitTime + THREAD_WAIT_TIME) * 1000))
                                RequestEMVTagsResponse.EMVTagOutput = m_EMVTagData;
                            else
                            {
                                clearAllData();
                                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEMVTags:Timeout");
                                m_OperationStatus = OperationStatus.IDLE;
                                throw new MTPPSCRAFaultException(Convert.ToString(103), "Device Operation Timeout");
                            }
                        }
                    }
                    else if (lpRequest.RequestType == RequestType.SET)
                    {
                        this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:RequestEMVTags SET:");
                        Int32 ret = m_MTPPSCRA.requestSetEMVTags(lpRequest.TagType, lpRequest.TagOperation, data, data.Length, lpRequest.DataBase, lpRequest.TransactionType, null);
                        if (ret != 0)
                        {
                            clearAllData();
                            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEMVTags Operation Status=" + ret.ToString());
                            m_OperationStatus = OperationStatus.IDLE;
                            throw new MTPPSCRAFaultException(Convert.ToString(102), "Device Operation Failed");
                        }
                        if (m_MTPPSCRA.getStatusCode() != 0)
                        {
                            RequestEMVTagsResponse.EMVTagOutput.EMVTagOperationStatus = (byte)m_MTPPSCRA.getStatusCode();
                        }
                        else
                        {
                            // TagOperation 0x04 and 0x05 skip the wait and return the fresh, empty
                            // output. C# binds an else to the nearest if, so the else here belongs
                            // to the inner if, and those two operations never reach the timeout
                            // branch either.
                            if (lpRequest.TagOperation != 0x04 && lpRequest.TagOperation != 0x05)
                                if (m_HandleSetEMVTagWaitComplete.WaitOne((lpRequest.WaitTime + THREAD_WAIT_TIME) * 1000))
                                {
                                    RequestEMVTagsResponse.EMVTagOutput = m_EMVTagData;
                                }
                                else
                                {
                                    clearAllData();
                                    this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEMVTags:Timeout");
                                    m_OperationStatus = OperationStatus.IDLE;
                                    throw new MTPPSCRAFaultException(Convert.ToString(103), "Device Operation Timeout");
                                }
                        }
                    }
                    else
                    {
                        clearAllData();
                        this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEMVTags:INVALID Command Type");
                        m_OperationStatus = OperationStatus.IDLE;
                        throw new MTPPSCRAFaultException(Convert.ToString(102), "Invalid Request Type");
                    }
                }
                else
                {
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:RequestEMVTags Device Not Opened:");
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
            }
            catch (MTPPSCRAFaultException ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEMVTags");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw ex;
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEMVTags");
                clearAllData();
                m_OperationStatus = OperationStatus.IDLE;
                throw new MTPPSCRAFaultException(Convert.ToString(101), ex.Message);
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:RequestEMVTags");
            m_OperationStatus = OperationStatus.IDLE;
            return RequestEMVTagsResponse;
        }

        /// <summary>
        /// Parse Send Acquirer Response
        /// </summary>
        /// <param name="RequestSendAcquirerResponseResponse">RequestSendAcquirerResponseResponse</param>
        /// <param name="lpData">byte[]</param>
        /// <returns>RequestSendAcquirerResponseResponse</returns>
        public RequestSendAcquirerResponseResponse ParseTLVResponse(RequestSendAcquirerResponseResponse RequestSendAcquirerResponseResponse, byte[] lpData)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:ParseTLVResponse");

            RequestSendAcquirerResponseResponse response = RequestSendAcquirerResponseResponse;
            // Acquirer-response variant of the parser. When EMV SRED bytes are present, it
            // overwrites only KSN, device serial number, encryption type and merchant data on the
            // response, in place. Padded bytes, card fields and brand are left alone.
            MTEMVTLVParser EMVTLVParser = new MTEMVTLVParser(lpData, true);
            byte[] rspDataBytes = null;
            byte[] KSN = null;

            byte[] EMVSREDBytes = EMVTLVParser.getEMVSREDBytes();
            if (EMVSREDBytes != null)
            {
                KSN = EMVTLVParser.getKSN();
                if (KSN != null)
                {
                    response.TransactionOutput.KSN = this.m_MTPPSCRACommon.byteToHex(KSN);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:KSN=" + response.TransactionOutput.KSN);
                }
                rspDataBytes = EMVTLVParser.getDeviceSerial();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.DeviceSerialNumber = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:DSN=" + response.TransactionOutput.DeviceSerialNumber);
                }
                rspDataBytes = EMVTLVParser.getTransactionDataEncryptionType();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.EncryptionType = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:EncryptionType=" + response.TransactionOutput.EncryptionType);
                }
                rspDataBytes = EMVTLVParser.getMerchantData();
                if (rspDataBytes != null)
                {
                    response.TransactionOutput.MerchantData = this.m_MTPPSCRACommon.byteToHex(rspDataBytes);
                    this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:ParseTLVResponse:MerchantData=" + response.TransactionOutput.MerchantData);
                }
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:ParseTLVResponse");
            return response;
        }

        private void clearSignatureData()
        {
            m_SignatureData.SignatureOperationStatus = 0x00;
            m_SignatureData.SignatureData = null;
        }
        private void clearPINData()
        {
            m_PINData.PINData = "";
        }
        private void clearCommandData()
        {
            m_DeviceResponseData.Data = "";
            m_DeviceResponseData.WaitForReport = "";
        }
        /// <summary>
        /// Resets the card fields to empty or zero and StatusCode to -1, then clears the SDK's own
        /// card object and buffer. Fields the next card event does not supply therefore stay empty.
        /// </summary>
        private void clearCardSwipeData()
        {
            m_CardData.CardData = "";
            m_CardData.CardOperationStatus = 0;
            m_CardData.CardStatus = 0;
            m_CardData.CardType = 0;
            m_CardData.CBCMAC = "";
            m_CardData.DataType = 0;
            m_CardData.EncryptedMagnePrint = "";
            m_CardData.EncryptedMagnePrintLength = 0;
            m_CardData.EncryptedMagnePrintStatus = 0;
            m_CardData.EncryptedTrack1 = "";
            m_CardData.EncryptedTrack1Length = 0;
            m_CardData.EncryptedTrack2 = "";
            m_CardData.EncryptedTrack2Length = 0;
            m_CardData.EncryptedTrack2Status = 0;
            m_CardData.EncryptedTrack3 = "";
            m_CardData.EncryptedTrack3Length = 0;
            m_CardData.EncryptedTrack3Status = 0;
            m_CardData.KSN = "";
            m_CardData.MagnePrintStatus = "";
            m_CardData.MagStripeStatus = 0;
            m_CardData.PANData = "";
            m_CardData.PANDataLength = 0;
            m_CardData.TelsaLioSerialNumber = "";
            m_CardData.Track1 = "";
            m_CardData.Track1Length = 0;
            m_CardData.Track1Status = 0;
            m_CardData.Track2 = "";
            m_CardData.Track2Length = 0;
            m_CardData.Track2Status = 0;
            m_CardData.Track3 = "";
            m_CardData.Track3Length = 0;
            m_CardData.Track3Status = 0;
            m_CardData.StatusCode = -1;
            m_MTPPSCRA.card.clear();
            m_MTPPSCRA.clearBuffer();
        }
        /// <summary>
        /// Resets both Ex slots and the single smart-card output, using -1 as the no-result
        /// OperationStatus and ApprovalStatus, and UNKNOWN for transaction status and type. The
        /// slots keep the DataType the constructor gave them, and the loop bound 2 matches the
        /// array size.
        /// </summary>
        public void clearEMVData()
        {
            for (int i = 0; i < 2; i++)
            {
                m_SmartCardTransactionExOutput[i].CardType = "";
                m_SmartCardTransactionExOutput[i].CardHolderName = "";
                m_SmartCardTransactionExOutput[i].Data = null;
                m_SmartCardTransactionExOutput[i].RawData = null;
                m_SmartCardTransactionExOutput[i].DeviceSerialNumber = null;
                m_SmartCardTransactionExOutput[i].EMVSREDData = null;
                m_SmartCardTransactionExOutput[i].OperationStatus = -1;
                m_SmartCardTransactionExOutput[i].EncryptionType = null;
                m_SmartCardTransactionExOutput[i].KSN = null;
                m_SmartCardTransactionExOutput[i].NumberOfPaddedBytes = 0;
                m_SmartCardTransactionExOutput[i].TransactionStatus = PPSCRAEMVTransactionStatus.UNKNOWN;
                m_SmartCardTransactionExOutput[i].TransactionType = SmartCardTransactionType.UNKNOWN;
                m_SmartCardTransactionExOutput[i].FallbackIndicator = "";
                m_SmartCardTransactionExOutput[i].MaskedICCTrack2 = "";
                m_SmartCardTransactionExOutput[i].ServiceCode = "";
                m_SmartCardTransactionExOutput[i].MerchantData = "";
                m_SmartCardTransactionExOutput[i].ApplicationIdentifier = null;
            }
            m_SmartCardTransactionOutput.CardBrand = null;
            m_SmartCardTransactionOutput.ApplicationIdentifier = null;
            m_SmartCardTransactionOutput.NumberOfPaddedBytesForBatch = 0;
            m_SmartCardTransactionOutput.EMVSREDDataForBatch = null;
            m_SmartCardTransactionOutput.ARQCData = null;
            m_SmartCardTransactionOutput.RawARQCData = null;
            m_SmartCardTransactionOutput.BatchData = null;
            m_SmartCardTransactionOutput.RawBatchData = null;
            m_SmartCardTransactionOutput.DataType = SmartCardDataType.UNKNOWN;
            m_SmartCardTransactionOutput.OperationStatus = -1;
            m_SmartCardTransactionOutput.ApprovalStatus = -1;
            m_SmartCardTransactionOutput.EMVSREDData = null;
            m_SmartCardTransactionOutput.EncryptionType = null;
            m_SmartCardTransactionOutput.DeviceSerialNumber = null;
            m_SmartCardTransactionOutput.KSN = null;
            m_SmartCardTransactionOutput.NumberOfPaddedBytes = 0;
            m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.UNKNOWN;
            m_SmartCardTransactionOutput.TransactionType = SmartCardTransactionType.UNKNOWN;
            m_SmartCardTransactionOutput.CardHolderName = "";
            m_SmartCardTransactionOutput.CardType = "";
            m_SmartCardTransactionOutput.FallbackIndicator = "";
            m_SmartCardTransactionOutput.MaskedICCTrack2 = "";
            m_SmartCardTransactionOutput.ServiceCode = "";
            m_SmartCardTransactionOutput.MerchantData = "";
        }

        public void clearEMVTagData()
        {
            m_EMVTagData.EMVTagData = "";
            m_EMVTagData.EMVTagOperationStatus = 0;
        }
        /// <summary>
        /// Runs at the start of most requests and on their failure paths. Besides this object's
        /// buffers, it clears the SDK's card object and buffer through clearCardSwipeData.
        /// </summary>
        public void clearAllData()
        {
            clearCardSwipeData();
            clearCommandData();
            clearSignatureData();
            clearPINData();
            clearEMVData();
            clearEMVTagData();
        }

        public String getDeviceID()
        {
            String lpstrDeviceName = String.Empty;
            if (m_DeviceID != null)
            {
                lpstrDeviceName = m_DeviceID;
            }
            else
            {
                string lpstrDeviceList = m_MTPPSCRA.getDeviceList();
                if (lpstrDeviceList != null)
                {
                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:openDevice:Devices:" + lpstrDeviceList);
                    if (lpstrDeviceList.Length > 0)
                    {
                        String[] parseDevices = lpstrDeviceList.Split(',');
                        if (parseDevices != null)
                        {
                            lpstrDeviceName = parseDevices[0];
                        }
                        else
                        {
                            lpstrDeviceName = lpstrDeviceList;
                        }
                    }
                }
            }
            return lpstrDeviceName;
        }

        public void openDevice(String lpstrDeviceName, bool createNewConnection)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:openDevice");

            // Recorded before any check, so getOpenedDeviceID reports this identifier even when
            // the open below fails.
            m_openDeviceId = lpstrDeviceName;
            try
            {
                // Set before the availability check and the open, so even a failed open changes
                // whether later connection events are forwarded.
                reuseConnection = !createNewConnection;
                if (createNewConnection)
                {
                    // A new connection must first pass the isDeviceAvailable handler; a reused
                    // connection skips that check.
                    bool active = isDeviceAvailable(lpstrDeviceName);
                    if (!active)
                    {
                        throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                    }
                }
                Int32 iret;

                if (lpstrDeviceName != null)
                {
                    // The prefix test is case-insensitive and also matches tls12trust identifiers,
                    // so both TLS schemes try to load the client certificate before the open.
                    if (lpstrDeviceName.StartsWith("tls12", StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            m_MTPPSCRACommon.debugMessage("Try to load default certificate");

                            // The certificate path and password come from the tlsClientCert and
                            // tlsClientPassword app settings. A bare file name without '/' or '\'
                            // is resolved against the directory of this assembly, while a path is
                            // used as given. A missing setting makes Contains throw, and the catch
                            // below logs that.
                            var clientCertificateFilename = ConfigurationManager.AppSettings["tlsClientCert"];
                            var clientCertficatePassword = ConfigurationManager.AppSettings["tlsClientPassword"];
                            var certRecommendedConfig = "PKCS12";

                            m_MTPPSCRACommon.debugMessage("Use default client certficate file - " + clientCertificateFilename);
                            byte[] bytes;
                            if (!clientCertificateFilename.Contains("/") && !clientCertificateFilename.Contains(@"\"))
                            {
                                var currentAssembly = this.GetType().Assembly.Location;
                                var currentDirectory = Path.GetDirectoryName(currentAssembly);
                                clientCertificateFilename = Path.Combine(currentDirectory, clientCertificateFilename);
                            }

                            bytes = System.IO.File.ReadAllBytes(clientCertificateFilename);
                            var iretCert = m_MTPPSCRA.loadClientCertificate(certRecommendedConfig, bytes, clientCertficatePassword);
                            m_MTPPSCRACommon.debugMessage(string.Format("certificate loading - {0}", iretCert));
                        }

                        catch (Exception ex)
                        {
                            // Certificate problems are only logged. The open below is still
                            // attempted, and its own result decides success.
                            m_MTPPSCRACommon.debugMessage("Load default certficate failed - " + ex.Message);
                        }


                    }
                }
                // A static SDK setting assigned before every open, so it applies process-wide
                // rather than to this instance alone.
                MTPPSCRANET.MTPPSCRA.GetDeviceInfo = false;
                iret = m_MTPPSCRA.openDevice(lpstrDeviceName);
                // A non-zero result from the SDK open becomes fault 104. The catch then rethrows
                // it, with reuseConnection and m_openDeviceId already changed.
                if (iret != 0)
                {
                    throw new MTPPSCRAFaultException(Convert.ToString(104), "Device Open Failed");
                }
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:openDevice");
                throw ex;
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:openDevice");
        }

        /// <summary>
        /// Maps the card status byte from the last card read to text: 0 gives "OK", and any
        /// non-zero bit pattern gives "Card Read Error".
        /// </summary>
        public String getMTPPSCRACardStatusMessage()
        {
            String lpStr = "Card Read Error";
            byte status = m_CardData.CardStatus;
            if (status == 0)
            {
                lpStr = "OK";
            }
            return lpStr;
        }

        /// <summary>
        /// Returns the shared buffer itself, so its contents change with the next card event or
        /// clearAllData call.
        /// </summary>
        public MTPPSCRACommon.MTPPSCRACardInfo getCardData()
        {
            return m_CardData;
        }

        /// <summary>
        /// Ends the current session without closing the device. It does nothing when no device is
        /// open; otherwise it clears m_DeviceID and resets the busy flag before calling the SDK.
        /// </summary>
        public void endSession(int endSessionDisplayMessage = 0)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:endSession");
            try
            {
                if (!m_MTPPSCRA.isDeviceOpened())
                {
                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:closeDevice:Device Not Opened");
                    return;
                }
               
                m_DeviceID = null;
                m_OperationStatus = OperationStatus.IDLE;
                 m_MTPPSCRA.endSession(endSessionDisplayMessage);
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:endSession");
                throw ex;
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:endSession");
        }

        /// <summary>
        /// Closes the open device, optionally ending the session first. It returns early when the
        /// SDK reports no open device, leaving m_Opened as it was. A negative display message is
        /// replaced by 0, so -1 ends the session with message 0. m_Opened is cleared whatever the
        /// SDK close returns.
        /// </summary>
        public void closeDevice(bool endSession, int endSessionDisplayMessage = 0)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:closeDevice");
            try
            {
                if (!m_MTPPSCRA.isDeviceOpened())
                {
                    this.m_MTPPSCRACommon.debugMessage(" - MTPPSCRAHelper:closeDevice:Device Not Opened");
                    return;
                }

                m_DeviceID = null;
                m_OperationStatus = OperationStatus.IDLE;
                if (endSession)
                {
                    if (endSessionDisplayMessage >= 0)
                        m_MTPPSCRA.endSession(endSessionDisplayMessage);
                    else
                        m_MTPPSCRA.endSession(0);
                }
                Int32 iret = m_MTPPSCRA.closeDevice();
                
                m_Opened = false;
            }
            catch (Exception ex)
            {
                this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:closeDevice:" + ex.Message);
                throw ex;
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:closeDevice");
        }

        // Called when data is received from the connected device (such as card swipe data)
        public virtual void evDataReady(byte[] lpData)
        {
            // Raw-data handler that serves RequestSendCommand's SET path, filtering the hex string
            // by prefix. Data starting with "01" but not "0100" is always accepted. Data starting
            // with "0100", and any other data, is accepted only when it starts with WaitForReport.
            // Accepted data replaces m_DeviceResponseData.Data and sets the send-command handle;
            // rejected data returns without setting it. An empty WaitForReport accepts everything,
            // and null lpData skips the filter and sets the handle with Data unchanged.
            this.m_MTPPSCRACommon.debugMessage(" + MTPPSCRAHelper:evDataReady");
            if (lpData != null)
            {
                String outputStr = "";
                outputStr = this.m_MTPPSCRACommon.byteToHex(lpData);
                this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evDataReady:Data=" + outputStr);
                if (outputStr.StartsWith("01"))
                {
                    if (!outputStr.StartsWith("0100"))
                    {//filter send command request string and ready response string
                        m_DeviceResponseData.Data = outputStr;
                    }
                    else
                    {
                        if (outputStr.StartsWith(m_DeviceResponseData.WaitForReport))
                        {
                            m_DeviceResponseData.Data = outputStr;
                        }
                        else
                        {
                            return;//this is neither REQUEST or RESPONSE, only ready event
                        }
                    }
                }
                else//get report
                {
                    if (outputStr.StartsWith(m_DeviceResponseData.WaitForReport))
                    {
                        m_DeviceResponseData.Data = outputStr;
                    }
                    else
                    {
                        return;//this is NOT expected data
                    }
                }
            }
            this.m_MTPPSCRACommon.debugMessage(" : MTPPSCRAHelper:evDataReady");
            m_HandleSendCommandWaitComplete.Set();
            this.m_MTPPSCRACommon.debugMessage(" - MTPPSCRAHelper:evDataReady");
        }


        // Handler function definitions

        // Generic MTPPSCRANET event handler functions
        public virtual void evProgressUpdated(byte lpOpStatus, int lpUpdateItem, double lpUpdateProgress)
        {
            // Progress updates are only logged, and no request waits on them.
            this.m_MTPPSCRACommon.debugMessage(" + MTPPSCRAHelper:evProgressUpdated");
            this.m_MTPPSCRACommon.debugMessage(" - MTPPSCRAHelper:evProgressUpdated");
        }

        public virtual void evKeyComplete(byte lpStatus, byte lpKey)
        {
            this.m_MTPPSCRACommon.debugMessage(" + MTPPSCRAHelper:evKeyComplete");
            this.m_MTPPSCRACommon.debugMessage(" - MTPPSCRAHelper:evKeyComplete");
        }

        public virtual void evEMVTagsComplete(byte lpOpStatus, byte[] lpTags)
        {
            this.m_MTPPSCRACommon.debugMessage(" + MTPPSCRAHelper:evEMVTagsComplete");
            // The operation status is stored even on failure, but tag data only when the status is
            // 0 and tags arrived. The handle is set in every case, so RequestEMVTags stops
            // waiting.
            m_EMVTagData.EMVTagOperationStatus = lpOpStatus;
            if (lpOpStatus == 0 && lpTags != null)
            {
                m_EMVTagData.EMVTagData = this.m_MTPPSCRACommon.byteToHex(lpTags);
            }
            m_HandleSetEMVTagWaitComplete.Set();
            this.m_MTPPSCRACommon.debugMessage(" - MTPPSCRAHelper:evEMVTagsComplete");
        }
        public virtual void evEMVDataComplete(byte lpOpStatus, byte[] lpArqc)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evEMVDataComplete");
            // Writes the ARQC into both result shapes: the single output read by RequestSmartCard
            // and slot 0 read by RequestSmartCardEx.
            m_SmartCardTransactionOutput.OperationStatus = lpOpStatus;
            m_SmartCardTransactionOutput.DataType = SmartCardDataType.ARQC;
            m_SmartCardTransactionOutput.ARQCData = this.m_MTPPSCRACommon.byteToHex(lpArqc);
            m_SmartCardTransactionOutput.RawARQCData = lpArqc;
            m_SmartCardTransactionOutput.TransactionType = SmartCardTransactionType.EMV_ARQC;
            m_SmartCardTransactionExOutput[0].OperationStatus = m_SmartCardTransactionOutput.OperationStatus;
            m_SmartCardTransactionExOutput[0].DataType = SmartCardDataType.ARQC;
            m_SmartCardTransactionExOutput[0].Data = m_SmartCardTransactionOutput.ARQCData;
            m_SmartCardTransactionExOutput[0].RawData = m_SmartCardTransactionOutput.RawARQCData;
            m_SmartCardTransactionExOutput[0].TransactionType = SmartCardTransactionType.EMV_ARQC;

            // When the stored request is in qwick chip mode, the ARQC does not end the wait, so
            // RequestSmartCard keeps waiting for the batch event. With no stored request, as when
            // only RequestSmartCardEx has run, the ARQC alone releases the wait.
            if (deviceEMVRequest == null || !deviceEMVRequest.QwickChipMode)
            {
                m_HandleSmartCardWaitComplete.Set();
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evEMVDataComplete");
        }
        public virtual void evAPDUComplete(byte lpOpStatus, byte[] lpSecuredAPDU)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evAPDUComplete");
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evAPDUComplete");
        }
        public virtual void evCAPublicKeyComplete(byte lpOpStatus, byte[] lpSecuredKey)
        {
            this.m_MTPPSCRACommon.debugMessage(" + MTPPSCRAHelper:evCAPublicKeyComplete");
            this.m_MTPPSCRACommon.debugMessage(" - MTPPSCRAHelper:evCAPublicKeyComplete");
        }

        public virtual void evDeviceConnectionStateChange(MTLIB.MTConnectionState lpState)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evDeviceConnectionStateChange");
            // Connected and Disconnected are forwarded through deviceConnectionHasChanged unless
            // reuseConnection is set; Connecting and Error are only logged.
            switch (lpState)
            {
                case MTLIB.MTConnectionState.Connected:
                    this.m_MTPPSCRACommon.debugMessage("Calling ArrayList Change: MTPPSCRAHelper:evDeviceConnectionStateChange:Connected");

                    if (!reuseConnection)
                        deviceConnectionHasChanged(this, new ConnectionInfo(true, currentDeviceID));
                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evDeviceConnectionStateChange:Connected");
                    break;
                case MTLIB.MTConnectionState.Connecting:
                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evDeviceConnectionStateChange:Connecting");
                    break;
                case MTLIB.MTConnectionState.Disconnected:
                    // cleanUp runs before the event is raised. Any request blocked on a device
                    // event is therefore released at once and returns the buffers as they stand,
                    // and the device is marked closed.
                    cleanUp(true, 0);
                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evDeviceConnectionStateChange:Disconnected");
                    if (!reuseConnection)
                        deviceConnectionHasChanged(this, new ConnectionInfo(false, currentDeviceID));
                    break;
                case MTLIB.MTConnectionState.Error:
                    this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evDeviceConnectionStateChange:Error");
                    break;
            }
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evDeviceConnectionStateChange");
        }
        public virtual void evEMVTransactionComplete(byte lpOpStatus, byte[] lpBatchData)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evEMVTransactionComplete");
            // Stores the batch in the single output first, then reads the transaction status from
            // the batch TLV. Any exception while parsing, such as an absent status tag, is
            // swallowed, and the handle is still set at the end, so a waiting request is released
            // either way.
            m_SmartCardTransactionOutput.OperationStatus = lpOpStatus;
            m_SmartCardTransactionOutput.DataType = SmartCardDataType.BATCH;
            m_SmartCardTransactionOutput.BatchData = this.m_MTPPSCRACommon.byteToHex(lpBatchData);
            m_SmartCardTransactionOutput.RawBatchData = lpBatchData;
            m_SmartCardTransactionOutput.TransactionType = SmartCardTransactionType.EMV_COMPLETE;
            try
            {
                MTEMVTLVParser TelsaLioEmvUtil = new MTEMVTLVParser(lpBatchData, true);
                byte[] transStatus = null;
                transStatus = TelsaLioEmvUtil.getTransactionStatus();

                // Only the first byte of the status value decides the outcome.
                int status = transStatus[0];
                this.m_MTPPSCRACommon.debugMessage(":MTPPSCRAHelper:evEMVTransactionComplete:Status=" + status.ToString());
                switch (status)
                {
                    case 0x00:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:ACCEPT");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.ACCEPT;
                        break;
                    case 0x01:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:DECLINE");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.DECLINE;
                        break;
                    case 0x02:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:ERROR");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.ERROR;
                        break;
                    case 0x10:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:CANCELLED_BY_HOST");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.CANCELLED_BY_HOST;
                        break;
                    case 0x11:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:CONFIRM_AMOUNT_NO");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.CONFIRM_AMOUNT_NO;
                        break;
                    case 0x12:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:CONFIRM_AMOUNT_TIMEOUT");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.CONFIRM_AMOUNT_TIMEOUT;
                        break;
                    case 0x13:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:CONFIRM_AMOUNT_CANCEL");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.CONFIRM_AMOUNT_CANCEL;
                        break;
                    case 0x14:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:MSR_SELECT_CREDIT");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.MSR_SELECT_CREDIT;
                        break;
                    case 0x15:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:MSR_SELECT_DEBIT");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.MSR_SELECT_DEBIT;
                        break;
                    case 0x16:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:MSR_SELECT_CREDIT_DEBIT_TIMEOUT");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.MSR_SELECT_CREDIT_DEBIT_TIMEOUT;
                        break;
                    case 0x17:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:MSR_SELECT_CREDIT_DEBIT_CANCEL");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.MSR_SELECT_CREDIT_DEBIT_CANCEL;
                        break;
                    case 0x18:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:SIGNATURE_CAPTURE_CANCELLED_BY_HOST");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.SIGNATURE_CAPTURE_CANCELLED_BY_HOST;
                        break;
                    case 0x19:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:SIGNATURE_CAPTURE_TIMEOUT");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.SIGNATURE_CAPTURE_TIMEOUT;
                        break;
                    case 0x1A:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:SIGNATURE_CAPTURE_CANCELLED_BY_USER");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.SIGNATURE_CAPTURE_CANCELLED_BY_USER;
                        break;
                    case 0x1B:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:PIN_ENTRY_CANCELLED_BY_HOST");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.PIN_ENTRY_CANCELLED_BY_HOST;
                        break;
                    case 0x1C:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:PIN_ENTRY_TIMEOUT");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.PIN_ENTRY_TIMEOUT;
                        break;
                    case 0x1D:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:PIN_ENTRY_CANCELLED_BY_USER");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.PIN_ENTRY_CANCELLED_BY_USER;
                        break;
                    case 0x1F:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:MANUAL_SELECTION_CANCELLED_BY_HOST");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.MANUAL_SELECTION_CANCELLED_BY_HOST;
                        break;
                    case 0x20:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:MANUAL_SELECTION_TIMEOUT");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.MANUAL_SELECTION_TIMEOUT;
                        break;
                    case 0x21:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:WAITING_FOR_CARD_CANCELLED_BY_HOST");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.WAITING_FOR_CARD_CANCELLED_BY_HOST;
                        break;
                    case 0x22:
                        // 0x22 maps to the same WAITING_FOR_CARD_CANCELLED_BY_HOST status and log
                        // text as 0x21.
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:WAITING_FOR_CARD_CANCELLED_BY_HOST");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.WAITING_FOR_CARD_CANCELLED_BY_HOST;
                        break;
                    case 0x23:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:MANUAL_SELECTION_CANCELLED_BY_USER");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.MANUAL_SELECTION_CANCELLED_BY_USER;
                        break;
                    case 0xFF:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:UNKNOWN");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.UNKNOWN;
                        break;
                    // Any value without its own case, including 0x03 to 0x0F, 0x1E and 0x24 to
                    // 0xFE, is reported as DECLINE.
                    default:
                        this.m_MTPPSCRACommon.debugMessage(": MTPPSCRAHelper:evEMVTransactionComplete:DECLINE");
                        m_SmartCardTransactionOutput.TransactionStatus = PPSCRAEMVTransactionStatus.DECLINE;
                        break;
                }

                // Slot 1 of the Ex buffer gets the batch data and application identifier only for
                // accept (0x00) and decline (0x01). For other outcomes only its statuses are set
                // and RawData stays null, so RequestSmartCardEx treats the batch as absent and, in
                // qwick chip mode, starts its second wait.
                if (status == 0x00 || status == 0x01)
                {
                    m_SmartCardTransactionExOutput[1].ApplicationIdentifier = this.m_MTPPSCRACommon.byteToHex(TelsaLioEmvUtil.getValueForTag("9F06"));
                    m_SmartCardTransactionExOutput[1].TransactionStatus = m_SmartCardTransactionOutput.TransactionStatus;
                    m_SmartCardTransactionExOutput[1].OperationStatus = m_SmartCardTransactionOutput.OperationStatus;
                    m_SmartCardTransactionExOutput[1].DataType = SmartCardDataType.BATCH;
                    m_SmartCardTransactionExOutput[1].Data = m_SmartCardTransactionOutput.BatchData;
                    m_SmartCardTransactionExOutput[1].RawData = m_SmartCardTransactionOutput.RawBatchData;
                    m_SmartCardTransactionExOutput[1].TransactionType = SmartCardTransactionType.EMV_COMPLETE;
                }
                else
                {
                    m_SmartCardTransactionExOutput[1].OperationStatus = m_SmartCardTransactionOutput.OperationStatus;
                    m_SmartCardTransactionExOutput[1].TransactionStatus = m_SmartCardTransactionOutput.TransactionStatus;
                }

            }
            catch (Exception e)
            {
                String exMessage = e.Message;
            }
            m_HandleSmartCardWaitComplete.Set();
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evEMVTransactionComplete");
        }



        public virtual void onEMVTagsComplete(byte lpOpStatus, byte[] lpTags)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:onEMVTagsComplete");
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:onEMVTagsComplete");
        }


        public virtual void evDisplayComplete(byte status)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evDisplayComplete");
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evDisplayComplete");
        }
        public virtual void evDeviceStateChange(DEV_STATE_STAT lpStatus)
        {
            // Logs every field of the device state report and stores nothing.
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evDeviceStateChange:CertStatus=" + lpStatus.nDevCertStatus.ToString() + ",DeviceState=" + lpStatus.nDeviceState.ToString() + ",DeviceStatus=" + lpStatus.nDeviceStatus.ToString() + ",HardwareStatus=" + lpStatus.nHWStatus.ToString() + ",MasterSessionKeyStatus=" + lpStatus.nICCMasterSessKeyStatus.ToString() + ",SessionStatus=" + lpStatus.nSessionState.ToString());
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evDeviceStateChange");
        }
        public virtual void evPINComplete(string lpPINData)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evPINComplete");
            // Stores the PIN string as delivered and releases RequestPIN; no operation status is
            // kept for PIN entry.
            m_PINData.PINData = lpPINData;
            m_HandlePINWaitComplete.Set();
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evPINComplete");
        }
        public virtual void evSignatureCaptureComplete(byte lpOpStatus, byte[] lpSigData)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evSignatureCaptureComplete");
            m_SignatureData.SignatureOperationStatus = lpOpStatus;
            // The array reference is stored as given. The handle is set after both fields are
            // written, so RequestSignature reads a complete result.
            m_SignatureData.SignatureData = lpSigData;
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evSignatureCaptureComplete");
            m_HandleSignatureWaitComplete.Set();
        }


        public virtual void evClearTextDataRequestComplete(CLEAR_TEXT_USER_ENTRY_DATA lpClearTextEntryData)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evClearTextDataRequestComplete");
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evClearTextDataRequestComplete");
        }

        private class PowerUpICCCompleteEventArgs : System.EventArgs
        {
            internal PowerUpICCCompleteEventArgs(byte opsts, byte cardsts, byte[] data) { }
        }

        public virtual void evPowerUpICCComplete(byte lpOpStatus, byte[] lpATR)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evPowerUpICCComplete");
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evPowerUpICCComplete");
        }

        public virtual void evCardSwipeComplete(string lpCardData)
        {
            this.m_MTPPSCRACommon.debugMessage("+ MTPPSCRAHelper:evCardSwipeComplete");
            // Copies the card fields from the SDK's card object before m_MTPPSCRA.card.clear()
            // wipes it, and sets the handle last. The waiting RequestCardSwipe or
            // RequestManualCard therefore reads a complete record.
            m_CardData.CardData = lpCardData;
            m_CardData.CardOperationStatus = m_MTPPSCRA.card.CardOperationStatus;
            m_CardData.CardStatus = m_MTPPSCRA.card.CardStatus;
            m_CardData.CardType = m_MTPPSCRA.card.CardType;
            m_CardData.CBCMAC = m_MTPPSCRA.card.CBCMAC;
            m_CardData.DataType = m_MTPPSCRA.card.DataType;
            m_CardData.EncryptedMagnePrint = m_MTPPSCRA.card.EncMP;
            m_CardData.EncryptedMagnePrintLength = m_MTPPSCRA.card.EncMPLength;
            m_CardData.EncryptedMagnePrintStatus = m_MTPPSCRA.card.EncMPStatus;
            m_CardData.EncryptedTrack1 = m_MTPPSCRA.card.EncTrack1;
            m_CardData.EncryptedTrack1Length = m_MTPPSCRA.card.EncTrack1Length;
            m_CardData.EncryptedTrack1Status = m_MTPPSCRA.card.EncTrack1Status;
            m_CardData.EncryptedTrack2 = m_MTPPSCRA.card.EncTrack2;
            m_CardData.EncryptedTrack2Length = m_MTPPSCRA.card.EncTrack2Length;
            m_CardData.EncryptedTrack2Status = m_MTPPSCRA.card.EncTrack2Status;
            m_CardData.EncryptedTrack3 = m_MTPPSCRA.card.EncTrack3;
            m_CardData.EncryptedTrack3Length = m_MTPPSCRA.card.EncTrack3Length;
            m_CardData.EncryptedTrack3Status = m_MTPPSCRA.card.EncTrack3Status;
            m_CardData.KSN = m_MTPPSCRA.card.KSN;
            m_CardData.MagnePrintStatus = m_MTPPSCRA.card.MPSTS;
            m_CardData.MagStripeStatus = m_MTPPSCRA.card.MSStatus;
            m_CardData.PANData = m_MTPPSCRA.card.PANInfo;
            m_CardData.PANDataLength = m_MTPPSCRA.card.PANInfoLength;
            m_CardData.TelsaLioSerialNumber = m_MTPPSCRA.card.SerialNumber;
            m_CardData.Track1 = m_MTPPSCRA.card.Track1;
            m_CardData.Track1Length = m_MTPPSCRA.card.Track1Length;
            m_CardData.Track1Status = m_MTPPSCRA.card.Track1Status;
            m_CardData.Track2 = m_MTPPSCRA.card.Track2;
            m_CardData.Track2Length = m_MTPPSCRA.card.Track2Length;
            m_CardData.Track2Status = m_MTPPSCRA.card.Track2Status;
            m_CardData.Track3 = m_MTPPSCRA.card.Track3;
            m_CardData.Track3Length = m_MTPPSCRA.card.Track3Length;
            m_CardData.Track3Status = m_MTPPSCRA.card.Track3Status;
            m_MTPPSCRA.card.clear();
            m_HandleCardDataWaitComplete.Set();
            this.m_MTPPSCRACommon.debugMessage("- MTPPSCRAHelper:evCardSwipeComplete");
        }
    }
}
