namespace WinStoreTasks
{
    /// <summary>
    /// The calls of a mobile operator discovery database: which operator each UICC maps to, and the
    /// configuration stored for each operator.
    /// </summary>
    public interface IMODiscoveryDatabaseClass
    {
        void AddOrUpdateMOConfig(string moId, bool moBillingEnabled, string maxDownloadSize, string maxUpdateSize, string provXmlReset, string provXml, string billingTokenUrl);

        void AddOrUpdateUICC(string iccid, string moid, string moDetectionVersion);

        bool DoesIccIdExist(string iccId);

        bool DoesMoidExist(string moId);

        int GetICCIDCount();

        string GetMOID(string iccid);

        string GetPIID(string iccid);

        bool HasKnownMoId(string iccId);

        bool NeedMOConfiguration(string iccId);

        void DeleteDatabase();
    }
}
