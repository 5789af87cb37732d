/*
 * Reports errors, with or without a title, and shows messages, optionally calling back with a
 * boolean result.
 */
using System;

namespace Nortaren.ApplicationObjects
{
    public interface IMessageReporter
    {
        void ReportError(string error);
        void ReportError(string title, string error);
        void ShowMessage(string message);
        void ShowMessage(string message, Action<bool> callback);
    }
}
