using System;
using DataTypes;
using Windows.Devices.Geolocation;
using Windows.Storage;

namespace AppCore
{
    /// <summary>
    /// The one app object, made on first use.
    /// </summary>
    public sealed class StandardApp
    {
        /// <summary>
        /// Lazy with its default mode is thread-safe, so concurrent first calls to Current still
        /// create a single instance.
        /// </summary>
        static readonly Lazy<StandardApp> current = new Lazy<StandardApp>(() => new StandardApp());

        /// <summary>
        /// The model and its parts are created once with the app object and never replaced, so any
        /// held reference stays current.
        /// </summary>
        readonly AppModel model = new AppModel();

        public static StandardApp Current
        {
            get
            {
                return current.Value;
            }
        }

        public AppModel Model
        {
            get
            {
                return model;
            }
        }
    }

    public sealed class AppModel
    {
        readonly ConfigModel config = new ConfigModel();
        readonly LocationModel location = new LocationModel();
        readonly SettingsModel settings = new SettingsModel();

        public ConfigModel Config
        {
            get
            {
                return config;
            }
        }

        public LocationModel Location
        {
            get
            {
                return location;
            }
        }

        public SettingsModel Settings
        {
            get
            {
                return settings;
            }
        }
    }

    public sealed class ConfigModel
    {
        readonly FeatureConfigModel featureConfig = new FeatureConfigModel();

        public FeatureConfigModel FeatureConfig
        {
            get
            {
                return featureConfig;
            }
        }
    }

    /// <summary>
    /// Feature switches, set by the app's configuration.
    /// </summary>
    public sealed class FeatureConfigModel
    {
        /// <summary>
        /// This is false until the app's configuration sets it.
        /// </summary>
        public bool LocationCrowdsourcingEnabled { get; set; }
    }

    public sealed class LocationModel
    {
        /// <summary>
        /// False when location is disabled or not available on the device.
        /// </summary>
        public bool IsGpsEnabled
        {
            get
            {
                // Each read creates a new Geolocator and asks only for its status, not for a
                // position.
                var status = new Geolocator().LocationStatus;
                // Ready, Initializing, NoData and NotInitialized all count as enabled.
                return status != PositionStatus.Disabled && status != PositionStatus.NotAvailable;
            }
        }
    }

    /// <summary>
    /// The user's settings, kept in LocalSettings.
    /// </summary>
    public sealed class SettingsModel
    {
        const string LocationCrowdsourceStateSettingName = "LocationCrowdsourceState";

        public LocationCrowdsourceState LocationCrowdsourceState
        {
            get
            {
                LocationCrowdsourceState state;
                // A missing or unparsable value leaves state at its default, which is NotAsked,
                // the first member.
                Enum.TryParse(ApplicationData.Current.LocalSettings.Values[LocationCrowdsourceStateSettingName] as string, out state);
                return state;
            }
            set
            {
                // The state is stored by member name, so renaming a member makes older stored
                // values read back as NotAsked.
                ApplicationData.Current.LocalSettings.Values[LocationCrowdsourceStateSettingName] = value.ToString();
            }
        }
    }
}
