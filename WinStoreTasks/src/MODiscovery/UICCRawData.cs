/*
 * Snapshots a modem's card and subscriber details at construction. IccId is filled whenever the
 * modem reports one. The subscriber id, equipment id, first phone number and radio class are read
 * only when the device status is ready, and only then is Ready set to true.
 */
using Windows.Devices.Sms;
using Windows.Networking.NetworkOperators;
using WinStoreTasks;

namespace WinStoreTasks.MODiscovery
{
    class UICCRawData
    {
        public string IccId { get; set; }
        public bool Ready { get; set; }
        public string Imsi { get; set; }
        public string ImeiOrMeid { get; set; }
        public string PhoneNumber { get; set; }
        public CellularClass RadioType { get; set; }
        public string AppType { get; set; }

        public UICCRawData(MobileBroadbandModem modem)
        {
            IccId = "";
            Ready = false;

            // Any exception is swallowed, leaving whatever fields were set before it; a null modem
            // yields an empty IccId and Ready false.
            try
            {
                if (modem != null)
                {
                    var deviceInformation = modem.DeviceInformation;

                    if (deviceInformation != null)
                    {
                        if (deviceInformation.SimIccId != null)
                        {
                            IccId = deviceInformation.SimIccId;
                        }

                        if (deviceInformation.NetworkDeviceStatus == NetworkDeviceStatus.DeviceReady)
                        {
                            Imsi = deviceInformation.SubscriberId;
                            ImeiOrMeid = deviceInformation.MobileEquipmentId;

                            if (deviceInformation.TelephoneNumbers != null && deviceInformation.TelephoneNumbers.Count > 0)
                            {
                                PhoneNumber = deviceInformation.TelephoneNumbers[0];
                            }

                            // When the device is not ready, RadioType keeps its default None,
                            // which MOIdentityRequest rejects.
                            RadioType = deviceInformation.CellularClass;
                            Ready = true;
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
