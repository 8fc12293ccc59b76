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
    [Version((int)0x00000000)]
    [Activatable(0u)]
    public sealed class MODiscoveryDatabase : IMODiscoveryDatabaseClass, Windows.Foundation.IStringable
    {
        public extern MODiscoveryDatabase();

        /// <summary>
        /// Adds or updates the settings stored for one operator id. The sizes and provisioning XML
        /// are passed as strings, so callers must format them before the call.
        /// </summary>
        public extern void AddOrUpdateMOConfig([System.Runtime.InteropServices.In] string moId, [System.Runtime.InteropServices.In] bool moBillingEnabled, [System.Runtime.InteropServices.In] string maxDownloadSize, [System.Runtime.InteropServices.In] string maxUpdateSize, [System.Runtime.InteropServices.In] string provXmlReset, [System.Runtime.InteropServices.In] string provXml, [System.Runtime.InteropServices.In] string billingTokenUrl);

        /// <summary>
        /// Records which operator id a card maps to, along with the detection version used to find
        /// it.
        /// </summary>
        public extern void AddOrUpdateUICC([System.Runtime.InteropServices.In] string iccid, [System.Runtime.InteropServices.In] string moid, [System.Runtime.InteropServices.In] string moDetectionVersion);

        public extern bool DoesIccIdExist([System.Runtime.InteropServices.In] string iccId);

        public extern bool DoesMoidExist([System.Runtime.InteropServices.In] string moId);

        public extern int GetICCIDCount();

        public extern string GetMOID([System.Runtime.InteropServices.In] string iccid);

        public extern string GetPIID([System.Runtime.InteropServices.In] string iccid);

        public extern bool HasKnownMoId([System.Runtime.InteropServices.In] string iccId);

        public extern bool NeedMOConfiguration([System.Runtime.InteropServices.In] string iccId);

        /// <summary>
        /// Removes the whole local record, so every existence check that follows starts from empty.
        /// </summary>
        public extern void DeleteDatabase();

        extern string Windows.Foundation.IStringable.ToString();
    }
}
