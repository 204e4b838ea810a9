using NSwag.Annotations;
using System;
using System.ServiceModel;

namespace MTUSDK.WEBAPI.Models
{
    /// <summary>
    /// Unknown is 0, so default(BL_State) is Unknown. WaitForNextUpdate also reports a timeout with
    /// this state.
    /// </summary>
    public enum BL_State
    {
        Unknown = 0,
        Initialized = 1,
        Preparing = 2,
        Processing = 3,
        Cleaning = 4,
        End = 5,
        Error = 6,
        Start = 7, // a session has started and waits for the next request
        /// <summary>
        /// Data and End share the value 5. A comparison against either matches both, and a switch
        /// cannot have a case for each.
        /// </summary>
        Data = End // finished with a result: the flow is removed from BusinessLogicManager
    }

    /// <summary>
    /// BasicBusinessLogic implements this. Callers either subscribe to StateUpdated or block on
    /// WaitForNextUpdate.
    /// </summary>
    public interface IBusinessLogic : IDisposable
    {
        event EventHandler<BL_UpdatingInfo> StateUpdated;

        String Name { get; set; }

        BL_State State { get; set; }

        MTUSDKNET.IDevice Device { get; set; }

        IBusinessLogic GetBusinessLogic(Type BusinessLogicType, Object Request);

        /// <summary>
        /// Start working on a transaction
        /// </summary>
        void Start();

        /// <summary>
        /// Terminate transaction abnormally
        /// </summary>
        void Terminate();

        /// <summary>
        /// Call to wait for next update in the specific time (timeout)
        /// If time's up, which mean TimeOut, will stop action.
        /// </summary>
        /// <param name="WaitSeconds"></param>
        BL_UpdatingInfo WaitForNextUpdate(Int32 WaitSeconds);
    }
}
