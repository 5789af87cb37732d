/*
 * Logger reached through the shared Instance; it writes each message, or an exception's full
 * ToString text, as one line to standard error, prefixed with the current local time in "u"
 * format.
 */
using System;

namespace Nortaren.Mobile.Core
{
    public class Logger
    {
        private static readonly Logger instance = new Logger();

        public static Logger Instance
        {
            get { return instance; }
        }

        public void Log(Exception exception)
        {
            Log(exception.ToString());
        }

        public void Log(string message)
        {
            Console.Error.WriteLine("{0:u} {1}", DateTime.Now, message);
        }
    }
}
