/*
 * Defines the operator configuration table, named "MOConfig", whose records are keyed by MOID.
 * Each property reads or writes a string field that has the same name as the property, through
 * LocalSettingsRecord. Booleans are the only values converted to and from text.
 */
namespace WinStoreTasks
{
    internal class MOConfigTable : LocalSettingsTable<MOConfig>
    {
        public MOConfigTable(ISettingsContainer parentDatabase) : base(parentDatabase) { }
        /// <summary>
        /// This name becomes the child container name under the database container.
        /// </summary>
        public override string GetTableName() { return "MOConfig"; }
    }

    internal class MOConfig : LocalSettingsRecord
    {
        /// <summary>
        /// The MOID is the record key itself rather than a stored field, so it cannot be changed.
        /// </summary>
        public string MOID
        {
            get
            {
                return _key;
            }
        }
        public string MOConfigVersion 
        {
            get
            {
                return this.ReadField("MOConfigVersion");
            }
            set
            {
                this.WriteField("MOConfigVersion", value);
            }
        }
        /// <summary>
        /// The value is stored as "True" or "False" by bool.ToString. If the field is missing or
        /// cannot be parsed, TryParse leaves ret false, so the getter returns false.
        /// </summary>
        public bool MOBillingEnabled
        {
            get
            {
                bool ret = false;
                bool.TryParse(this.ReadField("MOBillingEnabled"), out ret);
                return ret;
            }
            set
            {
                this.WriteField("MOBillingEnabled", value.ToString());
            }
        }
        public string ProvXML
        {
            get
            {
                return this.ReadField("ProvXML");
            }
            set
            {
                this.WriteField("ProvXML", value);
            }
        }
        public string ProvXMLReset
        {
            get
            {
                return this.ReadField("ProvXMLReset");
            }
            set
            {
                this.WriteField("ProvXMLReset", value);
            }
        }
        public string BillingTokenURL 
        {
            get
            {
                return this.ReadField("BillingTokenURL");
            }
            set
            {
                this.WriteField("BillingTokenURL", value);
            }
        }
        /// <summary>
        /// Sizes are kept as the strings they were given and are not parsed here.
        /// </summary>
        public string MaxDownloadSize
        {
            get
            {
                return this.ReadField("MaxDownloadSize");
            }
            set
            {
                this.WriteField("MaxDownloadSize", value);
            }
        }
        public string MaxUpdateSize
        {
            get
            {
                return this.ReadField("MaxUpdateSize");
            }
            set
            {
                this.WriteField("MaxUpdateSize", value);
            }
        }
    }
}
