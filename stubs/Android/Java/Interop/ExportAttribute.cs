// Stand-in of the device (Mono.Android): Java.Interop.ExportAttribute, names a method for JavaScript bridges.
using System;

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}
}
