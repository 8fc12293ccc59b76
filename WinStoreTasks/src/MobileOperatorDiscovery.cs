/*
 * A background task that, on mobile devices, reads the default UICC's ICCID and saves it as the
 * active ICCID. If that ICCID has never been stored, it identifies the operator from the UICC. If
 * the stored MOID has no configuration record yet, it fetches and stores that configuration. Each
 * step opens its own MODiscoveryDatabaseClass over the same LocalSettings data.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using WinStoreTasks.MODiscovery;
using Windows.Storage;
using Windows.Foundation.Metadata;
using Windows.Foundation;

namespace WinStoreTasks
{
    public sealed class MobileOperatorDiscovery : IBackgroundTask
    {
        async public void Run(IBackgroundTaskInstance taskInstance)
        {
            // Run is async void, so the deferral keeps the task alive until the await finishes.
            var deferral = taskInstance.GetDeferral();
            await CheckActiveUiccAsync();
            deferral.Complete();
        }

        static private bool IsRunningMobile()
        {
            // The phone hardware-buttons type being present is the mobile test. On other devices
            // the task does nothing.
            if (ApiInformation.IsTypePresent("Windows.Phone.UI.Input.HardwareButtons"))
            {
                return true;
            }
            else
                return false;

        }


        async static private Task CheckActiveUiccAsync()
        {
            if (IsRunningMobile())
            {
                var uicc = CellularData.GetDefaultUicc();
                string iccid = uicc.IccId;
                var database = new MODiscoveryDatabaseClass();

                string prevIccId = database.ActiveIccId;
                // Storage is only written when the ICCID changed. An empty ICCID does replace an
                // earlier non-empty one.
                if (!iccid.Equals(prevIccId))
                {
                    database.ActiveIccId = iccid;
                }

                if (!String.IsNullOrEmpty(iccid))
                {
                    // A failed identification stores nothing, so the next run tries again.
                    if (!database.DoesIccIdExist(iccid))
                    {
                        await AttemptUiccIdentificationAsync(uicc);
                    }

                    // This check runs after identification, so a MOID stored a moment ago can get
                    // its configuration in the same run. A MOID of "unknown" or an empty MOID
                    // never needs configuration.
                    if (database.NeedMOConfiguration(iccid))
                    {
                        await AttemptMOConfigurationAsync(database.GetMOID(iccid), uicc);
                    }
                }


            }
        }

        private async static Task AttemptUiccIdentificationAsync(UICCRawData uicc)
        {
            // A UICC that is not ready leaves no record, so the step is retried on a later run.
            if (uicc.Ready)
            {
                MOIdentity id = new MOIdentity();
                await id.Identify(uicc);
                if (id.IdentificationSuccess)
                {
                    MODiscoveryDatabaseClass database = new MODiscoveryDatabaseClass();
                    database.AddOrUpdateUICC(uicc.IccId, id.Moid, id.IdentityVersion);
                }

                id = null;
            }
        }

        private async static Task AttemptMOConfigurationAsync(string moId, UICCRawData uicc)
        {
            if (uicc.Ready)
            {
                MOConfiguration config = new MOConfiguration();
                await config.GetConfiguration(moId, uicc.ImeiOrMeid);

                // Only successfully fetched data is saved. Otherwise the MOID still lacks
                // configuration and is retried on a later run.
                if (config.GotData)
                {

                    MODiscoveryDatabaseClass database = new MODiscoveryDatabaseClass();
                    database.AddOrUpdateMOConfig(moId, config.MoBillingEnabled, config.MaxDownloadSize, config.MaxDeviceUpdateSize, config.MoBillingProvXmlReset, config.MoBillingProvXml, config.BillingTokenUrl);
               }

                config = null;
            }
        }
    }
}
