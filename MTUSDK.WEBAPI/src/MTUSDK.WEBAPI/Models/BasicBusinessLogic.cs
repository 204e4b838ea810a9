/*
 * Gives device workflows a common way to publish state changes and let callers wait for them.
 * UpdateState records each update in lastUpdate and raises StateUpdated. WaitForNextUpdate hands
 * back one update, a timeout result or an error result. Because lastUpdate is shared between
 * publisher and waiter, an update published while no one waits still reaches the next wait, once.
 */
using System;
using System.Threading.Tasks;
using MTUSDKNET;

namespace MTUSDK.WEBAPI.Models
{
    public class BL_UpdatingInfo
    {
        public BL_State State;
        public string Description;
        public object AttachedObject;
    }
    public abstract class BasicBusinessLogic : IBusinessLogic, IDisposable
    {
        /// <summary>
        /// Latest update not yet taken by a wait; cleared by Start, by a waiting handler, or when a
        /// wait returns it.
        /// </summary>
        protected BL_UpdatingInfo lastUpdate;
        public string Name { get; set; }
        public event EventHandler<BL_UpdatingInfo> StateUpdated;
        public BL_State State { get; set; }
        public IDevice Device { get; set; }
        public BasicBusinessLogic(IDevice device)
        {
            Name = "";
            Device = device;
            State = BL_State.Initialized;
        }

        public virtual IBusinessLogic GetBusinessLogic(Type BusinessLogicType, object request)
        {
            return null;
        }

        public virtual void Start()
        {
            // Clearing here keeps a wait made after Start from returning an update published
            // before it.
            lastUpdate = null;
            return;
        }
        public virtual void Terminate()
        {
            // The Error update is raised before Dispose, so subscribers learn of the termination
            // first.
            UpdateState(BL_State.Error, $"{GetHashCode()} {Name} Terminated!");
            Dispose();
        }

        protected virtual bool IsConnected()
        {
            return Device.getConnectionState() == ConnectionState.Connected;
        }

        protected virtual bool Connect()
        {
            if (!IsConnected())
            {
                Device.getDeviceControl().open();
            }
            // The state is read again after open, so false means open did not bring the device to
            // Connected.
            return IsConnected();
        }
        protected virtual void UpdateState(BL_State NewState, string Description, object Data = null)
        {
            Logger.Log($"Make update - {Description}");
            State = NewState;
            BL_UpdatingInfo upd = new BL_UpdatingInfo
            {
                State = State,
                Description = Description,
                AttachedObject = Data
            };
            // Stored before the event fires, so a wait that registers later can still pick this
            // update up.
            lastUpdate = upd;
            if (StateUpdated != null)
            {
                Logger.Log("StateUpdate is going to fire");
                StateUpdated?.Invoke(this, upd);
            }
            else Logger.Log($"{GetHashCode()} StateUpdate is not registered");
        }

        public virtual BL_UpdatingInfo WaitForNextUpdate(int WaitSeconds)
        {
            Logger.Log($"{GetHashCode()} Wait for update - {WaitSeconds} Seconds");
            
            TaskCompletionSource<BL_UpdatingInfo> completeUpdate = new TaskCompletionSource<BL_UpdatingInfo>();
            EventHandler<BL_UpdatingInfo> EH = (sender, e) =>
            {
                Logger.Log("update receive callback");
                completeUpdate?.TrySetResult(e);
                // The update delivered through the event is cleared, so a later wait does not
                // return it a second time.
                lastUpdate = null;
            };
            // The handler is attached before lastUpdate is read, so an update raised between the
            // read and the wait is still caught.
            this.StateUpdated += EH;
            Logger.Log($"{GetHashCode()} Register StateUpdate");
            try
            {
                // an update made before the handler was registered is taken once, at once
                BL_UpdatingInfo earlier = lastUpdate;
                if (earlier != null)
                {
                    lastUpdate = null;
                    return earlier;
                }
                // The timeout is in milliseconds: 30 seconds becomes 30000, and 0 returns at once
                // unless already completed. Above 2,147,483 seconds the product wraps in unchecked
                // int arithmetic. A negative value other than -1 ms makes Wait throw, and the
                // catch turns that into an Error result.
                if (completeUpdate.Task.Wait(WaitSeconds * 1000))
                {
                    Logger.Log("BLL completed");
                    return completeUpdate.Task.Result;
                }
                Logger.Log("timeout");
                // On timeout the result has Unknown state and the local time attached.
                return new BL_UpdatingInfo
                {
                    State = BL_State.Unknown,
                    Description = "Time out",
                    AttachedObject = System.DateTime.Now
                };
            }
            catch (Exception ex)
            {
                Logger.Log($"Exception - {ex.Message}");
                return new BL_UpdatingInfo
                {
                    State = BL_State.Error,
                    Description = ex.Message,
                    AttachedObject = ex
                };
            }
            finally { this.StateUpdated -= EH; }
           
        }
        public virtual void Dispose()
        {
        }
    }
}
