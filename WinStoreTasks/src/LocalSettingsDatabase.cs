/*
 * Stores a database, table and record model as nested LocalSettings containers. The database is a
 * container named by GetDatabaseName, each table is a child container named by GetTableName, each
 * record is a child container named by its key, and each field is a string value inside it. Tables
 * and records look up their parent through ISettingsContainer.GetContainer and cache their own
 * container after the first lookup. Every lookup uses CreateContainer with Always, so reading also
 * creates whatever is missing.
 */
using System.Collections.Generic;
using Windows.Storage;
using Newtonsoft.Json;

namespace WinStoreTasks
{
    abstract internal class LocalSettingsDatabase : ISettingsContainer
    {
        public abstract string GetDatabaseName();

        public ApplicationDataContainer GetContainer()
        {
            // Not cached here, but CreateContainer with Always returns the existing container if
            // there is one, so repeated calls reach the same storage.
            return ApplicationData.Current.LocalSettings.CreateContainer(GetDatabaseName(), ApplicationDataCreateDisposition.Always);
        }

        abstract public void ClearCachedTables();

        public void DeleteAllSettings()
        {
            // Cached tables are dropped before the delete so their stored container references are
            // not reused afterwards. The next table access builds fresh objects and recreates the
            // containers.
            ClearCachedTables();
            ApplicationData.Current.LocalSettings.DeleteContainer(GetDatabaseName());
        }
    }

    abstract internal class LocalSettingsTable<RECORDTYPE> : ISettingsContainer where RECORDTYPE:LocalSettingsRecord,new()
    {
        private ISettingsContainer _parentDatabase = null;
        private ApplicationDataContainer _tableContainer = null;

        public LocalSettingsTable(ISettingsContainer parentDatabase)
        {
            _parentDatabase = parentDatabase;
        }

        /// <summary>
        /// Nothing is written to storage here. The record's container is only created on its first
        /// ReadField or WriteField, and DoesRecordExist stays false until then.
        /// </summary>
        public RECORDTYPE OpenOrCreateRecord(string key)
        {
            RECORDTYPE newRecord = new RECORDTYPE();
            newRecord.Initialize(key, this);
            return newRecord;
        }

        public RECORDTYPE GetExistingRecord(string key)
        {
            if (DoesRecordExist(key))
            {
                return OpenOrCreateRecord(key);
            }

            return null;
        }


        /// <summary>
        /// Only child containers count as records. Plain values stored on the table container are
        /// not matched.
        /// </summary>
        public bool DoesRecordExist(string key)
        {
            return GetContainer().Containers.ContainsKey(key);
        }

        public void DeleteRecord(string key)
        {
            GetContainer().DeleteContainer(key);
        }

        /// <summary>
        /// Builds a new record object for each child container key. A table with no records gives
        /// an empty list.
        /// </summary>
        public List<RECORDTYPE> GetAllRecords()
        {
            List<RECORDTYPE> list = new List<RECORDTYPE>();
            foreach (string key in GetContainer().Containers.Keys)
            {
                list.Add(OpenOrCreateRecord(key));
            }
            return list;
        }

        abstract public string GetTableName();
        /// <summary>
        /// The table container is created under the parent's container on the first call and reused
        /// afterwards. The parent call also creates the database container if it is missing.
        /// </summary>
        public ApplicationDataContainer GetContainer()
        {
            if (_tableContainer == null)
            {
                ApplicationDataContainer parentContainer = _parentDatabase.GetContainer();
                _tableContainer = parentContainer.CreateContainer(this.GetTableName(), ApplicationDataCreateDisposition.Always);
            }
            return _tableContainer;
        }
    }

    internal abstract class LocalSettingsRecord
    {
        protected string _key;

        protected ISettingsContainer _parentTable;
        private ApplicationDataContainer _recordContainer = null;
        
        public void Initialize(string key, ISettingsContainer parentTable)
        {
            _key = key;
            _parentTable = parentTable;
        }

        public void WriteField(string fieldId, string value)
        {
            GetRecordContainer().Values[fieldId] = value;
        }

        public string ReadField(string fieldId)
        {
            // WriteField only stores strings, so the cast holds for fields written through it.
            return (string)GetRecordContainer().Values[fieldId];
        }

        /// <summary>
        /// Any field read or write creates the record container. After that, DoesRecordExist
        /// reports the key as present.
        /// </summary>
        protected ApplicationDataContainer GetRecordContainer()
        {
            if (_recordContainer == null)
            {
                ApplicationDataContainer tableContainer = _parentTable.GetContainer();

                _recordContainer = tableContainer.CreateContainer(this._key, ApplicationDataCreateDisposition.Always);    
            }
            return _recordContainer;
        }
    }
}
