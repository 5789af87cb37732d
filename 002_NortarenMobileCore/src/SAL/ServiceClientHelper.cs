/*
 * Builds a BusinessEntityBase from a dictionary of field values for an entity described by an
 * EntityManifest. The ID comes from the "Id" key, and each field takes the value stored under its
 * name when that value is not null. Unless the entity's cache-active field reads false, the
 * manifest fields are then walked: preload-priority binary values are split into entries, and
 * many-to-many links are refreshed through ManyToManyHelper. Any failure is rethrown as
 * InvalidOperationException naming the manifest.
 */
using System;
using Nortaren.Mobile.Core.BL.Contracts;
using System.Linq;
using QuaroLin.Nortaren.DataManifest;
using System.Collections.Generic;
using Nortaren.Mobile.Core.DAL;
using System.Threading.Tasks;

namespace Nortaren.Mobile.Core.SAL
{
    public static class ServiceClientHelper
    {
        /// <summary>
        /// These are the line-break characters that separate several entries held in one binary
        /// field value.
        /// </summary>
        private static readonly char[] SplitChars = new char[]
        {
            '\r', '\n'
        };

        public static async Task<BusinessEntityBase> TransferItem(EntityManifest manifest,
            Dictionary<string, object> source)
        {
            try
            {
                var dest = new BusinessEntityBase(manifest);

                // The cast needs the boxed value under "Id" to be exactly a long; a missing key or
                // another numeric type throws, and the exception is wrapped below.
                dest.ID = (long)source["Id"];

                foreach (var targetField in dest.Fields)
                {
                    // When no key matches, found is a default pair with a null Value, so the field
                    // keeps its current value; null source values are skipped the same way.
                    var found = (from f in source where f.Key == targetField.Name select f).FirstOrDefault();

                    if (found.Value != null)
                        targetField.Value = found.Value;
                }

                bool isCaching;

                // Processing runs when the flag can't be read or is true, so an entity without
                // that field is still processed.
                if (dest.TryGetValue(FieldNames.CacheIsActive, out isCaching) == false || isCaching)
                {
                    foreach (var field in manifest.Fields) //Processing files caching
                    {
                        // Only binary fields whose priority is at or below the preload level
                        // qualify; fields with no priority are ignored.
                        if (field.CachePriority.HasValue && field.DataType == DataType.Binary &&
                            field.CachePriority.Value <= CoreConstants.PreloadPriorityLevel)
                        {
                            var file = dest.GetValue<string>(field.Name);
                            if (!string.IsNullOrEmpty(file))
                            {
                                var splittedFiles = file.Split(SplitChars,
                                    StringSplitOptions.RemoveEmptyEntries);
                                if (GlobalUrlCacher.Cacher != null)
                                {
                                    foreach (var splittedFile in splittedFiles)
                                    {
                                        if (string.IsNullOrWhiteSpace(splittedFile)) continue;
                                    }
                                }
                            }
                        }

                        // This runs for every link-to-many field, independently of the binary
                        // check above, but only inside the caching branch.
                        if (field.IsLinkToMany)
                            ManyToManyHelper.UpdateLinks(manifest, field, dest);
                    }
                }

                return dest;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"can't transfer item {manifest.InternalName}", e);
            }
        }
    }
}
