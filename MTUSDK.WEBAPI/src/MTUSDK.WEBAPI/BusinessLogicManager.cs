/*
 * Maps each device to the business-logic session running on it, so that a device runs at most one
 * registered session at a time. GetBusinessLogic picks a handler type from the requested type and
 * the runtime type of the request. A few request kinds create standalone handlers that are never
 * registered. The rest are stored through addToStateMachine, which reuses a session already stored
 * for the same device. A stored session stays in the map until its StateUpdated event reports End,
 * Unknown or Error, and the handler then removes it.
 */
using System.Collections.Generic;
using System.Web.Http;
using MTLib;
using MTUSDK.WEBAPI.BLL;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;

namespace MTUSDK.WEBAPI
{
    public class BusinessLogicManager
    {
        /// <summary>
        /// Static and shared by all requests, and always accessed under a lock on itself. There is
        /// at most one entry per device, and it is removed only by Bl_StateUpdated.
        /// </summary>
        private static Dictionary<IDevice, IBusinessLogic> stateMachines = new Dictionary<IDevice, IBusinessLogic>();

        /// <summary>
        /// Returns null for a null device or for a device with no stored session. The lock is
        /// released before the caller uses the result, so the session may end and be removed right
        /// after this returns.
        /// </summary>
        public static IBusinessLogic GetCurrentBusinesLogic(IDevice device)
        {
            lock (stateMachines)
            {
                if (device != null && stateMachines.ContainsKey(device))
                    return stateMachines[device];
            }
            return null;
        }
        /// <summary>
        /// Stores bl for device unless a session is already stored for it. In that case the stored
        /// session is returned, and the new bl is neither stored nor subscribed. Returns null when
        /// device is null.
        /// </summary>
        private static IBusinessLogic addToStateMachine(IDevice device, IBusinessLogic bl)
        {
            if (device == null)
                return null;
            lock (stateMachines)
            {
                if (stateMachines.ContainsKey(device))
                {
                    Logger.Log(string.Format("use bl in the list {0}", stateMachines[device].GetHashCode()));
                    return stateMachines[device];
                }
                Logger.Log(string.Format("add bl in the list {0}", bl.GetHashCode()));
                stateMachines[device] = bl;
            }
            // The subscription runs only for a newly stored session, so each stored session has
            // one handler that removes it when it finishes.
            bl.StateUpdated += Bl_StateUpdated;
            return bl;
        }

        /// <summary>
        /// Runs when a stored session changes state. On a terminal state it unsubscribes and
        /// removes the entry keyed by the session's own Device property. Any exception is swallowed
        /// so that it does not reach the code raising the event.
        /// </summary>
        private static void Bl_StateUpdated(object sender, BL_UpdatingInfo e)
        {
            try
            {
                if (e.State == BL_State.End || e.State == BL_State.Unknown || e.State == BL_State.Error)
                {
                    IBusinessLogic bl = sender as IBusinessLogic;
                    Logger.Log( bl.Name + " is removed from list");
                    bl.StateUpdated -= Bl_StateUpdated;
                    lock (stateMachines)
                    {
                        stateMachines.Remove(bl.Device);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Routes a request to a handler by comparing BusinessLogicType with the runtime type of
        /// request, so request must be non-null. The types checked here run first and always return
        /// a new handler, even while another session is active on the device. If a session is
        /// running, every other request goes to that session's GetBusinessLogic instead of starting
        /// a new one. Otherwise a new handler is created. Returns null when no pair of types
        /// matches.
        /// </summary>
        public static IBusinessLogic GetBusinessLogic(IDevice device, System.Type BusinessLogicType, object request)
        {
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.SendCommand) && typeof(SendCommandRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as SendCommandRequest);
            }
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.RequestDeviceStatus) && typeof(DeviceStatusRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as DeviceStatusRequest);
            }
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.EndEMVSession) && typeof(EndEMVSessionRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as EndEMVSessionRequest);
            }

            // if a existing business logic is runing, just return it for the "action" command.
            var bl = GetCurrentBusinesLogic(device);
            // For example, a RequestPIN request that arrives during a running EMV transaction is
            // passed to that transaction rather than starting a second session.
            if (bl != null)
                return bl.GetBusinessLogic(BusinessLogicType, request);

            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.SendCommand) && typeof(SendCommandRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as SendCommandRequest);
            }
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.AllDeviceDrivenEMVTransaction) && typeof(SmartCardRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as SmartCardRequest);
            }
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.AllDeviceDrivenEMVTransactionEx) && typeof(SmartCardRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogicEx(device, request as SmartCardRequest);
            }
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.RequestPIN) && typeof(EnterPINRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as EnterPINRequest);
            }
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.RequestPAN) && typeof(EnterPANRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as EnterPANRequest);
            }
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.RequestCardSwipe) && typeof(CardSwipeRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as CardSwipeRequest);
            }

            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.RequestSignature) && typeof(SignatureCaptureRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as SignatureCaptureRequest);
            }

            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.RequestManualCard) && typeof(ManualCardRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as ManualCardRequest);
            }

            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.DisplayMessage) && typeof(DisplayMessageRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as DisplayMessageRequest);
            }

            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.ScanBarCode) && typeof(ScanBarCodeRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as ScanBarCodeRequest);
            }

            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.ShowBarCode) && typeof(ShowBarCodeRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as ShowBarCodeRequest);
            }

            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.RequestDeviceStatus) && typeof(DeviceStatusRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as DeviceStatusRequest);
            }
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.EndEMVSession) && typeof(EndEMVSessionRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as EndEMVSessionRequest);
            }

            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.AccessEMVTag) && typeof(RequestEMVTagsRequest).IsAssignableFrom(request.GetType()))
            {
                return GetBusinessLogic(device, request as RequestEMVTagsRequest);
            }

            // DynaFlexRequestPIN accepts two request shapes, a PIN with PAN supplied or a PAN read
            // from the card. Both are registered as the device's session.
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.DynaFlexRequestPIN) && typeof(EnterPINWithPANRequest).IsAssignableFrom(request.GetType()))
            {
                return addToStateMachine(device, new DynaFlexRequestPIN(device, request as EnterPINWithPANRequest));
            }
            if (BusinessLogicType == typeof(MTUSDK.WEBAPI.BLL.DynaFlexRequestPIN) && typeof(RequestPINWithPANFromCardRequest).IsAssignableFrom(request.GetType()))
            {
                return addToStateMachine(device, new DynaFlexRequestPIN(device, request as RequestPINWithPANFromCardRequest));
            }
            // Also reached when a running session was found, since that path returns earlier.
            return null;
        }
        /// <summary>
        /// Not registered, so it does not block or replace a session on the device.
        /// </summary>
        public static IBusinessLogic GetBusinessLogic(IDevice device, SendCommandRequest request)
        {
            return new SendCommand(device, request);
        }

        /// <summary>
        /// The device argument is not used, and the handler is not registered.
        /// </summary>
        public static IBusinessLogic GetBusinessLogic(IDevice device, ListDeviceRequest request)
        {
            return new RequestDeviceList(request);
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, SmartCardRequest request)
        {
            return addToStateMachine(device, new AllDeviceDrivenEMVTransaction(device, request));
        }
        public static IBusinessLogic GetBusinessLogicEx(IDevice device, SmartCardRequest request)
        {
            return addToStateMachine(device, new AllDeviceDrivenEMVTransactionEx(device, request));
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, EnterPINRequest request)
        {
            return addToStateMachine(device, new RequestPIN(device, request));
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, CardSwipeRequest request)
        {
            return addToStateMachine(device, new RequestCardSwipe(device, request));
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, SignatureCaptureRequest request)
        {
            return addToStateMachine(device, new RequestSignature(device, request));
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, EnterPANRequest request)
        {
            return addToStateMachine(device, new RequestPAN(device, request));
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, ManualCardRequest request)
        {
            return addToStateMachine(device, new RequestManualCard(device, request));
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, DisplayMessageRequest request)
        {
            return addToStateMachine(device, new DisplayMessage(device, request));
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, ScanBarCodeRequest request)
        {
            return addToStateMachine(device, new ScanBarCode(device, request));
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, ShowBarCodeRequest request)
        {
            return addToStateMachine(device, new ShowBarCode(device, request));
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, DeviceStatusRequest request)
        {
            // Not registered, so it can run beside an active session.
            return new RequestDeviceStatus(device, request);
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, EndEMVSessionRequest request)
        {
            // Not registered, so it can run while the session it targets is still stored.
            return new EndEMVSession(device, request);
        }
        public static IBusinessLogic GetBusinessLogic(IDevice device, RequestEMVTagsRequest request)
        {
            return addToStateMachine(device, new AccessEMVTag(device, request));
        }
    }
}
