/*
 * Reads a card's PAN and then collects an encrypted PIN in one device request, and returns both
 * through the shared business-logic state. Start connects, subscribes to device events and calls
 * requestPAN with the payment methods and wait time from the request. OnEvent stores the parsed
 * PAN fields when MSR data arrives, but only PIN data ends the request with success. Failure
 * feature statuses or an operation error end it in Error. On MPPSCRA devices EndPan sends a
 * closing request, both after an MSR read and on Terminate.
 */
using MagTek;
using MTUSDK.WEBAPI.Helper;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.BLL
{
    public class RequestPAN : BasicBusinessLogic, IEventSubscriber
    {
        EnterPANRequest Request;

        EnterPANResponse response = new EnterPANResponse();

        DeviceType deviceType = DeviceType.UNKNOWN;
        bool isEndPan;

        public RequestPAN(IDevice device, EnterPANRequest request) : base(device)
        {
            Request = request;

            // DeviceID falls back to the device name when the request leaves it blank.
            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;

            Name = "Request PAN";

            deviceType = Device.getConnectionInfo().getDeviceType();
        }

        ~RequestPAN()
        {
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch { }
        }   

        /// <summary>
        /// ResultStatus mirrors the flag, and the flag also selects the state: true gives End and
        /// false gives Error.
        /// </summary>
        private void MakeResponse(bool success, string message)
        {
            response.ResultStatus = success;
            response.ResultMessage = message;
            UpdateState(success ? BL_State.End : BL_State.Error, message, response);
        }

        public override void Start()
        {
            // Exceptions from Connect, subscribeAll or GetPaymentMethods leave Start, because
            // nothing here catches them.
            Connect();

            Device.subscribeAll(this);

            // One call asks for both the card read and the PIN entry; both waits use the same
            // WaitTime, cast to byte.
            if (!Device.requestPAN(
                new PANRequest()
                {
                    PaymentMethods = GetPaymentMethods(Request.PaymentMethods).ToList(),
                    Timeout = (byte)Request.WaitTime,
                },
                new PINRequest(//PIN Request (Encryption Only)
                    (byte)Request.WaitTime,// Wait Time (Second)													
                    1,//Display Message 1 - Processing, 2 - Enter PIN														
                    4,//Min PIN Length															
                    12,//Max PIN Length															
                    0,//Input Tones 0 - Disable, 1 - Enable															
                    0,//PIN Output Format 0 - PIN Only, 				
                    "")//PAN for PIN Output Format 1 - (ISO-9564 Format 0 - PIN||PAN, no 0x00 padding), 	
									//Format 2 - IBM3624, Format 3 - (ISO-9564 Format 0 - PIN||PAN, PAN padded with 0x00										
                ))
            {
                // A false return fails at once; otherwise the request stays open until PIN data or
                // an error event arrives.
                MakeResponse(false, "Failed to start PIN request!");
            }
        }

        public override void Terminate()
        {
            if (deviceType == DeviceType.MPPSCRA) //If msr swiped msr cancel is required 
            {
                // On MPPSCRA the closing request with a failure display code is sent before the
                // base teardown runs.
                EndPan(false);
            }
            base.Terminate();
        }

        /// <summary>
        /// Sends requestPAN again with the same payment methods and wait time but display code 0xff
        /// on success or 0xfe otherwise; its return value is ignored, and other device types send
        /// nothing.
        /// </summary>
        public void EndPan(bool success)
        {
            if (deviceType == DeviceType.MPPSCRA) //If msr swiped msr cancel is required 
            {
                isEndPan = true;
                Device.requestPAN(new PANRequest()
                {
                    PaymentMethods = GetPaymentMethods(Request.PaymentMethods).ToList(),
                    Timeout = (byte)Request.WaitTime
                },
                new PINRequest(//PIN Request (Encryption Only)
                                (byte)Request.WaitTime,// Wait Time (Second)
                                (byte)(success ? 0xff : 0xfe),//Display Message 1 - Processing, 2 - Enter PIN
                                (byte)4,//MinPINLength
                                (byte)12,//MaxPINLength
                                (byte)0,//InputTones
                                (byte)0,//PIN Output Format 0 - PIN Only, 
                                ""
                                ));
            }
        }

        public void OnEvent(EventType eventType, IData data)
        {
            // Every event is logged with its type and string value before it is handled.
            Logger.Log($"{eventType} - {data.StringValue}");
            if (eventType == EventType.MSR_CARD_DATA)
            {
                if (deviceType == DeviceType.MPPSCRA) //If msr swiped msr cancel is required 
                {
                    // On MPPSCRA the closing request is sent as soon as card data arrives, before
                    // that data is parsed.
                    EndPan(true);
                }
                // MSR data only fills KSN, Data and EncryptionType; the request stays open until
                // the PIN arrives.
                MTUSDKNET.PANData panData = PANDataBuilder.GetPANData(deviceType, data.ByteArray);
                response.KSN = utils.ByteArrayToHexString(panData.KSN);
                response.Data = utils.ByteArrayToHexString(panData.Data);
                response.EncryptionType = panData.EncryptionType;
                
            }
            else if (eventType == EventType.PIN_DATA)
            {
                MTUSDKNET.PINData pinData = PINDataBuilder.GetPINData(deviceType, data.ByteArray);

                response.PIN = new Models.PINData();
                response.PIN.KSN = utils.ByteArrayToHexString(pinData.KSN);
                response.PIN.PINBlock = utils.ByteArrayToHexString(pinData.PINBlock);
                response.PIN.Format = pinData.Format;
                response.PIN.EncryptionType = pinData.EncryptionType;

                // PIN data is the only success path; the response then holds the PIN and also the
                // PAN fields if MSR data came first.
                MakeResponse(true, "PAN and PIN received");
            }
            else if (eventType == EventType.FEATURE_STATUS)
            {
                Logger.Log("Feature Status - " + data.StringValue);

                DeviceFeature feature = FeatureStatusBuilder.GetDeviceFeature(data.StringValue);
                FeatureStatus Status = FeatureStatusBuilder.GetFeatureStatus(data.StringValue);

                // Failure statuses of any feature end the request in Error with the raw status
                // string; other statuses are logged only.
                switch (Status)
                {
                    case FeatureStatus.TIME_OUT:
                    case FeatureStatus.CANCEL:
                    case FeatureStatus.ERROR:
                    case FeatureStatus.REMOVED:
                    case FeatureStatus.APDU_ERR:
                        MakeResponse(false, data.StringValue);
                        break;

                    default:
                        break;
                }
            }
            else if (eventType == EventType.OPERATION_STATUS)
            {
                MTUSDKNET.OperationStatus Status = OperationStatusBuilder.GetStatusCode(data.StringValue);
                if (Status == MTUSDKNET.OperationStatus.OP_ERROR)
                {
                    MakeResponse(false, data.StringValue);
                }
            }
        }

        /// <summary>
        /// Converts payment-method names into PaymentMethod values; it is called by both Start and
        /// EndPan.
        /// </summary>
        internal static PaymentMethod[] GetPaymentMethods(string[] Payments)
        {
            HashSet<PaymentMethod> methods = new HashSet<PaymentMethod>();
            // A null or empty list throws InvalidDataContractException instead of returning an
            // empty array.
            if (Payments == null || Payments.Length < 1) { throw new InvalidDataContractException("Need payment methods like \"[MSR,Contact,Contactless]\" "); }
            else
            {
                foreach (var p in Payments)
                {
                    // Names are compared in upper case, so matching ignores case, and the HashSet
                    // drops repeats: ["msr","MSR","contact"] gives MSR and Contact. Any other
                    // name, such as "NFC", throws NotSupportedException and rejects the whole
                    // list.
                    if (p.ToUpper() == "MSR") { methods.Add(PaymentMethod.MSR); }
                    else if (p.ToUpper() == "CONTACT") { methods.Add(PaymentMethod.Contact); }
                    else if (p.ToUpper() == "CONTACTLESS") { methods.Add(PaymentMethod.Contactless); }
                    else throw new NotSupportedException(p + " is not supported");
                }
            }
            return methods.ToArray();
        }
    }
}
