/*
 * Exposes Web API actions that drive card-reader devices through the static DeviceManager and
 * BusinessLogicManager. Most actions follow one path. They look up the device by the request's
 * DeviceID and get a business-logic object for that device and request. They then call Start and
 * block on WaitForNextUpdate, returning the update's AttachedObject when it has the expected
 * response type. When the device is unknown, no business logic is built, or the update carries
 * another type, the action builds a failure response or throws. ConnectDevice yields the ID that
 * later actions send as DeviceID, and the release actions drop it again; the device registry lives
 * in the managers, not in the controller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.Http;
using MTUSDK.WEBAPI;
using MTUSDK.WEBAPI.BLL;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace VELLATIA.WEBAPI.Controllers
{
    /// <summary>
    /// Controller implementing IMTUSDKv1 with no fields of its own, so all state shared between
    /// requests goes through the static DeviceManager and BusinessLogicManager calls.
    /// </summary>
    public class VELLATIAController : ApiController, IMTUSDKv1
    {
        /// <summary>
        /// Finalizer with an empty body; no device or business logic is released here, so releasing
        /// devices depends on the ReleaseDevice and ReleaseDeviceEx actions.
        /// </summary>
        ~VELLATIAController()
        {
        }

        /// <summary>
        /// Returns a fixed two-element array and touches no device, so it shows only that the web
        /// API is reachable, not that any reader is connected.
        /// </summary>
        [HttpGet]
        public IEnumerable<string> CheckHealth()
        {
            return new string[] {"TelsaLio VELLATIA WEB API", "OK"};
        }


        /// <summary>
        /// Derives a reference address from the device type, connection type and address, then
        /// hands all of them, plus the request certificate cast to the SDK CertificateInfo type, to
        /// DeviceManager.ConnectDevice. The returned string is the ID later actions send as
        /// DeviceID. There is no null-request check or try/catch here, so an exception from either
        /// manager call reaches the framework.
        /// </summary>
        public ConnectDeviceResponse ConnectDevice(ConnectDeviceRequest request)
        {
            //Prepare Reference Address
            string referenceAddress =
                DeviceManager.GetReferenceAddress(request.DeviceType, request.ConnectionType, request.DeviceAddress);

            // A null, empty or whitespace ID is the only failure signal; the failure response
            // still echoes that ID unchanged.
            string deviceID = DeviceManager.ConnectDevice( request.DeviceType, request.ConnectionType,
                request.DeviceAddress,
                referenceAddress, (MTUSDKNET.CertificateInfo) request.Certificate);
            if (string.IsNullOrWhiteSpace(deviceID)) return new ConnectDeviceResponse
            {
                DeviceID = deviceID,
                ResultStatus = false,
                ResultMessage = "Failed to connect device"
            };

            return new ConnectDeviceResponse
            {
                DeviceID = deviceID,
                ResultStatus = true,
                ResultMessage = "Connected"
            };
        }

        /// <summary>
        /// Runs the DisplayMessage business logic for a connected device and returns its
        /// DisplayMessageResponse. Unlike most actions, the whole body sits in try/catch, so an
        /// exception becomes a failure response whose message wraps the exception text rather than
        /// an HTTP error.
        /// </summary>
        public DisplayMessageResponse DisplayMessage(DisplayMessageRequest request)
        {
            try
            {
                // Checked first so that the main path never reads DeviceID from a null request.
                if (request == null)
                    return new DisplayMessageResponse
                    {
                        ResultStatus = false,
                        ResultMessage = "Invalid request"
                    };
                // GetDevice yields null when DeviceID names no connected device; that case falls
                // through to the "Cannot open device" response below.
                IDevice device = DeviceManager.GetDevice(request.DeviceID);
                if (device != null)
                {
                    // The typeof argument picks the business-logic class to build. A null result
                    // means nothing was created or started, so this branch returns without calling
                    // Terminate.
                    IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, typeof(DisplayMessage), request);
                    if (bl == null)
                        return new DisplayMessageResponse
                        {
                            ResultStatus = false,
                            DeviceID = request.DeviceID,
                            ResultMessage = "Cannot initialize display message function!"
                        };
                    bl.Start();
                    // Waits for the request's WaitTime plus 5; with WaitTime 10 the value passed
                    // is 15.
                    BL_UpdatingInfo update = bl.WaitForNextUpdate(request.WaitTime + 5);
                    // An is-check is false for a null AttachedObject as well, so both "no result"
                    // and "result of another type" fall through to Terminate. The success path
                    // returns without calling Terminate.
                    if (update.AttachedObject is DisplayMessageResponse)
                        return update.AttachedObject as DisplayMessageResponse;
                    // Terminate runs only on this failure path, so the business logic is stopped
                    // before the generic "Unknown error" response goes back.
                    bl.Terminate();
                    return new DisplayMessageResponse
                    {
                        ResultStatus = false,
                        DeviceID = request.DeviceID,
                        ResultMessage = "Unknown error"
                    };
                }

                return new DisplayMessageResponse
                {
                    ResultStatus = false,
                    DeviceID = request.DeviceID,
                    ResultMessage = "Cannot open device - " + request.DeviceID
                };
            }
            catch (Exception ex)
            {
                return new DisplayMessageResponse
                {
                    ResultStatus = false,
                    DeviceID = request.DeviceID,
                    ResultMessage = "Exception (" + ex.Message + ")"
                };
            }
        }

        /// <summary>
        /// A null request or a blank DeviceID is treated as "release every device" rather than as
        /// an error, so an empty body releases all devices and still reports success.
        /// </summary>
        public ReleaseDeviceResponse ReleaseDevice(ReleaseDeviceRequest request)
        {
            try
            {
                if (request == null || string.IsNullOrWhiteSpace(request.DeviceID))
                {
                    DeviceManager.ReleaseAllDevice();
                    return new ReleaseDeviceResponse
                    {
                        DeviceID = "",
                        ResultStatus = true,
                        ResultMessage = "All devices are released!"
                    };
                }

                // An unknown ID is a failure here, unlike the blank ID handled above.
                IDevice dev = DeviceManager.GetDevice(request.DeviceID);
                if (dev != null)
                {
                    // The name is captured before ReleaseDevice so the success message can still
                    // report it after the device has been released.
                    var name = dev.Name;
                    DeviceManager.ReleaseDevice(dev);
                    return new ReleaseDeviceResponse
                    {
                        DeviceID = request.DeviceID,
                        ResultStatus = true,
                        ResultMessage = "Device(" + name + ") is released!"
                    };
                }

                return new ReleaseDeviceResponse
                {
                    DeviceID = request.DeviceID,
                    ResultStatus = false,
                    ResultMessage = "Device is not open!"
                };
            }
            catch (Exception ex)
            {
                return new ReleaseDeviceResponse
                {
                    DeviceID = request.DeviceID,
                    ResultStatus = false,
                    ResultMessage = "Unknown exception - " + ex.Message
                };
            }
        }

        /// <summary>
        /// Ends the EMV session, showing the caller's closing message, before releasing the device.
        /// It has no release-all branch for a blank or null ID.
        /// </summary>
        public ReleaseDeviceResponse ReleaseDeviceEx(ReleaseDeviceExRequest request)
        {
            try
            {
                IDevice dev = DeviceManager.GetDevice(request.DeviceID);
                if (dev != null)
                {
                    // The returned response is ignored; only a throw changes the outcome.
                    // RequestEndEMVSession throws on timeout, and that exception lands in this
                    // method's catch, so the device is then not released and the response reports
                    // failure.
                    RequestEndEMVSession(new EndEMVSessionRequest
                    {
                        DeviceID = request.DeviceID,
                        EndSessionDisplayMessage = request.EndSessionDisplayMessage
                    });
                    var name = dev.Name;
                    DeviceManager.ReleaseDevice(dev);
                    return new ReleaseDeviceResponse
                    {
                        DeviceID = request.DeviceID,
                        ResultStatus = true,
                        ResultMessage = "Device(" + name + ") is released!"
                    };
                }

                return new ReleaseDeviceResponse
                {
                    DeviceID = request.DeviceID,
                    ResultStatus = false,
                    ResultMessage = "Device is not open!"
                };
            }
            catch (Exception ex)
            {
                return new ReleaseDeviceResponse
                {
                    DeviceID = request.DeviceID,
                    ResultStatus = false,
                    ResultMessage = "Unknown exception - " + ex.Message
                };
            }
        }

        /// <summary>
        /// Same start-and-wait pattern as DisplayMessage, waiting WaitTime plus 5, but without a
        /// null-request check or try/catch, so a null request or a throwing manager call reaches
        /// the framework.
        /// </summary>
        public CardSwipeResponse RequestCardSwipe(CardSwipeRequest request)
        {
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, typeof(RequestCardSwipe), request);
                if (bl == null)
                    return new CardSwipeResponse
                    {
                        ResultStatus = false,
                        DeviceID = request.DeviceID,
                        ResultMessage = "Cannot initialize swipe card function!"
                    };
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(request.WaitTime + 5);
                if (update.AttachedObject is CardSwipeResponse)
                    return update.AttachedObject as CardSwipeResponse;
                bl.Terminate();
                return new CardSwipeResponse
                {
                    ResultStatus = false,
                    DeviceID = request.DeviceID,
                    ResultMessage = "Unknown error"
                };
            }

            return new CardSwipeResponse
            {
                ResultStatus = false,
                DeviceID = request.DeviceID,
                ResultMessage = "Cannot open device - " + request.DeviceID
            };
        }

        /// <summary>
        /// Builds business logic with a null device, so listing needs no open device. It waits a
        /// fixed 5 instead of a caller-supplied time.
        /// </summary>
        public ListDeviceResponse RequestDeviceList(ListDeviceRequest request)
        {
            var bl = BusinessLogicManager.GetBusinessLogic(null, request);
            // Both failure paths return Devices set to null with no status or message, and neither
            // calls Terminate.
            if (bl == null)
                return new ListDeviceResponse
                {
                    Devices = null
                };
            bl.Start();
            var update = bl.WaitForNextUpdate(5);
            if (update.AttachedObject is ListDeviceResponse)
                return update.AttachedObject as ListDeviceResponse;
            return new ListDeviceResponse
            {
                Devices = null
            };
        }

        /// <summary>
        /// Reports failure by throwing instead of returning a failure response. It throws
        /// TimeoutException when no DeviceStatusResponse arrives within WaitTime plus 5, after
        /// Terminate, and InvalidOperationException when the device is unknown.
        /// </summary>
        public DeviceStatusResponse RequestDeviceStatus(DeviceStatusRequest request)
        {
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, request);
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(request.WaitTime + 5);
                if (update.AttachedObject is DeviceStatusResponse)
                    return update.AttachedObject as DeviceStatusResponse;
                bl.Terminate();
                throw new TimeoutException("Timeout in request device status");
            }
            var msg = "Cannot open device " + request.DeviceID;
            throw new InvalidOperationException(msg);
        }

        /// <summary>
        /// Same throwing style as RequestDeviceStatus, but the wait is a fixed 5 and does not
        /// depend on the request.
        /// </summary>
        public RequestEMVTagsResponse RequestEMVTags(RequestEMVTagsRequest request)
        {
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, request);
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(5);
                if (update.AttachedObject is RequestEMVTagsResponse)
                    return update.AttachedObject as RequestEMVTagsResponse;
                bl.Terminate();
                throw new TimeoutException("Timeout in request end device session");
            }
            var msg = "Cannot open device " + request.DeviceID;
            throw new InvalidOperationException(msg);
        }

        /// <summary>
        /// Ends the device's EMV session and, unlike the other actions, calls Dispose on the
        /// business logic on both paths. On success it disposes before returning the response. On
        /// failure it calls Terminate, then Dispose, then throws TimeoutException, which
        /// ReleaseDeviceEx relies on to stop its release.
        /// </summary>
        public EndEMVSessionResponse RequestEndEMVSession(EndEMVSessionRequest request)
        {
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, request);
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(5);
                // AttachedObject is read after Dispose on the success path, so the response object
                // must remain usable after the business logic is disposed.
                if (update.AttachedObject is EndEMVSessionResponse)
                {
                    bl.Dispose();
                    return update.AttachedObject as EndEMVSessionResponse;
                }

                bl.Terminate();
                bl.Dispose();
                throw new TimeoutException("Timeout in request end device session");
            }
            var msg = "Cannot open device " + request.DeviceID;
            throw new InvalidOperationException(msg);
        }

        /// <summary>
        /// Runs manual card entry with a fixed wait of 30. Any wait time in the request is not read
        /// here.
        /// </summary>
        public ManualCardResponse RequestManualCard(ManualCardRequest request)
        {
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, typeof(RequestManualCard), request);
                if (bl == null)
                    return new ManualCardResponse
                    {
                        DeviceID = request.DeviceID,
                        ResultStatus = false,
                        ResultMessage = "Cannot initialize manual card entry!"
                    };
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(30);
                if (update.AttachedObject is ManualCardResponse)
                    return update.AttachedObject as ManualCardResponse;
                bl.Terminate();
                return new ManualCardResponse
                {
                    DeviceID = request.DeviceID,
                    ResultStatus = false,
                    ResultMessage = "Unknown error"
                };
            }

            return new ManualCardResponse
            {
                DeviceID = request.DeviceID,
                ResultStatus = false,
                ResultMessage = "Cannot open device - " + request.DeviceID
            };
        }
        /// <summary>
        /// Takes no request. It asks GetDevice with an empty string and reports on whichever device
        /// that returns.
        /// </summary>
        public DeviceOperationStatusResponse RequestOperationStatus()
        {
            IDevice device = DeviceManager.GetDevice("");
            if (device != null)
            {
                // BUSY when the manager reports a current business logic for the device and IDLE
                // when it reports none. No new business logic is created or started, so the query
                // has no side effect on the device.
                IBusinessLogic bl= BusinessLogicManager.GetCurrentBusinesLogic(device);
               
                return new DeviceOperationStatusResponse
                {
                    DeviceID = device.Name??"",
                    OperationStatus = bl==null?MTUSDK.WEBAPI.Models.OperationStatus.IDLE:MTUSDK.WEBAPI.Models.OperationStatus.BUSY
                };
            }

            // UNKNOWN is used only when GetDevice returns no device for the empty ID.
            return new DeviceOperationStatusResponse
            {
                DeviceID = "",
                OperationStatus = MTUSDK.WEBAPI.Models.OperationStatus.UNKNOWN
            };
        }
        /// <summary>
        /// Starts a PIN entry in which the PAN comes from the card, and waits WaitTime plus 5. With
        /// WaitTime 30 the wait is 35.
        /// </summary>
        public RequestPINWithPANFromCardResponse RequestPINWithPANFromCard(RequestPINWithPANFromCardRequest request)
        {
            if (request == null)
            {
                return new RequestPINWithPANFromCardResponse
                {
                    ResultStatus = false,
                    ResultMessage = "Invalid request!"
                };
            }
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                // The DynaFlexRequestPIN type is also requested in RequestPINWithSuppliedPAN and
                // EndPINSession. Only the request object differs, and only a
                // RequestPINWithPANFromCardResponse is accepted as the result here.
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, typeof(DynaFlexRequestPIN), request);
                if (bl == null)
                    return new RequestPINWithPANFromCardResponse
                    {
                        ResultStatus = false,
                        DeviceID = request.DeviceID,
                        ResultMessage = "Cannot initialize PIN function!"
                    };
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(request.WaitTime + 5);
                if (update.AttachedObject is RequestPINWithPANFromCardResponse)
                    return update.AttachedObject as RequestPINWithPANFromCardResponse;
                bl.Terminate();
                return new RequestPINWithPANFromCardResponse
                {
                    ResultStatus = false,
                    DeviceID = request.DeviceID,
                    ResultMessage = "Unknown error"
                };
            }

            return new RequestPINWithPANFromCardResponse
            {
                ResultStatus = false,
                DeviceID = request.DeviceID,
                ResultMessage = "Cannot open device - " + request.DeviceID
            };
        }

        /// <summary>
        /// Same flow as RequestPINWithPANFromCard, but with a caller-supplied PAN, and the result
        /// must be an EnterPINWithPANResponse.
        /// </summary>
        public EnterPINWithPANResponse RequestPINWithSuppliedPAN(EnterPINWithPANRequest request)
        {
            if (request == null)
            {
                return new EnterPINWithPANResponse
                {
                    ResultStatus = false,
                    ResultMessage = "Invalid request!"
                };
            }

            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, typeof(DynaFlexRequestPIN), request);
                if (bl == null)
                    return new EnterPINWithPANResponse
                    {
                        ResultStatus = false,
                        DeviceID = request.DeviceID,
                        ResultMessage = "Cannot initialize PIN function!"
                    };
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(request.WaitTime + 5);
                if (update.AttachedObject is EnterPINWithPANResponse)
                    return update.AttachedObject as EnterPINWithPANResponse;
                bl.Terminate();
                return new EnterPINWithPANResponse
                {
                    ResultStatus = false,
                    DeviceID = request.DeviceID,
                    ResultMessage = "Unknown error"
                };
            }

            // Only the device-not-found response sets State explicitly; the other failure
            // responses here leave it at its default.
            return new EnterPINWithPANResponse
            {
                ResultStatus = false,
                DeviceID = request.DeviceID,
                ResultMessage = "Cannot open device - " + request.DeviceID,
                State = PINSessionState.Unknown
            };
        }

        /// <summary>
        /// Ends a PIN session through the same DynaFlexRequestPIN type. A null business logic is
        /// reported as "no current PIN session", and State is set to Unknown.
        /// </summary>
        public EndPINSessionResponse EndPINSession(EndPinSessionRequest request)
        {
            if (request == null)
            {
                return new EndPINSessionResponse
                {
                    ResultStatus = false,
                    ResultMessage = "Invalid request!",
                    State = PINSessionState.Unknown
                };
            }

            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, typeof(DynaFlexRequestPIN), request);
                if (bl == null)
                    return new EndPINSessionResponse
                    {
                        ResultStatus = false,
                        DeviceID = request.DeviceID,
                        ResultMessage = "Cannot find current PIN Session!",
                        State = PINSessionState.Unknown
                    };
                bl.Start();
                // Fixed wait of 5; the end request carries no wait time into this call.
                BL_UpdatingInfo update = bl.WaitForNextUpdate(5);
                if (update.AttachedObject is EndPINSessionResponse)
                    return update.AttachedObject as EndPINSessionResponse;
                bl.Terminate();
                return new EndPINSessionResponse
                {
                    ResultStatus = false,
                    DeviceID = request.DeviceID,
                    ResultMessage = "Unknown error"
                };
            }

            return new EndPINSessionResponse
            {
                ResultStatus = false,
                DeviceID = request.DeviceID,
                ResultMessage = "Cannot open device - " + request.DeviceID
            };
        }

        /// <summary>
        /// Forwards the acquirer response into a smart-card transaction on the device. The return
        /// type is object, so either a SmartCardResponse or a SmartCardExResponse from the business
        /// logic is passed through unchanged.
        /// </summary>
        public object RequestSendAcquirerResponse(SendAcquireResponseRequest request)
        {
            // A null request throws a plain Exception instead of returning a failure object.
            if (request == null)
                throw new Exception("Invalid request!");
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                // Passes null in place of a business-logic type; a null result is reported as the
                // device not being in an EMV transaction.
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, null, request);
                if (bl == null)
                    return new SmartCardResponse
                    {
                        DeviceID = request.DeviceID,
                        TransactionOutput = new SmartCardTransactionOutput
                        {
                            OperationStatus = 1
                        },
                        ResultStatus = false,
                        ResultMessage = "Device - " + request.DeviceID + " should be in an EMV transaction."
                    };
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(5);
                if (update.AttachedObject is SmartCardResponse || update.AttachedObject is SmartCardExResponse)
                    return update.AttachedObject;
                // This failure path returns without calling Terminate, unlike most other actions.
                return new SmartCardResponse
                {
                    DeviceID = request.DeviceID,
                    TransactionOutput = new SmartCardTransactionOutput
                    {
                        OperationStatus = 2
                    },
                    ResultStatus = false,
                    ResultMessage = "Unkown error"
                };
            }

            return new SmartCardResponse
            {
                DeviceID = request.DeviceID,
                TransactionOutput = new SmartCardTransactionOutput
                {
                    OperationStatus = 3
                },
                ResultStatus = false,
                ResultMessage = "Cannot open device - " + request.DeviceID
            };
        }

        /// <summary>
        /// Sends a raw command through the business logic and waits WaitTime plus 5. The failure
        /// responses here do not echo the DeviceID.
        /// </summary>
        public SendCommandResponse RequestSendCommand(SendCommandRequest request)
        {
            if (request == null)
            {
                return new SendCommandResponse
                {
                    ResultStatus = false,
                    Data = null,
                    ResultMessage = "Invalid request!"
                };
            }

            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                var bl = BusinessLogicManager.GetBusinessLogic(device, request);
                if (bl == null)
                    return new SendCommandResponse
                    {
                        ResultStatus = false,
                        Data = null,
                        ResultMessage = "Cannot send command to device - " + request.DeviceID
                    };
                bl.Start();
                var update = bl.WaitForNextUpdate(request.WaitTime + 5);

                if (update.AttachedObject is SendCommandResponse)
                    return update.AttachedObject as SendCommandResponse;
                // The fallback message is the update's own Description, so the caller sees the
                // business logic's explanation rather than a fixed text. No Terminate is called on
                // this path.
                return new SendCommandResponse
                {
                    Data = null,
                    ResultStatus = false,
                    ResultMessage = update.Description
                };
            }

            return new SendCommandResponse
            {
                ResultStatus = false,
                Data = null,
                ResultMessage = "Cannot open device - " + request.DeviceID
            };
        }

        /// <summary>
        /// Same start, wait, terminate-on-failure pattern as ScanBarCode, waiting WaitTime plus 5
        /// for a SignatureCaptureResponse.
        /// </summary>
        public SignatureCaptureResponse RequestSignature(SignatureCaptureRequest request)
        {
            if (request == null)
            {
                return new SignatureCaptureResponse
                {
                    ResultStatus = false,
                    ResultMessage = "Invalid request!"
                };
            }
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, typeof(RequestSignature), request);
                if (bl == null)
                    return new SignatureCaptureResponse
                    {
                        DeviceID = request.DeviceID,
                        ResultStatus = false,
                        ResultMessage = "Cannot initialize signature capture!"
                    };
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(request.WaitTime + 5);
                if (update.AttachedObject is SignatureCaptureResponse)
                    return update.AttachedObject as SignatureCaptureResponse;
                bl.Terminate();
                return new SignatureCaptureResponse
                {
                    DeviceID = request.DeviceID,
                    ResultStatus = false,
                    ResultMessage = "Unknown error"
                };
            }

            return new SignatureCaptureResponse
            {
                DeviceID = request.DeviceID,
                ResultStatus = false,
                ResultMessage = "Cannot open device - " + request.DeviceID
            };
        }

        /// <summary>
        /// Runs a full device-driven EMV transaction. A null request throws a plain Exception,
        /// while the other failures return a response with ResultStatus false.
        /// </summary>
        public SmartCardResponse RequestSmartCard(SmartCardRequest request)
        {
            if (request == null)
                throw new Exception("Invalid request");
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device,
                    typeof(AllDeviceDrivenEMVTransaction), request);
                if (bl == null)
                    return new SmartCardResponse
                    {
                        DeviceID = request.DeviceID,
                        ResultStatus = false,
                        ResultMessage = "Cannot initialize transaction!"
                    };
                bl.Start();
                // A WaitTime of 0 means "derive it": the PIN-entry and confirmation waits are
                // added. For example, 0, 30 and 20 give 50, and the call below waits 55. A
                // non-zero WaitTime such as 60 waits 65, and the two other times are not read.
                int waitTime = request.WaitTime;
                if (waitTime == 0)
                    waitTime = request.PINEntryWaitTime + request.ConfirmationWaitTime;
                BL_UpdatingInfo update = bl.WaitForNextUpdate(waitTime + 5);
                if (update.AttachedObject is SmartCardResponse)
                    return update.AttachedObject as SmartCardResponse;
                bl.Terminate();
                return new SmartCardResponse
                {
                    DeviceID = request.DeviceID,
                    ResultStatus = false,
                    ResultMessage = "Unknown error"
                };
            }

            return new SmartCardResponse
            {
                DeviceID = request.DeviceID,
                ResultStatus = false,
                ResultMessage = "Cannot open device - " + request.DeviceID
            };
        }

        /// <summary>
        /// Same wait rule and flow as RequestSmartCard, but it builds the extended transaction type
        /// and expects a SmartCardExResponse.
        /// </summary>
        public SmartCardExResponse RequestSmartCardEx(SmartCardRequest request)
        {
            if (request == null)
                throw new Exception("Invalid request");
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device,
                    typeof(AllDeviceDrivenEMVTransactionEx), request);
                // The failure responses here carry two TransactionOutput entries with the same
                // code and leave ResultStatus and ResultMessage unset, so callers must read
                // OperationStatus.
                if (bl == null)
                    return new SmartCardExResponse
                    {
                        DeviceID = request.DeviceID,
                        TransactionOutput = new[]
                        {
                            new SmartCardTransactionExOutput
                            {
                                // Code 1 marks that no business logic was returned; 2 below marks
                                // no matching response and 3 an unknown device, the same codes
                                // RequestSendAcquirerResponse uses.
                                OperationStatus = 1
                            },
                            new SmartCardTransactionExOutput
                            {
                                OperationStatus = 1
                            }
                        }
                    };
                bl.Start();
                int waitTime = request.WaitTime;
                if (waitTime == 0)
                    waitTime = request.PINEntryWaitTime + request.ConfirmationWaitTime;
                BL_UpdatingInfo update = bl.WaitForNextUpdate(waitTime + 5);
                if (update.AttachedObject is SmartCardExResponse)
                    return update.AttachedObject as SmartCardExResponse;
                bl.Terminate();
                return new SmartCardExResponse
                {
                    DeviceID = request.DeviceID,
                    TransactionOutput = new[]
                    {
                        new SmartCardTransactionExOutput
                        {
                            OperationStatus = 2
                        },
                        new SmartCardTransactionExOutput
                        {
                            OperationStatus = 2
                        }
                    }
                };
            }

            return new SmartCardExResponse
            {
                DeviceID = request.DeviceID,
                TransactionOutput = new[]
                {
                    new SmartCardTransactionExOutput
                    {
                        OperationStatus = 3
                    },
                    new SmartCardTransactionExOutput
                    {
                        OperationStatus = 3
                    }
                }
            };
        }

        /// <summary>
        /// Reads a barcode through the device, waiting WaitTime plus 5; with WaitTime 15 the wait
        /// is 20. A null request gets a failure response rather than an exception.
        /// </summary>
        public ScanBarCodeResponse ScanBarCode(ScanBarCodeRequest request)
        {
            if (request == null)
            {
                return new ScanBarCodeResponse
                {
                    ResultStatus = false,
                    ResultMessage = "Invalid request!"
                };
            }

            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, typeof(ScanBarCode), request);
                if (bl == null)
                    return new ScanBarCodeResponse
                    {
                        DeviceID = request.DeviceID,
                        ResultStatus = false,
                        ResultMessage = "Cannot initialize barcode reader!"
                    };
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(request.WaitTime + 5);
                if (update.AttachedObject is ScanBarCodeResponse)
                    return update.AttachedObject as ScanBarCodeResponse;
                bl.Terminate();
                return new ScanBarCodeResponse
                {
                    DeviceID = request.DeviceID,
                    ResultStatus = false,
                    ResultMessage = "Unknown error"
                };
            }

            return new ScanBarCodeResponse
            {
                DeviceID = request.DeviceID,
                ResultStatus = false,
                ResultMessage = "Cannot open device - " + request.DeviceID
            };
        }

        /// <summary>
        /// Shows a barcode on the device. Unlike ScanBarCode, a null request throws a plain
        /// Exception.
        /// </summary>
        public ShowBarCodeResponse ShowBarCode(ShowBarCodeRequest request)
        {
            if (request == null)
                throw new Exception("Invalid request");
            IDevice device = DeviceManager.GetDevice(request.DeviceID);
            if (device != null)
            {
                IBusinessLogic bl = BusinessLogicManager.GetBusinessLogic(device, typeof(ShowBarCode), request);
                if (bl == null)
                    return new ShowBarCodeResponse
                    {
                        DeviceID = request.DeviceID,
                        ResultStatus = false,
                        ResultMessage = "Cannot initialize barcode display function!"
                    };
                // The instance hash code is logged so this business-logic object can be told apart
                // in the log from other runs.
                Logger.Log($"Start ShowBarCode BLL {bl.GetHashCode()}");
                bl.Start();
                BL_UpdatingInfo update = bl.WaitForNextUpdate(request.WaitTime + 5);
                if (update.AttachedObject is ShowBarCodeResponse)
                    return update.AttachedObject as ShowBarCodeResponse;
                // Logged before Terminate, so the log records the missing response even though the
                // caller only receives "Unknown error".
                Logger.Log("Emtpy response from ShowBarCode BLL");
                bl.Terminate();
                return new ShowBarCodeResponse
                {
                    DeviceID = request.DeviceID,
                    ResultStatus = false,
                    ResultMessage = "Unknown error"
                };
            }

            return new ShowBarCodeResponse
            {
                DeviceID = request.DeviceID,
                ResultStatus = false,
                ResultMessage = "Cannot open device - " + request.DeviceID
            };
        }
    }
}
