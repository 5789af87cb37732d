using System.Collections.Generic;
using Nortaren.Mobile.Core.BL.Contracts;

namespace Nortaren.Mobile.Core.DL.SQLite
{
    public class SQLiteCommand
    {
        private readonly SQLiteConnection connection;

        public SQLiteCommand(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        /// <summary>
        /// Runs the query and reads every row into an entity of the mapping's manifest.
        /// </summary>
        public IEnumerable<BusinessEntityBase> ExecuteQuery(TableMapping map)
        {
            return connection.Query(map, CommandText);
        }
    }
}
