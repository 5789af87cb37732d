/*
 * Contract for reporting errors and showing messages, optionally with a callback that takes a bool
 * result.
 */
namespace Nortaren.ApplicationObjects
{
    using System;

    public interface IMessageReporter
    {
        void ReportError(string error);


        void ShowMessage(string message);

        void ShowMessage(string message, Action<bool> callback);
        
    }
}
