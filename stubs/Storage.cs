// Stand-in for Windows.Storage (app settings) and Windows.Storage.Streams: the app's LocalSettings
// kept as an in-memory tree of containers for the life of the process.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public enum ApplicationDataCreateDisposition
    {
        Always,
        Existing
    }

    /// <summary>
    /// The app's data store; Current is the one instance of the process.
    /// </summary>
    public sealed class ApplicationData
    {
        private static readonly ApplicationData s_current = new ApplicationData();
        private readonly ApplicationDataContainer _localSettings = new ApplicationDataContainer("LocalSettings");

        public static ApplicationData Current
        {
            get
            {
                return s_current;
            }
        }

        public ApplicationDataContainer LocalSettings
        {
            get
            {
                return _localSettings;
            }
        }

        /// <summary>
        /// Empties every setting and container.
        /// </summary>
        public Task ClearAsync()
        {
            _localSettings.Values.Clear();
            _localSettings.ChildContainers.Clear();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Setting values of one container: reading a missing key gives null, and writing null removes
    /// the key.
    /// </summary>
    public sealed class ApplicationDataContainerSettings : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set
            {
                if (value == null)
                {
                    Remove(key);
                }
                else
                {
                    base[key] = value;
                }
            }
        }
    }

    public sealed class ApplicationDataContainer
    {
        internal readonly Dictionary<string, ApplicationDataContainer> ChildContainers = new Dictionary<string, ApplicationDataContainer>();
        private readonly ApplicationDataContainerSettings _values = new ApplicationDataContainerSettings();

        internal ApplicationDataContainer(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public ApplicationDataContainerSettings Values
        {
            get
            {
                return _values;
            }
        }

        public IReadOnlyDictionary<string, ApplicationDataContainer> Containers
        {
            get
            {
                return ChildContainers;
            }
        }

        /// <summary>
        /// Returns the child container of that name; Always creates it when missing, Existing then
        /// gives null.
        /// </summary>
        public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
        {
            ApplicationDataContainer container;
            if (!ChildContainers.TryGetValue(name, out container) && disposition == ApplicationDataCreateDisposition.Always)
            {
                container = new ApplicationDataContainer(name);
                ChildContainers[name] = container;
            }
            return container;
        }

        /// <summary>
        /// Deletes the child container and all it holds; a missing name is ignored.
        /// </summary>
        public void DeleteContainer(string name)
        {
            ChildContainers.Remove(name);
        }
    }
}

namespace Windows.Storage.Streams
{
    public enum UnicodeEncoding
    {
        Utf8,
        Utf16LE,
        Utf16BE
    }
}
