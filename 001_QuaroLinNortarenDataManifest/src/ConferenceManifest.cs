/*
 * Describes one conference as XML attributes plus a nested collections element of entity
 * manifests, shaped for both XmlSerializer and DataContract serialization.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace QuaroLin.Nortaren.DataManifest
{
    [XmlRootAttribute(ElementName = "conference")]
    [DataContract]

    public class ConferenceManifest
    {
        [DataMember]
        [XmlAttribute(AttributeName = "internalName")]
        public string InternalName { get; set; }

        [XmlAttribute(AttributeName="title")]
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        [XmlAttribute(AttributeName="startDate")]
        public DateTime StartDate { get; set; }
        [XmlAttribute(AttributeName="endDate")]
        [DataMember]
        public DateTime EndDate { get; set; }
        [DataMember]
        [XmlAttribute(AttributeName = "description")]
        public string Description { get; set; }
        [DataMember]
        [XmlAttribute(AttributeName = "logoUrl")]
        public string LogoUrl { get; set; }

        /// <summary>
        /// Keyed by each entity's InternalName, so two collection elements with the same internal
        /// name make deserialization throw, and entities can be looked up by that name.
        /// </summary>
        [XmlArray(ElementName = "collections"), XmlArrayItem(ElementName = "collection")]
        [DataMember]
        public EntitityManifestCollection Entities = new EntitityManifestCollection();
    }
}
