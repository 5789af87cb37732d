/*
 * Keeps one CollectionCache per EntityManifest in a shared list and creates it on first request.
 * InvalidateCache invalidates every stored cache and empties the list, so later requests build
 * fresh ones. Both methods take the same lock, so lookup-or-create and clearing never interleave.
 */
using System.Collections.Generic;
using System.Linq;
using QuaroLin.Nortaren.DataManifest;

namespace Nortaren.Mobile.Core.DAL
{
    public static class DBCache
    {
        private static readonly object createNewSyncObject = new object();
        private static readonly List<CollectionCache> collectionCaches = new List<CollectionCache>();

        public static CollectionCache GetCache(EntityManifest manifest)
        {
            CollectionCache cache;
            lock (createNewSyncObject)
            {
                cache = collectionCaches.FirstOrDefault(o => o.Manifest == manifest);
                if (cache == null)
                {
                    cache = new CollectionCache(manifest);
                    collectionCaches.Add(cache);
                }
            }

            return cache;
        }

        public static void InvalidateCache()
        {
            lock (createNewSyncObject)
            {
                foreach (CollectionCache collectionCache in collectionCaches)
                {
                    collectionCache.Invalidate();
                }

                // Callers still holding an old cache keep the invalidated object, while new
                // GetCache calls create a new one.
                collectionCaches.Clear();
            }
        }
    }
}
