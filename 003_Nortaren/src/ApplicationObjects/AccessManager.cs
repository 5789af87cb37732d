/*
 * Decides whether the user may use a feature area by searching the stored "Permissions" setting
 * string for that area's key, and reports the answer through a callback taking (granted,
 * cancelled). When authentication is enabled but nobody is signed in, CheckAccessAsync opens the
 * authentication view and keeps the area and callback in fields. FinishUserCheck later answers
 * that pending request, while Cancel answers it as cancelled and drops it. Otherwise the check
 * runs at once on a background task.
 */
using System;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Nortaren.Localization;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Nortaren.ApplicationObjects
{
    public class AccessManager : MvxNavigatingObject, IAccessManager
    {
        /// <summary>
        /// Callback of the request waiting for sign-in; CheckAccessAsync sets it, FinishUserCheck
        /// and Cancel use it, and only Cancel clears it.
        /// </summary>
        Action<bool, bool> callback;
        AccessAreas area;

        /// <summary>
        /// Answers the pending request as cancelled with (false, true), then drops its callback and
        /// resets the stored area to Hyperlinks.
        /// </summary>
        public void Cancel()
        {
            area = AccessAreas.Hyperlinks;
            callback(false, true);
            callback = null;
        }

        public void FinishUserCheck()
        {
            String key = String.Empty;
            switch (area)
            {
                case AccessAreas.BookTable:
                    key = "BookTableAccess";
                    break;
                case AccessAreas.Hyperlinks:
                    key = "HyperlinksAccess";
                    break;
                case AccessAreas.SendMessages:
                    key = "SendMessagesAccess";
                    break;
            }
            // The test is a substring search of one string: with
            // "BookTableAccess,HyperlinksAccess" stored, a Hyperlinks request yields true and a
            // SendMessages request false; a missing setting yields false.
            String Permissions = SettingManager.GetSetting<string>("Permissions");


            // The setting is read on the calling thread, but the callback runs on a thread-pool
            // thread, so callers must switch threads themselves for UI work.
            ThreadPool.QueueUserWorkItem(_ =>
                callback(Permissions != null && Permissions.Contains(key), false));
        }

        public void CheckAccessAsync(AccessAreas area, Action<bool, bool> callback)
        {
            // Sign-in is required only when authentication is enabled and nobody is signed in; in
            // every other case the permission check runs immediately.
            if( AuthenticationManager.CheckIfAuthenticationIsEnabled() && !AuthenticationManager.IsUserAuthenticated)
            {
                this.callback = callback;
                this.area = area;
                Mvx.Resolve<IMvxViewPresenter>().Show(new MvxViewModelRequest(typeof(AuthenticationViewModel),
                    new MvxBundle(new Dictionary<string, string> {
                        {"isNavigatedFromSettingPage", bool.TrueString},
                        {"shouldSkiplaunchFromCounting", bool.TrueString},
                        {"shouldInvokeAccessManager", bool.TrueString}
                    }),
                    null, new MvxRequestedBy()));
                callback(false, true); // enable caller to close parent view and not notify user with fail login screen
            }
            else
            {
                // Not awaited; the caller learns the result only through the callback.
                Task.Run(() => CheckUser(area, callback));
            }
            
        }

        async void CheckUser(AccessAreas area, Action<bool, bool> callback)
        {
            bool permision = false;
            try
            { 

                if (AuthenticationManager.IsUserAuthenticated){
                    String key = String.Empty;
                    switch (area)
                    {
                        case AccessAreas.BookTable:
                            key = "BookTableAccess";
                            break;
                        case AccessAreas.Hyperlinks:
                            key = "HyperlinksAccess";
                            break;
                        case AccessAreas.SendMessages:
                            key = "SendMessagesAccess";
                            break;
                    }
                    String Permissions = SettingManager.GetSetting<string>("Permissions");

                    permision = Permissions != null && Permissions.Contains(key);
                }
                else
                {
                    // Reached when authentication is disabled and nobody is signed in: the error
                    // is reported and the callback still receives false.
                    Mvx.Resolve<IMessageReporter>().ReportError(LocalizationStrings.Instance.AccessManagerNetworkError);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex);
            }
            finally
            {
                // Runs even after a logged exception, so each CheckUser call answers exactly once,
                // with false unless the permission lookup completed and found the key.
                callback(permision, false);
            }
        }
    }
}
