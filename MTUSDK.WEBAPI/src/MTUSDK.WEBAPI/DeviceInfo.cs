using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI
{
    /// <summary>
    /// A device known to the DeviceManager, as listed by RequestDeviceList
    /// </summary>
    public class DeviceInfo
    {
        public string DeviceID { get; set; }

        /// <summary>
        /// Connection of the device; not sent, its parts go out as DeviceType, ConnectionType and Address
        /// </summary>
        [IgnoreDataMember]
        public MTUSDKNET.ConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// These three are computed on each read and throw if ConnectionInfo is null.
        /// </summary>
        public string DeviceType => ConnectionInfo.getDeviceType().ToString();

        public string ConnectionType => ConnectionInfo.getConnectionType().ToString();

        public string Address => ConnectionInfo.getAddress();
    }
}
