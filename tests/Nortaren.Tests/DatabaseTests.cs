/*
 * Tests the SQLite data layer through the static MainDatabase calls, using tables built from
 * entity manifests that the tests create themselves. Covers creating tables, typed round trips,
 * queries, updates, deletes, many-to-many links, settings, transactions and the error for a
 * missing table. All tests share one database file through these static managers, so each test
 * uses a table or conference name of its own starting with DbTest. The helpers Manifest,
 * Collection and Item build the manifests, collections and entities passed to MainDatabase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.DL;
using Nortaren.Mobile.Core.DL.SQLite;
using QuaroLin.Nortaren.DataManifest;
using Xunit;

namespace Nortaren.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void ItemsAreSavedReadFoundUpdatedAndDeleted()
        {
            var experts = Manifest("DbTestExperts", false, new FieldManifest("Name", "string"), new FieldManifest("Age", "int"),
                new FieldManifest("Rating", "double"), new FieldManifest("Active", "bool"), new FieldManifest("Born", "DateTime"),
                new FieldManifest("Photo", "byte[]"), new FieldManifest("Visits", "long"));
            // CreateTables returns the names of the tables it created, so a second call for an
            // existing table returns an empty list.
            Assert.Equal(new[] { experts.TableName }, MainDatabase.CreateTables(Collection(experts)));
            Assert.Empty(MainDatabase.CreateTables(Collection(experts)));

            // The Kind is set to Utc because the test checks that both the value and the Kind
            // survive storage.
            var born = new DateTime(1980, 5, 17, 8, 30, 0, DateTimeKind.Utc);
            var ann = Item(experts, 10, "Name", "Ann");
            ann.Fields["Age"].Value = 42;
            ann.Fields["Rating"].Value = 4.5;
            ann.Fields["Active"].Value = true;
            ann.Fields["Born"].Value = born;
            ann.Fields["Photo"].Value = new byte[] { 1, 2, 3 };
            // long.MaxValue checks that a 64-bit value is stored and read back without loss.
            ann.Fields["Visits"].Value = long.MaxValue;
            // Bob is saved with only Name set, so his other fields stay unset for the null query
            // below.
            MainDatabase.SaveItems(new[] { ann, Item(experts, 11, "Name", "Bob") }, experts);

            var read = MainDatabase.GetItem(10, experts);
            Assert.Equal(42, (int)read.Fields["Age"].Value);
            Assert.Equal(4.5, (double)read.Fields["Rating"].Value);
            Assert.True((bool)read.Fields["Active"].Value);
            Assert.Equal(DateTimeKind.Utc, ((DateTime)read.Fields["Born"].Value).Kind);
            Assert.Equal(born, (DateTime)read.Fields["Born"].Value);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])read.Fields["Photo"].Value);
            Assert.Equal(long.MaxValue, (long)read.Fields["Visits"].Value);
            Assert.Equal(11, MainDatabase.GetItemsWhere("Name", "Bob", experts).Single().ID);
            // A null value matches Bob's unset Born field, so a null condition finds fields that
            // were never assigned.
            Assert.Equal(11, MainDatabase.GetItemsWhere("Born", null, experts).Single().ID);

            read.Fields["Name"].Value = "Anna";
            // SaveItem on an existing ID updates the row and returns 1, the number of rows
            // affected, rather than adding a second row.
            Assert.Equal(1, MainDatabase.SaveItem(read, experts));
            Assert.Equal(new[] { "Anna", "Bob" }, MainDatabase.GetItems(experts).Select(i => (string)i.Fields["Name"].Value).OrderBy(n => n));

            Assert.Equal(1, MainDatabase.DeleteItem(10, experts));
            Assert.Null(MainDatabase.GetItem(10, experts));
            // ID 12 does not exist, so deleting 11 and 12 returns 1, the count of rows actually
            // removed.
            Assert.Equal(1, MainDatabase.DeleteItems(new long[] { 11, 12 }, experts));
            Assert.Empty(MainDatabase.GetItems(experts));
        }

        [Fact]
        public void ListFieldsAreExpandedThroughManyToManyLinks()
        {
            var speakers = Manifest("DbTestSpeakers", false, new FieldManifest("Name", "string"));
            var events = Manifest("DbTestEvents", false, new FieldManifest("Title", "string"), new FieldManifest("Speakers", "List(long)"));
            MainDatabase.CreateTables(Collection(speakers, events));
            MainDatabase.AddItems(new[] { 1, 2, 3 }.Select(id => Item(speakers, id, "Name", "Speaker " + id)).ToList(), speakers);
            // The List(long) field holds its IDs as one space-separated string, so "1 3" links
            // speakers 1 and 3.
            var talk = Item(events, 100, "Speakers", "1 3");
            var speakersField = events.Fields.Single(f => f.Name == "Speakers");

            ManyToManyHelper.UpdateLinks(events, speakersField, talk);
            Assert.Equal(new long[] { 1, 3 }, LinkedIds(speakers, events, "Speakers", 100));

            // UpdateLinks replaces the old links rather than adding to them, so speakers 1 and 3
            // are no longer linked.
            talk.Fields["Speakers"].Value = "2";
            ManyToManyHelper.UpdateLinks(events, speakersField, talk);
            Assert.Equal(new long[] { 2 }, LinkedIds(speakers, events, "Speakers", 100));
        }

        [Fact]
        public void SettingIsKeptInTheDatabaseFile()
        {
            // The setting is written twice, and the row count below shows the second write
            // overwrote the first instead of adding a row.
            SettingManager.UserName = "alice";
            SettingManager.UserName = "bob";

            var settings = EntitiesManager.SystemEntities["Setting"];
            // With Pooling=False, disposing the connection closes the file instead of keeping a
            // pooled handle open on the shared database.
            using (var connection = new SqliteConnection("Data Source=" + MainDatabase.DatabaseFilePath + ";Pooling=False"))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = string.Format("select \"Value\" from \"{0}\" where \"Parameter\" = @name", settings.TableName);
                command.Parameters.AddWithValue("@name", "UserName");
                var values = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(reader.GetString(0));
                    }
                }
                Assert.Equal(new[] { "bob" }, values);
            }
        }

        [Fact]
        public async Task FailedTransactionLeavesNoChanges()
        {
            // The primary key auto-increments here, so an item saved with ID 0 gets its ID from
            // the database.
            var drafts = Manifest("DbTestDrafts", true, new FieldManifest("Text", "string"));
            MainDatabase.CreateTables(Collection(drafts));
            var kept = Item(drafts, 0, "Text", "kept");
            await DataManager.RunInTransactionAsync(async () =>
            {
                // Task.Yield makes the save run after an await, so the transaction must cover work
                // that resumes after the await.
                await Task.Yield();
                MainDatabase.SaveItem(kept, drafts);
            });

            // The row saved before the exception must be rolled back along with the rest of the
            // transaction.
            await Assert.ThrowsAsync<InvalidOperationException>(() => DataManager.RunInTransactionAsync(async () =>
            {
                await Task.Yield();
                MainDatabase.SaveItems(new[] { Item(drafts, 0, "Text", "lost") }, drafts);
                throw new InvalidOperationException();
            }));

            // A nonzero ID shows the committed save wrote the generated key back into the entity.
            Assert.NotEqual(0, kept.ID);
            Assert.Equal(new[] { "kept" }, MainDatabase.GetItems(drafts).Select(i => (string)i.Fields["Text"].Value));
        }

        [Fact]
        public void FailedBatchIsRolledBackAndTheNextOneCommits()
        {
            var rooms = Manifest("DbTestRooms", false, new FieldManifest("Name", "string"));
            MainDatabase.CreateTables(Collection(rooms));
            MainDatabase.AddItems(new[] { Item(rooms, 1, "Name", "Hall") }, rooms);

            // The duplicate ID 1 makes the batch fail, so Foyer (ID 2) must not be kept, even
            // though it comes first in the batch.
            Assert.ThrowsAny<Exception>(() => MainDatabase.AddItems(new[] { Item(rooms, 2, "Name", "Foyer"), Item(rooms, 1, "Name", "Hall") }, rooms));
            MainDatabase.SaveItems(new[] { Item(rooms, 3, "Name", "Terrace") }, rooms);

            // IDs 1 and 3 show that the failed batch rolled back completely and that the next
            // batch still committed.
            Assert.Equal(new long[] { 1, 3 }, MainDatabase.GetItems(rooms).Select(i => i.ID).OrderBy(i => i));
        }

        [Fact]
        public void EachConferenceKeepsItsOwnLanguage()
        {
            // The conference is restored in finally, so tests that run later see the same current
            // conference.
            var current = SettingManager.CurrentConferenceInternalName;
            try
            {
                SettingManager.CurrentConferenceInternalName = "DbTestForum";
                SettingManager.SelectedLanguage = "ru-Ru";
                // Switching conferences before setting en-Us checks that the language is stored
                // for each conference, not once for all.
                SettingManager.CurrentConferenceInternalName = "DbTestSummit";
                SettingManager.SelectedLanguage = "en-Us";

                SettingManager.CurrentConferenceInternalName = "DbTestForum";
                Assert.Equal("ru-Ru", SettingManager.SelectedLanguage);
            }
            finally
            {
                SettingManager.CurrentConferenceInternalName = current;
            }
        }

        [Fact]
        public void ReadingATableNotYetCreatedReportsNoSuchTable()
        {
            // The table was never created, so SQLite reports a generic Error with "no such table"
            // in its message.
            var ex = Assert.Throws<SQLiteException>(() => MainDatabase.GetItems(Manifest("DbTestNeverCreated", false)));
            Assert.Equal(SQLite3.Result.Error, ex.Result);
            Assert.Contains("no such table", ex.Message);
        }

        /// <summary>
        /// Finds link rows matching the owner's table, field and FirstId, maps their SecondId to
        /// items of result, and returns those IDs sorted.
        /// </summary>
        private static IEnumerable<long> LinkedIds(EntityManifest result, EntityManifest owner, string fieldName, long id)
        {
            var conditions = new Dictionary<string, object> { { "TableName", owner.TableName }, { "FieldName", fieldName }, { "FirstId", id } };
            return MainDatabase.GetItemsFromLinks(result, ManyToManyHelper.ManyToManyLinksManifest, "SecondId", conditions).Select(i => i.ID).OrderBy(i => i);
        }

        private static EntityManifest Manifest(string name, bool autoIncrement, params FieldManifest[] fields)
        {
            var manifest = new EntityManifest { InternalName = name, isPrimaryKeyAutoInc = autoIncrement };
            manifest.Fields.AddRange(fields);
            return manifest;
        }

        private static EntitityManifestCollection Collection(params EntityManifest[] manifests)
        {
            var collection = new EntitityManifestCollection();
            foreach (var manifest in manifests)
            {
                collection.Add(manifest);
            }
            return collection;
        }

        /// <summary>
        /// Only the named field is assigned; the item's other fields exist but stay unset.
        /// </summary>
        private static BusinessEntityBase Item(EntityManifest manifest, long id, string field, object value)
        {
            var item = new BusinessEntityBase(manifest) { ID = id };
            item.Fields[field].Value = value;
            return item;
        }
    }
}
