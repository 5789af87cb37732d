// Stand-in of the device (no Android counterpart): the attributes of one layout XML element, handed to view constructors as IAttributeSet.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Util;

namespace Android.StandIn
{
	public class XmlAttributeSet : Java.Lang.Object, IAttributeSet
	{
		public const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

		readonly List<XAttribute> attributes;

		public XmlAttributeSet(XElement element)
		{
			Element = element;
			attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
		}

		public XElement Element { get; private set; }

		public int AttributeCount { get { return attributes.Count; } }
		public string GetAttributeName(int index) { return attributes[index].Name.LocalName; }
		public string GetAttributeValue(int index) { return attributes[index].Value; }
		public string GetAttributeNamespace(int index) { return attributes[index].Name.NamespaceName; }

		// namespaceUri null matches any namespace.
		public string GetAttributeValue(string namespaceUri, string name)
		{
			var a = attributes.FirstOrDefault(x => x.Name.LocalName == name && (namespaceUri == null || x.Name.NamespaceName == namespaceUri));
			return a != null ? a.Value : null;
		}

		// "android:name" is looked up in the Android namespace; a plain name in any other namespace (the app's, e.g. local:MvxBind).
		public string Find(string name)
		{
			if (name.StartsWith("android:")) return GetAttributeValue(AndroidNamespace, name.Substring(8));
			var a = attributes.FirstOrDefault(x => x.Name.LocalName == name && x.Name.NamespaceName != AndroidNamespace);
			return a != null ? a.Value : null;
		}

		public string Android(string name) { return GetAttributeValue(AndroidNamespace, name); }

		public int GetAttributeResourceValue(string namespaceUri, string name, int defaultValue) { return ResourceTable.Reference(GetAttributeValue(namespaceUri, name), defaultValue); }
		public int GetAttributeIntValue(string namespaceUri, string name, int defaultValue) { var v = GetAttributeValue(namespaceUri, name); return v == null ? defaultValue : ResourceTable.ParseInt(v); }
		public bool GetAttributeBooleanValue(string namespaceUri, string name, bool defaultValue) { var v = GetAttributeValue(namespaceUri, name); return v == null ? defaultValue : bool.Parse(v); }
		public float GetAttributeFloatValue(string namespaceUri, string name, float defaultValue) { var v = GetAttributeValue(namespaceUri, name); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
		public string IdAttribute { get { return Android("id"); } }
		public string ClassAttribute { get { return (string)Element.Attribute("class"); } }
		/// <summary>
		/// Gives only the element's tag, where Android's describes the position in the XML file.
		/// </summary>
		public string PositionDescription { get { return "<" + Element.Name.LocalName + ">"; } }
	}
}
