/*
 * Describes one entity collection: its internal name, optional type, fields, and a database table
 * name kept outside the XML. AppManifestSerialization.FromXml sets the table name through
 * SetTableName, and TableName falls back to a name derived from InternalName when that never
 * happened.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Xml;
using System.Runtime.Serialization;

namespace QuaroLin.Nortaren.DataManifest
{
    [XmlRootAttribute(ElementName = "collection")]
    [DataContract]

    public class EntityManifest
    {
        /// <summary>
        /// Если для сущности используется автонумерация
        /// </summary>
        [XmlIgnore]
        public bool isPrimaryKeyAutoInc = false;

        [DataMember(Name = "internalName")]
        [XmlAttribute(AttributeName = "internalName")]
        public string InternalName { get; set; }

        [XmlAttribute(AttributeName = "collectionType")]
        [DataMember(Name = "collectionType", IsRequired = false)]
        public string CollectionType { get; set; }

        [XmlIgnore]
        public string TableName
        {
            get
            {
                // Whitespace counts as unset: with InternalName "Talks" and no table name set,
                // this returns "ApplicationTalks".
                if (!string.IsNullOrWhiteSpace(tableName)) 
                    return tableName;
                else
                    return "Application" + this.InternalName;
            }
           set 
            { 
                tableName = value;
            }
        }


        /// <summary>
        /// Overwrites any value given earlier through the TableName setter; a null conference
        /// throws.
        /// </summary>
        public void SetTableName(ConferenceManifest conference)
        {
            this.tableName = conference.InternalName + this.InternalName;
        }

        [XmlIgnore]
        string tableName = "";

        [DataMember(Name = "fields")]
        [XmlArray(ElementName = "fields"), XmlArrayItem(ElementName = "field")]
        public List<FieldManifest> Fields = new List<FieldManifest>();
    }

    /// <summary>
    /// Lets callers find entities by InternalName through the indexer, such as Entities["Talks"].
    /// </summary>
    public class EntitityManifestCollection : KeyedCollection<string, EntityManifest>
    {
        protected override string GetKeyForItem(EntityManifest item)
        {
            return item.InternalName;
        }
    }
}
