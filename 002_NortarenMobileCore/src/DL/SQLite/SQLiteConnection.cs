/*
 * Maps manifest-described entities onto SQLite tables through Microsoft.Data.Sqlite. Each public
 * method builds SQL text with quoted identifiers and numbered @p0, @p1… placeholders,
 * CreateCommand binds the arguments in that order after ToDb converts them, and Run executes under
 * the sync lock and rewraps provider errors. Reads go through Query, which makes one
 * BusinessEntityBase per row and converts the columns back with FromDb. Nesting of transactions is
 * counted in transactionDepth under the same lock. RunInTransactionAsync adds a semaphore so that
 * asynchronous transactional runs do not overlap. CreateTable must have run for a manifest before
 * its rows are read or written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Nortaren.Mobile.Core.BL.Contracts;
using QuaroLin.Nortaren.DataManifest;

namespace Nortaren.Mobile.Core.DL.SQLite
{
    /// <summary>
    /// One SQLite database file whose tables are described by entity manifests and whose rows are
    /// BusinessEntityBase objects. Every statement runs under the connection's own lock; values are
    /// always passed as parameters and read back in the manifest field's type.
    /// </summary>
    public class SQLiteConnection
    {
        /// <summary>
        /// Opened once in the constructor and disposed by Close; no method opens it again.
        /// </summary>
        private readonly SqliteConnection connection;
        /// <summary>
        /// Monitor locks are reentrant, so CreateTable and the transaction methods can hold this
        /// lock while Run and Execute take it again on the same thread.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Kept apart from sync because a lock statement cannot be held across an await, while this
        /// gate is held for a whole asynchronous run.
        /// </summary>
        private readonly SemaphoreSlim transactionGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Counts BeginTransaction calls not yet matched by Commit; 0 means no SQLite transaction
        /// is open.
        /// </summary>
        private int transactionDepth;

        public SQLiteConnection(string databasePath)
        {
            // With pooling off, disposing the connection in Close releases the file instead of
            // handing it back to a pool.
            var builder = new SqliteConnectionStringBuilder { DataSource = databasePath, Pooling = false };
            connection = new SqliteConnection(builder.ToString());
            // Opening goes through Run so that a failure to open surfaces as SQLiteException with
            // its code, such as CannotOpen.
            Run(() => { connection.Open(); return 0; });
        }

        public void Close()
        {
            lock (sync)
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Creates the manifest's table and returns true, or adds the columns of new manifest fields to the
        /// existing table and returns false.
        /// </summary>
        public bool CreateTable(EntityManifest manifest)
        {
            var map = GetMapping(manifest);
            lock (sync)
            {
                var existing = Run(() => ReadColumn("select name from pragma_table_info(@p0)", map.TableName));
                if (existing.Count == 0)
                {
                    // An integer primary key aliases SQLite's rowid; with autoincrement, SQLite
                    // also never reuses the IDs of deleted rows.
                    var key = Quote(TableMapping.IdColumn) + " integer primary key" + (manifest.isPrimaryKeyAutoInc ? " autoincrement" : "");
                    var columns = map.Columns.Select(c => Quote(c.Name) + " " + ColumnType(c.Type));
                    Execute(string.Format("create table {0} ({1})", Quote(map.TableName), string.Join(", ", new[] { key }.Concat(columns))));
                    return true;
                }
                // Column names are compared without regard to case, as SQLite does. Columns are
                // only ever added: a field dropped from the manifest keeps its column, and Query
                // skips it.
                foreach (var column in map.Columns.Where(c => !existing.Contains(c.Name, StringComparer.OrdinalIgnoreCase)))
                {
                    Execute(string.Format("alter table {0} add column {1} {2}", Quote(map.TableName), Quote(column.Name), ColumnType(column.Type)));
                }
                return false;
            }
        }

        /// <summary>
        /// Runs raw SQL without parameters and returns what ExecuteNonQuery reports.
        /// </summary>
        public int Execute(string query)
        {
            return NonQuery(query);
        }

        public TableMapping GetMapping(EntityManifest manifest)
        {
            // A new mapping is built on every call; nothing is cached.
            return new TableMapping(manifest);
        }

        #region Selects

        public BusinessEntityBase Get(long id, EntityManifest manifest)
        {
            var map = GetMapping(manifest);
            // Returns null when no row has the ID.
            return Query(map, string.Format("select * from {0} where {1} = @p0", Quote(map.TableName), Quote(TableMapping.IdColumn)), id).FirstOrDefault();
        }

        /// <summary>
        /// Rows whose field equals the value; a null value finds the rows where the field is null.
        /// </summary>
        public IEnumerable<BusinessEntityBase> SelectWhere(string fieldName, object value, EntityManifest manifest)
        {
            var map = GetMapping(manifest);
            return Query(map, string.Format("select * from {0} where {1} is @p0", Quote(map.TableName), Quote(fieldName)), value);
        }

        public IEnumerable<BusinessEntityBase> SelectIn(long[] ids, EntityManifest manifest)
        {
            var map = GetMapping(manifest);
            var args = ids.Cast<object>().ToArray();
            // For ids {3, 7} the SQL reads "in (@p0, @p1)"; an empty array gives "in ()", which
            // SQLite accepts and which matches no rows.
            return Query(map, string.Format("select * from {0} where {1} in ({2})", Quote(map.TableName), Quote(TableMapping.IdColumn), Placeholders(0, args.Length)), args);
        }

        /// <summary>
        /// Items of resultManifest whose ID stands in the linkTableField column of those rows of the link
        /// table that match every field/value pair, e.g. the speakers named by the "SecondId" of the
        /// ManyToManyLinks rows with TableName, FieldName and FirstId of one event.
        /// </summary>
        public IList<BusinessEntityBase> SelectFromLinks(EntityManifest resultManifest, EntityManifest linksTableManifest, string linkTableField, Dictionary<string, object> fieldValues)
        {
            var map = GetMapping(resultManifest);
            // Conditions numbers its placeholders in the order of fieldValues.Keys, and a
            // Dictionary's Values enumerate in that same order, so each @pN binds the value of its
            // own field.
            var sql = string.Format("select * from {0} where {1} in (select {2} from {3} where {4})", Quote(map.TableName), Quote(TableMapping.IdColumn),
                Quote(linkTableField), Quote(linksTableManifest.TableName), Conditions(fieldValues.Keys));
            return Query(map, sql, fieldValues.Values.ToArray());
        }

        /// <summary>
        /// The whole result is read into a list inside Run, so the lock is released only after
        /// every row has been materialized.
        /// </summary>
        internal List<BusinessEntityBase> Query(TableMapping map, string sql, params object[] args)
        {
            return Run(() =>
            {
                var result = new List<BusinessEntityBase>();
                using (var command = CreateCommand(sql, args))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new BusinessEntityBase(map.Manifest);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var name = reader.GetName(i);
                            // The ID column is handled on its own because the manifest has no ID
                            // field; any other column whose name matches no field,
                            // case-sensitively, is ignored.
                            if (name == TableMapping.IdColumn)
                            {
                                item.ID = reader.GetInt64(i);
                            }
                            else if (item.Fields.Contains(name))
                            {
                                // FromDb turns the raw column value into the field's declared
                                // Type, for example the text of a date back into a DateTime.
                                item.Fields[name].Value = FromDb(reader.GetValue(i), item.Fields[name].Type);
                            }
                        }
                        result.Add(item);
                    }
                }
                return result;
            });
        }

        #endregion

        #region Inserts and updates

        /// <summary>
        /// Inserts the item; extra goes between "insert" and "into", e.g. "OR REPLACE". An item of an
        /// auto-increment table with ID 0 gets the new row's ID. Returns the number of rows inserted.
        /// </summary>
        public int Insert(BusinessEntityBase item, string extra, EntityManifest manifest)
        {
            var map = GetMapping(manifest);
            var names = map.Columns.Select(c => c.Name).ToList();
            var values = ValuesOf(item, map);
            // The ID is left out only for an auto-increment table and an ID of 0, so that SQLite
            // assigns one; otherwise the item's ID is written as it is.
            if (!(manifest.isPrimaryKeyAutoInc && item.ID == 0))
            {
                names.Insert(0, TableMapping.IdColumn);
                values.Insert(0, item.ID);
            }
            // With an empty extra and fields Name and Date on an auto-increment table, this gives:
            // insert  into "T" ("Name", "Date") values (@p0, @p1) returning "ID". The double space
            // is harmless.
            var sql = string.Format("insert {0} into {1} ({2}) values ({3}) returning {4}", extra, Quote(map.TableName),
                string.Join(", ", names.Select(Quote)), Placeholders(0, names.Count), Quote(TableMapping.IdColumn));
            var id = Run(() =>
            {
                using (var command = CreateCommand(sql, values))
                {
                    return command.ExecuteScalar();
                }
            });
            // When "OR IGNORE" skips the row, RETURNING yields no row, so ExecuteScalar gives
            // null; the item's ID stays unchanged and 0 is returned.
            if (id == null)
            {
                return 0;
            }
            // SQLite integers come back as Int64, which makes the unboxing cast to long valid.
            item.ID = (long)id;
            return 1;
        }

        /// <summary>
        /// Each item is a separate statement taking the lock on its own; grouping them into one
        /// transaction is left to BeginTransaction or RunInTransactionAsync.
        /// </summary>
        public void BulkInsert(IEnumerable<BusinessEntityBase> items, string extra, EntityManifest manifest)
        {
            foreach (var item in items)
            {
                Insert(item, extra, manifest);
            }
        }

        /// <summary>
        /// Writes every field of the item into the row with its ID; returns 0 when there is no such row.
        /// </summary>
        public int Update(BusinessEntityBase item, EntityManifest manifest)
        {
            var map = GetMapping(manifest);
            var values = ValuesOf(item, map);
            // Placeholders follow the order of Columns and the ID comes last: with 3 columns the
            // ID binds to @p3. Every column is written, and fields missing from the item become
            // NULL.
            var sets = map.Columns.Select((c, i) => Quote(c.Name) + " = @p" + i);
            values.Add(item.ID);
            return NonQuery(string.Format("update {0} set {1} where {2} = @p{3}", Quote(map.TableName), string.Join(", ", sets),
                Quote(TableMapping.IdColumn), values.Count - 1), values.ToArray());
        }

        #endregion

        #region Deletes

        public int Delete(long id, EntityManifest manifest)
        {
            return BulkDelete(new[] { id }, manifest);
        }

        public int BulkDelete(IEnumerable<long> ids, EntityManifest manifest)
        {
            return DeleteWhere(ids.Cast<object>(), TableMapping.IdColumn, manifest);
        }

        public int DeleteWhere(IEnumerable<object> values, string fieldName, EntityManifest manifest)
        {
            var args = values.ToArray();
            // An empty set of values gives "in ()", which deletes nothing and returns 0.
            return NonQuery(string.Format("delete from {0} where {1} in ({2})", Quote(manifest.TableName), Quote(fieldName), Placeholders(0, args.Length)), args);
        }

        public int DeleteWhere(string field, object value, EntityManifest manifest)
        {
            return DeleteWhere(new Dictionary<string, object> { { field, value } }, manifest);
        }

        public int DeleteWhere(Dictionary<string, object> fieldValues, EntityManifest manifest)
        {
            // Conditions compares with IS, so a null value deletes the rows where that field is
            // null.
            return NonQuery(string.Format("delete from {0} where {1}", Quote(manifest.TableName), Conditions(fieldValues.Keys)), fieldValues.Values.ToArray());
        }

        #endregion

        #region Transactions

        /// <summary>
        /// Begin and Commit nest: only the outermost pair begins and commits the SQLite transaction.
        /// </summary>
        public void BeginTransaction()
        {
            lock (sync)
            {
                // For Begin, Begin, Commit, Commit, only the first call sends "begin transaction"
                // and only the last one commits.
                if (transactionDepth == 0)
                {
                    Execute("begin transaction");
                }
                transactionDepth++;
            }
        }

        public void Commit()
        {
            lock (sync)
            {
                // A Commit with no open Begin does nothing, because of the depth check.
                if (transactionDepth > 0 && --transactionDepth == 0)
                {
                    Execute("commit");
                }
            }
        }

        /// <summary>
        /// Rolls back the whole transaction, as EndTransaction does when a run throws.
        /// </summary>
        public void Rollback()
        {
            EndTransaction("rollback");
        }

        /// <summary>
        /// Runs the action inside one transaction, committed when it completes and rolled back when it
        /// throws. Such runs take turns; statements other threads issue meanwhile join the transaction.
        /// </summary>
        public async Task RunInTransactionAsync(Func<Task> action)
        {
            // The gate is taken before Begin and held across the awaited action, so two
            // transactional runs never share one SQLite transaction.
            await transactionGate.WaitAsync();
            try
            {
                BeginTransaction();
                try
                {
                    await action();
                }
                catch
                {
                    // EndTransaction resets the depth to 0, so any Begin inside the action that
                    // was left without its Commit is rolled back too.
                    EndTransaction("rollback");
                    throw;
                }
                EndTransaction("commit");
            }
            finally
            {
                // The gate is also released when Begin, commit or rollback throws, so later runs
                // are not blocked.
                transactionGate.Release();
            }
        }

        /// <summary>
        /// Ends the whole transaction, including any Begin that was left without its Commit.
        /// </summary>
        private void EndTransaction(string sql)
        {
            lock (sync)
            {
                if (transactionDepth > 0)
                {
                    // The depth is reset before the statement runs, so it is already 0 even if
                    // commit or rollback throws.
                    transactionDepth = 0;
                    Execute(sql);
                }
            }
        }

        #endregion

        #region Helpers

        private T Run<T>(Func<T> work)
        {
            lock (sync)
            {
                try
                {
                    return work();
                }
                catch (SqliteException e)
                {
                    // Only provider errors are rewrapped, with their SQLite code cast to Result;
                    // other exceptions pass through unchanged.
                    throw new SQLiteException((SQLite3.Result)e.SqliteErrorCode, e.Message, e);
                }
            }
        }

        private int NonQuery(string sql, params object[] args)
        {
            return Run(() =>
            {
                using (var command = CreateCommand(sql, args))
                {
                    return command.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// This takes no lock itself, so it must be called inside Run, as CreateTable does; it
        /// reads column 0 of each row as a string.
        /// </summary>
        private List<string> ReadColumn(string sql, params object[] args)
        {
            var result = new List<string>();
            using (var command = CreateCommand(sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(reader.GetString(0));
                }
            }
            return result;
        }

        private SqliteCommand CreateCommand(string sql, IList<object> args)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Count; i++)
            {
                // Parameter names must match those made by Placeholders, Conditions and Update:
                // argument i binds to @pi.
                command.Parameters.AddWithValue("@p" + i, ToDb(args[i]));
            }
            return command;
        }

        private static List<object> ValuesOf(BusinessEntityBase item, TableMapping map)
        {
            // Gives one value per manifest column, in Columns order, which is the order the
            // placeholders are numbered in; a missing field gives null, which ToDb turns into
            // NULL.
            return map.Columns.Select(c => item.Fields.Contains(c.Name) ? item.Fields[c.Name].Value : null).ToList();
        }

        private static string Conditions(IEnumerable<string> fieldNames)
        {
            // Keys TableName and FieldName give "TableName" is @p0 and "FieldName" is @p1. IS,
            // unlike =, matches NULL against NULL.
            return string.Join(" and ", fieldNames.Select((name, i) => Quote(name) + " is @p" + i));
        }

        private static string Placeholders(int first, int count)
        {
            // Placeholders(0, 3) gives "@p0, @p1, @p2".
            return string.Join(", ", Enumerable.Range(first, count).Select(i => "@p" + i));
        }

        private static string Quote(string identifier)
        {
            // Inner double quotes are doubled, as SQL requires: a"b becomes "a""b".
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        private static string ColumnType(Type type)
        {
            // Bools are stored as integers 0 and 1. Any type not listed here, DateTime and string
            // included, gets a text column.
            if (type == typeof(long) || type == typeof(int) || type == typeof(bool))
                return "integer";
            if (type == typeof(double))
                return "float";
            if (type == typeof(byte[]))
                return "blob";
            return "text";
        }

        /// <summary>
        /// Dates are stored as round-trip text so that their kind survives; other values go as they are.
        /// </summary>
        private static object ToDb(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is DateTime)
                return ((DateTime)value).ToString("O", CultureInfo.InvariantCulture);
            return value;
        }

        private static object FromDb(object value, Type type)
        {
            // A NULL column reads back as null, so the field's Value becomes null whatever its
            // Type.
            if (value == null || value is DBNull)
                return null;
            if (type == typeof(DateTime) && value is string)
                return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(byte[]) || type.IsInstanceOfType(value))
                return value;
            // Covers values whose type the column's storage changed: an Int64 read into an int
            // field becomes Int32, and 1 read into a bool field becomes true.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
