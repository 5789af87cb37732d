/*
 * Ensures the device has a server-assigned mobile user id, running at most one registration
 * attempt at a time on a thread-pool thread. EnsureUserRegistration raises the started event on
 * the caller's thread. The worker then either reuses the id already held in settings or asks the
 * service for a new one, blocking until the service callback answers. On every path the finished
 * event is raised from the worker thread with the success flag and the id, so subscribers must
 * move to the UI thread themselves.
 */
using System;
using Android.OS;
using System.ServiceModel;
using Nortaren.Mobile.Core.SAL;
using System.Threading;

namespace Nortaren.Mobile.Core.BL.Managers
{
    public class UsersManager
    {
        /// <summary>
        /// Static lock around the IsEnsuring check-and-set, so two concurrent callers cannot both
        /// start a run.
        /// </summary>
        static readonly object locker = new object();


        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check
        /// even when nobody has subscribed.
        /// </summary>
        public static event EventHandler EnsureUserRegistrationStarted = delegate { };
        public static event EventHandler<EnsureUserRegistrationFinishedEventArgs> EnsureUserRegistrationFinished = delegate { };

        public static bool IsEnsuring { get; private set; }

        public static void EnsureUserRegistration()
        {
            lock (locker)
            {
                // A call made while a run is active returns at once without raising either event;
                // the caller just gets the pending run's finished event.
                if (!IsEnsuring)
                {
                    IsEnsuring = true;

                    EnsureUserRegistrationStarted(null, EventArgs.Empty);

                    // Starts as a failure with an empty id; the worker overwrites it on success,
                    // and the catch leaves Success false if anything throws.
                    var ea = new EnsureUserRegistrationFinishedEventArgs(false, Guid.Empty);
                    ThreadPool.QueueUserWorkItem(o =>
                        {
                            try
                            {
                                if (SettingManager.MobileUserId == Guid.Empty)
                                {
                                    // The service call reports through a callback, so this event
                                    // lets the worker thread block until that callback has run,
                                    // whether it succeeded or not.
                                    var mre = new ManualResetEvent(false);

                                    var client = new ServiceClient();
                                    var requestSuccess = false;
                                    client.OperationCompleted += (s, e) =>
                                        {
                                            if (e.Success)
                                            {
                                                SettingManager.MobileUserId = (Guid)e.Result["UserId"];
                                                requestSuccess = true;

                                                var pushToken = SettingManager.GetSetting<string>("LastPushToken");
                                                if (!string.IsNullOrEmpty(pushToken))
                                                {
                                                    client.SubscribeForPushes(pushToken);
                                                }
                                            }
                                            // Set on failure as well as success, so WaitOne below
                                            // cannot hang when the request fails.
                                            mre.Set();
                                        };
                                    client.GetNewUserIdAsync();

                                    
                                    mre.WaitOne();

                                    // Turns a failed callback into an exception, so the catch
                                    // reports Success false.
                                    if (!requestSuccess)
                                    {
                                        throw new Exception("Случилось что-то не хорошее. User registration faled");
                                    }
                                }

                                ea.UserId = SettingManager.MobileUserId;
                                ea.Success = true;
                            }
                            catch (Exception)
                            {
                                ea.Success = false;
                            }
                            finally
                            {
                                // Cleared before the event is raised, so a finished handler can
                                // start a new run at once.
                                IsEnsuring = false;
                                EnsureUserRegistrationFinished(null, ea);
                            }
                        });
                }
            }
        }
    }
}
