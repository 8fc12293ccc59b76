/*
 * Keeps one card record and one operator configuration in an application settings container. Both
 * are stored as a JSON blob under the data key and as flat copies of selected fields. The two
 * update methods read the blob through GetCurrent, merge their fields into it, and pass the result
 * to Save, which rewrites the flat values and then the blob. Each method gets the container afresh
 * from a new StoreConfigurationTask, so all state lives in the container rather than in this
 * object. Most queries read the flat values; GetICCIDCount reads the blob.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WinStoreTasks
{
    public sealed partial class MODiscoveryDatabase
    {
        /// <summary>
        /// Records which operator id a card maps to, along with the detection version used to find
        /// it.
        /// Existing uicc and mocloud objects are kept, and only the three UICC fields are
        /// overwritten.
        /// </summary>
        public void AddOrUpdateUICC([System.Runtime.InteropServices.In] string iccid, [System.Runtime.InteropServices.In] string moid, [System.Runtime.InteropServices.In] string moDetectionVersion)
        {
            // The task object is created only to reach the container.
            ISettingsContainer settingsContainer = new StoreConfigurationTask();
            Windows.Storage.ApplicationDataContainer container = settingsContainer.GetContainer();

            // This is null before the first save, so the first call starts from empty uicc and
            // mocloud objects.
            Newtonsoft.Json.Linq.JObject existing = GetCurrent(container);
            Newtonsoft.Json.Linq.JObject newData = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JObject uicc = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JObject moc = new Newtonsoft.Json.Linq.JObject();

            if (existing != null && existing["uicc"] != null)
            {
                // Reusing the stored object keeps any keys other than the three set below.
                uicc = (Newtonsoft.Json.Linq.JObject)existing["uicc"];
            }

            uicc["iccid"] = iccid;
            uicc["moid"] = moid;
            uicc["moDetectionVersion"] = moDetectionVersion;
            newData["uicc"] = uicc;

            if (existing != null && existing["mocloud"] != null)
            {
                moc = (Newtonsoft.Json.Linq.JObject)existing["mocloud"];
            }
            // An empty mocloud is still stored because Save indexes it. Its flat values then come
            // out null, and the billing URL falls back to the default.
            newData["mocloud"] = moc;

            Save(container, newData);
        }

        /// <summary>
        /// Adds or updates the settings stored for one operator id. The sizes and provisioning XML
        /// are passed as strings, so callers must format them before the call.
        /// Overwrites the operator fields in mocloud and keeps the stored uicc object.
        /// </summary>
        public void AddOrUpdateMOConfig([System.Runtime.InteropServices.In] string moId, [System.Runtime.InteropServices.In] bool moBillingEnabled, [System.Runtime.InteropServices.In] string maxDownloadSize, [System.Runtime.InteropServices.In] string maxUpdateSize, [System.Runtime.InteropServices.In] string provXmlReset, [System.Runtime.InteropServices.In] string provXml, [System.Runtime.InteropServices.In] string billingTokenUrl)
        {
            ISettingsContainer settingsContainer = new StoreConfigurationTask();
            Windows.Storage.ApplicationDataContainer container = settingsContainer.GetContainer();
            Newtonsoft.Json.Linq.JObject existing = GetCurrent(container);
            // newData is built from scratch, so only uicc and mocloud carry over into the blob.
            Newtonsoft.Json.Linq.JObject newData = new Newtonsoft.Json.Linq.JObject();
            // Before any AddOrUpdateUICC there is no uicc object to keep.
            if (existing != null && existing["uicc"] != null)
            {
                newData["uicc"] = existing["uicc"];
            }
            Newtonsoft.Json.Linq.JObject moc = new Newtonsoft.Json.Linq.JObject();
            if (existing != null && existing["mocloud"] != null)
            {
                moc = (Newtonsoft.Json.Linq.JObject)existing["mocloud"];
            }
            // Keys already in mocloud that are not set below are kept.
            moc["moid"] = moId;
            moc["moBillingEnabled"] = moBillingEnabled;
            moc["maxDownloadSize"] = maxDownloadSize;
            moc["maxUpdateSize"] = maxUpdateSize;
            moc["provXmlReset"] = provXmlReset;
            moc["provXml"] = provXml;
            moc["billingTokenUrl"] = billingTokenUrl;
            newData["mocloud"] = moc;
            Save(container, newData);
        }

        public bool DoesIccIdExist([System.Runtime.InteropServices.In] string iccId)
        {
            ISettingsContainer settingsContainer = new StoreConfigurationTask();
            Windows.Storage.ApplicationDataContainer container = settingsContainer.GetContainer();
            // Compares with the flat iccid that Save copied from the uicc object; the match is
            // exact and case-sensitive.
            if (container.Values.ContainsKey("iccid"))
            {
                string containerIccid = (string)container.Values["iccid"];
                if (iccId == containerIccid)
                {
                    return true;
                }
            }
            return false;
        }

        public bool DoesMoidExist([System.Runtime.InteropServices.In] string moId)
        {
            ISettingsContainer settingsContainer = new StoreConfigurationTask();
            Windows.Storage.ApplicationDataContainer container = settingsContainer.GetContainer();
            if (container.Values.ContainsKey("moid"))
            {
                // Checks the card's moid copied from uicc, not the operator id of the
                // configuration.
                string containerMoid = (string)container.Values["moid"];
                if (moId == containerMoid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the whole local record, so every existence check that follows starts from empty.
        /// That record is the JSON blob and the flat values written by Save.
        /// </summary>
        public void DeleteDatabase()
        {
            ISettingsContainer settingsContainer = new StoreConfigurationTask();
            Windows.Storage.ApplicationDataContainer container = settingsContainer.GetContainer();
            if (container.Values.ContainsKey("data"))
            {
                container.Values.Remove("data");
            }
            // Remove on an absent key just returns false, so these keys need no check.
            foreach (string flatKey in new[] { "iccid", "moid", "mocloud", "moBillingEnabled", "maxDownloadSize", "maxUpdateSize", "provXmlReset", "provXml", "billingTokenUrl" })
            {
                container.Values.Remove(flatKey);
            }
        }

        public int GetICCIDCount()
        {
            ISettingsContainer settingsContainer = new StoreConfigurationTask();
            Windows.Storage.ApplicationDataContainer container = settingsContainer.GetContainer();
            var existing = GetCurrent(container);
            // Only one card record is ever stored, so the count is 0 or 1.
            if (existing != null && existing["uicc"] != null)
            {
                return 1;
            }
            return 0;
        }

        public string GetMOID([System.Runtime.InteropServices.In] string iccid)
        {
            ISettingsContainer settingsContainer = new StoreConfigurationTask();
            Windows.Storage.ApplicationDataContainer container = settingsContainer.GetContainer();
            if (container.Values.ContainsKey("moid"))
            {
                // Returns the moid of the single stored card, or an empty string when none is
                // stored.
                return (string)container.Values["moid"];
            }
            return "";
        }

        public string GetPIID([System.Runtime.InteropServices.In] string iccid)
        {
            return "";
        }

        public bool HasKnownMoId([System.Runtime.InteropServices.In] string iccId)
        {
            ISettingsContainer settingsContainer = new StoreConfigurationTask();
            Windows.Storage.ApplicationDataContainer container = settingsContainer.GetContainer();
            if (container.Values.ContainsKey("moid"))
            {
                string containerMoid = (string)container.Values["moid"];

                // An empty ID, "none" and "unknown" in any casing do not count as a known operator.
                if (!String.IsNullOrEmpty(containerMoid) && containerMoid != "none" && !containerMoid.Equals("unknown", StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public bool NeedMOConfiguration([System.Runtime.InteropServices.In] string iccId)
        {
            ISettingsContainer settingsContainer = new StoreConfigurationTask();
            Windows.Storage.ApplicationDataContainer container = settingsContainer.GetContainer();
            // Save writes "mocloud" as the operator ID of the stored configuration.
            if (container.Values.ContainsKey("mocloud") && (string)container.Values["mocloud"] != "")
            {
                // For example, after AddOrUpdateMOConfig("abc", ...) the flat mocloud value is
                // "abc", so no configuration is needed.
                return false;
            }
            return true;
        }

        /// <summary>
        /// The mocloud object must exist in data, or indexing it throws; a missing uicc object
        /// leaves no flat iccid or moid.
        /// </summary>
        private void Save(Windows.Storage.ApplicationDataContainer container, Newtonsoft.Json.Linq.JObject data)
        {
            // DoesIccIdExist, DoesMoidExist, GetMOID and HasKnownMoId read these flat copies
            // rather than the blob.
            container.Values["iccid"] = (string)data["uicc"]?["iccid"];
            container.Values["moid"] = (string)data["uicc"]?["moid"];
            // The flat mocloud key holds the configuration's operator id, separate from the card's
            // moid.
            container.Values["mocloud"] = (string)data["mocloud"]["moid"];

            container.Values["moBillingEnabled"] = false;

            // Keys missing from mocloud read as null here.
            string maxDownloadSize = (string)data["mocloud"]["maxDownloadSize"];
            string maxUpdateSize = (string)data["mocloud"]["maxUpdateSize"];
            string provXmlReset = (string)data["mocloud"]["provXmlReset"];
            string provXml = (string)data["mocloud"]["provXml"];
            string billingTokenUrl = (string)data["mocloud"]["billingTokenUrl"];

            // Default Billing URL
            if (String.IsNullOrEmpty(billingTokenUrl))
            {
                // Only the flat value gets this default; the blob written below keeps the stored
                // null or empty URL.
                billingTokenUrl = "https://billing.example/DigitalWalletEngine/api/v2/transferTokens/MNOBilling";
            }

            container.Values["maxDownloadSize"] = maxDownloadSize;
            container.Values["maxUpdateSize"] = maxUpdateSize;
            container.Values["provXmlReset"] = provXmlReset;
            container.Values["provXml"] = provXml;
            container.Values["billingTokenUrl"] = billingTokenUrl;

            // The blob is written last, and it is what GetCurrent parses on the next update.
            container.Values["data"] = data.ToString();
        }

        private Newtonsoft.Json.Linq.JObject GetCurrent(Windows.Storage.ApplicationDataContainer container)
        {
            Newtonsoft.Json.Linq.JObject data = null;
            if (container.Values.ContainsKey("data"))
            {
                // The stored value must be a string of valid JSON; a parse failure throws out of
                // every method that calls this.
                data = Newtonsoft.Json.Linq.JObject.Parse((string)container.Values["data"]);
            }
            return data;
        }
    }
}
