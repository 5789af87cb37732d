using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nortaren.Mobile.Core.DL.SQLite;
using System.IO;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.Mobile.Core.BL.Contracts;


namespace Nortaren.Mobile.Core.DL
{
    public class MainDatabase : SQLiteConnection
    {
        /// <summary>
        /// The single shared connection every static method works through; RecreateDataBase
        /// replaces it.
        /// </summary>
        protected static MainDatabase me = null;
        protected static string dbLocation;
        /// <summary>
        /// Guards the data methods; Monitor locks are reentrant, which SaveItems relies on when it
        /// calls SaveItem while already holding this lock.
        /// </summary>
        private static readonly object locker = new object();

        protected MainDatabase(string path) : base(path){
        }

        /// <summary>
        /// Asks the connection to create one table per manifest and collects the names of those for
        /// which CreateTable reported true, e.g. three manifests with only one returning true yield
        /// a one-name list; runs without the lock.
        /// </summary>
        public static List<string> CreateTables(EntitityManifestCollection manifestCollection){
            List<string> CreatedTables = new List<string>();
            foreach (var manifest in manifestCollection)
            {
                if(me.CreateTable(manifest))
                {
                    CreatedTables.Add(manifest.TableName);
                }
            }
            return CreatedTables;
        }

        /// <summary>
        /// Runs once before the first static member is used, so me is ready before any other method
        /// touches it.
        /// </summary>
        static MainDatabase(){
            dbLocation = DatabaseFilePath;
            me = new MainDatabase(dbLocation);
        }

        /// <summary>
        /// Deleting the file first makes the new connection open an empty database at the same
        /// path, so tables have to be created again with CreateTables afterwards.
        /// </summary>
        public static void RecreateDataBase(){
            me.Close();
            File.Delete(dbLocation);
            me = new MainDatabase(dbLocation);
        }

        public static long ExecutePragma(string query)
        {
            return me.Execute(query);
        }

        /// <summary>
        /// Recomputed on every get from the platform documents folder; the static constructor keeps
        /// its value in dbLocation.
        /// </summary>
        public static string DatabaseFilePath
        {
            get {
                var documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                return Path.Combine(documentsPath, "MainDB.db3");
            }
        }

        public static System.Threading.Tasks.Task RunInTransactionAsync(Func<System.Threading.Tasks.Task> action)
        {
            // The cast selects the connection's own instance method; without it the call would
            // bind to this static method of the same name.
            return ((SQLiteConnection)me).RunInTransactionAsync(action);
        }

        #region Selects
        public static IEnumerable<BusinessEntityBase> GetItems(EntityManifest manifest)
        {
            IEnumerable<BusinessEntityBase> result;
            lock (locker)
            {
                // The table name comes from the mapping the connection builds for the manifest and
                // is double-quoted so it is read as an identifier.
                TableMapping map = me.GetMapping(manifest);
                result = (new SQLiteCommand(me)
                {
                    CommandText = string.Format("select * from \"{0}\"", map.TableName)
                }).ExecuteQuery(map);
            }
            return result;
        }

        public static BusinessEntityBase GetItem(long id, EntityManifest manifest)
        {
            BusinessEntityBase result;
            lock (locker)
            {
                result = me.Get(id, manifest);
            }
            return result;
        }

        public static IEnumerable<BusinessEntityBase> GetItemsWhere(string fieldName, object value, EntityManifest manifest)
        {
            IEnumerable<BusinessEntityBase> result;
            lock (locker)
            {
                result = me.SelectWhere(fieldName, value, manifest);
            }
            return result;
        }
        
        public static IEnumerable<BusinessEntityBase> GetItemsIn(long[] ids, EntityManifest manifest)
        {
            IEnumerable<BusinessEntityBase> result;
            lock (locker)
            {
                result = me.SelectIn(ids, manifest);
            }
            return result;
        }

        public static IList<BusinessEntityBase> GetItemsFromLinks(EntityManifest resultManifest, EntityManifest linksTableManifest, string linkTableField, Dictionary<string, object> fieldValues)
        {
            IList<BusinessEntityBase> result;
            lock (locker)
            {
                result = me.SelectFromLinks(resultManifest, linksTableManifest, linkTableField, fieldValues);
            }
            return result;
        }
        #endregion

        #region Inserts

        public static long SaveItem(BusinessEntityBase item, EntityManifest manifest)
        {
            long result;
            lock (locker)
            {
                // An auto-increment entity with ID 0 has no row yet, so the update is skipped and
                // result is set to 0 to force the insert below.
                if (manifest.isPrimaryKeyAutoInc && item.ID == 0)
                {
                    result = 0;
                }
                else
                {
                    result = me.Update(item, manifest);
                }
                // Zero means either the skip above or an update that reported no rows, e.g. an
                // item with ID 42 not yet stored; both cases fall through to an insert.
                if (result == 0)
                {
                    result = me.Insert(item, "", manifest);
                }
            }
            return result;
        }


        public static void SaveItems(IEnumerable<BusinessEntityBase> items, EntityManifest manifest)
        {
            lock (locker)
            {
                // One transaction around all saves so the batch commits together; SaveItem
                // re-enters the lock already held here.
                me.BeginTransaction();
                try
                {
                    foreach (var item in items)
                    {
                        SaveItem(item, manifest);
                    }
                    me.Commit();
                }
                catch
                {
                    me.Rollback();
                    throw;
                }
            }
        }

        public static void AddItems(IEnumerable<BusinessEntityBase> items, EntityManifest manifest)
        {
            lock (locker)
            {
                me.BeginTransaction();
                // Items go in through BulkInsert rather than SaveItem, so no update is tried
                // first.
                try
                {
                    me.BulkInsert(items, "", manifest);
                    me.Commit();
                }
                catch
                {
                    me.Rollback();
                    throw;
                }
            }
        }
        #endregion

        #region Deletes

        public static long DeleteItem(long id, EntityManifest manifest)
        {
            long result;
            lock (locker)
            {
                result = me.Delete(id, manifest);
            }
            return result;
        }

        public static long DeleteItems(IEnumerable<long> ids, EntityManifest manifest)
        {
            long result;
            lock (locker)
            {
                result = me.BulkDelete(ids, manifest);
            }
            return result;
        }

        public static void ClearTable(EntityManifest manifest)
        {
            lock(locker)
            {
                // Removes every row but keeps the table, using the manifest's TableName directly
                // instead of a mapping.
                me.Execute(string.Format("delete from \"{0}\"",manifest.TableName));
            }
        }

        public static long DeleteWhere(IEnumerable<object> values, string fieldName, EntityManifest manifest)
        {
            long result;
            lock (locker)
            {
                // Cast for the same reason as in RunInTransactionAsync: it reaches the base
                // method, not this static overload.
                result = ((SQLiteConnection)me).DeleteWhere(values, fieldName, manifest);
            }
            return result;
        }

        public static long DeleteWhere(string field, object value, EntityManifest manifest)
        {
            long result;
            lock (locker)
            {
                result = ((SQLiteConnection)me).DeleteWhere(field, value, manifest);
            }
            return result;
        }

        public static long DeleteWhere(Dictionary<string,object> fieldValues, EntityManifest manifest)
        {
            long result;
            lock (locker)
            {
                result = ((SQLiteConnection)me).DeleteWhere(fieldValues, manifest);
            }
            return result;
        }
        #endregion
    }
}
