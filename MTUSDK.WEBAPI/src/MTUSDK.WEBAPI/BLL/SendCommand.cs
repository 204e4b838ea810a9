/*
 * Sends a raw command to a device and returns its first reply, or a timeout, through the shared
 * business-logic state. Start connects, subscribes and sets up a race between a delay of WaitTime
 * seconds and a TaskCompletionSource. It then sends the command data, with a one-byte GET or SET
 * prefix on IDTECH devices. OnEvent completes the TaskCompletionSource on the first device
 * response. A continuation reports that reply as success, or reports Timeout if the delay finishes
 * first. A failed send, a missing device or missing device control ends the request in Error at
 * once.
 */
using MagTek;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;
using System;
using System.Threading.Tasks;

namespace MTUSDK.WEBAPI.BLL
{
    public class SendCommand : BasicBusinessLogic, IEventSubscriber
    {
        SendCommandRequest Request;
        DeviceType deviceType = DeviceType.UNKNOWN;

        /// <summary>
        /// Completed by the first DEVICE_RESPONSE event; Start races its Task against the timeout
        /// delay.
        /// </summary>
        TaskCompletionSource<string> responseData = new TaskCompletionSource<string>();
        public SendCommand(IDevice device, SendCommandRequest request) : base(device)
        {
            Request = request;
            deviceType = device.getConnectionInfo().getDeviceType();

            Name = "Send Command";
        }

        ~SendCommand()
        {
            try
            {
                Device?.unsubscribeAll(this);
            }
            catch { }
        }

        public void OnEvent(EventType eventType, IData data)
        {          
            // Only DEVICE_RESPONSE events are handled; TrySetResult keeps the first reply and
            // ignores later ones.
            if(eventType == EventType.DEVICE_RESPONSE)
            {
                // A non-empty byte payload is returned as hex; otherwise the event's string value
                // is used as the reply.
                if(data.ByteArray != null && data.ByteArray.Length > 0)
                {
                    responseData?.TrySetResult(data.ByteArray.ByteArrayToHexString());
                }
                else
                {
                    responseData?.TrySetResult(data.StringValue);
                }                
            }
        }


        /// <summary>
        /// Both branches build the same response with the request's DeviceID as given; only the
        /// state differs, End on success and Error on failure.
        /// </summary>
        private void MakeResponse(bool Success, string Message, string Data = null)
        {
            if(Success)
            {
                var response = new SendCommandResponse()
                {
                    DeviceID = Request.DeviceID,
                    Data = Data,
                    ResultStatus = Success,
                    ResultMessage = Message,
                };
                UpdateState(BL_State.End, Message, response);                
                return;
            }

            {
                var response = new SendCommandResponse()
                {
                    DeviceID = Request.DeviceID,
                    Data = Data,
                    ResultStatus = Success,
                    ResultMessage = Message,
                };
                UpdateState(BL_State.Error, Message, response);
            }
        }

        public override void Start()
        {
            if(Device != null)
            {
                var dc = Device.getDeviceControl();

                if(dc != null)
                {
                    Connect();
                    Device.subscribeAll(this);

                    // WaitTime is in seconds, so 5 gives 5000 ms; 0 completes the delay at once,
                    // and a negative value throws ArgumentOutOfRangeException from Task.Delay.
                    var delayTask = Task.Delay(Request.WaitTime * 1000);
                    var doneTask = Task.WhenAny(new Task[] { delayTask, responseData.Task });
                    // The continuation runs once, when the first of the two tasks finishes; if the
                    // reply is complete by then it wins, even when the delay is also done.
                    doneTask.ContinueWith(async delegate 
                    {
                        await doneTask;
                        if (responseData.Task.IsCompleted)
                        {
                            MakeResponse(true, "Completed.", responseData.Task.Result);
                        }
                        else if (State != BL_State.Error) // a send that failed has answered already
                        {
                            MakeResponse(false, "Timeout", null);
                        }
                    });

                    bool sent = false;

                    // On IDTECH devices "00" is put before the data for GET and "01" for any other
                    // request type; other devices get the data unchanged.
                    if(deviceType == DeviceType.IDTECH)
                    {
                        if(Request.RequestType == RequestType.GET)
                        {
                            sent = dc.send(new BaseData("00" + Request.Data));
                        }
                        else
                        {
                            sent = dc.send(new BaseData("01" + Request.Data));
                        }
                    }
                    else
                    {
                        sent = dc.send(new BaseData(Request.Data));
                    }

                    // A failed send reports Error at once; the continuation's state check then
                    // keeps it from also reporting Timeout.
                    if (!sent)
                    {
                        MakeResponse(false, "SendCommand(" + Request.Data + ") failed.");
                        return;
                    }
                }
                else
                {
                    MakeResponse(false, "DeviceControl class is not associate with device.");
                    return;
                }
            }
            else
            {
                MakeResponse(false, "Device is not assigned.");
                return;
            }
        }
    }
}
