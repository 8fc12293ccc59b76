/*
 * Declares the single call that supplies the settings container used for storage.
 */
using Newtonsoft.Json.Linq;
using WinStoreTasks.MODiscovery;

namespace WinStoreTasks
{
    interface ISettingsContainer
    {
        Windows.Storage.ApplicationDataContainer GetContainer();
    }
}
