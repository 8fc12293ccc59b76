using System;
using Windows.Foundation.Metadata;

namespace WinStoreTasks
{
    /// <summary>
    /// Agile marshaling lets one instance be called from any thread without a proxy.
    /// ThreadingModel.Both allows activation from either an STA or an MTA caller.
    /// </summary>
    [MarshalingBehavior(MarshalingType.Agile)]
    [Threading(ThreadingModel.Both)]
    [Version(0x00000000)]
    [Activatable(0u)]
    public sealed partial class MODiscoveryDatabase : IMODiscoveryDatabaseClass, Windows.Foundation.IStringable
    {
    }
}
