// The host's part, which Windows plays on a phone: sets up the stand-in device and web services,
// runs the tasks and prints what each produced.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppCore;
using BackgroundTasks;
using DataTypes;
using Stubs;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Devices.Geolocation.Geofencing;
using Windows.Devices.Sms;
using Windows.Foundation.Collections;
using Windows.Storage;
using WinStoreTasks;

Host.Reset();

// The store's tasks: a phone with a ready GSM SIM of one known operator.
var discovery = new MobileOperatorDiscoveryService();
// The keys carry the names of the MOConfiguration properties that AttemptMOConfigurationAsync
// stores with the MOID.
discovery.AddOperator("EXAMPLEMO01", "31041", new Dictionary<string, string>
{
    ["MoBillingEnabled"] = "true",
    ["MaxDownloadSize"] = "104857600",
    ["MaxDeviceUpdateSize"] = "524288000",
    ["MoBillingProvXml"] = "<prov/>",
    ["MoBillingProvXmlReset"] = "<reset/>"
}, "https://billing.example/tokens");
Host.InstallWebService("discovery.example", discovery);
Host.InstallModem("8901410123456789012", "310410987654321", "356938035643809", CellularClass.Gsm, true, "+15550100");

// This must run before StoreConfigurationTask, which answers with the active MOID that this task
// stores. Without it, the MOID would be empty.
await new HostedTaskInstance("MobileOperatorDiscovery", null).RunAsync(new MobileOperatorDiscovery());
Console.WriteLine("== MobileOperatorDiscovery stored:");
Print(ApplicationData.Current.LocalSettings.Containers["MODiscoveryDatabase"], "  ");

var connection = new AppServiceConnection();
var storeConfiguration = new HostedTaskInstance("StoreConfiguration", new AppServiceTriggerDetails("microsoft-storeconfig", connection));
// The task is not awaited yet. Run keeps its deferral open until OnRequestReceived answers, so the
// message has to go out first. SendMessageAsync gives null if no handler is subscribed.
Task run = storeConfiguration.RunAsync(new StoreConfigurationTask());
ValueSet response = await connection.SendMessageAsync(new ValueSet());
await run;
Console.WriteLine("== StoreConfigurationTask answered:");
foreach (var pair in response)
{
    Console.WriteLine("  {0} = {1}", pair.Key, pair.Value);
}

// The maps app: its configuration for the background tasks, and the device at a position.
var geocoding = new GeocodingWebService();
geocoding.AddPlace("400 Broad St, Seattle", 47.6205, -122.3493);
geocoding.AddPlace("1st Ave & Pike St, Seattle", 47.6097, -122.3422);
Host.InstallWebService("geocoding.example", geocoding);
ApplicationData.Current.LocalSettings.Values["BingMapsKey"] = "example-key";
ApplicationData.Current.LocalSettings.Values["Culture"] = "en-US";
ApplicationData.Current.LocalSettings.Values["Market"] = "en-US";
ApplicationData.Current.LocalSettings.Values["UserRegion"] = "US";
ApplicationData.Current.LocalSettings.Values["AppExFORMCode"] = "EXAMPLE";
// The device starts at the first geocoded place. The move below takes it to the second, 47.6097,
// -122.3422.
Host.MoveDevice(47.6205, -122.3493);

StandardApp.Current.Model.Config.FeatureConfig.LocationCrowdsourcingEnabled = true;
StandardApp.Current.Model.Settings.LocationCrowdsourceState = LocationCrowdsourceState.UserConsent;
BackgroundTaskRegistrar.UpdateRegistration();
PrintRegistrations("== Registered after consent:");

await Host.RunRegisteredTaskAsync("GeofenceTimer");
Host.MoveDevice(47.6097, -122.3422);
await Host.RunRegisteredTaskAsync("Geofence");
await Host.RunRegisteredTaskAsync("LocationHistory");
await new HostedTaskInstance("LiveTileUpdate", null).RunAsync(new LiveTileUpdateTask());

Console.WriteLine("== Geofences after GeofenceTimer:");
foreach (var geofence in GeofenceMonitor.Current.Geofences)
{
    Console.WriteLine("  {0}: {1}, {2} within {3} m", geofence.Id, geofence.Geoshape.Center.Latitude, geofence.Geoshape.Center.Longitude, geofence.Geoshape.Radius);
}
foreach (var name in new[] { "LocationCrowdsourceTrace", "LocationHistory" })
{
    Console.WriteLine("== {0}:", name);
    // Always creates an empty container when a task stored nothing, so the listing prints a
    // heading with no values.
    Print(ApplicationData.Current.LocalSettings.CreateContainer(name, ApplicationDataCreateDisposition.Always), "  ");
}
Console.WriteLine("== Tile: {0}", Stubs.Host.TileXml);

StandardApp.Current.Model.Settings.LocationCrowdsourceState = LocationCrowdsourceState.UserDeclined;
BackgroundTaskRegistrar.UpdateRegistration();
PrintRegistrations("== Registered after consent is withdrawn:");
Console.WriteLine("  geofences: {0}", GeofenceMonitor.Current.Geofences.Count);

static void Print(ApplicationDataContainer container, string indent)
{
    // Values are sorted by key for stable output. Child containers keep the dictionary's order.
    foreach (var value in container.Values.OrderBy(v => v.Key))
    {
        Console.WriteLine("{0}{1} = {2}", indent, value.Key, value.Value);
    }
    foreach (var child in container.Containers.Values)
    {
        Console.WriteLine("{0}[{1}]", indent, child.Name);
        Print(child, indent + "  ");
    }
}

static void PrintRegistrations(string title)
{
    Console.WriteLine(title);
    foreach (var task in BackgroundTaskRegistration.AllTasks.Values)
    {
        var timeTrigger = task.Trigger as TimeTrigger;
        // FreshnessTime counts minutes. Every trigger that is not a TimeTrigger is labeled as a
        // geofence.
        string trigger = timeTrigger != null ? "every " + timeTrigger.FreshnessTime + " min" : "on geofence";
        Console.WriteLine("  {0} ({1}), {2}", task.Name, task.TaskEntryPoint, trigger);
    }
}
