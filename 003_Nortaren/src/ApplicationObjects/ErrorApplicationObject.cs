/*
 * Relays errors, messages and prompts to subscribers by raising the matching event on the main
 * thread. Each method checks for subscribers before dispatching, so a call with no subscriber does
 * nothing. It then reads the event again inside the dispatched action, because subscribers may
 * change in between. ReportError raises ErrorReported, and ShowMessage without a callback raises
 * MessageShown. ShowMessage with a callback raises PromptShown and passes the callback along, so a
 * handler can answer with a boolean.
 */
using System;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.ApplicationObjects
{
    public class ErrorApplicationObject : MvxNavigatingObject, IMessageReporter, IMessageSource
    {
        public event EventHandler<MessageEventArgs> ErrorReported;
        public event EventHandler<MessageEventArgs> MessageShown;
        public event EventHandler<MessageEventArgs> PromptShown;


        #region IMessageSource implementation

        public void ReportError (string error)
        {
            if (ErrorReported != null)
            {
                InvokeOnMainThread (() =>
                {
                    // Copied to a local first, so a handler removed after the null check cannot
                    // lead to invoking null.
                    var handler = ErrorReported;
                    if (handler != null)
                    {
                        handler (this, new MessageEventArgs(error));
                    }
                });
            }
        }

        public void ReportError (string title, string error)
        {
            if (ErrorReported != null)
            {
                InvokeOnMainThread (() =>
                {
                    var handler = ErrorReported;
                    if (handler != null)
                    {
                        handler (this, new MessageEventArgs(title, error));
                    }
                });
            }
        }

        public void ShowMessage (string message)
        {
            if (MessageShown != null)
            {
                InvokeOnMainThread (() =>
                {
                    var handler = MessageShown;
                    if (handler != null)
                    {
                        handler (this, new MessageEventArgs (message));
                    }
                });
            }
        }

        /// <summary>
        /// Goes out through PromptShown, not MessageShown; the callback rides in the event args and
        /// is not called here.
        /// </summary>
        public void ShowMessage (string message, Action<bool> callback)
        {
            if (PromptShown != null)
            {
                InvokeOnMainThread (() =>
                {
                    var handler = PromptShown;
                    if (handler != null)
                    {
                        handler (this, new MessageEventArgs (message, callback));
                    }
                });
            }
        }

        #endregion
    }
}
