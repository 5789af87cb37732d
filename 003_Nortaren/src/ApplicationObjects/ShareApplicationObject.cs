/*
 * Turns a share request into the ShareShown event. ShowShare queues work onto the main thread;
 * that work raises ShareShown with the subject, text and link, then runs completeAction.
 * completeAction runs even when nobody has subscribed to ShareShown.
 */
using System;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.ApplicationObjects
{
    public class ShareApplicationObject : MvxNavigatingObject, IShareReporter, IShareSource
    {
        public event EventHandler<ShareEventArgs> ShareShown;

        #region IShareReporter implementation

        public void ShowShare (string subject, string text, string link, ShareEndpoint shareEndpoint = ShareEndpoint.All, byte[] image = null, Action completeAction = null)
        {
            InvokeOnMainThread (() =>
            {
                // Copying the delegate into a local means a handler removed on another thread
                // cannot null it between the check and the call.
                var handler = ShareShown;
                if (handler != null)
                {
                    handler (this, new ShareEventArgs (subject, text, link));
                }
                if (completeAction != null)
                {
                    completeAction ();
                }
            });
        }

        #endregion
    }
}
