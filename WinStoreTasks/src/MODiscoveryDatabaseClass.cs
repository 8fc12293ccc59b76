using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;

namespace WinStoreTasks
{
    public sealed class MODiscoveryDatabaseClass : IMODiscoveryDatabaseClass
    {
        private const string ACTIVEICCID_FIELDNAME = "ActiveIccId";

        private MODiscoLocalSettingsDatabase _internalDB = null;

        /// <summary>
        /// Overwrites the MOID and detection version of an existing ICCID record instead of failing
        /// on duplicates.
        /// </summary>
        public void AddOrUpdateUICC(string iccid, string moid, string moDetectionVersion)
        {
            UICCInfo record = this.InternalDB.UICCInfoTableInstance.OpenOrCreateRecord(iccid);
            record.MOID = moid;
            record.MODetectionVersion = moDetectionVersion;
        }

        public void AddOrUpdateMOConfig(string moId, bool moBillingEnabled, string maxDownloadSize, string maxUpdateSize, string provXmlReset, string provXml, string billingTokenUrl)
        {
            MOConfig record = this.InternalDB.MOConfigTableInstance.OpenOrCreateRecord(moId);
            record.MOBillingEnabled = moBillingEnabled;
            record.MaxDownloadSize = maxDownloadSize;
            record.MaxUpdateSize = maxUpdateSize;
            record.ProvXMLReset = provXmlReset;
            record.ProvXML = provXml;
            record.BillingTokenURL = billingTokenUrl;
        }

        public bool DoesIccIdExist(string iccId)
        {
            return this.InternalDB.UICCInfoTableInstance.DoesRecordExist(iccId);
        }

        /// <summary>
        /// True only when the ICCID has a real MOID with no config record yet. A missing ICCID, an
        /// empty MOID or the "unknown" marker all give false, so no configuration request is made
        /// for them.
        /// </summary>
        public bool NeedMOConfiguration(string iccId)
        {
            UICCInfo record = this.InternalDB.UICCInfoTableInstance.GetExistingRecord(iccId);
            // if the configuration doesn't exist, we need to configure the MOID
            // N.B - The SD behavior of recording an entry with unknown MO means we'll have the record despite not getting the MO config, so we have to check for this scenario as well
            if (record != null && !String.IsNullOrEmpty(record.MOID) && !record.MOID.Equals("unknown", StringComparison.CurrentCultureIgnoreCase) && !DoesMoidExist(record.MOID))
            {
                return true;
            }

            return false;
        }

        public bool DoesMoidExist(string moId)
        {
            return this.InternalDB.MOConfigTableInstance.DoesRecordExist(moId);
        }

        /// <summary>
        /// Never throws: the existence check runs before GetMOID, which would throw for a missing
        /// ICCID.
        /// </summary>
        public bool HasKnownMoId(string iccId)
        {
            bool ret = false;
            if (DoesIccIdExist(iccId))
            {
                string moId = GetMOID(iccId);
                if (!String.IsNullOrEmpty(moId) && !moId.Equals("Unknown", StringComparison.CurrentCultureIgnoreCase))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Opens every record just to count them; cost grows with the number of stored ICCIDs.
        /// </summary>
        public int GetICCIDCount()
        {
            return this.InternalDB.UICCInfoTableInstance.GetAllRecords().Count;
        }

        /// <summary>
        /// Returns the Configuration Category Code of the Mobile Operator Identification Data corresponding to the specified ICCID
        /// </summary>
        /// <param name="iccid">ICCID value as reported by Windows.Networking.NetworkOperators.MobileBroadbandModem.SimStateChagned</param>
        /// <returns>Configuration Category Code (CCC) from MO Identification data with the specified ICCID</returns>
        /// <exception cref="System.Exception">Thrown in scenario where there is no data in MODiscoveryDatabase with the specified ICCID</exception>
        public string GetMOID(string iccid)
        {
            UICCInfo record = this.InternalDB.UICCInfoTableInstance.GetExistingRecord(iccid);
            if (record == null)
            {
                throw new KeyNotFoundException();
            }
            return record.MOID;
        }

        /// <summary>
        /// Returns the PlanIdentifier value in RegistryV1 MO corresponding to the specified ICCID
        /// </summary>
        /// <param name="iccid">ICCID value as reported by Windows.Networking.NetworkOperators.MobileBroadbandModem.SimStateChagned</param>
        /// <returns>Plan Identifier value or an empty string if no Plan Identifier was defined or captured for the Operator Installed Data during publishing</returns>
        /// <exception cref="System.Exception">Thrown in scenario where there is no data in MODiscoveryDatabase with the specified ICCID</exception>
        public string GetPIID(string iccid)
        {
            UICCInfo record = this.InternalDB.UICCInfoTableInstance.GetExistingRecord(iccid);
            if (record == null)
            {
                throw new KeyNotFoundException();
            }
            return record.PIID;
        }

        /// <summary>
        /// returns the active ICCID or the empty string if never set.
        /// </summary>
        public string ActiveIccId 
        { 
            get
            {
                return this.InternalDB.GetGeneralSetting(ACTIVEICCID_FIELDNAME);
            }
            set
            {
                this.InternalDB.SetGeneralSetting(ACTIVEICCID_FIELDNAME, value);
            }
        }

        /// <summary>
        /// Empty string when no ICCID is active or its MOID is missing or unknown; never throws.
        /// </summary>
        public string ActiveMoId
        {
            get
            {
                string moId = "";
                string iccId = this.ActiveIccId;
                if (!String.IsNullOrEmpty(iccId) && this.HasKnownMoId(iccId))
                {
                    moId = this.GetMOID(iccId);
                }
                return moId;
            }
        }


        public void DeleteDatabase()
        {
            this.InternalDB.DeleteAllSettings();
        }

        /// <summary>
        /// Created lazily and kept for the life of this object, so its cached tables are shared by
        /// all calls on it.
        /// </summary>
        private MODiscoLocalSettingsDatabase InternalDB
        {
            get
            {
                if (_internalDB == null)
                {
                    _internalDB = new MODiscoLocalSettingsDatabase();
                }
                return _internalDB;
            }
        }
    }
}
