using System;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Metadata;

namespace WinStoreTasks
{
    [MarshalingBehavior(MarshalingType.Agile)]
    [Threading(ThreadingModel.Both)]
    [Version(0x00000000)]
    [Activatable(0u)]
    [Static(typeof(IStoreConfigurationTaskStatic), 0u)]
    public sealed partial class StoreConfigurationTask : IBackgroundTask, Windows.Foundation.IStringable
    {
    }
}
