// Stand-in for Windows.Networking.NetworkOperators, Windows.Devices.Sms and
// Windows.Devices.Enumeration: the phone's one mobile broadband modem, installed by the host with a
// SIM (see Host.InstallModem); with none installed the device has no modem.
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Networking.NetworkOperators;

namespace Windows.Devices.Sms
{
    public enum CellularClass
    {
        None,
        Gsm,
        Cdma
    }
}

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        internal DeviceInformation(string id)
        {
            Id = id;
        }

        public string Id { get; }

        /// <summary>
        /// Finds the devices that the selector names: the installed modem, if any.
        /// </summary>
        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(string selector, IEnumerable<string> additionalProperties)
        {
            var found = new List<DeviceInformation>();
            var modem = MobileBroadbandModem.GetDefault();
            // Matches only the exact string from GetDeviceSelector and ignores
            // additionalProperties, whereas Windows evaluates the selector as a device query.
            if (modem != null && selector == MobileBroadbandModem.GetDeviceSelector())
            {
                found.Add(new DeviceInformation(modem.DeviceId));
            }
            return Task.FromResult<IReadOnlyList<DeviceInformation>>(found);
        }
    }
}

namespace Windows.Networking.NetworkOperators
{
    public enum NetworkDeviceStatus
    {
        DeviceNotReady,
        DeviceReady,
        SimNotInserted
    }

    public sealed class MobileBroadbandUicc
    {
        internal MobileBroadbandUicc(string simIccId)
        {
            SimIccId = simIccId;
        }

        public string SimIccId { get; }
    }

    public sealed class MobileBroadbandDeviceInformation
    {
        public string SimIccId { get; internal set; }

        public NetworkDeviceStatus NetworkDeviceStatus { get; internal set; }

        public string SubscriberId { get; internal set; }

        public string MobileEquipmentId { get; internal set; }

        public IReadOnlyList<string> TelephoneNumbers { get; internal set; }

        public Windows.Devices.Sms.CellularClass CellularClass { get; internal set; }
    }

    public sealed class MobileBroadbandModem
    {
        internal static MobileBroadbandModem Installed { get; set; }

        internal MobileBroadbandModem(MobileBroadbandDeviceInformation deviceInformation)
        {
            DeviceInformation = deviceInformation;
            Uicc = new MobileBroadbandUicc(deviceInformation.SimIccId);
        }

        public string DeviceId
        {
            get
            {
                // A fixed "modem0" in this stub, whereas Windows gives the system's own id for the
                // device.
                return "modem0";
            }
        }

        public MobileBroadbandDeviceInformation DeviceInformation { get; }

        public MobileBroadbandUicc Uicc { get; }

        public static string GetDeviceSelector()
        {
            // A fixed name in this stub, unlike Windows, which returns an AQS selector string.
            return "MobileBroadbandModem";
        }

        /// <summary>
        /// The installed modem, or null when there is none.
        /// </summary>
        public static MobileBroadbandModem GetDefault()
        {
            return Installed;
        }

        public static MobileBroadbandModem FromId(string deviceId)
        {
            return Installed != null && Installed.DeviceId == deviceId ? Installed : null;
        }
    }
}
