/*
 * Defines the "UICCInfo" table, whose records are keyed by ICCID. Each record holds the MOID
 * detected for that ICCID, the detection version and PIID as string fields.
 */
namespace WinStoreTasks
{
    internal class UICCInfoTable : LocalSettingsTable<UICCInfo>
    {
        public UICCInfoTable(ISettingsContainer parentDatabase) : base(parentDatabase) { }
        public override string GetTableName() { return "UICCInfo"; }
    }


    internal class UICCInfo : LocalSettingsRecord
    {
        public string ICCID
        {
            get
            {
                return _key;
            }
        }
        /// <summary>
        /// Callers treat an empty MOID or "unknown" as an operator that was not identified.
        /// </summary>
        public string MOID
        {
            get
            {
                return this.ReadField("MOID");
            }
            set
            {
                this.WriteField("MOID", value);
            }
        }
        public string MODetectionVersion
        {
            get
            {
                return this.ReadField("MODetectionVersion");
            }
            set
            {
                this.WriteField("MODetectionVersion", value);
            }
        }
        public string PIID
        {
            get
            {
                return this.ReadField("PIID");
            }
            set
            {
                this.WriteField("PIID", value);
            }
        }
    }
}
