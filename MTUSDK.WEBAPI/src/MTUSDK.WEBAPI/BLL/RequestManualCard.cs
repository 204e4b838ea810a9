/*
 * Runs a manual card-entry transaction on a device and reports the result through the shared
 * business-logic state. Start subscribes this object to device events and starts a transaction
 * that lists only manual entry, taking its mode, beep and timeout from the request. Device events
 * then arrive at OnEvent, which fills one shared response object piece by piece and maps each
 * outcome to an EMVTransactionState. MakeResponse turns that state into a business-logic state
 * through UpdateState. The ARQC event must come before the card-data event, because it creates the
 * card-info object that the card data fills.
 */
using MagTek;
using MTPPSCRANET;
using MTUSDK.WEBAPI.Helper;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Headers;
using System.Web;
using System.Web.UI;

namespace MTUSDK.WEBAPI.BLL
{
    public class RequestManualCard : BasicBusinessLogic, IEventSubscriber
    {
        ManualCardRequest Request;
        /// <summary>
        /// One response object is filled by OnEvent across several events and handed to UpdateState
        /// on each change, so later events overwrite earlier fields such as DataBlob.
        /// </summary>
        ManualCardResponse response = new ManualCardResponse();

        DeviceType deviceType = DeviceType.UNKNOWN;
        /// <summary>
        /// Holds the hex text of the last MANUAL_ENTRY_ARQC payload; it is also copied into
        /// response.DataBlob until card data replaces it there.
        /// </summary>
        string ARQC;

        public RequestManualCard(IDevice device, ManualCardRequest request) : base(device)
        {
            Request = request;

            // DeviceID falls back to the device's own name when the request leaves it null, empty
            // or whitespace.
            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;
            // Card output starts null and is created only on the ARQC event, so feature statuses
            // before that are stored only in response.StatusCode.
            response.CardManualOutput = null;

            Name = "Manual Card";

            deviceType = Device.getConnectionInfo().getDeviceType();
        }

        ~RequestManualCard()
        {
            try
            {
                // Unsubscribes this object from device events when it is finalized; exceptions are
                // swallowed because one escaping a finalizer would end the process.
                Device?.unsubscribeAll(this);
            }
            catch { }
        }

        /// <summary>
        /// Stores the message, then picks the business-logic state from the EMV outcome:
        /// WaitForAuthorization gives Processing, the four final outcomes give End and Error gives
        /// Error.
        /// </summary>
        private void MakeResponse(EMVTransactionState state, string message)
        {
            response.ResultMessage = message;
            switch (state)
            {
                case EMVTransactionState.WaitForAuthorization:
                    UpdateState(BL_State.Processing, message, response);
                    break;
                // All four final outcomes set ResultStatus true, so it means the entry reached an
                // answer, not that it was approved; for example TIME_OUT gives ResultStatus true,
                // the message "Timeout" and the state End.
                case EMVTransactionState.Approved:
                case EMVTransactionState.Declined:
                case EMVTransactionState.Timeout:
                case EMVTransactionState.Cancelled:
                    response.ResultStatus = true;
                    UpdateState(BL_State.End, message, response);
                    break;
                case EMVTransactionState.Error:
                    response.ResultMessage = message;
                    UpdateState(BL_State.Error, message, response);
                    break;
                // Any other state only records the message and leaves the business-logic state as
                // it was.
                default:
                    break;
            }
        }

        public override void Start()
        {
            try
            {
                // Start acts only from Initialized, so calling it again after the state has moved
                // on does nothing.
                if (State == BL_State.Initialized)
                {
                    List<PaymentMethod> payments = new List<PaymentMethod>() {
                        PaymentMethod.ManualEntry
                    };

                    // The subscription is made before startTransaction, so status events raised
                    // while the transaction starts reach OnEvent.
                    Device.subscribeAll(this);

                    Logger.Log(Device.Name + " - Start transaction ");
                    //Start Transaction
                    Transaction inTrans = new Transaction(payments, Request.Amount.ToString(), "0", false, false);
                    // Each byte cast keeps only the low 8 bits in an unchecked context; for
                    // example a WaitTime of 300 becomes 44.
                    inTrans.ManualEntryType = (byte)Request.Mode;
                    inTrans.ManualEntrySound = (byte)Request.Beep;
                    inTrans.Timeout = (byte)Request.WaitTime;

                    // A false return ends the request in Error at once; on success the outcome is
                    // left to OnEvent.
                    if (!Device.startTransaction(inTrans))
                    {
                        MakeResponse(EMVTransactionState.Error, "failed to start transaction");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while starting is turned into an Error state with its
                // message instead of leaving Start.
                MakeResponse(EMVTransactionState.Error, "Exception - " + ex.Message);
            }
        }

        public override void Terminate()
        {
            base.Terminate();
        }


        public void OnEvent(EventType eventType, IData data)
        {
            if (eventType == EventType.TRANSACTION_STATUS)
            {
                // The status string from the device is parsed into a TransactionStatus and logged
                // before the switch.
                TransactionStatus Status = TransactionStatusBuilder.GetStatusCode(data.StringValue);
                Logger.Log(string.Format("Transaction Status - {0}", Status));

                switch (Status)
                {
                    // These statuses are only logged and change no state, TRANS_CANCELED among
                    // them; cancellation is reported only through AMOUNT_CANCELED or
                    // DATA_CANCELED.
                    case TransactionStatus.TRANS_CANCELED:
                    case TransactionStatus.TRANSACTION_ONGOING:
                    case TransactionStatus.AMOUNT_CONFIRMED:
                    case TransactionStatus.CANCEL_CONFIRMED:
                        //Ignore these commands
                        break;
                    case TransactionStatus.INVALID_OPERATION:
                        MakeResponse(EMVTransactionState.Error, "Quickchip is invalid for manual card entry");
                        break;

                    // DATA_CONFIRMED ends the request in the same way as APPROVED, but with its
                    // own message.
                    case TransactionStatus.DATA_CONFIRMED://Data confirmed
                        MakeResponse(EMVTransactionState.Approved, "Data received");
                        break;

                    case TransactionStatus.APPROVED:
                        MakeResponse(EMVTransactionState.Approved, "Approved");
                        break;
                    case TransactionStatus.DECLINED:
                        MakeResponse(EMVTransactionState.Declined, "Declined");
                        break;
                    case TransactionStatus.TIME_OUT:
                        MakeResponse(EMVTransactionState.Timeout, "Timeout");
                        break;

                    case TransactionStatus.AMOUNT_CANCELED:
                    case TransactionStatus.DATA_CANCELED:
                        MakeResponse(EMVTransactionState.Cancelled, "Cancelled");
                        break;

                    case TransactionStatus.TRANS_FAILED:
                    case TransactionStatus.INVALID_CARD:
                    case TransactionStatus.PIN_TOO_SHORT:
                        MakeResponse(EMVTransactionState.Error, "Error occurred");
                        break;
                    // Statuses not listed above are logged and otherwise ignored.
                    default:
                        break;
                }
            }
            else if (eventType == EventType.OPERATION_STATUS)
            {
                MTUSDKNET.OperationStatus Status = OperationStatusBuilder.GetStatusCode(data.StringValue);
                if (Status == MTUSDKNET.OperationStatus.OP_ERROR)
                {
                    // Only OP_ERROR ends the request, and the raw status string becomes the result
                    // message.
                    MakeResponse(EMVTransactionState.Error, data.StringValue);
                }
            }
            else if (eventType == EventType.FEATURE_STATUS)
            {
                Logger.Log("Feature Status - " + data.StringValue);

                DeviceFeature feature = FeatureStatusBuilder.GetDeviceFeature(data.StringValue);
                FeatureStatus Status = FeatureStatusBuilder.GetFeatureStatus(data.StringValue);
                // The feature status becomes a byte code that is always stored on the response,
                // and on the card output once that exists.
                byte opStatus = DynaPro.GetOpStatus(Status);
                response.StatusCode = opStatus;
                if (response.CardManualOutput != null) // no card data yet before the manual entry ARQC
                {
                    response.CardManualOutput.CardOperationStatus = opStatus;
                }
            }
            else if (eventType == EventType.MANUAL_ENTRY_ARQC)
            {
                // The ARQC bytes become hex text for DataBlob, and a fresh card-info object is
                // created for the card-data event to fill.
                ARQC = utils.ByteArrayToHexString(data.ByteArray);
                response.DataBlob = ARQC;
                response.CardManualOutput = new MTPPSCRACardInfo();
                Logger.Log("ARQC - " + ARQC);
            }
            else if (eventType == EventType.MANUAL_ENTRY_CARD_DATA)
            {
                MTPPSCRACardInfo info = response.CardManualOutput;
                // The object is passed by ref so GetCardData can fill or replace it, and the
                // result is written back to the response.
                DynaPro.GetCardData(data.ByteArray, ref info);
                response.CardManualOutput = info;
                // DataBlob now holds the card-data hex and no longer the ARQC hex; the ARQC field
                // still keeps the ARQC.
                response.DataBlob = data.ByteArray.ByteArrayToHexString();
                Logger.Log("Card Data - " + response.DataBlob);
                // Card data ends the request with ResultStatus true and the End state.
                MakeResponse(EMVTransactionState.Approved, "Card information entered");
            }
            else if (eventType == EventType.CONNECTION_STATE)
            {
                if (ConnectionStateBuilder.GetValue(data.StringValue) == ConnectionState.Disconnected)
                {
                    // Losing the connection ends the request in Error; other connection states are
                    // ignored.
                    MakeResponse(EMVTransactionState.Error, "Device disconnected");
                }
            }
        }
        
    }
}
