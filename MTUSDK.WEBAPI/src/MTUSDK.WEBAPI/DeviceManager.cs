/*
 * Tracks the connected devices by ID for the Web API. IDs come from an explicit reference name,
 * from the device's own name, or from the scheme prefix of an ID string that GetDevice recognises.
 * GetDevice resolves an ID to a device and connects a TCP, TLS or WebSocket device on demand,
 * using the ID string as its address. Devices registered through GetDeviceID each get a
 * DeviceManager instance that listens for connection events. When the device disconnects, that
 * instance calls ReleaseDevice, which ends any running session, closes the device and drops it
 * from the map. The static collections take no locks.
 */
using MTLib;
using MTPPSCRANET;
using MTUSDKNET;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace MTUSDK.WEBAPI
{
    class DeviceManager : IEventSubscriber
    {
        /// <summary>
        /// Maps each known device to its DeviceInfo, whose DeviceID is the key clients use to
        /// address it.
        /// </summary>
        private static Dictionary<IDevice, DeviceInfo> AllDevices = new Dictionary<IDevice, DeviceInfo>();
        /// <summary>
        /// Holds the DeviceManager instances created by GetDeviceID so that their event
        /// subscriptions stay alive until ReleaseDevice removes them.
        /// </summary>
        private static List<DeviceManager> deviceAutoCleanList = new List<DeviceManager>();
        IDevice Device;
        static Dictionary<MTPPSCRA, string> ppscraDevices = new Dictionary<MTPPSCRA, string>();
        /// <summary>
        /// Subscribes to all events of the device, so the new instance begins receiving OnEvent
        /// calls at once.
        /// </summary>
        public DeviceManager(IDevice Device)
        {
            this.Device = Device;
            Device.subscribeAll(this);
        }
        ~DeviceManager()
        {
            try
            {
                Device.unsubscribeAll(this);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only a ConnectionChange event whose value parses to DISCONNECT is acted on. It releases
        /// this instance's device automatically.
        /// </summary>
        public void OnEvent(EventType eventType, IData data)
        {
            if (eventType == EventType.ConnectionChange)
            {
                if ( ConnectionStateBuilder.GetValue(data.StringValue) == ConnectionState.DISCONNECT)
                {
                    Logger.Log("Auto release device!");
                    ReleaseDevice(Device);
                }
            }
        }
        #region device management
        /// <summary>
        /// Each step is attempted even if the one before it fails. Errors from Terminate and close
        /// are swallowed so that the map entry and the subscriptions are always removed.
        /// </summary>
        public static void ReleaseDevice(IDevice device)
        {
            try
            {
                var bl = BusinessLogicManager.GetCurrentBusinesLogic(device);
                if (bl != null)
                    bl.Terminate();
            }
            catch
            {

            }
            try
            {
                device.getDeviceControl().close();
            }
            catch
            {
            }
            AllDevices.Remove(device);
            // ToArray takes a snapshot of the matches, because removing from deviceAutoCleanList
            // while the Where query is still enumerating it would throw.
            foreach (var manager in deviceAutoCleanList.Where(m => m.Device == device).ToArray())
            {
                device.unsubscribeAll(manager);
                deviceAutoCleanList.Remove(manager);
            }
        }
        public static void ReleaseAllDevice()
        {
            // The keys are copied first because ReleaseDevice removes entries from AllDevices
            // during the loop.
            var devices = AllDevices.Keys.ToArray();
            foreach (var d in devices)
            {
                ReleaseDevice(d);
            }
        }
        /// <summary>
        /// Returns the stored ID when the device is known. Otherwise it registers the device under
        /// its trimmed name, for example "  ABC1 " becomes "ABC1", and attaches an auto-release
        /// listener. Returns "" for a blank name or when registration throws.
        /// </summary>
        public static string GetDeviceID(IDevice device)
        {
            if (AllDevices.ContainsKey(device))
                return AllDevices[device].DeviceID;

            var name = device.Name;
            if (string.IsNullOrWhiteSpace(name))
                return "";

            try
            {
                AllDevices[device] = new DeviceInfo() { DeviceID = device.Name.Trim(), ConnectionInfo = device.getConnectionInfo() };
                deviceAutoCleanList.Add(new DeviceManager(device));
                return device.Name.Trim();
            }
            catch
            {
            }
            return "";
        }
        /// <summary>
        /// Returns the ID of a matching registered device or of a newly opened one, and "" on any
        /// failure. Enum.Parse throws on an unknown type name, which is caught and logged. A blank
        /// connectionType means USB.
        /// </summary>
        public static string ConnectDevice(string deviceType, string connectionType, string address, string referencedName = "", MTUSDKNET.CertificateInfo certificate = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(connectionType))
                    connectionType = "USB";
                ConnectionType connection = (ConnectionType)Enum.Parse(typeof(ConnectionType), connectionType);
                DeviceType devType = (DeviceType)Enum.Parse(typeof(DeviceType), deviceType);
                foreach (var pair in AllDevices)
                {
                    // An existing device is reused when both its connection type and its device
                    // type match, ignoring case. For USB with no address the first such device is
                    // returned. Otherwise the addresses must match, ignoring case.
                    if (pair.Value.ConnectionType.Equals(connection.ToString(), StringComparison.CurrentCultureIgnoreCase)
                    && pair.Value.DeviceType.Equals(devType.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (string.IsNullOrWhiteSpace(address))
                        {
                            if (connection == ConnectionType.USB) return pair.Value.DeviceID; // if USB, it is only ONE device
                        }
                        if (string.Equals(address, pair.Value.Address, StringComparison.CurrentCultureIgnoreCase))
                            return pair.Value.DeviceID;
                    }
                }
                if (certificate == null)
                {
                    if (connection == ConnectionType.TCP_TLS_TRUST || connection == ConnectionType.TCP_TLS)
                    {
                        try
                        {
                            Logger.Log("Try to load default certificate");

                            string clientCert = ConfigurationManager.AppSettings["tlsClientCert"];
                            string password = ConfigurationManager.AppSettings["tlsClientPassword"];
                            string certType = "PKCS12";
                            Logger.Log("Use default client certficate file - " + clientCert);
                            byte[] data;
                            // A bare file name with no path separator is resolved against the
                            // folder holding this assembly. A name that contains a path is used as
                            // given.
                            if (!clientCert.Contains("/") && !clientCert.Contains("\\"))
                            {
                                var mypath = typeof(DeviceManager).Assembly.Location;
                                var basePath = Path.GetDirectoryName(mypath);
                                clientCert = Path.Combine(basePath, clientCert);
                            }
                            data = File.ReadAllBytes(clientCert);
                            certificate = new MTUSDKNET.CertificateInfo(certType, data, password);
                            Logger.Log("certificate loaded");
                        }
                        catch (Exception ex)
                        {
                            // A failed load is only logged, and the connection is still attempted
                            // with a null certificate.
                            Logger.Log("Load default certficate failed - " + ex.Message);
                        }


                    }
                }

                var device = CoreAPI.createDevice(devType, connection, address, "", "", "", certificate);
                device.getDeviceControl().open();
                // A fixed five-second wait before the state is checked. A device that is not READY
                // by then is closed, and "" is returned.
                Task.Delay(5000).Wait();
                if (device.getConnectionState() == ConnectionState.READY)
                {
                    var newname = device.Name;
                    // A non-blank referencedName becomes the ID. GetDevice passes the full scheme
                    // string here so that its lookup straight afterwards finds the device.
                    if (!string.IsNullOrWhiteSpace(referencedName))
                    {
                        AllDevices[device] = new DeviceInfo() { DeviceID = referencedName, ConnectionInfo = device.getConnectionInfo() };
                        return referencedName;
                    }
                    else if (!string.IsNullOrWhiteSpace(newname))
                    {
                        AllDevices[device] = new DeviceInfo() { DeviceID = device.Name, ConnectionInfo = device.getConnectionInfo() };
                        return device.Name;
                    }
                    return "";
                }
                device.getDeviceControl().close();
            }
            catch (Exception ex)
            {
                Logger.Log("Connect device failed - " + ex.Message);
            }
            return "";
        }
        /// <summary>
        /// Resolves an ID to a device. A null or empty ID prunes disconnected entries and returns
        /// whichever remaining entry the dictionary enumerates first. Any other ID is matched
        /// against the stored IDs, ignoring case. If nothing matches, a scheme prefix triggers a
        /// connection, and any other ID triggers a device scan before the lookup runs again.
        /// Returns null when nothing is found.
        /// </summary>
        public static IDevice GetDevice(string deviceID)
        {
            if (deviceID == null)
                deviceID = "";
            
            if ( string.IsNullOrEmpty(deviceID) && AllDevices.Count > 0)
            {
                var all = AllDevices.Keys.ToArray();
                foreach( var d in all)
                {
                    if (d.getConnectionState() == ConnectionState.DISCONNECT)
                        AllDevices.Remove(d);
                }
                if (AllDevices.Count > 0)
                    return AllDevices.First().Key;
            }
            else
            {
                foreach (var pair in AllDevices)
                {
                    if (pair.Value.DeviceID.Equals(deviceID, StringComparison.CurrentCultureIgnoreCase))
                        return pair.Key;
                }
            }

            if (deviceID.StartsWith("IP://", StringComparison.CurrentCultureIgnoreCase))
            {
                ConnectDevice("PPSCRA", "TCP", deviceID.Substring(5), deviceID);
                foreach (var pair in AllDevices)
                {
                    if (pair.Value.DeviceID.Equals(deviceID, StringComparison.CurrentCultureIgnoreCase))
                        return pair.Key;
                }
            }
            else if ( deviceID.StartsWith("TLS12://", StringComparison.CurrentCultureIgnoreCase))
            {
                ConnectDevice("PPSCRA", "TCP_TLS", deviceID.Substring(8), deviceID);
                foreach (var pair in AllDevices)
                {
                    if (pair.Value.DeviceID.Equals(deviceID, StringComparison.CurrentCultureIgnoreCase))
                        return pair.Key;
                }
            }
            else if (deviceID.StartsWith("TLS12Trust://", StringComparison.CurrentCultureIgnoreCase))
            {
                ConnectDevice("PPSCRA", "TCP_TLS_TRUST", deviceID.Substring(13), deviceID);
                foreach (var pair in AllDevices)
                {
                    if (pair.Value.DeviceID.Equals(deviceID, StringComparison.CurrentCultureIgnoreCase))
                        return pair.Key;
                }
            }
            else if (deviceID.StartsWith("ws://", StringComparison.CurrentCultureIgnoreCase) || deviceID.StartsWith("wss://", StringComparison.CurrentCultureIgnoreCase))
            {
                // WebSocket IDs are passed whole, because the URL itself is the connection
                // address.
                ConnectDevice("MMS", "WEBSOCKET", deviceID, deviceID);
                foreach (var pair in AllDevices)
                {
                    if (pair.Value.DeviceID.Equals(deviceID, StringComparison.CurrentCultureIgnoreCase))
                        return pair.Key;
                }
            }
            else
            {
                // check if it is a connected device
                GetAllDevices();
                // Reached with an empty ID when no devices were known, or when all of them were
                // pruned as disconnected. The scan may have registered new ones.
                if (string.IsNullOrEmpty(deviceID) && AllDevices.Count > 0)
                    return AllDevices.First().Key;
                foreach (var pair in AllDevices)
                {
                    if (pair.Value.DeviceID.Equals(deviceID, StringComparison.CurrentCultureIgnoreCase))
                        return pair.Key;
                }
            }

            return null; //it should NOT happen
        }

        /// <summary>
        /// Enumerates the MPPSCRA and MMS device types and registers every listed device not yet
        /// known, which also attaches its auto-release listener.
        /// </summary>
        public static void GetAllDevices()
        {
            var result = CoreAPI.getDeviceList(DeviceType.MPPSCRA);
            foreach (var d in result)
            {
                GetDeviceID(d); // register it if needed
             }

            result = CoreAPI.getDeviceList(DeviceType.MMS);
            foreach (var d in result)
            {
                GetDeviceID(d); // register it if needed
            }
        }

        /// <summary>
        /// Finds a registered entry with the same device type, connection type and address. The
        /// address comparison ignores case. Returns null if none matches.
        /// </summary>
        private static DeviceInfo getDeviceInfoFromConnection(ConnectionInfo info)
        {
            foreach (var pair in AllDevices)
            {
                if ( pair.Value.ConnectionInfo.getDeviceType() == info.getDeviceType() && 
                    pair.Value.ConnectionInfo.getConnectionType() == info.getConnectionType() &&
                    string.Compare(pair.Value.ConnectionInfo.getAddress(), info.getAddress(), true) == 0)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null, not an empty array, when the SDK lists no devices. Devices whose name is
        /// blank are skipped. The stored DeviceInfo is preferred when the connection matches one,
        /// so a reference name given at connect time is kept.
        /// </summary>
        public static DeviceInfo[] getDeviceList(DeviceType deviceType)
        {
            var result = CoreAPI.getDeviceList(deviceType);
            if ( result != null && result.Count > 0)
            {
                List<DeviceInfo> deviceList = new List<DeviceInfo>();
                foreach( var device in result)
                {
                    var deviceid = GetDeviceID(device);
                    if (!string.IsNullOrWhiteSpace(deviceid))
                    {
                        var item = getDeviceInfoFromConnection(device.getConnectionInfo());
                        if ( item == null)
                        {
                            item = new DeviceInfo();
                            item.DeviceID = deviceid;
                            item.ConnectionInfo = device.getConnectionInfo();
                        }
                        deviceList.Add(item);
                    }
                }
                return deviceList.ToArray();
            }
            return null;
        }
        #endregion

        public static string GetReferenceAddress(string deviceType, string connectionType, string address)
        {
            try
            {
                var trimaddress = address.Trim().TrimEnd('/');
                if (trimaddress.Contains('/'))
                    trimaddress = trimaddress.Substring(trimaddress.LastIndexOf('/') + 1);
                if (string.IsNullOrWhiteSpace(connectionType))
                    connectionType = "USB";
                ConnectionType type = (ConnectionType)Enum.Parse(typeof(ConnectionType), connectionType);
                switch (type)
                {
                    case ConnectionType.USB:
                        return "USB://" + trimaddress;

                    case ConnectionType.BLUETOOTH:
                        return "BLE://" + trimaddress;

                    case ConnectionType.BLUETOOTH_EMV:
                        return "BLEEMV://" + trimaddress;

                    case ConnectionType.BLUETOOTH_EMV_TRUST:
                        return "BLEEMVT://" + trimaddress;
                    case ConnectionType.TCP:
                        return "IP://" + trimaddress;
                    case ConnectionType.TCP_TLS:
                            return "TLS12://" + trimaddress;
                    case ConnectionType.TCP_TLS_TRUST:
                        return "TLS12TRUST://" + trimaddress;
                    case ConnectionType.WEBSOCKET:
                        return "WS://" + trimaddress;
                    case ConnectionType.SERIAL:
                        return "Serial://" + trimaddress;
                }
                return address;
            }
            catch
            {
                return address;
            }
        }
    }
}
