using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SOLRILIO.WEBAPI
{
    /// <summary>
    /// Every operation declares MTPPSCRAException as its fault contract, so WCF clients receive
    /// failures as typed faults. ReleaseDeviceEx and ReleaseDevice return nothing, so their success
    /// shows only as the absence of a fault.
    /// </summary>
    [ServiceContract]
    public interface IMTPPSCRA
    {
        /// <summary>
        /// Trigger the device to display the “Swipe Credit Card” screen;
        /// When the device completes the RequestCardSwipe command, it sends the track data in the reader EncryptionFormat
        /// </summary>
        /// <param name="request">RequestCardSwipeRequest object defines the information requested</param>
        /// <returns>RequestCardSwipeResponse object defines the response the device give</returns>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        RequestCardSwipeResponse RequestCardSwipe(RequestCardSwipeRequest RequestCardSwipeRequest);

        /// <summary>
        /// Trigger the device to display the “Enter Account Number” screen.
        /// If an expiration date is provided, the device displays the “Enter Expiration Date” screen.
        /// When the Submit button is pressed on the device, it sends the XML structure as a response.
        /// </summary>
        /// <param name="request">RequestManualCardRequest object defines information requested</param>
        /// <returns>RequestManualCardResponse object</returns>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        RequestManualCardResponse RequestManualCard(RequestManualCardRequest RequestManualCardRequest);

        /// <summary>
        /// When the Insert/Tap smart card is inserted or tapped, the device sends the XML structure as response.
        /// </summary>
        /// <param name="request">RequestSmartCardRequest object define the information requested</param>
        /// <returns>RequestSmartCardExResponse object define the response</returns>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        RequestSmartCardExResponse RequestSmartCardEx(RequestSmartCardRequest RequestSmartCardRequest);

        /// <summary>
        /// When the Insert/Tap smart card is inserted or tapped, the device sends the XML structure as response.
        /// </summary>
        /// <param name="request">RequestSmartCardRequest object define the information requested</param>
        /// <returns>RequestSmartCardResponse object define the response</returns>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        RequestSmartCardResponse RequestSmartCard(RequestSmartCardRequest RequestSmartCardRequest);

        /// <summary>
        /// Trigger the device to display the “Please Sign Front of Device” screen.
        /// When completed, the signature (in the encryption format) is sent in a response on the input interface.
        /// </summary>
        /// <param name="request">RequestSignatureRequest object define the information requested</param>
        /// <returns>RequestSignatureResponse object define the response</returns>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        RequestSignatureResponse RequestSignature(RequestSignatureRequest RequestSignatureRequest);

        /// <summary>
        /// Trigger the device to display the “Enter PIN” screen.
        /// When completed, the device sends the PIN block back to the host.
        /// The PIN block returned is formatted in the selected PIN block formatting option.
        /// </summary>
        /// <param name="request">RequestPINRequest object define the information requested</param>
        /// <returns>RequestPINResponse object define the response</returns>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        RequestPINResponse RequestPIN(RequestPINRequest RequestPINRequest);

        /// <summary>
        /// This command allows the host to retrieve the parameter information.
        /// If no parameter name is provided, the device replies by taking the following information:
        /// ModelNumber, SerialNumber, KSN
        /// </summary>
        /// <param name="request">RequestSendCommandRequest object define the information requested</param>
        /// <returns>RequestSendCommandResponse object define the response</returns>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        RequestSendCommandResponse RequestSendCommand(RequestSendCommandRequest RequestSendCommandRequest);

        /// <summary>
        /// This command allows the host to send an ISO 8583 hexadecimal message to the device.
        /// The device decodes the message and display the message or play the tone according to the defined tag in MagTek SDK Programmer-s Guide TLV structure.
        /// It only supports one transaction result presentation: approved or declined for each command.
        /// It also supports Msg/Tone tag to present the multi custom display message and play multy tones in one device activity.
        /// </summary>
        /// <param name="request">RequestSendAcquirerResponseRequest object define the information requested</param>
        /// <returns>RequestSendAcquirerResponseResponse object define the response</returns>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        RequestSendAcquirerResponseResponse RequestSendAcquirerResponse(RequestSendAcquirerResponseRequest RequestSendAcquirerResponseRequest);

        /// <summary>
        /// Release the lock on the device, allowing other commands from other clients, and ends the session with the device
        /// </summary>
        /// <param name="request">ReleaseDeviceExRequest object defines the information requested</param>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        void ReleaseDeviceEx(ReleaseDeviceExRequest ReleaseDeviceExRequest);

        /// <summary>
        /// Resets the device to State 0; the card magnetic head is left active
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        void ReleaseDevice();

        /// <summary>
        /// This command allows the host to send an ISO 8583 hexadecimal message to the device. The device decodes the message and display the message or play the tone according to the defined tag in MagTek SDK Programmer-s Guide TLV structure.It only supports one transaction result presentation: approved or declined for each comma
        /// </summary>
        /// <param name="request">RequestEMVTagsRequest object defines the information requested</param>
        /// <returns>RequestEMVTagsResponse object define the response</returns>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        RequestEMVTagsResponse RequestEMVTags(RequestEMVTagsRequest RequestEMVTagsRequest);

        /// <summary>
        /// This command sends back the current operation status of the device
        /// </summary>
        /// <returns>RequestOperationStatusResponse object define the response</returns>
        [OperationContract]
        [FaultContract(typeof(MTPPSCRAException))]
        RequestOperationStatusResponse RequestOperationStatus();
    }

    /// <summary>
    /// Delegate used to determine if the device is connected to this client
    /// </summary>
    /// <param name="deviceID">Name used to identify the device</param>
    /// <returns>Returns true if the device corresponding to the given name is connected to this client</returns>
    public delegate Boolean IsDeviceAvailable(String deviceID);

    /// <summary>
    /// Defines the request type of the command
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
        SET = 0x02,
    }

    /// <summary>
    /// Values start at 1, so default(SmartCardDataType), which is 0, is not a member. Every field
    /// of this type must be set to one of the three members before it is serialized, because
    /// DataContractSerializer cannot write an enum value that lacks [EnumMember].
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
    /// DataContractSerializer writes these members by name, so renaming one breaks existing clients
    /// while renumbering does not. Any new status must carry [EnumMember] or it cannot be
    /// serialized.
    /// </summary>
    [DataContract]
    public enum OperationStatus
    {
        /// <summary>
        /// IDLE is 0 and so is also default(OperationStatus). An unset field therefore reads as
        /// idle, not as UNKNOWN.
        /// </summary>
        [EnumMember]
        IDLE = 0x0,

        [EnumMember]
        BUSY = 0x1,

        [EnumMember]
        UNKNOWN = 0x2
    }
}
