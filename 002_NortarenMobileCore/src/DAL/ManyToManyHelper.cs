/*
 * Stores many-to-many field values as rows of the ManyToManyLinks system entity. Each row holds a
 * table name, an owner ID, a field name and one linked ID. UpdateLinks rewrites one field's links:
 * it deletes the owner's existing rows for that field, then saves one row per ID parsed from the
 * field's space-separated string value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DL;

namespace Nortaren.Mobile.Core.DAL
{
    public static class ManyToManyHelper
    {
        private const string ManyToManyInternalName = "ManyToManyLinks";

        public static EntityManifest ManyToManyLinksManifest { get { return EntitiesManager.SystemEntities[ManyToManyInternalName]; } }

        public static void UpdateLinks(EntityManifest manifest, FieldManifest field, BusinessEntityBase value)
        {
            // Deleting first makes the update a full replace, so IDs removed from the string lose
            // their rows and saving the same value again does not pile up rows.
            DeleteLinks(manifest.TableName, value.ID, field.Name);
            SaveLinks(manifest.TableName, value.ID, field.Name, ParseIdsString((string)value.Fields[field.Name].Value));
        }

        public static long DeleteLinks(string tableName, long id, string fieldName = null)
        {
            var conditions = new Dictionary<string, object>
                             {
                                 { "TableName", tableName },
                                 { "FirstId", id }
                             };
            // With no field name, every link row of that record in that table is removed, across
            // all of its fields.
            if (fieldName != null)
                conditions.Add("FieldName", fieldName);

            return MainDatabase.DeleteWhere(conditions, ManyToManyLinksManifest);
        }

        public static long[] ParseIdsString(string idsStr)
        {
            if (idsStr == null)
                return new long[0];

            // For example, "12  7 " splits to ["12","7"] and yields {12, 7}, because empty entries
            // from extra spaces are dropped; a non-numeric token makes long.Parse throw.
            var ids = idsStr.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return ids.Select(o => long.Parse(o)).ToArray();
        }

        private static void SaveLinks(string tableName, long id, string fieldName, long[] ids)
        {
            // Nothing is saved for an empty list, and since deletion has already run, the field
            // ends with no links.
            if (ids == null || ids.Length == 0)
                return;

            var links = ids.Select(secondId =>
                                   {
                                       var link = new SystemEntityBase(ManyToManyLinksManifest);
                                       link.Fields["TableName"].Value = tableName;
                                       link.Fields["FirstId"].Value = id;
                                       link.Fields["FieldName"].Value = fieldName;
                                       link.Fields["SecondId"].Value = secondId;
                                       return link;
                                   });

            DataManager.SaveSystemItems(links, ManyToManyInternalName, true);
        }
    }
}
