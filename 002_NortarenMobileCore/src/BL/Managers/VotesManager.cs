/*
 * Queues the user's rating votes in local storage and sends them to the service in the background,
 * deleting each stored vote once the server accepts it. The static constructor starts a timer that
 * calls SyncVotes every five minutes. SetVote stores or replaces a vote and then makes the timer
 * fire at once. A flag guarded by syncLock stops overlapping ticks from sending the same queue
 * twice. Votes are matched by current conference, collection name and item id.
 */
using System;
using Android.OS;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
using System.Threading;
using System.Threading.Tasks;
using QuaroLin.CMS.Nortaren.MobileService.V2.Classes;
using Nortaren.Mobile.Core.BL;
using System.Linq;

namespace Nortaren.Mobile.Core.BL.Managers
{
    public static class VotesManager
    {
        #region Params
        private const string VotesInternalName = "Votes";

        /// <summary>
        /// Used as the first delay and the repeat period in Start, and as the period after SetVote
        /// forces an immediate tick.
        /// </summary>
        private static TimeSpan SyncInterval = new TimeSpan(0, 5, 0);

        /// <summary>
        /// Created by Start, which the static constructor runs before any member is used, so
        /// SetVote can call Change on it.
        /// </summary>
        private static Timer timer;

        #endregion Params

        #region Constructor 

        static VotesManager()
        {
            syncInProgress = false;
            Start();
        }

        #endregion Constructor 


        #region Propetries

        private static bool syncInProgress;

        private static readonly object syncLock = new object();

        #endregion Propetries

        #region Manifests

        /// <summary>
        /// Entity definition that new vote records are built from in AddVoteToSync.
        /// </summary>
        private static QuaroLin.Nortaren.DataManifest.EntityManifest VotesManifest
        {
            get { return EntitiesManager.SystemEntities[VotesInternalName]; }
        }

        #endregion Manifests


        #region Public methods

        /// <summary>
        /// Gets the current vote count for the item from the service, writes it to the
        /// RatingVotesCount field and saves the item locally. A null item is ignored, and an
        /// ApplicationException leaves the item unsaved.
        /// </summary>
        public async static Task GetRatingVotesCount(BusinessEntityBase item)
        {
            if (item == null)
                return;

            var client = new ServiceClient();
            try
            {
                var count = await Task.Run(() => client.GetRatingVotesCountAsync(item.CollectionName, item.ID));
                item.Fields["RatingVotesCount"].Value = count;
                DataManager.SaveItem(item);
            }
            catch (ApplicationException) { }
        }

        public static void Start()
        {
            // Due time and period are both SyncInterval, so the first sync runs five minutes after
            // start and then every five minutes.
            timer = new Timer(o => { SyncVotes(); });

            timer.Change(SyncInterval, SyncInterval);
        }

        /// <summary>
        /// The method is async void and is called from the timer, so nothing awaits it; exceptions
        /// are caught and logged here instead.
        /// </summary>
        public async static void SyncVotes()
        {
            // Check-and-set under the lock lets only one pass run. A tick that arrives during a
            // sync returns at once, and its votes wait for the next tick.
            lock (syncLock)
            {
                if (VotesManager.syncInProgress)
                    return;
                VotesManager.syncInProgress = true;
            }

            try
            {
                //LoadVotes
                var votes = DataManager.GetSystemItems(VotesInternalName).ToList();
                if(votes != null)
                {
                    foreach (var vote in votes)
                    {
                        // Field values are stored as object and are cast back to the types
                        // AddVoteToSync wrote: string, long and double.
                        var collectionInternalName = (string)vote.Fields["CollectionInternalName"].Value;
                        var itemId = (long)vote.Fields["ItemId"].Value;
                        var rateValue = (double)vote.Fields["RateValue"].Value;

                        var client = new ServiceClient();
                        var response = await Task.Run(() => client.SetUserVoteAsync(collectionInternalName, itemId, rateValue));
                        // A vote is deleted only after the server reports success; rejected votes
                        // stay stored and are retried on later ticks.
                        if (response.Success)
                        {
                            VotesManager.DeleteVoteWithParameters(vote);        
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the pass early; votes not yet sent stay stored for the next
                // tick.
                Logger.Instance.Log(e);
            }
            finally
            {
                // Cleared in finally, so a failed pass never leaves the flag set and blocks every
                // later sync.
                lock (syncLock)
                {
                    VotesManager.syncInProgress = false;
                }
            }
        }

        /// <summary>
        /// Stores the vote, then sets due time zero so the timer fires now and the five-minute
        /// period resumes from this moment.
        /// </summary>
        public static void SetVote(string collectionInternalName, long itemId, double rateValue)
        {
            //Добавляем Vote  в список
            AddVoteToSync(collectionInternalName, itemId, rateValue);

            timer.Change(TimeSpan.Zero, SyncInterval);
        }

        #endregion Public methods

        #region Private methods

        private static void AddVoteToSync(string collectionInternalName, long itemId, double rateValue)
        {
            var vote = GetVoteWithParameters(collectionInternalName, itemId);
            if(vote != null)
            {
                var lastRateValue = (double)vote.Fields["RateValue"].Value;

                // Sending the same rate again for the same item does nothing. A different rate
                // replaces the stored record, e.g. 4 then 5 deletes the record for 4 and saves 5,
                // so only the latest value is sent.
                if (lastRateValue == rateValue)
                    return;

                DeleteVoteWithParameters(vote);
            }

            vote = new SystemEntityBase(VotesManifest);
            // The conference is stamped so GetVoteWithParameters matches only votes from the
            // current conference.
            vote.Fields["ConferenceInternalName"].Value = SettingManager.CurrentConferenceInternalName;
            vote.Fields["CollectionInternalName"].Value = collectionInternalName;
            vote.Fields["ItemId"].Value = itemId;
            vote.Fields["RateValue"].Value = rateValue;

            DataManager.SaveSystemItem(vote, VotesInternalName);
        }

        /// <summary>
        /// Returns the first stored vote for the current conference, collection and item id, or
        /// null if none matches.
        /// </summary>
        private static BusinessEntityBase GetVoteWithParameters(string collectionInternalName, long itemId)
        {
            return DataManager.GetSystemItems(VotesInternalName).FirstOrDefault(
                    o => o.GetValue<string>("ConferenceInternalName") == SettingManager.CurrentConferenceInternalName &&
                    o.GetValue<string>("CollectionInternalName") == collectionInternalName &&
                    o.GetValue<long>("ItemId") == itemId);
        }

        private static void DeleteVoteWithParameters(BusinessEntityBase vote)
        {
            DataManager.DeleteSystemItem(vote.ID, VotesInternalName);
        }

        #endregion Private methods
    }
}
