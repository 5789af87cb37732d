/*
 * Exception raised by SQLiteConnection's Run for provider errors; it keeps the SQLite result code
 * next to the message and the original exception.
 */
using System;

namespace Nortaren.Mobile.Core.DL.SQLite
{
    public class SQLiteException : Exception
    {
        public SQLiteException(SQLite3.Result result, string message, Exception innerException) : base(message, innerException)
        {
            Result = result;
        }

        public SQLite3.Result Result { get; private set; }
    }
}
