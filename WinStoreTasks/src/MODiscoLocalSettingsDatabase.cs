namespace WinStoreTasks
{
    /// <summary>
    /// Database on LocalSettings containing the mobile operator discovery tables and general settings
    /// </summary>
    internal class MODiscoLocalSettingsDatabase : LocalSettingsDatabase
    {
        private UICCInfoTable _uiccInfoTable = null;
        private MOConfigTable _moConfigTable = null;

        public override string GetDatabaseName()
        {
            return "MODiscoveryDatabase";
        }

        public override void ClearCachedTables()
        {
            _moConfigTable = null;
            _uiccInfoTable = null;
        }

        /// <summary>
        /// Table for storing what MO was identified for the reported UICC IDs
        /// </summary>
        public UICCInfoTable UICCInfoTableInstance
        {
            get
            {
                if (_uiccInfoTable == null)
                {
                    _uiccInfoTable = new UICCInfoTable(this);
                }
                return _uiccInfoTable;
            }
        }

        /// <summary>
        /// Table for storing configuration data for the reported MOIDs
        /// </summary>
        public MOConfigTable MOConfigTableInstance
        {
            get
            {
                if (_moConfigTable == null)
                {
                    _moConfigTable = new MOConfigTable(this);
                }
                return _moConfigTable;
            }
        }

        public void SetGeneralSetting(string name, string value)
        {
            this.GetContainer().Values[name] = value;
        }

        /// <summary>
        /// Always returns a string: the empty string when the setting was never written.
        /// </summary>
        public string GetGeneralSetting(string name)
        {
            object value = "";
            var container = this.GetContainer();
            if (container.Values.ContainsKey(name))
            {
                value = container.Values[name];
            }
            // ToString on a non-string stored value gives its text form rather than failing.
            return value.ToString();
        }
    }


}
