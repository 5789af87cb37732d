/*
 * Keeps the locally stored conference data in step with the server, one collection at a time, and
 * reports progress and completion through static events. Full updates and reloads run every
 * collection of EntitiesManager.CurrentConference inside one DataManager transaction on a
 * background thread. Each collection fetch asks the service for the changes since the stored
 * latest update time, deletes removed items, replaces modified ones and then stores the new time.
 * The static flag IsConferenceUpdating, the abort flag and the set of collections under update
 * coordinate full updates with single-collection updates. A reload asked for while an update runs
 * sets the abort flag and starts itself again from the UpdateAborted event once the running update
 * has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaroLin.CMS.Nortaren.MobileService.V2.Classes;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.DL.SQLite;
using Nortaren.Mobile.Core.SAL;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;

namespace Nortaren.Mobile.Core.BL.Managers
{
    public static class UpdateManager
    {
        #region Fields

        /// <summary>
        /// Set by ReloadConference while an update runs. InnerUpdateCollection and
        /// InnerUpdateConference throw AbortOperationException when they see it, and
        /// EndConferenceUpdate clears it and raises UpdateAborted instead of
        /// UpdateConferenceFinished.
        /// </summary>
        private static bool needToAbortUpdate = false;
        /// <summary>
        /// Arguments of the reload asked for during an update, read back by
        /// UpdateAbortedForChangeLanguage; a later request overwrites an earlier one.
        /// </summary>
        private static ConferenceManifest conferenceforReload;
        private static string newLangforReload = "";

        /// <summary>
        /// Resolved from the MvvmCross container on first use rather than when the class is
        /// initialised.
        /// </summary>
        private static readonly Lazy<IMvxMainThreadDispatcher> ThreadDispatcher =
                new Lazy<IMvxMainThreadDispatcher>(Mvx.Resolve<IMvxMainThreadDispatcher>);

        /// <summary>
        /// Names of collections with a single-collection update under way, compared
        /// case-insensitively, so "News" and "news" count as one. Every access locks on the set
        /// itself.
        /// </summary>
        private static HashSet<string> collectionsInUpdate = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Events

        /// <summary>
        /// Each event starts with an empty delegate, so Invoke works even with no subscribers.
        /// </summary>
        public static event EventHandler<UpdateConferenceFinishedEventArgs> UpdateConferenceFinished = delegate { };

        public static event EventHandler<UpdateFinishedEventArgs> UpdateManifestFinished = delegate { };

        public static event EventHandler<UpdateCollectionFinishedEventArgs> UpdateCollectionFinished = delegate { };

        public static event EventHandler LoadingPercentageChanged = delegate { };

        public static event EventHandler UpdateAborted = delegate { };

        #endregion

        #region Properties

        /// <summary>
        /// True from the start of an update or reload until EndConferenceUpdate.
        /// UpdateCollectionAsync and IsCollectionUpdating treat it as every collection being busy.
        /// </summary>
        public static bool IsConferenceUpdating
        {
            get;
            private set;
        }

        public static double LoadingPercentage { get; private set; }

        private static int CollectionLoadedCount { get; set; }

        #endregion

        /// <summary>
        /// Thrown to leave the transaction delegate when an abort is asked for;
        /// InnerUpdateConference catches it apart from other errors so that it resets the
        /// percentage without logging.
        /// </summary>
        public class AbortOperationException : Exception
        {
        }

        /// <summary>
        /// Never starts a second update beside a running one. In that case it records the
        /// arguments, resets progress and subscribes a handler that starts the reload once
        /// EndConferenceUpdate raises UpdateAborted. Otherwise it resets the counters and marks the
        /// update as running before the background work begins.
        /// </summary>
        public static async void ReloadConference(ConferenceManifest conference, string newLang)
        {
            if (IsConferenceUpdating)
            {
                newLangforReload = newLang;
                conferenceforReload = conference;

                LoadingPercentage = 0;
                LoadingPercentageChanged.Invoke(null, new EventArgs());

                UpdateAborted += UpdateManager.UpdateAbortedForChangeLanguage;
                needToAbortUpdate = true;
            }
            else
            {
                LoadingPercentage = 0;
                CollectionLoadedCount = 0;
                IsConferenceUpdating = true;
                await ThreadDispatcher.Value.RunOnBackgroundThread(() => InnerReloadConference(conference, newLang));
            }
        }
        /// <summary>
        /// Claims the collection name and runs InnerUpdateCollection in a transaction on the thread
        /// pool. The result is false only if that threw; the error is logged. When a full update or
        /// an update of the same collection is already running, it waits for that to end and
        /// returns true without fetching, so true there means nothing failed here, not that the
        /// other update succeeded.
        /// </summary>
        public static Task<bool> UpdateCollectionAsync(string collectionName)
        {
            bool isAlreadyUpdating = IsConferenceUpdating;
            if (!isAlreadyUpdating)
            {
                lock (collectionsInUpdate)
                {
                    // HashSet.Add returns false when the name is already present, so the check and
                    // the claim happen in one locked step.
                    isAlreadyUpdating = !collectionsInUpdate.Add(collectionName);
                }
            }

            if (isAlreadyUpdating)
            {
                do
                {
                    // Polls every 300 ms and blocks the calling thread, because the returned task
                    // is only built after this loop.
                    Task.Delay(300).Wait();
                } while (UpdateManager.IsCollectionUpdating(collectionName));

                return Task.FromResult(true);
            }

            // The conference and its manifest entry are read on the calling thread, before the
            // work moves to the thread pool.
            var conference = EntitiesManager.CurrentConference;
            var manifestItem = conference.Entities[collectionName];

            return Task.Run(async () =>
            {
                bool hasBeenUpdated = true;
                try
                {

                    await DataManager.RunInTransactionAsync(() => InnerUpdateCollection(conference, manifestItem));
                }
                catch (Exception e)
                {
                    Logger.Instance.Log(e);
                    hasBeenUpdated = false;
                }
                finally
                {
                    lock (collectionsInUpdate)
                    {
                        // Removed in finally so that callers polling in IsCollectionUpdating stop
                        // waiting even when the update failed.
                        collectionsInUpdate.Remove(collectionName);
                    }
                }
                return hasBeenUpdated;
            }); 
        }

        /// <summary>
        /// Within one transaction, sets the new language, empties every collection of the current
        /// conference and then fetches each collection again. Because clearing resets each
        /// collection's latest update time, every following fetch starts from DateTime.MinValue.
        /// </summary>
        private static async Task InnerReloadConference(ConferenceManifest conference, string newLang)
        {
            var ea = new UpdateConferenceFinishedEventArgs(conference.InternalName, true);
            try
            {
                await DataManager.RunInTransactionAsync(async () =>
                {
                    SettingManager.SelectedLanguage = newLang;

                    foreach (var manifestItem in EntitiesManager.CurrentConference.Entities)
                    {
                        ClearCollection(conference, manifestItem);
                    }

                    using (IEnumerator<EntityManifest> enumerator = EntitiesManager.CurrentConference.Entities.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            var manifestItem = enumerator.Current;

                            var t = InnerUpdateCollection(conference, manifestItem);

                            // Gives each collection at most 60 seconds. Only a task that finished
                            // in time and is not Faulted counts toward progress; a timeout or a
                            // fault marks the reload as failed. Awaiting WhenAny does not rethrow,
                            // so a failed collection does not stop the loop and later collections
                            // are still fetched.
                            if ((await Task.WhenAny(t, Task.Delay(60000))) == t && t.Status != TaskStatus.Faulted)
                            {
                                CollectionLoadedCount++;
                                // With 5 collections, the third one finishing gives 3 / 5 * 100 =
                                // 60.
                                LoadingPercentage = (double)CollectionLoadedCount / EntitiesManager.CurrentConference.Entities.Count * 100;
                                LoadingPercentageChanged.Invoke(null, new EventArgs());
                            }
                            else
                            {
                                ea.Success = false;
                                // A collection past the time limit still finishes inside this transaction.
                                await Task.WhenAny(t);
                            }
                        }
                    }
                });
            }
            catch (Exception)
            {
                // Errors here are not logged; they only mark the reload as failed.
                ea.Success = false;
            }
            finally
            {
                EndConferenceUpdate(conference, ea);
            }
        }

        /// <summary>
        /// Ends an update or a reload of the conference: records a full update, then raises the finished event, or the
        /// aborted one when an abort was asked for.
        /// </summary>
        private static void EndConferenceUpdate(ConferenceManifest conference, UpdateConferenceFinishedEventArgs ea)
        {
            // Cleared before the events are raised, so a ReloadConference started from the
            // UpdateAborted handler sees no update running and starts at once.
            IsConferenceUpdating = false;
            if (ea.Success)
            {
                SettingManager.SetIsConferenceFullyUpdated(conference.InternalName, true);
            }
            if (!needToAbortUpdate)
            {
                UpdateConferenceFinished.Invoke(null, ea);
            }
            else
            {
                // Cleared before UpdateAborted is raised, so the reload it starts is not aborted
                // straight away by InnerUpdateCollection.
                needToAbortUpdate = false;
                UpdateAborted.Invoke(null, EventArgs.Empty);
            }
        }

        private static void UpdateAbortedForChangeLanguage(object sender, EventArgs e)
        {
            // The handler unsubscribes itself first, so it runs only once for each abort.
            UpdateManager.UpdateAborted -= UpdateManager.UpdateAbortedForChangeLanguage;

            UpdateManager.ReloadConference(conferenceforReload, newLangforReload);
        }

        /// <summary>
        /// Used by the polling loop in UpdateCollectionAsync: a collection counts as busy during
        /// any full update as well as during its own update.
        /// </summary>
        private static bool IsCollectionUpdating(string collectionName)
        {
            lock (collectionsInUpdate)
            {
                return (UpdateManager.IsConferenceUpdating || collectionsInUpdate.Contains(collectionName));
            }
        }

        /// <summary>
        /// Returns without raising any event when an update is already running. The flag is set
        /// before the work is dispatched, so a second call in the meantime is ignored.
        /// </summary>
        public static async void UpdateConference(ConferenceManifest conference)
        {
            if (IsConferenceUpdating)
            {
                return;
            }

            IsConferenceUpdating = true;
            await ThreadDispatcher.Value.RunOnBackgroundThread(() => InnerUpdateConference(conference));
        }

        /// <summary>
        /// Unlike a reload, this clears nothing and sets no time limit. The first collection that
        /// throws ends the loop and leaves the transaction delegate, so later collections are not
        /// fetched. The abort flag is checked before the first collection and after each one.
        /// </summary>
        private static async Task InnerUpdateConference(ConferenceManifest conference)
        {
            LoadingPercentage = 0;
            CollectionLoadedCount = 0;
            var ea = new UpdateConferenceFinishedEventArgs(conference.InternalName, true);

            try
            {
                await DataManager.RunInTransactionAsync(async () =>
                {
                    if (UpdateManager.needToAbortUpdate)
                    {
                        throw new AbortOperationException();
                    }

                    using (IEnumerator<EntityManifest> enumerator = EntitiesManager.CurrentConference.Entities.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            var manifestItem = enumerator.Current;
                            await InnerUpdateCollection(conference, manifestItem);
                            // Counted before the abort check, but the percentage is only published
                            // if no abort was asked for.
                            CollectionLoadedCount++;
                            if (UpdateManager.needToAbortUpdate)
                            {
                                throw new AbortOperationException();
                            }

                            LoadingPercentage = ((double)CollectionLoadedCount / EntitiesManager.CurrentConference.Entities.Count) * 100;
                            LoadingPercentageChanged.Invoke(null, EventArgs.Empty);
                        }
                    }
                });
            }
            catch (AbortOperationException)
            {
                ea.Success = false;
                // After an abort the progress goes back to 0 rather than stopping at the last
                // published value.
                LoadingPercentage = 0;
            }
            catch (Exception e)
            {
                ea.Success = false;
                Logger.Instance.Log(e);
            }
            finally
            {
                EndConferenceUpdate(conference, ea);
            }
        }

        /// <summary>
        /// Unlike UpdateCollectionAsync, this adds the name without checking whether it is already
        /// present and does not wait. It raises UpdateCollectionFinished in every case, with
        /// Success false when the update threw.
        /// </summary>
        [Obsolete("Use UpdateCollectionAsync method instead.")]
        public static void UpdateCollection(string internalCollectionName)
        {
            ConferenceManifest conference = EntitiesManager.CurrentConference;
            EntityManifest manifestItem = conference.Entities[internalCollectionName];

            UpdateCollectionFinishedEventArgs ea = new UpdateCollectionFinishedEventArgs(conference.InternalName, internalCollectionName, true);

            lock (collectionsInUpdate)
            {
                collectionsInUpdate.Add(internalCollectionName);
            }
            Task.Run(async () =>
            {
                try
                {
                    await DataManager.RunInTransactionAsync(() => InnerUpdateCollection(conference, manifestItem));
                }
                catch (Exception e)
                {
                    Logger.Instance.Log(e);
                    ea.Success = false;
                }
                finally
                {
                    lock (collectionsInUpdate)
                    {
                        collectionsInUpdate.Remove(internalCollectionName);
                    }
                    UpdateManager.UpdateCollectionFinished.Invoke(null, ea);
                }
            }); 
        }

        /// <summary>
        /// Loads the manifest on the thread pool and raises UpdateManifestFinished in every case
        /// from the finally block. A corrupt SQLite database sets DatabaseWasCorrupted. Other
        /// SQLite errors mark failure and are rethrown into the Task.Run task, which is not kept.
        /// Any other error is logged.
        /// </summary>
        public static void UpdateManifest()
        {
            UpdateFinishedEventArgs ea = new UpdateFinishedEventArgs(true, false);

            Task.Run(async () =>
            {
                try
                {
                    ea.Success = await EntitiesManager.LoadManifest();
                }
                catch (SQLiteException ex)
                {
                    Logger.Instance.Log(ex);
                    if (ex.Result == SQLite3.Result.Corrupt)
                    {

                        ea.Success = false;
                        ea.DatabaseWasCorrupted = true;

                    }
                    else
                    {
                        ea.Success = false;
                        throw;
                    }

                }
                catch (Exception e)
                {
                    ea.Success = false;
                    Logger.Instance.Log(e);
                }
                finally
                {
                    UpdateManifestFinished?.Invoke(null, ea);
                }
            }); 
        }

        /// <summary>
        /// Deletes every stored item of the collection and its many-to-many links, then resets the
        /// latest update time to DateTime.MinValue. The ids are copied with ToList first, so the
        /// deletions do not run while the query over the items is still being read.
        /// </summary>
        private static void ClearCollection(ConferenceManifest conference, EntityManifest manifestItem)
        {
            List<long> ids = DataManager.GetItems(manifestItem.InternalName).Select(o => o.ID).ToList();
            foreach (long id in ids)
            {
                ManyToManyHelper.DeleteLinks(manifestItem.TableName, id);
                DataManager.DeleteItem(id, manifestItem.InternalName);
            }

            SettingManager.SetLatestUpdateTime(manifestItem.TableName, DateTime.MinValue);
        }

        /// <summary>
        /// Throws at once when an abort is asked for. Otherwise it asks the service for the
        /// collection's changes since the stored latest update time and applies them. Every failure
        /// is logged and rethrown, so callers see the exception.
        /// </summary>
        private static async Task InnerUpdateCollection(ConferenceManifest conference, EntityManifest manifestItem)
        {
            if (UpdateManager.needToAbortUpdate)
            {
                throw new UpdateManager.AbortOperationException();
            }
            var modifiedCollection = new Dictionary<string, object>();

            try
            {
                var serviceClient = new ServiceClient();

                DateTime? latestUpdateTime = SettingManager.GetLatestUpdateTime(manifestItem.TableName);

                Console.WriteLine(String.Format("!-- Begin get change of {0}", manifestItem.InternalName));

                ServiceResponse response = await serviceClient.GetCollectionChangesAsync(conference.InternalName, manifestItem.InternalName, latestUpdateTime);

                try
                {
                    Console.WriteLine(String.Format("!-- Got responce from server ({0})", manifestItem.InternalName));

                    if (!response.Success)
                    {
                        object ex;
                        // A failed response reports the server's "Exception" entry when there is
                        // one and "(null)" otherwise.
                        if (response.Result.TryGetValue("Exception", out ex))
                        {
                        }
                        else
                        {
                            ex = "(null)";
                        }

                        throw new Exception($"Operation was not successful. Exception = {ex}");
                    }
                    else if (response.Result != null)
                    {
                        modifiedCollection = response.Result;
                        Console.WriteLine(String.Format("!-- End get change of {0}", response.Result["CollectionInternalName"]));
                    }
                    else
                    {
                        throw new Exception("Empty result");
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Log(e);
                    Console.WriteLine("!-- error while geting {1} collection change.({0})", e.Message, manifestItem.TableName);
                    throw;
                }
            }
            catch (System.ServiceModel.EndpointNotFoundException e)
            {
                Logger.Instance.Log(e);
                Console.WriteLine("!-- error while geting {1} collection change.({0}) : System.ServiceModel.EndpointNotFoundException", e.Message, manifestItem.TableName);
                throw;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e);
                Console.WriteLine("!-- error while geting {1} collection change.({0})", e.Message, manifestItem.TableName);
                throw;
            }

            if (modifiedCollection != null)
            {
                #region Items Deletion
                // "Deleted" must hold a List<long>; if the key is missing or holds another type,
                // the method throws.
                foreach (var id in (List<long>)modifiedCollection[key: "Deleted"])
                {
                    ManyToManyHelper.DeleteLinks(manifestItem.TableName, id);
                    DataManager.DeleteItem(id, manifestItem.InternalName);
                }
                #endregion
                #region Items Modification
                List<Dictionary<string, object>> modifiedItems =
                        (List<Dictionary<string, object>>)modifiedCollection[key: "Modified"];
                // Modified items are deleted by Id before they are added, so an item already
                // stored is replaced rather than duplicated; a new item simply deletes nothing.
                DataManager.DeleteItems(modifiedItems.Select(modifiedItem => (long)modifiedItem[key: "Id"]),
                                        manifestItem.InternalName);
                // The TransferItem conversions run at the same time, and WhenAll returns their
                // results in the order of modifiedItems.
                var businessEntityBases =
                        await Task.WhenAll(modifiedItems.Select(async modifiedItem => await ServiceClientHelper.TransferItem(manifest: manifestItem, source: modifiedItem)));
                DataManager.AddItems(businessEntityBases,
                                     manifestItem.InternalName);
                #endregion
                #region Internal properties Updating
                // The server's ToDate is stored only after the deletions and additions have gone
                // through. If any earlier step throws, the old time stays and the next fetch asks
                // for the same changes again.
                SettingManager.SetLatestUpdateTime(manifestItem.TableName, (DateTime)modifiedCollection[key: "ToDate"]);
                #endregion
            }
            else
            {
                throw new Exception("collection was null");
            }
        }
    }
}
