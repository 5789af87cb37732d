/*
 * Describes one entity field whose column type is stored as a text tag and exposed as a .NET Type
 * through a two-way mapping. The tag "List(long)" marks a link to many records and maps to string,
 * so IsLinkToMany and both directions of Type depend on TypeString. Cache priority is likewise
 * kept as a nullable byte with a string twin for the XML attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace QuaroLin.Nortaren.DataManifest
{
    [XmlRootAttribute(ElementName = "field")]
    [DataContract]
     public class FieldManifest
    {


        [DataMember]
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        
        [XmlAttribute(AttributeName = "type")]
        [DataMember]
        public string TypeString { get; set; }

        [XmlIgnore]
        public Type Type
        {
            get
            {
                // A null or unlisted tag falls to the default branch and throws, so reading Type
                // before TypeString is set fails.
                switch (TypeString)
                {
                    case "string": return typeof(string);
                    case "DateTime": return typeof(DateTime);
                    case "byte[]": return typeof(byte[]);
                    case "bool": return typeof(bool);
                    case "double": return typeof(double);
                    case "int": return typeof(int);
                    case "long": return typeof(long);
                    // Links to many are carried as a string value, so this getter cannot tell them
                    // from plain strings; IsLinkToMany can.
                    case "List(long)": return typeof(string);
                    default: throw new Exception("Нет соответствия типа колонки " + TypeString + " типу .net");
                }

            }
            set
            {
                if (value == typeof(string))
                {
                    // Reads the current tag, so assigning typeof(string) to a field already tagged
                    // "List(long)" keeps that tag instead of turning it into "string".
                    if (IsLinkToMany)
                        TypeString = "List(long)";
                    else
                        TypeString = "string";
                }
                else if (value == typeof(DateTime))
                    TypeString = "DateTime";
                else if (value == typeof(bool))
                    TypeString = "bool";
                else if (value == typeof(double))
                    TypeString = "double";
                else if (value == typeof(byte[]))
                    TypeString = "byte[]";
                else if (value == typeof(int))
                    TypeString = "int";
                else if (value == typeof(long))
                    TypeString = "long";
                else throw new Exception("Нет соответствия типу .net " + value + " типу колонки");
            }
        }

        [XmlIgnore]
        public byte? CachePriority { get; set; }

        /// <summary>
        /// With XmlSerializer, an empty link name is left out of the written XML because it equals
        /// the declared default.
        /// </summary>
        [DataMember(IsRequired=false)]
        [XmlAttribute(AttributeName = "collectionName")]
        [DefaultValue("")]
        public string LinkedCollection { get; set; }

        [DataMember]
        [XmlAttribute(AttributeName="cachePriority")]
        public string CachePriorityString
        {
            get
            {
                // Null becomes an empty string; a priority of 5 becomes "5".
                return CachePriority == null ? String.Empty : CachePriority.Value.ToString();
            }
            set
            {
                // Empty text means no priority; text outside 0 to 255, such as "300", or
                // non-numeric text makes byte.Parse throw during deserialization.
                CachePriority = (String.IsNullOrEmpty(value)) ? (byte?)null : byte.Parse(value);
            }
        }

        [DataMember(IsRequired = false)]
        [XmlAttribute(AttributeName = "dataType")]
        [DefaultValue(DataType.Default)]
        public DataType DataType { get; set; }

        [XmlIgnore]
        public bool IsLinkToMany
        {
            get
            {
                return this.TypeString == "List(long)";

            }

        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create fields while reading.
        /// </summary>
        public FieldManifest()
        {          
            
        }
        public FieldManifest(string name, string type, byte? cachePriority=null)
        {
            this.Name = name;
            this.TypeString = type;
            this.CachePriority = cachePriority;
        }
        public override string ToString()
        {
            return Name;        
        }
   
    }
}
