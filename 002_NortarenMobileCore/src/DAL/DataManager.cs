/*
 * Routes all reads and writes of stored entities through an in-memory cache (DBCache) and the
 * database (MainDatabase), keeping both in step. Conference collections are found through the
 * current conference's manifest, while application-owned collections such as notes, favorites and
 * messages are found through EntitiesManager.SystemEntities. Writes update the cache first and
 * then the database. Deletes do the same, except the chat-message and clear paths, which change
 * the database and then invalidate the cache. Notes and favorites build on the system-collection
 * methods: a note is tied to an item by collection name and ID, and favorites keep one record per
 * table holding a space-separated list of item IDs.
 */
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DL;
using QuaroLin.Nortaren.DataManifest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nortaren.Mobile.Core.DAL
{
    public static class DataManager
    {
        #region Constants
        
        /// <summary>
        /// Used as the key into EntitiesManager.SystemEntities for the note records.
        /// </summary>
        const string NOTES_COLLECTION_NAME = "Notes";
        /// <summary>
        /// Does double duty: it is the SystemEntities key and also the name of the field inside
        /// each favorites record that holds the space-separated ID list.
        /// </summary>
        const string FAVORITES_COLLECTION_NAME = "Favorites";
        
        #endregion

        #region Notes Methods

        /// <summary>
        /// Guards the note read, delete and save sequences. C# lock is re-entrant on the same
        /// thread, so SaveNote can call GetNotes while already holding it.
        /// </summary>
        static readonly object notesSync = new object();

        public static IEnumerable<BusinessEntityBase> GetNotes()
        {
            lock (notesSync)
            {
                // Notes with blank or whitespace-only Text are filtered out, so a freshly created
                // note with empty text is not returned here until it has been given text and
                // saved.
                return GetSystemItems(NOTES_COLLECTION_NAME).Where(i => !String.IsNullOrWhiteSpace(i.Fields["Text"].Value as String));
            }
        }

        /// <summary>
        /// Gets the note linked with the specified item or creates new.
        /// </summary>
        
        public static BusinessEntityBase GetOrCreateLinkedNote(string itemCollectionName, long itemId)
        {
            // SingleOrDefault throws InvalidOperationException if more than one non-blank note
            // matches. SaveNote deletes other linked notes before saving, which keeps the match to
            // at most one.
            var notes = GetNotes();
            var retVal = notes.SingleOrDefault(n => IsNoteLinkedWithItem(n, itemCollectionName, itemId));
            // The created note is only built in memory. Nothing is stored until SaveNote is called
            // with it.
            retVal = retVal ?? CreateNewNote(itemCollectionName, itemId);
            return retVal;
        }

        /// <summary>
        /// Replaces rather than updates. It removes the note's own stored record and every other
        /// note linked to the same item, then stores the note again as a new record.
        /// </summary>
        public static void SaveNote(BusinessEntityBase note)
        {
            lock (notesSync)
            {
                // delete existing
                if (note.ID != default(long))
                {
                    // A note with ID 0 has never been stored, so there is no record of its own to
                    // remove.
                    DeleteSystemItem(note.ID, NOTES_COLLECTION_NAME);
                }

                // delete other existing notes for this item
                var notes = GetNotes();
                // Only notes with non-blank text are found, because GetNotes filters the rest.
                // ToArray materialises the matches before deleting, so the cache is not changed
                // while the query over it is still being enumerated.
                var toDelete = notes.
                    Where(n => IsNoteLinkedWithItem(
                          n,
                          (string)note.Fields["LinkedItemCollectionName"].Value,
                          (long)note.Fields["LinkedItemId"].Value))
                    .ToArray();
                foreach (var item in toDelete)
                {
                    DeleteSystemItem(item.ID, NOTES_COLLECTION_NAME);
                }

                // Clears the ID of the record deleted above, so the saved note does not carry that
                // old ID.
                note.ID = default(long);
                // If saving throws, the exception is only logged. The deletions above have already
                // happened by then.
                try
                {
                    //NOTE: this can throw on android
                    SaveSystemItem(note, NOTES_COLLECTION_NAME);
                }
                catch (Exception e) { Logger.Instance.Log(e); }
            }
        }

        /// <summary>
        /// Sets the link fields, empty Text and the current UTC time as ModifyDate. Holding
        /// notesSync here keeps creation from interleaving with a SaveNote in progress.
        /// </summary>
        static BusinessEntityBase CreateNewNote(string linkedItemCollectionName, long linkedItemId)
        {
            lock (notesSync)
            {
                var retVal = new SystemEntityBase(EntitiesManager.SystemEntities[NOTES_COLLECTION_NAME]);
                retVal.Fields["LinkedItemCollectionName"].Value = linkedItemCollectionName;
                retVal.Fields["LinkedItemId"].Value = linkedItemId;
                retVal.Fields["Text"].Value = string.Empty;
                retVal.Fields["ModifyDate"].Value = DateTime.UtcNow;
                return retVal;
            }
        }

        /// <summary>
        /// The collection name is compared ordinally ignoring case, so "Sessions" matches
        /// "sessions". The ID comparison unboxes LinkedItemId, so that field must hold a boxed long
        /// or the cast throws InvalidCastException.
        /// </summary>
        static bool IsNoteLinkedWithItem(BusinessEntityBase note, string itemCollectionName, long itemId)
        {
            return String.Equals((string)note.Fields["LinkedItemCollectionName"].Value, itemCollectionName, StringComparison.OrdinalIgnoreCase)
                && (long)note.Fields["LinkedItemId"].Value == itemId;
        }

        #endregion
        #region Favorites Methods

        /// <summary>
        /// Returns an empty list when there is no stored ID string (for example no conference or no
        /// favorites record). Otherwise it returns the items of the collection whose IDs appear in
        /// the string.
        /// </summary>
        public static IEnumerable<BusinessEntityBase> GetFavorites(string internalCollectionName)
        {
            var ids = GetFavoriteIds(internalCollectionName);
            if (String.IsNullOrEmpty(ids)) return new List<BusinessEntityBase>();
            return GetItemsWithIdsString(ids, internalCollectionName);
        }

        /// <summary>
        /// Reads the cached favorites record for the collection's table and checks whether the
        /// item's ID appears in its parsed ID list.
        /// </summary>
        public static bool IsFavoriteItem(BusinessEntityBase item, string internalCollectionName)
        {
            var favoriteIds = ManyToManyHelper.ParseIdsString(GetFavoriteIds(internalCollectionName));
            return favoriteIds.Contains(item.ID);
        }

        /// <summary>
        /// Does nothing without a loaded conference. The existing favorites record is looked up in
        /// the database by table name, not in the cache.
        /// </summary>
        public static void FaveItem(BusinessEntityBase item, string internalCollectionName)
        {
            if (EntitiesManager.CurrentConference == null) return;
            var collection = EntitiesManager.CurrentConference.Entities[internalCollectionName];
            var fave = MainDatabase.GetItemsWhere("TableName", collection.TableName, EntitiesManager.SystemEntities[FAVORITES_COLLECTION_NAME]).FirstOrDefault();

            var savedIds = fave == null ? new long[0]
                                        : ManyToManyHelper.ParseIdsString((string)fave.Fields[FAVORITES_COLLECTION_NAME].Value);
            // An already-favorited ID causes an early return, so the record is left untouched and
            // no duplicate is written.
            if (savedIds.Contains(item.ID)) return;
            // The old record is deleted and a new one is written with the combined list. For a
            // stored "3 7" and item 9, the new record holds "3 7 9".
            if (fave != null) DataManager.DeleteSystemItem(fave.ID, FAVORITES_COLLECTION_NAME);
            fave = new SystemEntityBase(EntitiesManager.SystemEntities[FAVORITES_COLLECTION_NAME]);
            fave.Fields["TableName"].Value = collection.TableName;
            fave.Fields[FAVORITES_COLLECTION_NAME].Value = "";

            // save to database
            var savingIds = savedIds.ToList();
            savingIds.Add(item.ID);
            fave.Fields[FAVORITES_COLLECTION_NAME].Value = String.Join(" ", savingIds);
            DataManager.SaveSystemItem(fave, FAVORITES_COLLECTION_NAME);
        }

        /// <summary>
        /// Merges several IDs into the table's favorites record in one rewrite. Unlike FaveItem, it
        /// always deletes and rewrites the record, even when every ID is already present.
        /// </summary>
        public static void FaveItems(IEnumerable<long> itemIds, string internalCollectionName)
        {
            if (EntitiesManager.CurrentConference == null) return;
            var collection = EntitiesManager.CurrentConference.Entities[internalCollectionName];
            var fave = MainDatabase.GetItemsWhere("TableName", collection.TableName, EntitiesManager.SystemEntities[FAVORITES_COLLECTION_NAME]).FirstOrDefault();

            var savedIds = fave == null ? new long[0]
                                        : ManyToManyHelper.ParseIdsString((string)fave.Fields[FAVORITES_COLLECTION_NAME].Value);
            // The old record is removed before the merged list is built.
            if (fave != null) DataManager.DeleteSystemItem(fave.ID, FAVORITES_COLLECTION_NAME);

            // save to database
            var savingIds = savedIds.ToList();
            // Duplicates are skipped both against the stored IDs and within itemIds. For a stored
            // "3 7" and itemIds 7, 9, 9, the result is "3 7 9".
            foreach (var id in itemIds)
            {
                if (!savingIds.Contains(id)) savingIds.Add(id);
            }
            fave = new SystemEntityBase(EntitiesManager.SystemEntities[FAVORITES_COLLECTION_NAME]);
            fave.Fields["TableName"].Value = collection.TableName;
            fave.Fields[FAVORITES_COLLECTION_NAME].Value = String.Join(" ", savingIds);
            DataManager.SaveSystemItem(fave, FAVORITES_COLLECTION_NAME);
        }

        /// <summary>
        /// Returns early when the table has no favorites record or the item's ID is not in it.
        /// Otherwise it rewrites the record without that ID.
        /// </summary>
        public static void UnfaveItem(BusinessEntityBase item, string internalCollectionName)
        {
            var collection = EntitiesManager.CurrentConference.Entities[internalCollectionName];
            var fave = MainDatabase.GetItemsWhere("TableName", collection.TableName, EntitiesManager.SystemEntities[FAVORITES_COLLECTION_NAME]).FirstOrDefault();
            if (fave == null) return;

            // The ID list is parsed from the stored record before that record is deleted below.
            var ids = ManyToManyHelper.ParseIdsString((string)fave.Fields[FAVORITES_COLLECTION_NAME].Value);
            if (!ids.Contains(item.ID)) return;

            // save to database
            DataManager.DeleteSystemItem(fave.ID, FAVORITES_COLLECTION_NAME);
            fave = new SystemEntityBase(EntitiesManager.SystemEntities[FAVORITES_COLLECTION_NAME]);
            fave.Fields["TableName"].Value = collection.TableName;
            fave.Fields[FAVORITES_COLLECTION_NAME].Value = "";
            var saving = ids.ToList();
            // List.Remove drops only the first occurrence. For "3 7 9" with item 7, the saved list
            // is "3 9".
            saving.Remove(item.ID);
            // If the last ID is removed, String.Join yields "", and GetFavorites then treats the
            // table as having no favorites.
            fave.Fields[FAVORITES_COLLECTION_NAME].Value = String.Join(" ", saving);
            DataManager.SaveSystemItem(fave, FAVORITES_COLLECTION_NAME);
        }

        /// <summary>
        /// Clears the favorites table and the cache for every table's favorites at once.
        /// </summary>
        public static void ClearFavorites()
        {
            ClearSystemItems(FAVORITES_COLLECTION_NAME);
        }

        public static void ClearMessages()
        {
            // Empties the whole Messages system table, regardless of conference.
            ClearSystemItems("Messages");
        }

        /// <summary>
        /// Reads from the cache, unlike the Fave methods, which look the record up in the database.
        /// Returns "" when no conference is loaded, the collection is not in its manifest, or no
        /// favorites record exists for the collection's table.
        /// </summary>
        static string GetFavoriteIds(string internalCollectionName)
        {
            var retVal = "";
            if (EntitiesManager.CurrentConference != null && EntitiesManager.CurrentConference.Entities.Contains(internalCollectionName))
            {
                var manifest = EntitiesManager.CurrentConference.Entities[internalCollectionName];
                var fave = GetSystemItems(FAVORITES_COLLECTION_NAME).FirstOrDefault(o => o.GetValue<string>("TableName") == manifest.TableName);
                if (fave != null)
                {
                    retVal = fave.GetValueOrDefault<string>(FAVORITES_COLLECTION_NAME);
                }
            }
            return retVal;
        }
        #endregion

        #region Query Methods

        /// <summary>
        /// Names of the collections that are not conference tables: the application's own system tables.
        /// </summary>
        public static ICollection<string> VirtualCollectionsNames
        {
            // Builds a new list on every read, so changes to the returned collection do not affect
            // SystemEntities.
            get { return EntitiesManager.SystemEntities.Select(o => o.InternalName).ToList(); }
        }

        /// <summary>
        /// Loads the collection's table and the tables its fields link to into the cache.
        /// </summary>
        public static void LoadAllTables(string internalCollectionName)
        {
            // Quietly does nothing when no conference is loaded or the name is not in its
            // manifest.
            if (EntitiesManager.CurrentConference == null || !EntitiesManager.CurrentConference.Entities.Contains(internalCollectionName)) return;
            var manifest = EntitiesManager.CurrentConference.Entities[internalCollectionName];
            // Takes every field's LinkedCollection, skipping fields with no link.
            var linked = manifest.Fields.Select(o => o.LinkedCollection).Where(o => !string.IsNullOrEmpty(o));
            // Distinct keeps each table to one pass. For a collection whose fields link to
            // "Speakers" twice and to "Rooms", the loop visits Speakers, Rooms and the collection
            // itself once each.
            foreach (var name in linked.Concat(new[] { internalCollectionName }).Distinct())
            {
                // The count is discarded; the call only forces each collection's cached items to
                // be enumerated.
                GetItems(name).Count();
            }
        }

        /// <summary>
        /// Returns an empty list rather than null when there is no conference or no manifest entry
        /// with that internal name. This method does not check whether the conference is fully
        /// updated.
        /// </summary>
        public static IEnumerable<BusinessEntityBase> GetItems(string internalCollectionName)
        {
            if (EntitiesManager.CurrentConference == null) return new List<BusinessEntityBase>();
            var manifest = EntitiesManager.CurrentConference.Entities.FirstOrDefault(o => o.InternalName == internalCollectionName);
            if (manifest == null) return new List<BusinessEntityBase>();
            return DBCache.GetCache(manifest).Items;
        }

        public static IEnumerable<BusinessEntityBase> GetItemsWhere(string fieldName, object value, string internalCollectionName)
        {
            // Unlike GetItems, this returns nothing until the current conference is marked fully
            // updated.
            if (EntitiesManager.CurrentConference == null || !SettingManager.GetIsConferenceFullyUpdated(SettingManager.CurrentConferenceInternalName)) return new List<BusinessEntityBase>();
            var manifest = EntitiesManager.CurrentConference.Entities.FirstOrDefault(o => o.InternalName == internalCollectionName);
            if (manifest == null) return new List<BusinessEntityBase>();

            var items = DBCache.GetCache(manifest).Items;

            // A null field value matches only a null value. Otherwise object.Equals is used, so
            // types must agree: a field holding a boxed long 5 does not match an int 5.
            return items.Where(o =>
                                     o.Fields[fieldName].Value == null ? value == null :
                                     o.Fields[fieldName].Value.Equals(value));
        }
        /// <summary>
        /// Runs the single-collection query over every current-conference collection of the given
        /// type and flattens the results lazily.
        /// </summary>
        public static IEnumerable<BusinessEntityBase> GetItemsWhere(string fieldName, object value, CollectionTypes collectionType)
        {
            if (EntitiesManager.CurrentConference == null || !SettingManager.GetIsConferenceFullyUpdated(SettingManager.CurrentConferenceInternalName)) return new List<BusinessEntityBase>();
            IEnumerable<string> collectionNames = EntitiesManager.GetCurrentConferenceCollectionNames(collectionType);
            return collectionNames.SelectMany(o => DataManager.GetItemsWhere(fieldName, value, o));
        }

        /// <summary>
        /// Returns the "Value" field of the first item whose fieldName equals value. The cast
        /// unboxes, so T must match the stored type exactly. When nothing matches, the result is
        /// default(T), such as 0 or null.
        /// </summary>
        public static T GetItemValue<T>(string fieldName, object value, string internalCollectionName)
        {
            var item = GetItemsWhere(fieldName, value, internalCollectionName).FirstOrDefault();
            if (item != null)
            {
                return (T)item.Fields["Value"].Value;
            }
            else
            {
                return default(T);
            }
        }

        public static IEnumerable<BusinessEntityBase> GetItemsWithIds(long[] ids, string internalCollectionName)
        {
            if (EntitiesManager.CurrentConference == null) return new List<BusinessEntityBase>();
            var manifest = EntitiesManager.CurrentConference.Entities.FirstOrDefault(o => o.InternalName == internalCollectionName);
            if (manifest == null) return new List<BusinessEntityBase>();

            // The array Contains check is linear, so the cost grows with ids.Length times the
            // collection size.
            return DBCache.GetCache(manifest).Items.Where(o => ids.Contains(o.ID));
        }
        public static IEnumerable<BusinessEntityBase> GetItemsWithIdsString(string idsString, string internalCollectionName)
        {
            if (EntitiesManager.CurrentConference == null) return new List<BusinessEntityBase>();
            var manifest = EntitiesManager.CurrentConference.Entities.FirstOrDefault(o => o.InternalName == internalCollectionName);
            if (manifest == null) return new List<BusinessEntityBase>();

            // Same lookup as GetItemsWithIds, but the IDs come from a space-separated string as
            // stored in favorites and link fields.
            var ids = ManyToManyHelper.ParseIdsString(idsString);
            return DBCache.GetCache(manifest).Items.Where(o => ids.Contains(o.ID));
        }

        /// <summary>
        /// Retrieves items by many-2-many link field (not by manytomany entity)
        /// </summary>
        public static IEnumerable<BusinessEntityBase> GetItemsWithLinkField(IBusinessEntityField field)
        {
            if (EntitiesManager.CurrentConference == null) return new List<BusinessEntityBase>();
            // The target collection comes from the field's LinkedCollection, and the IDs come from
            // the field's own string value.
            var manifest = EntitiesManager.CurrentConference.Entities.FirstOrDefault(o => o.InternalName == field.LinkedCollection);
            if (manifest == null) return new List<BusinessEntityBase>();

            var ids = ManyToManyHelper.ParseIdsString((string)field.Value);
            return DBCache.GetCache(manifest).Items.Where(o => ids.Contains(o.ID));
        }

        /// <summary>
        /// Retrieves items by many-2-many link (not by link field)
        /// </summary>
        public static IEnumerable<BusinessEntityBase> GetLinkedItems(string internalCollectionName, string targeFieldName, long id)
        {
            if (EntitiesManager.CurrentConference == null) return new List<BusinessEntityBase>();
            var manifest = EntitiesManager.CurrentConference.Entities.FirstOrDefault(o => o.InternalName == internalCollectionName);
            if (manifest == null) return new List<BusinessEntityBase>();

            // Link records carry TableName, FieldName, FirstId and SecondId. Items whose ID is a
            // FirstId of a link pointing at SecondId == id through targeFieldName are returned.
            var linkedItems = DBCache.GetCache(ManyToManyHelper.ManyToManyLinksManifest).Items;
            // TableName and FieldName are compared with ==, which is case-sensitive. For a link
            // row (the collection's table, "Speakers", FirstId 4, SecondId 12) and id 12, item 4
            // is returned.
            var linkedIds = linkedItems.Where(o => (string)o.Fields["TableName"].Value == manifest.TableName && 
                                                   (string)o.Fields["FieldName"].Value == targeFieldName && 
                                                   (long)o.Fields["SecondId"].Value == id)
                .Select(o => (long)o.Fields["FirstId"].Value);

            // now lets fetch them
            return DBCache.GetCache(manifest).Items.Where(o => linkedIds.Contains(o.ID));
        }

        /// <summary>
        /// Retrieves items by many-2-many link (not by link field)
        /// </summary>
        public static IEnumerable<BusinessEntityBase> GetLinkedItems(CollectionTypes collectionType, string targeFieldName, long id)
        {
            // Applies the readiness check once here and again inside the per-collection calls,
            // then concatenates the results across collections of the type.
            if (EntitiesManager.CurrentConference == null || !SettingManager.GetIsConferenceFullyUpdated(SettingManager.CurrentConferenceInternalName)) return new List<BusinessEntityBase>();
            IEnumerable<string> collectionNames = EntitiesManager.GetCurrentConferenceCollectionNames(collectionType);
            return collectionNames.SelectMany(o => DataManager.GetLinkedItems(o, targeFieldName, id));
        }

        /// <summary>
        /// Retrieves item by using its unique ID (in currently loaded conference)
        /// </summary>
        public static BusinessEntityBase GetItem(long id, string internalCollectionName)
        {
            if (EntitiesManager.CurrentConference == null) return null;
            var manifest = EntitiesManager.CurrentConference.Entities.FirstOrDefault(o => o.InternalName == internalCollectionName);
            if (manifest == null) return null;

            // Returns null when no conference is loaded, the collection is unknown, or no cached
            // item has the ID.
            return DBCache.GetCache(manifest).Items.FirstOrDefault(o => o.ID == id);
        }

        /// <summary>
        /// Retrieves item by using a field, which is a many-2-one link
        /// </summary>
        public static BusinessEntityBase GetItem(IBusinessEntityField field)
        {
            // Only fields typed as long hold a single linked ID. Any other field type yields null
            // without a lookup.
            if (field.Type != typeof(long)) return null;
            return GetItem((long)field.Value, field.LinkedCollection);
        }

        /// <summary>
        /// Saves the item.
        /// </summary>
        public static void SaveItem(BusinessEntityBase item, string internalCollectionName)
        {
            // The collection name argument is ignored; the item's own CollectionName decides where
            // it goes.
            SaveItem(item);
        }

        /// <summary>
        /// Saves the item infering its collectionName
        /// </summary>
        /// <param name="item">Item.</param>
        public static void SaveItem(BusinessEntityBase item)
        {
            // The manifest is taken from item.CollectionName through the indexer, and the cache is
            // updated before the database write.
            if (EntitiesManager.CurrentConference == null) return;
            var collection = EntitiesManager.CurrentConference.Entities[item.CollectionName];
            DBCache.GetCache(collection).EnsureItem(item);

            // save the item itself
            MainDatabase.SaveItem(item, collection);
        }

        public static void SaveItems(IEnumerable<BusinessEntityBase> items, string internalCollectionName)
        {
            if (EntitiesManager.CurrentConference == null) return;
            var manifest = EntitiesManager.CurrentConference.Entities[internalCollectionName];
            // The cache is updated first, then the database through MainDatabase.SaveItems.
            DBCache.GetCache(manifest).EnsureItems(items);

            // save the items themselves
            MainDatabase.SaveItems(items, manifest);
        }

        /// <summary>
        /// Specifically adds pre-sorted items into cache
        /// potentially boosts performance significantly during the population of DB cache
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="internalCollectionName">Internal collection name.</param>
        public static void AddItems(IEnumerable<BusinessEntityBase> items, string internalCollectionName)
        {
            if (EntitiesManager.CurrentConference == null) return;
            var manifest = EntitiesManager.CurrentConference.Entities[internalCollectionName];
            // Differs from SaveItems only in calling MainDatabase.AddItems instead of
            // MainDatabase.SaveItems.
            DBCache.GetCache(manifest).EnsureItems(items);

            // save the items themselves
            MainDatabase.AddItems(items, manifest);
        }

        /// <summary>
        /// Deletes the item.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public static long DeleteItem(long id, string internalCollectionName)
        {
            // long.MinValue signals that no conference is loaded, keeping it apart from the
            // database's own result.
            if (EntitiesManager.CurrentConference == null) return long.MinValue;
            var manifest = EntitiesManager.CurrentConference.Entities[internalCollectionName];
            DBCache.GetCache(manifest).DeleteItem(id);
            return MainDatabase.DeleteItem(id, manifest);
        }

        /// <summary>
        /// Deletes multiple items.
        /// Returns amount of items, actually deleted.
        /// </summary>
        /// <returns>The items.</returns>
        public static long DeleteItems(IEnumerable<long> ids, string internalCollectionName)
        {
            if (EntitiesManager.CurrentConference == null) return long.MinValue;
            // The ids sequence may be enumerated up to three times (Any, the cache delete and the
            // database delete), so a lazily produced sequence is evaluated each time.
            if (!ids.Any()) return 0;

            var manifest = EntitiesManager.CurrentConference.Entities[internalCollectionName];
            var fromCache = DBCache.GetCache(manifest).DeleteItems(ids);
            // If the cache reports nothing removed, the database is not touched and 0 is returned.
            if (fromCache <= 0) return 0;
            return MainDatabase.DeleteItems(ids, manifest);
        }

        /// <summary>
        /// Runs the in transaction asynchronously.
        /// </summary>
        /// <param name="action">Action.</param>
        public static Task RunInTransactionAsync(Func<Task> action)
        {
            // Passes straight through to MainDatabase.
            return MainDatabase.RunInTransactionAsync(action);
        }
        #endregion

        #region System Collections

        public static BusinessEntityBase GetSystemItem(long id, string internalCollectionName)
        {
            // System collections come from SystemEntities and do not depend on a loaded
            // conference.
            var manifest = EntitiesManager.SystemEntities[internalCollectionName];
            var items = DBCache.GetCache(manifest).Items;
            return items.FirstOrDefault(x => x.ID == id);
        }

        public static IEnumerable<BusinessEntityBase> GetSystemItems(string internalCollectionName)
        {
            var manifest = EntitiesManager.SystemEntities[internalCollectionName];
            return DBCache.GetCache(manifest).Items;
        }

        public static void SaveSystemItem(BusinessEntityBase item, string internalCollectionName)
        {
            var manifest = EntitiesManager.SystemEntities[internalCollectionName];
            DBCache.GetCache(manifest).EnsureItem(item);

            // save the item itself
            MainDatabase.SaveItem(item, manifest);
        }

        /// <summary>
        /// With forceAdding true (the default), rows go through MainDatabase.AddItems. With false,
        /// they go through MainDatabase.SaveItems. The cache is updated either way.
        /// </summary>
        public static void SaveSystemItems(IEnumerable<BusinessEntityBase> items, string internalCollectionName, bool forceAdding = true)
        {
            var manifest = EntitiesManager.SystemEntities[internalCollectionName];
            DBCache.GetCache(manifest).EnsureItems(items);

            // save the item itself
            if(forceAdding) MainDatabase.AddItems(items, manifest);
            else MainDatabase.SaveItems(items, manifest);
        }

        /// <summary>
        /// Removes the item from the cache, then deletes it from the database and returns the
        /// database's result. FaveItem, UnfaveItem and SaveNote rely on this to drop records before
        /// rewriting them.
        /// </summary>
        public static long DeleteSystemItem(long id, string internalCollectionName)
        {
            var manifest = EntitiesManager.SystemEntities[internalCollectionName];
            DBCache.GetCache(manifest).DeleteItem(id);
            return MainDatabase.DeleteItem(id, manifest);
        }

        public static long DeleteSystemItems(IEnumerable<long> ids, string internalCollectionName)
        {
            // Although it targets a system table, this returns long.MinValue when no conference is
            // loaded, and 0 for an empty ID list.
            if (EntitiesManager.CurrentConference == null) return long.MinValue;
            if (!ids.Any()) return 0;

            var manifest = EntitiesManager.SystemEntities[internalCollectionName];
            var fromCache = DBCache.GetCache(manifest).DeleteItems(ids);
            if (fromCache <= 0) return 0;
            return MainDatabase.DeleteItems(ids, manifest);
        }

        /// <summary>
        /// Deletes Messages records whose fieldName value is among values. The cache is changed
        /// first, and the database only if the cache removed at least one record.
        /// </summary>
        public static long DeleteMessagesWithGuids(IEnumerable<object> values, string fieldName)
        {
            if (EntitiesManager.CurrentConference == null) return long.MinValue;
            if (!values.Any()) return 0;

            var manifest = EntitiesManager.SystemEntities["Messages"];
            if (DBCache.GetCache(manifest).DeleteItemsWhere(values, fieldName) <= 0) return 0;
            return MainDatabase.DeleteWhere(values, fieldName, manifest);
        }

        public static void DeleteAllConferenceChatMessages()
        {
            var manifest = EntitiesManager.SystemEntities["Messages"];
            var cache = DBCache.GetCache(manifest);
            // Matches on ConferenceName equal to the current conference's internal name, so other
            // conferences' messages stay.
            var dictionary = new Dictionary<string, object> { { "ConferenceName", SettingManager.CurrentConferenceInternalName } };
            MainDatabase.DeleteWhere(dictionary, manifest);
            // The cache is invalidated after the database delete instead of removing the matching
            // entries one by one.
            cache.Invalidate();
        }

        /// <summary>
        /// Empties the whole system table in the database, then invalidates its cache.
        /// </summary>
        internal static void ClearSystemItems(string internalCollectionName)
        {
            var manifest = EntitiesManager.SystemEntities[internalCollectionName];
            MainDatabase.ClearTable(manifest);
            DBCache.GetCache(manifest).Invalidate();
        }

        #endregion
    }
}
