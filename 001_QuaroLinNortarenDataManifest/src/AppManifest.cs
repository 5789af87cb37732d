/*
 * Root of a manifest tree of conferences, their entity collections and fields, read from and
 * written to XML through XmlSerializer. FromXml rebuilds the tree and then gives each entity a
 * table name built from its conference, because XML never carries that name. ToXml writes the tree
 * back without those names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using System.Xml;

namespace QuaroLin.Nortaren.DataManifest
{
    [DataContract]
    [XmlRootAttribute(ElementName = "manifest")]
    public class AppManifest
    {
        [XmlAttribute(AttributeName = "lastUpdateDate")]
        [DataMember]
        public DateTime LastUpdateDate { get; set; }
        [DataMember]
        [XmlArray(ElementName = "conferences"), XmlArrayItem(ElementName = "conference")]
        public List<ConferenceManifest> Conferences= new List<ConferenceManifest>();
    }


    public static class AppManifestSerialization
    {
        

        public static AppManifest FromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return null;
            var serializer = new XmlSerializer(typeof(AppManifest));
            var reader = new StringReader(xml);
            var res = serializer.Deserialize(reader);
            reader.Dispose();
            var app = res as AppManifest;
            if (app != null)
            {
                // Runs after deserialization because table names are XmlIgnore; conference "Conf"
                // with entity "Talks" gives table "ConfTalks".
                foreach (var c in app.Conferences)
                    foreach (var t in c.Entities)
                        t.SetTableName(c);
                return app;
            }
            else
                return null;
        }
        public static string ToXml(AppManifest obj)
        {
            var serializer = new XmlSerializer(typeof(AppManifest));
            StringBuilder builder = new StringBuilder();
            var writer = new StringWriter(builder);
            serializer.Serialize(writer, obj);
            writer.Flush();
            return builder.ToString();
        }

    }
}
