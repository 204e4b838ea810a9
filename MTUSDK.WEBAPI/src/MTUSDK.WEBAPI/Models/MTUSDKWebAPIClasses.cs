using MagTek;
using MTUSDK.WEBAPI.BLL;
using MTUSDKNET;
using NSwag.Annotations;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;

namespace MTUSDK.WEBAPI.Models
{
    /// <summary>
    /// Interface that defines a service contract.  
    /// The operations on this interface define all operations that the service exposes to the messaging layer.
    /// If a method in this contact is not implemented it will not be exposed by the service.
    /// </summary>
    #region WCF MTUSDK interface
    /// <summary>
    /// MTUSDK public interface which has API to request DeviceStatus, 
    /// OperationStates, and other commands to perform sepecific task.
    /// </summary>
    [ServiceContractAttribute()]
    interface IMTUSDKv1
    {
        /// <summary>
        /// <para>This command allows the host to request the status of a list of actions, with the actions further defined by the Durable tag</para>
        ///                                                                                
        ///  <para>If the Line 2 flag is enabled via API, the UI shows up on both lines (up to 24 characters including the space</para>
        /// </summary>
        /// <param name="request">DeviceStatusRequest object defining the information requested</param>
        /// <returns>DeviceStatusResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        DeviceStatusResponse RequestDeviceStatus(DeviceStatusRequest request);

        /// <summary>
        /// <para>Requests the current operation state of the device object controlling the device</para>
        ///                                                                                 
        ///  <para>This operation returns the current state of the device object controlling the physical device or the state associated with a business logic function</para>
        ///                                                                                 
        ///  <para>If the Credit years on the Magtek SDK accepts Track1 and Track2 device request, the device will return both Track1 and Track2 data in response to a Get Card Swipe request</para>
        /// </summary>
        [OperationContractAttribute()]
        DeviceOperationStatusResponse RequestOperationStatus();

        /// <summary>
        /// <para>Called when for this smart card transaction the AuthenticationMethod.Value is "Encrypted PIN" and the value</para>
        ///                                                                                 
        ///  <para>This command allows the transmission of TLV data in the payment controller The Device shall process content in the Message and Mark as prescribed by the procedures set forth in e VDIAG device activities document</para>
        ///                                                                                 
        ///  <para>When the transaction ends with or The device receives the Tag even if the message is canceled thetag is used to retrieve the necessary information in fields for the processing platform</para>
        ///                                                                                 
        ///  <para>When sent</para>
        ///                                                                                 
        ///  <para>After device completion of the SendAcquirerResponse the device sends the result of the process in the response</para>
        ///                                                                                 
        ///  <para>If the device was performing an action the device returns Declined and informs the user</para>
        ///                                                                                 
        ///  <para>If the device was idle the device remains in Idle state and sends a response to the host</para>
        ///                                                                                 
        ///  <para>AID will be invalidated the public key by the index from the terminal and issuer public key and certificate reverts to default if the from the processing platform merchant MagTek recalls the EMV AIDs</para>
        /// </summary>
        /// <param name="request">EndEMVSessionRequest object defining the information requested</param>
        /// <returns>EndEMVSessionResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        EndEMVSessionResponse RequestEndEMVSession(EndEMVSessionRequest request);

        /// <summary>
        /// <para>This command allows the host to send an ISO 8583 Hex message to the device The device decodes the message and display</para>
        ///                                                                                
        ///  <para>The Device shall process content in the message and mark as prescribed by the VDIAG device</para>
        ///                                                                                 
        ///  <para>It supports one transaction result presentation of or for each command</para>
        /// </summary>
        /// <param name="request">RequestEMVTagsRequest object defining the information requested</param>
        /// <returns>RequestEMVTagsResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        RequestEMVTagsResponse RequestEMVTags(RequestEMVTagsRequest request);

        /// <summary>
        /// <para>This command allows the host to retrieve the parameter information If no parameter name is provided device will return Model Serial and Key Serial Number</para>
        ///                                                                                 
        ///  <para>Get device Model Serial and Key Serial Number information should be in this format</para>
        ///                                                                                 
        ///  <para>This command allows the host to perform update actions on device specific parameters Not every device has all parameters Response message depends on Device types</para>
        ///                                                                                 
        ///  <para>Sample Response Message for this response</para>
        /// </summary>
        /// <param name="request">SendCommandRequest object defining the information requested</param>
        /// <returns>SendCommandResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        SendCommandResponse RequestSendCommand(SendCommandRequest request);

        /// <summary>
        /// <para>Uses to trigger the device to display the Pease Swipe Credit Card screen at cash register When completed the device sends the track data to the host The data is encrypted before and after the transmission</para>
        /// </summary>
        /// <param name="request">CardSwipeRequest object defining the information requested</param>
        /// <returns>CardSwipeResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        CardSwipeResponse RequestCardSwipe(CardSwipeRequest request);

        /// <summary>
        /// <para>Uses to trigger the device to display the Enter Account Number screen If an Expiration Date is provided the device displays the Enter Expiration Date screen When the Submit button is pressed on the device it sends the XML structure as a response</para>
        /// </summary>
        /// <param name="request">ManualCardRequest object defining the information requested</param>
        /// <returns>ManualCardResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        ManualCardResponse RequestManualCard(ManualCardRequest request);

        /// <summary>
        /// <para>SmartCardRequest will return EMVTagCollection in the response from the device</para>
        ///                                                                                 
        ///  <para>When the Insert/Tap smart card is inserted or tapped device sends the XML structure as response</para>
        ///                                                                                 
        ///  <para>This method returns tags according to detail description of the the client implementation step</para>
        /// </summary>
        /// <param name="request">SmartCardRequest object defining the information requested</param>
        /// <returns> object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        SmartCardResponse RequestSmartCard(SmartCardRequest request);

        /// <summary>
        /// <para>When the Insert/Tap smart card is inserted or tapped device sends the XML structure as response</para>
        /// </summary>
        /// <param name="request">SmartCardRequest object defining the information requested</param>
        /// <returns>SmartCardExResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        SmartCardExResponse RequestSmartCardEx(SmartCardRequest request);

        /// <summary>
        /// <para>This command allows the host to send an ISO 8583 Hex message to the device</para>
        ///                                                                                 
        ///  <para>The Device shall process content in the message and mark as prescribed by the VDIAG device</para>
        ///                                                                                 
        ///  <para>Read SmartCardRequest definition</para>
        /// </summary>
        /// <param name="request">SendAcquireResponseRequest object defining the information requested</param>
        /// <returns>SmartCardResponse (SmartCardExResponse after RequestSmartCardEx) object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        object RequestSendAcquirerResponse(SendAcquireResponseRequest request);

        /// <summary>
        /// <para>Uses to trigger the device or an external signature pad to sign receipt at cash register When completed signature image is sent to the host</para>
        /// </summary>
        /// <param name="request">SignatureCaptureRequest object defining the information requested</param>
        /// <returns>SignatureCaptureResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        SignatureCaptureResponse RequestSignature(SignatureCaptureRequest request);

        /// <summary>
        /// <para>Uses to trigger the device to display the Enter PIN screen When completed the device sends</para>
        /// </summary>
        /// <param name="request">EnterPINWithPANRequest object defining the information requested</param>
        /// <returns>EnterPINWithPANResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        EnterPINWithPANResponse RequestPINWithSuppliedPAN(EnterPINWithPANRequest request);

        /// <summary>
        /// <para>Uses to trigger the device to display the Enter PIN screen When completed the device sends</para>
        /// </summary>
        /// <param name="request">RequestPINWithPANFromCardRequest object defining the information requested</param>
        /// <returns>RequestPINWithPANFromCardResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        RequestPINWithPANFromCardResponse RequestPINWithPANFromCard(RequestPINWithPANFromCardRequest request);

        /// <summary>
        /// <para>This command is reserved for future use Error</para>
        /// </summary>
        /// <param name="request">See details</param>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        EndPINSessionResponse EndPINSession(EndPinSessionRequest request);

        /// <summary>
        /// <para>This command releases the device from this client session Using this call the client software is no longer able to send commands to the device</para>
        ///                                                                                 
        ///  <para>All devices are released from connections when the exe stops</para>
        /// </summary>
        /// <param name="request">ReleaseDeviceRequest object defining the request from device</param>
        /// <returns>ReleaseDeviceResponse object defining the workflow status</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        ReleaseDeviceResponse ReleaseDevice(ReleaseDeviceRequest request);

        /// <summary>
        /// <para>This command releases the lock on the device allowing other commands from other trusted clients</para>
        /// </summary>
        /// <param name="request">ReleaseDeviceExRequest object defining the request from device</param>
        /// <returns>ReleaseDeviceResponse object defining the workflow status</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        ReleaseDeviceResponse ReleaseDeviceEx(ReleaseDeviceExRequest request);

        /// <summary>
        /// <para>This command is used to get connecting POS information</para>
        ///                                                                                 
        ///  <para>Device information can be in a multi-IDTECH Secured Unimag HID and some devices are not supported in IDTECH Secured Unimag Pro mode</para>
        /// </summary>
        /// <param name="request">ListDeviceRequest object defining the information requested</param>
        /// <returns>ListDeviceResponse object defining the response the device gives</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        ListDeviceResponse RequestDeviceList(ListDeviceRequest request);

        /// <summary>
        /// <para>This is to connect to device</para>
        /// </summary>
        /// <param name="request">ConnectDeviceRequest object defines the information requested</param>
        /// <returns>ConnectDeviceResponse object defines the result of the operation</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        ConnectDeviceResponse ConnectDevice(ConnectDeviceRequest request);

        /// <summary>
        /// <para>This is to display message on device's screen</para>
        /// </summary>
        /// <param name="request">DisplayMessageRequest object defines the information requested</param>
        /// <returns>DisplayMessageResponse object define the result of the operation</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        DisplayMessageResponse DisplayMessage(DisplayMessageRequest request);

        /// <summary>
        /// <para>This is to show barcode on device's screen</para>
        /// </summary>
        /// <param name="request">ShowBarCodeRequest object defines the information requested</param>
        /// <returns>ShowBarCodeResponse object define the needed result after operation</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        ShowBarCodeResponse ShowBarCode(ShowBarCodeRequest request);

        /// <summary>
        /// <para>This is to read barcode from scanner</para>
        /// </summary>
        /// <param name="request">ScanBarCodeRequest object define the information requested</param>
        /// <returns>ScanBarCodeResponse object define the needed result after operation</returns>
        [OperationContractAttribute()]
        [FaultContract(typeof(MTUSDKException))]
        ScanBarCodeResponse ScanBarCode(ScanBarCodeRequest request);
    }
    #endregion WCF MTUSDK interface

    #region API Method message models

    #endregion API Method message models

    #region Enums
    /// <summary>
    /// No member is 0, so an unassigned field of this type holds a value with no name. ARQC here is
    /// 1 while EMV_ARQC in SmartCardTransactionType is 0, so the two enums do not convert by value.
    /// </summary>
    [DataContract]
    public enum SmartCardDataType
    {
        /// <summary>
        /// For EMV complete transaction, sent online authorization immediately
        /// </summary>
        [EnumMember]
        ARQC = 0x01,

        /// <summary>
        /// For EMV deferred transaction, sent online authorization later in batch
        /// </summary>
        [EnumMember]
        BATCH = 0x02,

        /// <summary>
        /// For not available
        /// </summary>
        [EnumMember]
        UNKNOWN = 0x03
    }

    /// <summary>
    /// IDLE is 0, so an unassigned field of this type reads as IDLE, not UNKNOWN.
    /// </summary>
    [DataContract]
    public enum OperationStatus
    {
        [EnumMember]
        IDLE = 0x0,

        [EnumMember]
        BUSY = 0x1,

        [EnumMember]
        UNKNOWN = 0x2
    }

    /// <summary>
    /// Type of event/status of PIN session
    /// </summary>
    [DataContract]
    public enum PINSessionState
    {
        /// <summary>
        /// For returning unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// Session Started
        /// </summary>
        Started,

        /// <summary>
        /// Session Ended
        /// </summary>
        End
    }

    /// <summary>
    /// Values run from 0 to 15 without gaps, and NotInitialized is the default.
    /// </summary>
    [DataContract]
    public enum EMVTransactionState
    {
        NotInitialized = 0,
        Started = 1,
        DisplayMessage = 2,
        UserSelect = 3,
        PresentCard = 4,
        Collission = 5,
        CardRemoved = 6,
        Fallback = 7,
        TryOtherinterface = 8,
        RequestContinue = 9,
        WaitForAuthorization = 10,
        Approved = 11,
        Declined = 12,
        Timeout = 13,
        Cancelled = 14,
        Error = 15
    }

    /// <summary>
    /// No member is 0, so a default value matches neither GET nor SET.
    /// </summary>
    [DataContract]
    public enum RequestType
    {
        /// <summary>
        /// Used to get the device's status
        /// </summary>
        [EnumMember]
        GET = 0x01,

        /// <summary>
        /// Used to set the device's information (such as communication mode)
        /// </summary>
        [EnumMember]
        SET = 0x02
    }

    #endregion Enums
    #region Non-serialized Api Classes

    /// <summary>
    /// Not marked DataContract, so it is not part of the serialized contract. Every value fits in
    /// one byte: 0x03 to 0x0F are unused, and UNKNOWN takes 0xFF (255).
    /// </summary>
    public enum PPSCRAEMVTransactionStatus
    {
        /// <summary>
        /// ACCEPT is 0, so an unassigned status reads as ACCEPT.
        /// </summary>
        ACCEPT = 0x0,
        DECLINE = 0x1,
        ERROR = 0x2,
        CANCELLED_BY_HOST = 0x10,
        CONFIRM_AMOUNT_NO = 0x11,
        CONFIRM_AMOUNT_TIMEOUT = 0x12,
        CONFIRM_AMOUNT_CANCEL = 0x13,
        MSR_SELECT_CREDIT = 0x14,
        MSR_SELECT_DEBIT = 0x15,
        MSR_SELECT_CREDIT_DEBIT_TIMEOUT = 0x16,
        MSR_SELECT_CREDIT_DEBIT_CANCEL = 0x17,
        SIGNATURE_CAPTURE_CANCELLED_BY_HOST = 0x18,
        SIGNATURE_CAPTURE_TIMEOUT = 0x19,
        SIGNATURE_CAPTURE_CANCELLED_BY_USER = 0x1A,
        PIN_ENTRY_CANCELLED_BY_HOST = 0x1B,
        PIN_ENTRY_TIMEOUT = 0x1C,
        PIN_ENTRY_CANCELLED_BY_USER = 0x1D,
        MANUAL_SELECTION_CANCELLED_BY_HOST = 0x1E,
        MANUAL_SELECTION_TIMEOUT = 0x1F,
        MANUAL_SELECTION_CANCELLED_BY_USER = 0x20,
        WAITING_FOR_CARD_CANCELLED_BY_HOST = 0x21,
        WAITING_FOR_CARD_TIMEOUT = 0x22,
        WAITING_FOR_CARD_CANCELLED_BY_USER = 0x23,
        UNKNOWN = 0xFF
    }

    /// <summary>
    /// EMV_ARQC is 0 and therefore the default. UNKNOWN is 0xFF, not the next value after NFC.
    /// </summary>
    public enum SmartCardTransactionType
    {
        EMV_ARQC = 0x00,
        EMV_COMPLETE = 0x01,
        MSR = 0x02,
        NFC = 0x03,
        UNKNOWN = 0xFF
    }

    /// <summary>
    /// Success is 0, so an unassigned option reads as Success.
    /// </summary>
    public enum EndPinSessionOptions
    {
        /// <summary>
        /// PIN Session was ended successfully
        /// </summary>
        Success = 0x0,

        /// <summary>
        /// PIN Session failed
        /// </summary>
        Failed = 0x1,

        /// <summary>
        /// PIN Session was cancelled
        /// </summary>
        Cancel = 0x2
    }

    #endregion Non-serialized Api Classes
}
