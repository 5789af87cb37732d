using System.Collections.Generic;
using QuaroLin.Nortaren.DataManifest;

namespace Nortaren.Mobile.Core.DL.SQLite
{
    /// <summary>
    /// The table of one manifest: the "ID" primary key column followed by one column per manifest field.
    /// </summary>
    public class TableMapping
    {
        public const string IdColumn = "ID";

        public TableMapping(EntityManifest manifest)
        {
            Manifest = manifest;
        }

        public EntityManifest Manifest { get; private set; }

        public string TableName
        {
            get { return Manifest.TableName; }
        }

        public IList<FieldManifest> Columns
        {
            get { return Manifest.Fields; }
        }
    }
}
