/*
 * Keeps an in-memory list of one entity type's records, loaded lazily from MainDatabase while
 * marked dirty and then updated in place as items are saved or deleted. The first read of Items
 * reloads the whole list, as does the first read after Invalidate or after an item with ID 0 is
 * passed to EnsureItem. The lock is static, so operations on every cache instance serialize on it.
 */
using System;
using System.Collections.Generic;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DL;
using System.Linq;
using QuaroLin.Nortaren.DataManifest;

namespace Nortaren.Mobile.Core.DAL
{
    public class CollectionCache
    {
        public readonly EntityManifest Manifest;
        public CollectionCache(EntityManifest entityManifest)
        {
            Manifest = entityManifest;
        }


        private List<BusinessEntityBase> items;
        /// <summary>
        /// True at construction, so the first Items access loads from the database.
        /// </summary>
        private bool isDirty = true;

        public List<BusinessEntityBase> Items
        {
            get
            {
                lock (syncObject)
                {
                    if (isDirty == true)
                    {
                        lock (syncObject)
                        {
                            if (isDirty == true)
                            {
                                items = MainDatabase.GetItems(Manifest).ToList();
                                isDirty = false;
                            }   
                        }
                    }
                }
               // Returns the cached list itself, so callers see later in-place changes.
               return items;
            }
        }

        private static readonly object syncObject = new object();

        public void EnsureItem(BusinessEntityBase item)
        {
            lock (syncObject)
            {
                // An item with ID 0 has no id to match on, so the cache is marked dirty and
                // reloaded from the database on the next access instead.
                if (item.ID == 0)
                {
                    isDirty = true;
                }
                else
                {
                    // Replaces by ID: if an item with ID 7 is already cached, it is removed and
                    // the new object appended, so its position moves to the end.
                    var oldItem = Items.FirstOrDefault(o => (o.ID == item.ID));
                    if (oldItem != null)
                    {
                        Items.Remove(oldItem);
                    }
                    Items.Add(item);
                }
            }
        }

        public void Invalidate()
        {
            isDirty = true;
        }

        public void EnsureItems(IEnumerable<BusinessEntityBase> items)
        {
            foreach (var item in items)
            {
                EnsureItem(item);
            }
        }

        public void DeleteItem(long id)
        {
            lock (syncObject)
            {
                // If no item has the id, null is passed to Remove and the list is left unchanged.
                var removingItem = Items.FirstOrDefault(o => (o.ID == id));
                Items.Remove(removingItem);
            }
        }

        public int DeleteItems(IEnumerable<long> ids)
        {
            int removedCount;
            lock (syncObject)
            {
                // Returns how many entries were removed; ids is searched once for each cached
                // item.
                removedCount = Items.RemoveAll(o => ids.Contains(o.ID));
            }

            return removedCount;
        }

        public int DeleteItemsWhere(IEnumerable<object> values, string fieldName)
        {
            int removedCount;
            lock (syncObject)
            {
                // Values are compared with object equality, so a boxed long 5 does not match a
                // boxed int 5.
                removedCount = Items.RemoveAll(o => values.Contains(o.Fields[fieldName].Value));
            }

            return removedCount;
        }
    }
}
