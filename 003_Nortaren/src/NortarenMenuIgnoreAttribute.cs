/*
 * A marker attribute with no members, allowed only on classes and not inherited.
 */
using System;

namespace Nortaren
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	internal sealed class NortarenMenuIgnoreAttribute : Attribute
	{
	}
}
