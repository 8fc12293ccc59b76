using System;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Metadata;

namespace WinStoreTasks
{
    [MarshalingBehavior(MarshalingType.Agile)]
    [Threading(ThreadingModel.Both)]
    [Version((int)0x00000000)]
    [Activatable(0u)]
    [Static(typeof(IStoreConfigurationTaskStatic), 0u)]
    public sealed class StoreConfigurationTask : IBackgroundTask, Windows.Foundation.IStringable
    {
        public extern StoreConfigurationTask();

        /// <summary>
        /// The system calls this when the registered trigger fires. The taskInstance parameter
        /// identifies that particular run.
        /// </summary>
        public extern void Run([System.Runtime.InteropServices.In] IBackgroundTaskInstance taskInstance);
        
        public static extern string GetUrlSegment();

        extern string Windows.Foundation.IStringable.ToString();
    }
}
