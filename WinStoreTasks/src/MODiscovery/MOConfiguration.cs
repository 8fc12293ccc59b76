/*
 * Fetches one operator's configuration and exposes its settings as properties. GetConfiguration
 * must run first. Until it does, or when the request failed and stored null, GotData is false, the
 * string properties return an empty string and MoBillingEnabled is false.
 */
using System;
using System.Threading.Tasks;
using WinStoreTasks;

namespace WinStoreTasks.MODiscovery
{
    class MOConfiguration
    {
        MOConfigurationResponse _response = null;

        public async Task GetConfiguration(string moId, string imeiOrMeid)
        {
            // A failed request yields null, which replaces any earlier response.
            _response = await MOConfigurationRequest.SendRequest(moId, imeiOrMeid);
        }

        public bool GotData
        {
            get
            {
                if (_response != null)
                    return true;

                return false;
            }
        }

        public bool MoBillingEnabled
        {
            get
            {
                bool data = false;

                if (_response != null)
                {
                    // A missing setting gives null, which TryParse rejects, leaving false; "True"
                    // or "true" parse to true.
                    bool.TryParse(_response.FindSetting("MoBillingEnabled"), out data);
                }

                return data;
            }
        }

        public string MaxDownloadSize
        {
            get
            {
                if (_response == null)
                    return "";

                // With a response but no matching setting, this returns null rather than an empty
                // string.
                return _response.FindSetting("MaxDownloadSize");
            }
        }

        public string MaxDeviceUpdateSize
        {
            get
            {
                if (_response == null)
                    return "";

                return _response.FindSetting("MaxDeviceUpdateSize");
            }
        }

        public string MoBillingProvXmlReset
        {
            get
            {
                if (_response == null)
                    return "";

                return _response.FindSetting("MoBillingProvXmlReset");
            }
        }

        public string MoBillingProvXml
        {
            get
            {
                if (_response == null)
                    return "";

                return _response.FindSetting("MoBillingProvXml");
            }
        }

        public string BillingTokenUrl
        {
            get
            {
                // The URL comes from the operator's ep object, not from the settings list.
                if (_response != null && _response.mo != null && _response.mo.ep != null)
                    return _response.mo.ep.url;

                return "";
            }
        }
    }
}
