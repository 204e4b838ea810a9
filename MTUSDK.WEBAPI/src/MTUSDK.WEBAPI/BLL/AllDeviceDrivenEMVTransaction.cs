/*
 * Runs a device-driven EMV transaction in two phases and gathers its ARQC and batch data into one
 * SmartCardResponse. In the Initialized state, Start connects, subscribes to device events and
 * starts a Transaction built from the request. OnEvent then records the ARQC, records batch data
 * and maps transaction status codes to end states; an ARQC outside QwickChipMode moves the
 * operation to Processing. GetBusinessLogic stores an acquirer response, and a later Start in the
 * Processing state turns it into an authorization payload for the device. MakeResponse is the
 * common exit, and it holds an end state back briefly so that batch data can still reach the final
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MTUSDK.WEBAPI.Models;
using MTUSDK.WEBAPI.Helper;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.BLL
{
    public class AllDeviceDrivenEMVTransaction : BasicBusinessLogic, IEventSubscriber
    {
        private SmartCardRequest Request;
        private SmartCardResponse response = new SmartCardResponse();
        /// <summary>
        /// Hex form of the ARQC bytes, kept because Start needs it again to build the authorization
        /// payload.
        /// </summary>
        private string ARQC;
        /// <summary>
        /// Hex form of the batch bytes; MakeResponse treats a non-empty value as proof that the
        /// batch has arrived.
        /// </summary>
        private string Batch;
        /// <summary>
        /// Set by GetBusinessLogic; Start enters the authorization branch only when this is
        /// non-null.
        /// </summary>
        private SendAcquireResponseRequest Arpc;
        /// <summary>
        /// True while a delayed End is pending. A batch that arrives first clears it, so the
        /// delayed task then does nothing.
        /// </summary>
        private bool EndScheduled = false;
        private EMVTransactionState EndState = EMVTransactionState.Approved; // what the status before the batch said

        public AllDeviceDrivenEMVTransaction(IDevice device, SmartCardRequest request) : base(device)
        {
            Request = request;
            response.DeviceID = string.IsNullOrWhiteSpace(request.DeviceID) ? Device.Name : request.DeviceID;
            response.TransactionOutput = new SmartCardTransactionOutput();

            // Start checks for Initialized to recognise the first call.
            State = BL_State.Initialized;
            Name = "EMV Transaction";
        }

        ~AllDeviceDrivenEMVTransaction()
        {
            // Routing the finalizer through Dispose makes the unsubscribe happen even when
            // Terminate was never called.
            Dispose();
        }

        public override void Dispose()
        {
            // Exceptions from unsubscribing are swallowed so that disposal, which also runs from
            // the finalizer, still reaches base.Dispose.
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch
            {

            }
            base.Dispose();
        }

        public override IBusinessLogic GetBusinessLogic(Type BusinessLogicType, object request)
        {
            // A SendCommandRequest is handed to a separate business logic object for the same
            // device, so the command runs as its own operation.
            if (BusinessLogicType == typeof(SendCommand) && typeof(SendCommandRequest).IsAssignableFrom(request.GetType())) //Send a command to a device
            {
                return BusinessLogicManager.GetBusinessLogic(Device, request as SendCommandRequest);
            }

            // An acquirer response is stored, and this same instance is returned so that a later
            // Start call in the Processing state can send it. Any other request type gives null.
            if (typeof(SendAcquireResponseRequest).IsAssignableFrom(request.GetType()))//For EMV
            {
                Arpc = request as SendAcquireResponseRequest;
                return this;
            }
            return null;
        }


        public void OnEvent(EventType eventType, IData data)
        {
            if (eventType == EventType.TransactionStatus)
            {
                Logger.Log("EMV status," + data.StringValue);
                TransactionStatus status = TransactionStatusBuilder.GetStatusCode(data.StringValue);

                // OperationStatus is refreshed on every status event, including statuses the
                // switch below does not handle.
                response.TransactionOutput.OperationStatus = DynaPro.GetOpStatus(status);

                switch (status)
                {
                    // Complete and QuickChipDeferred end as Approved with the message "Host
                    // decides". Statuses not listed in this switch change only OperationStatus.
                    case TransactionStatus.Complete:
                    case TransactionStatus.QuickChipDeferred:
                        MakeResponse(EMVTransactionState.Approved, "Host decides");
                        break;

                    case TransactionStatus.Approved:
                        MakeResponse(EMVTransactionState.Approved, "Approved");
                        break;

                    case TransactionStatus.Declined:
                        MakeResponse(EMVTransactionState.Declined, "Declined");
                        break;

                    case TransactionStatus.Timeout:
                        MakeResponse(EMVTransactionState.Timeout, "Timeout");
                        break;
                    case TransactionStatus.Cancelled:
                    case TransactionStatus.WaitForCardTimeout:
                        MakeResponse(EMVTransactionState.Cancelled, "Cancelled");
                        break;

                    case TransactionStatus.CommunicationError:
                    case TransactionStatus.EMVError:
                    case TransactionStatus.ICCCancelled:
                        MakeResponse(EMVTransactionState.Error, "Error occurred");
                        break;
                }
            }
            else if (eventType == EventType.TransactionDataARQC)
            {
                // The hex copy is kept for building the authorization payload in Start.
                ARQC = MagTek.utils.ByteArrayToHexString(data.ByteArray);
                Logger.Log("EMV ARQC," + data.ByteArray.Length + " bytes"); // it holds the cardholder name

                response.TransactionOutput.RawARQCData = data.ByteArray;
                response.TransactionOutput.ARQCData = ARQC;
                response.TransactionOutput.DataType = SmartCardDataType.ARQC;
                response.TransactionOutput.TransactionType = SmartCardTransactionType.EMV_ARQC;

                // The helper returns a response object, which replaces the field.
                response = CommonHelper.ParseTLVResponse(response, data.ByteArray);

                // In QwickChipMode the operation never enters Processing, so Start's authorization
                // branch cannot run; the end comes from the status and batch events instead.
                if (!Request.QwickChipMode)
                {
                    MakeResponse(EMVTransactionState.WaitForAuthorization, "ARQC received");
                }
            }
            else if (eventType == EventType.TransactionDataBatch)
            {
                Batch = MagTek.utils.ByteArrayToHexString(data.ByteArray);
                Logger.Log("EMV BATCH," + data.ByteArray.Length + " bytes");

                response.TransactionOutput.RawBatchData = data.ByteArray;
                response.TransactionOutput.BatchData = Batch;
                response.TransactionOutput.DataType = SmartCardDataType.BATCH;
                response.TransactionOutput.TransactionType = SmartCardTransactionType.EMV_COMPLETE;

                response = CommonHelper.ParseTLVResponse(response, data.ByteArray, true);

                // Batch is now non-empty, so MakeResponse ends at once using EndState. EndState is
                // the state stored by an earlier status event, or Approved if none came first, and
                // the message becomes "Batch data received".
                MakeResponse(EndState, "Batch data received");
            }
            else if (eventType == EventType.ConnectionState)
            {
                Logger.Log("EMV Connection State," + data.StringValue);
                ConnectionState state = ConnectionStateBuilder.GetValue(data.StringValue);
                // Only a Disconnect ends the transaction; any other connection state is only
                // logged.
                if (state == ConnectionState.Disconnect)
                {
                    MakeResponse(EMVTransactionState.Error, "Device disconnected");
                }
            }
        }

        public override void Start()
        {
            try
            {
                if (State == BL_State.Initialized)
                {
                    // Explicit PaymentMethods take priority; when they are null, the methods are
                    // derived from CardType.
                    PaymentMethod[] methods = Request.PaymentMethods == null ? SmartCardRequest.GetPaymentMethods(Request.CardType) : SmartCardRequest.GetPaymentMethods(Request.PaymentMethods);

                    Connect();
                    Device.subscribeAll(this);
                    // When the request asks for it, any open device session is ended before the
                    // new transaction starts.
                    if (Request.EndSession)
                    {
                        Logger.Log("Try end session!");
                        Device.getDeviceControl().endSession();
                    }
                    Logger.Log(Device.Name + " - Start transaction ");
                    // Any positive ConfirmationWaitTime replaces WaitTime with the sum of the PIN
                    // and confirmation times. For example, WaitTime 30 with ConfirmationWaitTime 0
                    // keeps 30, while WaitTime 0 with PINEntryWaitTime 20 and ConfirmationWaitTime
                    // 10 gives 30.
                    int timeout = Request.WaitTime;
                    if (timeout <= 0 || Request.ConfirmationWaitTime > 0)
                    {
                        timeout = Request.PINEntryWaitTime + Request.ConfirmationWaitTime;
                    }

                    Transaction transaction = new Transaction(methods.ToList(), Request.Amount.ToString(), Request.CashBack.ToString(), Request.QwickChipMode, ableToProceedWithDebitneedIPEK: true);
                    // The byte cast keeps only the low 8 bits, so a computed timeout of 300
                    // becomes 44.
                    transaction.Timeout = (byte)timeout;
                    transaction.TransactionType = (byte)Request.TransactionType;

                    if (!string.IsNullOrWhiteSpace(Request.AdditionalTags))
                    {
                        List<TLVObject> tlvList = TLVParser.parseTLVHexString(Request.AdditionalTags);

                        // Only the six tags in the switch are copied onto their matching
                        // Transaction fields, and any other tag is ignored. Matching ignores case
                        // because of ToUpper, and a repeated tag overwrites the earlier value.
                        foreach (TLVObject t in tlvList)
                        {
                            switch (t.getTagHexString().ToUpper())
                            {
                                case ("9F7C"):
                                    {
                                        transaction.MerchantCustomData = t.getValueByteArray();
                                        break;
                                    }
                                case ("5F2A"):
                                    {
                                        transaction.CurrencyCode = t.getValueByteArray();
                                        break;
                                    }
                                case ("5F36"):
                                    {
                                        transaction.CurrencyExponent = t.getValueByteArray();
                                        break;
                                    }
                                case ("9F53"):
                                    {
                                        transaction.TransactionCategory = t.getValueByteArray();
                                        break;
                                    }
                                case ("9F15"):
                                    {
                                        transaction.MerchantCategory = t.getValueByteArray();
                                        break;
                                    }
                                case ("9F16"):
                                    {
                                        transaction.MerchantID = t.getValueByteArray();
                                        break;
                                    }
                            }
                        }
                    }

                    // OperationStatus 0 marks a started transaction. A failed start sets 1 and
                    // ends the operation with Error immediately.
                    if (Device.startTransaction(transaction))
                    {
                        response.TransactionOutput.OperationStatus = 0;
                    }
                    else
                    {
                        response.TransactionOutput.OperationStatus = 1;
                        MakeResponse(EMVTransactionState.Error, "failed to start transaction");
                    }
                }
                else if (State == BL_State.Processing && Arpc != null)
                {
                    DeviceType type = Device.getConnectionInfo().getDeviceType();

                    // Without an explicit Approval, ApprovalStatus 0 means approved and any other
                    // value means declined, and Z3 is forced false. For example, ApprovalStatus 5
                    // builds a decline ARPC.
                    if (!Arpc.Approval.HasValue)
                    {
                        Arpc.Approval = Arpc.ApprovalStatus == 0;
                        Arpc.Z3 = false;
                    }

                    string arpc = CommonHelper.BuildARPC(Arpc.Approval.Value, Arpc.Z3, Arpc.IssuerAuthenticationData, Arpc.IssuerScriptTemplate1, Arpc.IssuerScriptTemplate2);

                    // DynaFlex and the DynaMax, DynaPad and DynaPro group use different payload
                    // builders but the same send call. Only a failed send ends the operation here;
                    // after a successful send, the end comes through later device events.
                    if (type == DeviceType.MTUSDKDYNAFLEX)
                    {
                        string payload = DynaFlex.buildAuthorizationPayload(ARQC, arpc);

                        Logger.Log(Device.Name + " - Authorization - " + payload);
                        bool success = Device.sendAuthorization(new BaseData(MagTek.utils.HexStringToByteArray(payload)));
                        if (!success)
                        {
                            MakeResponse(EMVTransactionState.Error, "Failed to send authorization data - " + payload);
                        }
                    }
                    else if(type == DeviceType.MTUSDKDYNAMAX || type == DeviceType.MTUSDKDYNAPAD|| type == DeviceType.MTUSDKDYNAPRO)
                    {
                        string payload = DynaPro.buildAuthorizationPayload(ARQC, arpc);

                        Logger.Log(Device.Name + " - Authorization - " + payload);
                        bool success = Device.sendAuthorization(new BaseData(MagTek.utils.HexStringToByteArray(payload)));
                        if (!success)
                        {
                            MakeResponse(EMVTransactionState.Error, "Failed to send authorization data - " + payload);
                        }
                    }
                    else
                    {
                        MakeResponse(EMVTransactionState.Error, string.Format("Unsupported device - {0}", type));
                    }
                }
            }
            catch(Exception e)
            {
                MakeResponse(EMVTransactionState.Error, "Exception - "+ e.Message);
            }            
        }

        public override void Terminate()
        {
            // The device session is ended first, then base termination runs, then Dispose
            // unsubscribes this object from the device.
            Device.getDeviceControl().endSession();
            base.Terminate();
            Dispose();
        }


        private void MakeResponse(EMVTransactionState state, string message)
        {
            // ResultStatus is true only for Approved, except that WaitForAuthorization sets it to
            // true below while the operation stays in Processing.
            response.ResultStatus = state == EMVTransactionState.Approved;
            response.ResultMessage = message;
            switch (state)
            {
                case EMVTransactionState.WaitForAuthorization:
                    response.ResultStatus = true;
                    UpdateState(BL_State.Processing, message, response);
                    break;
                case EMVTransactionState.Approved:
                case EMVTransactionState.Declined:
                case EMVTransactionState.Timeout:
                case EMVTransactionState.Cancelled:
                    // Until batch data exists, End is deferred 3000 ms so a batch event can still
                    // finish the operation with its data. If no batch comes, the delayed task ends
                    // with the status message. For example: Declined arrives and EndState becomes
                    // Declined; a batch arrives 1 s later, and MakeResponse(Declined, "Batch data
                    // received") clears EndScheduled and ends with ResultStatus false.
                    if (string.IsNullOrWhiteSpace(Batch))
                    {
                        EndState = state;
                        EndScheduled = true;
                        Task.Run(async () =>
                        {
                            await Task.Delay(3000);
                            if (EndScheduled)
                            {
                                UpdateState(BL_State.End, message, response);
                            }
                        });
                    }
                    else {
                        // With batch data already present, any pending delayed end is cancelled
                        // and the operation finishes now.
                        EndScheduled = false;
                        UpdateState(BL_State.End, message, response);
                    }
                    break;
                // Errors end the operation at once, without waiting for batch data.
                case EMVTransactionState.Error:
                    UpdateState(BL_State.Error, message, response);
                    break;
            }
        }       
    }
}
