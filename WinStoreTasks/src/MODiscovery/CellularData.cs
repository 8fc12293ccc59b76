/*
 * Reads card identifiers from the device's mobile broadband modems. One call gathers the ICCID of
 * each modem that exposes one, and the other wraps the default modem in a UICCRawData snapshot.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Sms;
using Windows.Networking.NetworkOperators;
using Windows.Devices.Enumeration;
using WinStoreTasks;

namespace WinStoreTasks.MODiscovery
{
    class CellularData
    {
        public static async Task<List<string>> GetAllIccIds()
        {
            var modems = await DeviceInformation.FindAllAsync(MobileBroadbandModem.GetDeviceSelector(), null);

            List<string> iccids = new List<string>();

            foreach (DeviceInformation modemDevice in modems)
            {
                var modemObject = MobileBroadbandModem.FromId(modemDevice.Id);

                // Modems with no card object or no ICCID are skipped, so the list can be shorter
                // than the modem count, or empty.
                if (modemObject != null && modemObject.Uicc != null && modemObject.Uicc.SimIccId != null)
                {
                    iccids.Add(modemObject.Uicc.SimIccId);
                }
            }

            return iccids;
        }

        public static UICCRawData GetDefaultUicc()
        {
            var modem = MobileBroadbandModem.GetDefault();

            return new UICCRawData(modem);
        }
    }
}
