// Stand-in for MvvmCross 3 (Droid binding): the ids of the Mvx layout attributes. They are read from the app's
// generated Resource.Styleable (MvxBinding/MvxBinding_MvxBind, MvxListView/MvxListView_MvxItemTemplate,
// MvxListView_MvxDropDownItemTemplate, MvxImageView/MvxImageView_MvxSource); where the app has none, the group is
// made of the device's ids for those attribute names. Also MvxAttributeHelpers, which reads one such attribute.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Cirrious.CrossCore.Core;

namespace Cirrious.MvvmCross.Binding.Droid.ResourceHelpers
{
	public interface IMvxAndroidBindingResource
	{
		int[] BindingStylableGroupId { get; }
		int BindingBindId { get; }
		int[] ListViewStylableGroupId { get; }
		int ListItemTemplateId { get; }
		int DropDownListItemTemplateId { get; }
		int[] ImageViewStylableGroupId { get; }
		int SourceBindId { get; }
	}

	public class MvxAndroidBindingResource : MvxSingleton<IMvxAndroidBindingResource>, IMvxAndroidBindingResource
	{
		public MvxAndroidBindingResource()
		{
			var resource = ResourceTable.ResourceClass;
			var styleable = resource != null ? resource.GetNestedType("Styleable") : null;
			int[] ids;
			BindingStylableGroupId = Group(styleable, "MvxBinding", new[] { "MvxBind" }, out ids);
			BindingBindId = ids[0];
			ListViewStylableGroupId = Group(styleable, "MvxListView", new[] { "MvxItemTemplate", "MvxDropDownItemTemplate" }, out ids);
			ListItemTemplateId = ids[0];
			DropDownListItemTemplateId = ids[1];
			ImageViewStylableGroupId = Group(styleable, "MvxImageView", new[] { "MvxSource" }, out ids);
			SourceBindId = ids[0];
		}

		public int[] BindingStylableGroupId { get; private set; }
		public int BindingBindId { get; private set; }
		public int[] ListViewStylableGroupId { get; private set; }
		public int ListItemTemplateId { get; private set; }
		public int DropDownListItemTemplateId { get; private set; }
		public int[] ImageViewStylableGroupId { get; private set; }
		public int SourceBindId { get; private set; }

		// ids receives, for each attribute, its index in the group.
		private static int[] Group(Type styleable, string name, string[] attributes, out int[] ids)
		{
			var field = styleable != null ? styleable.GetField(name, BindingFlags.Public | BindingFlags.Static) : null;
			if (field != null && field.FieldType == typeof(int[]))
			{
				ids = attributes.Select(a => styleable.GetField(name + "_" + a, BindingFlags.Public | BindingFlags.Static))
					.Select(f => f != null ? (int)f.GetValue(null) : -1).ToArray();
				return (int[])field.GetValue(null);
			}
			ids = Enumerable.Range(0, attributes.Length).ToArray();
			return attributes.Select(a => ResourceTable.Find("attr", a)).ToArray();
		}
	}
}

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
	public static class MvxAttributeHelpers
	{
		// The resource id held by one attribute of a styleable group; 0 when the attribute is absent.
		public static int ReadAttributeValue(Context context, IAttributeSet attrs, int[] groupId, int requiredAttributeId)
		{
			var typedArray = context.ObtainStyledAttributes(attrs, groupId);
			try
			{
				for (var i = 0; i < typedArray.IndexCount; i++)
				{
					var attribute = typedArray.GetIndex(i);
					if (attribute == requiredAttributeId)
						return typedArray.GetResourceId(attribute, 0);
				}
				return 0;
			}
			finally
			{
				typedArray.Recycle();
			}
		}

		public static string ReadString(Context context, IAttributeSet attrs, int[] groupId, int requiredAttributeId)
		{
			var typedArray = context.ObtainStyledAttributes(attrs, groupId);
			try
			{
				for (var i = 0; i < typedArray.IndexCount; i++)
					if (typedArray.GetIndex(i) == requiredAttributeId)
						return typedArray.GetString(requiredAttributeId);
				return null;
			}
			finally
			{
				typedArray.Recycle();
			}
		}
	}
}
