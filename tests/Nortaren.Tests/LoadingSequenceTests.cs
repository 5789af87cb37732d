// The loading sequence, through Core as the app joins it: registration, manifest and conference updates
// against the CMS stand-in (stubs/MobileService), started on the loopback port that NORTAREN_SERVICE_URL names, over
// a copy of its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.DL;
using QuaroLin.CMS.Nortaren.MobileService.V2;
using QuaroLin.Nortaren.DataManifest;
using Xunit;

namespace Nortaren.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own service, data copy and
    /// empty database from the constructor, and Dispose removes them when the test ends.
    /// </summary>
    public class LoadingSequenceTests : IDisposable
    {
        private readonly string dataDir;
        /// <summary>
        /// This field is not readonly because the unreachable-server test disposes the service
        /// itself and sets this field to null.
        /// </summary>
        private IDisposable service;

        public LoadingSequenceTests()
        {
            dataDir = TestEnvironment.CopyServiceData();
            // The service serves the copied folder, so the tests can read and edit its JSON files
            // without touching the source data. It listens on the port that TestEnvironment gives.
            service = MobileServiceHost.Start(TestEnvironment.ServicePort, dataDir);
            // A new install: an empty database.
            TestEnvironment.StopBanners();
            EntitiesManager.RecreateDataBase();
            // The cache is dropped after the database is recreated, so reads go to the new, empty
            // database.
            DBCache.InvalidateCache();
            SettingManager.SelectedLanguage = "en-Us";
        }

        public void Dispose()
        {
            // The field is null when a test has already stopped the service, and this check keeps
            // Dispose from stopping it twice.
            if (service != null)
                service.Dispose();
            // The recursive delete removes the copy, including any files a test edited.
            Directory.Delete(dataDir, true);
        }

        [Fact]
        public void LoadingStoresUserManifestAndEveryCollectionThenBringsOnlyLaterChanges()
        {
            // A device that has neither registered nor got the manifest yet.
            SettingManager.MobileUserId = Guid.Empty;
            SettingManager.LatestManifestUpdateTime = null;

            // Events can't be passed as values, so Wait takes lambdas that add and remove the
            // handler.
            var registration = Wait<EnsureUserRegistrationFinishedEventArgs>(h => UsersManager.EnsureUserRegistrationFinished += h,
                h => UsersManager.EnsureUserRegistrationFinished -= h, UsersManager.EnsureUserRegistration);
            Assert.True(registration.Success);
            Assert.NotEqual(Guid.Empty, SettingManager.MobileUserId);
            // The server's users.json holds the new id, which shows that the registration reached
            // the server.
            Assert.Contains(SettingManager.MobileUserId.ToString(), File.ReadAllText(Path.Combine(dataDir, "users.json")));

            Assert.True(UpdateManifest().Success);
            Assert.Contains("Nortaren Summit 2027", SettingManager.ManifestString);
            Assert.Equal(new[] { "nortaren2027", "nortarenforum2027" }, EntitiesManager.Conferencies.Select(c => c.InternalName));
            var conference = EntitiesManager.Conferencies[0];
            // After the manifest update alone, every collection is still empty: the manifest
            // brings no items.
            foreach (var collection in conference.Entities)
                Assert.Empty(MainDatabase.GetItems(collection));

            EntitiesManager.CurrentConference = conference;
            Assert.True(UpdateConference(conference).Success);
            Assert.True(SettingManager.GetIsConferenceFullyUpdated(conference.InternalName));
            // Each stored collection must hold exactly the IDs of the server items that have no
            // Deleted property.
            foreach (var collection in conference.Entities)
                Assert.Equal(ServerIds(conference, collection), StoredIds(collection));
            Assert.Equal("Petrova", DataManager.GetItem(1, "Participants").GetValue<string>("LastName"));
            // Resolving the Speakers link field of event 2 must give the participants with IDs 2
            // and 3.
            Assert.Equal(new long[] { 2, 3 }, DataManager.GetItemsWithLinkField(DataManager.GetItem(2, "Events").Fields["Speakers"]).Select(o => o.ID).OrderBy(o => o));

            // On the server one event changes and one is deleted; a local mark on another event shows it is not sent again.
            EditServerItems(conference, "Events", items =>
            {
                // The assertions below read array indexes 1 and 5 as the events with IDs 2 and 6.
                // ModifiedAt is set to now so that both edits count as later changes.
                items[1]["Title"] = "Panel: open data in cities, now in Room A";
                items[1]["ModifiedAt"] = DateTime.UtcNow.ToString("o");
                items[5]["Deleted"] = true;
                items[5]["ModifiedAt"] = DateTime.UtcNow.ToString("o");
            });
            // Event 3 is changed only locally. Its title survives the next update because the
            // server sends only items changed since the last update.
            var untouched = DataManager.GetItem(3, "Events");
            untouched.Fields["Title"].Value = "marked locally";
            DataManager.SaveItem(untouched);

            Assert.True(UpdateConference(conference).Success);
            Assert.Equal("Panel: open data in cities, now in Room A", DataManager.GetItem(2, "Events").GetValue<string>("Title"));
            Assert.Null(DataManager.GetItem(6, "Events"));
            Assert.Equal("marked locally", DataManager.GetItem(3, "Events").GetValue<string>("Title"));
            // Event 6 was deleted on the server, so it is also gone from the database, leaving IDs
            // 1 to 5.
            Assert.Equal(new long[] { 1, 2, 3, 4, 5 }, StoredIds(conference.Entities["Events"]));
        }

        [Fact]
        public void UpdateWithTheServerUnreachableReportsFailureAndKeepsTheStoredData()
        {
            Assert.True(UpdateManifest().Success);
            var forum = EntitiesManager.Conferencies.Single(c => c.InternalName == "nortarenforum2027");
            EntitiesManager.CurrentConference = forum;
            Assert.True(UpdateConference(forum).Success);
            // Takes a snapshot of the stored IDs for each collection, keyed by collection name.
            var stored = forum.Entities.ToDictionary(c => c.InternalName, StoredIds);
            Assert.NotEmpty(stored["Events"]);

            service.Dispose();
            service = null;

            // With the service stopped, the update must report failure, and the stored rows and
            // the fully-updated flag from the earlier success must stay as they were.
            Assert.False(UpdateConference(forum).Success);
            foreach (var collection in forum.Entities)
                Assert.Equal(stored[collection.InternalName], StoredIds(collection));
            Assert.Equal("Welcome", DataManager.GetItem(1, "Events").GetValue<string>("Title"));
            Assert.True(SettingManager.GetIsConferenceFullyUpdated(forum.InternalName));
        }

        internal static UpdateFinishedEventArgs UpdateManifest()
        {
            return Wait<UpdateFinishedEventArgs>(h => UpdateManager.UpdateManifestFinished += h,
                h => UpdateManager.UpdateManifestFinished -= h, UpdateManager.UpdateManifest);
        }

        internal static UpdateConferenceFinishedEventArgs UpdateConference(ConferenceManifest conference)
        {
            return Wait<UpdateConferenceFinishedEventArgs>(h => UpdateManager.UpdateConferenceFinished += h,
                h => UpdateManager.UpdateConferenceFinished -= h, () => UpdateManager.UpdateConference(conference));
        }

        /// <summary>
        /// Runs start and blocks until the event delivers its args. The handler is attached before
        /// start, so an event raised during start is not missed. TrySetResult ignores any later
        /// raises. The finally block always removes the handler, so it does not outlive the call on
        /// the static event.
        /// </summary>
        internal static T Wait<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Action start) where T : EventArgs
        {
            // With RunContinuationsAsynchronously, continuations on the task do not run on the
            // thread that raises the event.
            var finished = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<T> handler = (sender, e) => finished.TrySetResult(e);
            subscribe(handler);
            try
            {
                start();
                // Task.Wait returns false after 60 seconds, and the assertion then fails with the
                // name of the args type.
                Assert.True(finished.Task.Wait(TimeSpan.FromSeconds(60)), typeof(T).Name + " did not come");
                return finished.Task.Result;
            }
            finally
            {
                unsubscribe(handler);
            }
        }

        private static List<long> StoredIds(EntityManifest collection)
        {
            // The IDs are sorted so that lists can be compared regardless of storage order.
            return DataManager.GetItems(collection.InternalName).Select(o => o.ID).OrderBy(o => o).ToList();
        }

        private List<long> ServerIds(ConferenceManifest conference, EntityManifest collection)
        {
            // The JsonNode indexer gives null for a missing property, so this keeps only the items
            // that have no Deleted property.
            return ServerItems(conference, collection.InternalName)
                .Where(o => o["Deleted"] == null)
                .Select(o => o["Id"].GetValue<long>()).OrderBy(o => o).ToList();
        }

        private JsonArray ServerItems(ConferenceManifest conference, string collection)
        {
            // Each collection lives in dataDir/<conference internal name>/<collection>.json as one
            // JSON array.
            return JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, conference.InternalName, collection + ".json"))).AsArray();
        }

        /// <summary>
        /// Reads the array, edits it in memory and writes it back. The next update sees the change
        /// only through this file.
        /// </summary>
        private void EditServerItems(ConferenceManifest conference, string collection, Action<JsonArray> edit)
        {
            var items = ServerItems(conference, collection);
            edit(items);
            File.WriteAllText(Path.Combine(dataDir, conference.InternalName, collection + ".json"), items.ToJsonString());
        }
    }
}
