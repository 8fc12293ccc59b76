/*
 * Exercises the mobile-operator discovery task and the store-configuration app service task from
 * xUnit against stubbed host pieces: a modem, a web service and application local settings. The
 * constructor resets the host and registers a discovery service that knows two operators. Each
 * discovery test then installs a modem, runs the task through a hosted task instance, and checks
 * what the databases persisted and what identification requests the service received. The host
 * state is global, so the assembly attribute turns off parallel test runs to keep tests from
 * seeing each other's modems and settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.ApplicationModel.AppService;
using Windows.Devices.Sms;
using Windows.Foundation.Collections;
using Windows.Storage;
using WinStoreTasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class WinStoreTasksTests
    {
        /// <summary>
        /// One ICCID shared by every test, so database lookups and the active ICCID can be compared
        /// against the same key.
        /// </summary>
        const string IccId = "8901410123456789012";

        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets a fresh service and its
        /// own list of identification requests.
        /// </summary>
        readonly MobileOperatorDiscoveryService discovery = new MobileOperatorDiscoveryService();

        public WinStoreTasksTests()
        {
            // The reset must come before the service is registered, because it also removes any
            // web service installed earlier.
            Host.Reset();
            // In these tests an IMSI beginning 31041 ends up as MO1. This operator has every
            // setting filled, so the stored configuration can be checked field by field.
            discovery.AddOperator("MO1", "31041", new Dictionary<string, string>
            {
                ["MoBillingEnabled"] = "true",
                ["MaxDownloadSize"] = "100",
                ["MaxDeviceUpdateSize"] = "200",
                ["MoBillingProvXml"] = "<prov/>",
                ["MoBillingProvXmlReset"] = "<reset/>"
            }, "https://billing.example/tokens");
            // MO2 has no settings and a null token URL, which drives the defaults test below.
            discovery.AddOperator("MO2", "31042", new Dictionary<string, string>(), null);
            Host.InstallWebService("discovery.example", discovery);
        }

        /// <summary>
        /// Passes null trigger details because discovery needs no app service connection. A new
        /// task object is built on each call, so nothing carries over between runs except host
        /// storage.
        /// </summary>
        static Task RunDiscovery()
        {
            return new HostedTaskInstance("MobileOperatorDiscovery", null).RunAsync(new MobileOperatorDiscovery());
        }

        /// <summary>
        /// A fresh database object reads back what the task persisted rather than any in-memory
        /// state.
        /// </summary>
        static MOConfig StoredConfig(string moId)
        {
            return new MODiscoLocalSettingsDatabase().MOConfigTableInstance.GetExistingRecord(moId);
        }

        [Fact]
        public async Task Discovery_KnownGsmSim_StoresOperatorAndItsConfiguration()
        {
            // The final argument marks the SIM as ready. The IMEI is expected to reach the service
            // inside the request's Cans entry.
            Host.InstallModem(IccId, "310410123456789", "356938035643809", CellularClass.Gsm, true);

            await RunDiscovery();

            var database = new MODiscoveryDatabaseClass();
            Assert.Equal(IccId, database.ActiveIccId);
            Assert.Equal("MO1", database.GetMOID(IccId));
            Assert.Equal("MO1", database.ActiveMoId);
            Assert.False(database.NeedMOConfiguration(IccId));
            var config = StoredConfig("MO1");
            Assert.True(config.MOBillingEnabled);
            Assert.Equal(new[] { "100", "200", "<prov/>", "<reset/>", "https://billing.example/tokens" },
                new[] { config.MaxDownloadSize, config.MaxUpdateSize, config.ProvXML, config.ProvXMLReset, config.BillingTokenURL });
            // Single throws unless exactly one identification request was sent during the run.
            var can = JObject.Parse(discovery.IdentificationRequests.Single())["Cellular"]["Modems"][0]["Cans"][0];
            Assert.Equal("356938035643809", (string)can["Imei"]);
        }

        [Fact]
        public async Task Discovery_CdmaSim_SendsItsMeid()
        {
            // A CDMA modem is expected to report Is3Gpp2 and send its MEID in place of an IMEI.
            Host.InstallModem(IccId, "310410123456789", "A0000012345678", CellularClass.Cdma, true);

            await RunDiscovery();

            var can = JObject.Parse(discovery.IdentificationRequests.Single())["Cellular"]["Modems"][0]["Cans"][0];
            Assert.True((bool)can["Is3Gpp2"]);
            Assert.Equal("A0000012345678", (string)can["Meid"]);
            Assert.Equal("MO1", new MODiscoveryDatabaseClass().ActiveMoId);
        }

        [Fact]
        public async Task Discovery_UnknownOperator_IsRecordedUnknownWithoutConfiguration()
        {
            // This IMSI matches no registered operator, so the ICCID is stored with the literal
            // MOID "unknown". The active MOID then reads as empty, and no configuration is fetched
            // or stored.
            Host.InstallModem(IccId, "999990000000000", "356938035643809", CellularClass.Gsm, true);

            await RunDiscovery();

            var database = new MODiscoveryDatabaseClass();
            Assert.Equal("unknown", database.GetMOID(IccId));
            Assert.False(database.HasKnownMoId(IccId));
            Assert.Equal("", database.ActiveMoId);
            Assert.False(database.NeedMOConfiguration(IccId));
            Assert.Empty(new MODiscoLocalSettingsDatabase().MOConfigTableInstance.GetAllRecords());
        }

        [Fact]
        public async Task Discovery_SimNotReady_RecordsOnlyTheActiveIccId()
        {
            // With the SIM not ready, only the active ICCID is written. No UICC record is added
            // and the service is never contacted.
            Host.InstallModem(IccId, "310410123456789", "356938035643809", CellularClass.Gsm, false);

            await RunDiscovery();

            var database = new MODiscoveryDatabaseClass();
            Assert.Equal(IccId, database.ActiveIccId);
            Assert.Equal(0, database.GetICCIDCount());
            Assert.Empty(discovery.IdentificationRequests);
        }

        [Fact]
        public async Task Discovery_ServiceUnreachable_StoresNothingAndRetriesOnTheNextRun()
        {
            // Resetting again drops the service the constructor installed, so the first run cannot
            // reach it and must leave no record for the ICCID.
            Host.Reset();
            Host.InstallModem(IccId, "310410123456789", "356938035643809", CellularClass.Gsm, true);

            await RunDiscovery();
            Assert.False(new MODiscoveryDatabaseClass().DoesIccIdExist(IccId));

            // Once the service is back, the next run completes discovery. This shows the failed
            // run did not mark the ICCID as done.
            Host.InstallWebService("discovery.example", discovery);
            await RunDiscovery();
            Assert.Equal("MO1", new MODiscoveryDatabaseClass().ActiveMoId);
        }

        [Fact]
        public async Task Discovery_ConfigurationWithoutSettings_StoresDefaults()
        {
            // The IMSI prefix 31042 selects MO2, whose empty settings must produce billing off, a
            // null download size and an empty token URL.
            Host.InstallModem(IccId, "310420123456789", "356938035643809", CellularClass.Gsm, true);

            await RunDiscovery();

            var config = StoredConfig("MO2");
            Assert.False(config.MOBillingEnabled);
            Assert.Null(config.MaxDownloadSize);
            Assert.Equal("", config.BillingTokenURL);
        }

        [Fact]
        public async Task StoreConfiguration_AnswersWithTheActiveOperator()
        {
            Host.InstallModem(IccId, "310410123456789", "356938035643809", CellularClass.Gsm, true);
            await RunDiscovery();
            var connection = new AppServiceConnection();
            // The run is started but not awaited. It has to stay alive until the message below is
            // answered.
            var run = new HostedTaskInstance("StoreConfiguration", new AppServiceTriggerDetails("microsoft-storeconfig", connection)).RunAsync(new StoreConfigurationTask());

            // Sending the message is what lets the task finish, which is why IsCompleted is
            // checked only after the reply.
            ValueSet response = await connection.SendMessageAsync(new ValueSet());

            Assert.True(run.IsCompleted);
            Assert.Equal("MO1", response["MOID"]);
            Assert.Equal("", response["OEMID"]);
            Assert.Equal("moid=MO1&oemid=&scmid=&platform=&architecture=&hardware=", response["UrlSegment"]);
            // The response carries seven entries, and only three are checked here.
            Assert.Equal(7, response.Count);
        }

        [Fact]
        public async Task StoreConfiguration_OtherServiceName_GetsNoRequestHandlerAndCompletes()
        {
            var connection = new AppServiceConnection();
            // Under any name other than microsoft-storeconfig, the reply is null, yet the task
            // must still complete.
            var run = new HostedTaskInstance("StoreConfiguration", new AppServiceTriggerDetails("other-service", connection)).RunAsync(new StoreConfigurationTask());

            Assert.Null(await connection.SendMessageAsync(new ValueSet()));
            Assert.True(run.IsCompleted);
        }

        [Fact]
        public void GetUrlSegment_CarriesTheActiveKnownOperator()
        {
            // With no active known operator, every field in the segment is empty.
            Assert.Equal("moid=&oemid=&scmid=&platform=&architecture=&hardware=", StoreConfigurationTask.GetUrlSegment());
            var database = new MODiscoveryDatabaseClass();
            // Storing the UICC and then making it active is enough for the segment to carry MO1.
            database.AddOrUpdateUICC(IccId, "MO1", "1");
            database.ActiveIccId = IccId;

            Assert.Equal("moid=MO1&oemid=&scmid=&platform=&architecture=&hardware=", StoreConfigurationTask.GetUrlSegment());
        }

        [Fact]
        public void MODiscoveryDatabase_KeepsOneUiccAndConfigurationAsBlobAndFlatValues()
        {
            // This variant keeps a single UICC and its configuration as a JSON blob under the
            // "data" local setting, alongside separate flat values.
            var database = new MODiscoveryDatabase();
            var values = ApplicationData.Current.LocalSettings.Values;
            Assert.Equal(0, database.GetICCIDCount());
            Assert.False(database.HasKnownMoId(IccId));

            // Storing a configuration before any UICC does not count as an ICCID.
            database.AddOrUpdateMOConfig("MO1", true, "100", "200", "<reset/>", "<prov/>", "");
            Assert.Equal(0, database.GetICCIDCount());
            database.AddOrUpdateUICC(IccId, "MO1", "1");

            Assert.True(database.DoesIccIdExist(IccId));
            Assert.False(database.DoesIccIdExist("other"));
            Assert.True(database.DoesMoidExist("MO1"));
            Assert.Equal("MO1", database.GetMOID(IccId));
            Assert.Equal("", database.GetPIID(IccId));
            Assert.True(database.HasKnownMoId(IccId));
            Assert.False(database.NeedMOConfiguration(IccId));
            Assert.Equal(1, database.GetICCIDCount());
            var data = JObject.Parse((string)values["data"]);
            Assert.Equal(IccId, (string)data["uicc"]["iccid"]);
            Assert.True((bool)data["mocloud"]["moBillingEnabled"]);
            Assert.Equal("200", values["maxUpdateSize"]);
            Assert.Equal(false, values["moBillingEnabled"]);
            Assert.Equal("https://billing.example/DigitalWalletEngine/api/v2/transferTokens/MNOBilling", values["billingTokenUrl"]);

            // Overwriting the MOID with "unknown" makes the operator unknown but leaves the stored
            // configuration blob in place.
            database.AddOrUpdateUICC(IccId, "unknown", "1");
            Assert.False(database.HasKnownMoId(IccId));
            Assert.Equal("100", JObject.Parse((string)values["data"])["mocloud"]["maxDownloadSize"]);

            // After the delete, re-adding the UICC needs configuration again, because the
            // configuration was cleared too.
            database.DeleteDatabase();
            Assert.Equal(0, database.GetICCIDCount());
            Assert.False(database.DoesIccIdExist(IccId));
            database.AddOrUpdateUICC(IccId, "MO1", "1");
            Assert.True(database.NeedMOConfiguration(IccId));
        }

        [Fact]
        public void MODiscoveryDatabaseClass_KeepsUiccsAndConfigurationsInTables()
        {
            // The same object is used through the interface and the concrete type, because
            // ActiveIccId and ActiveMoId exist only on the class.
            IMODiscoveryDatabaseClass tables = new MODiscoveryDatabaseClass();
            var database = (MODiscoveryDatabaseClass)tables;
            Assert.Equal("", database.ActiveIccId);
            Assert.False(tables.NeedMOConfiguration(IccId));
            // An unrecorded ICCID makes GetMOID throw here, whereas the blob variant answers these
            // lookups without a record.
            Assert.Throws<KeyNotFoundException>(() => tables.GetMOID(IccId));

            tables.AddOrUpdateUICC(IccId, "MO1", "1");
            // A UICC with an empty MOID never asks for configuration, while MO1 does until its
            // configuration is stored.
            tables.AddOrUpdateUICC("other", "", "1");
            database.ActiveIccId = IccId;
            Assert.Equal("MO1", database.ActiveMoId);
            Assert.True(tables.NeedMOConfiguration(IccId));
            Assert.False(tables.NeedMOConfiguration("other"));
            // This variant returns null for a missing PIID, where the blob variant returns an
            // empty string.
            Assert.Null(tables.GetPIID(IccId));
            Assert.Equal(2, tables.GetICCIDCount());

            tables.AddOrUpdateMOConfig("MO1", true, "100", "200", "<reset/>", "<prov/>", "https://billing.example/tokens");
            Assert.True(tables.DoesMoidExist("MO1"));
            Assert.False(tables.NeedMOConfiguration(IccId));

            // The delete also clears the active ICCID, not just the tables.
            tables.DeleteDatabase();
            Assert.False(tables.DoesIccIdExist(IccId));
            Assert.Equal("", database.ActiveIccId);
        }
    }
}
