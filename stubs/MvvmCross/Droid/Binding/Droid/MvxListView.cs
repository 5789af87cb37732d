// Stand-in for MvvmCross 3 (Droid binding): the bindable adapter views. MvxListView shows ItemsSource
// through an MvxAdapter with the layout's MvxItemTemplate and run ItemClick/ItemLongClick with the tapped item;
// MvxSpinner also reports SelectedItem (two-way) and runs HandleItemSelected; MvxImageView shows the image at ImageUrl
// through the registered IMvxImageHelper<Bitmap> (the DownloadCache plugin's).
using System;
using System.Collections;
using System.Windows.Input;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Attributes;
using Cirrious.MvvmCross.Binding.Droid.ResourceHelpers;

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
	public class MvxListView : Android.Widget.ListView
	{
		public MvxListView(Context context, IAttributeSet attrs)
			: this(context, attrs, new MvxAdapter(context))
		{
		}

		public MvxListView(Context context, IAttributeSet attrs, MvxAdapter adapter)
			: base(context, attrs)
		{
			var resource = MvxSingleton<IMvxAndroidBindingResource>.Instance;
			adapter.ItemTemplateId = MvxAttributeHelpers.ReadAttributeValue(context, attrs, resource.ListViewStylableGroupId, resource.ListItemTemplateId);
			Adapter = adapter;
			base.ItemClick += (sender, args) => MvxItemCommands.Execute(ItemClick, Adapter, args.Position);
			base.ItemLongClick += (sender, args) => args.Handled = MvxItemCommands.Execute(ItemLongClick, Adapter, args.Position);
		}

		// A new adapter takes over the items and template of the one it replaces.
		public new MvxAdapter Adapter
		{
			get { return base.Adapter as MvxAdapter; }
			set
			{
				var old = Adapter;
				if (old == value)
					return;
				if (old != null && value != null)
				{
					value.ItemsSource = old.ItemsSource;
					value.ItemTemplateId = old.ItemTemplateId;
				}
				base.Adapter = value;
			}
		}

		[MvxSetToNullAfterBinding]
		public IEnumerable ItemsSource
		{
			get { return Adapter.ItemsSource; }
			set { Adapter.ItemsSource = value; }
		}

		public int ItemTemplateId
		{
			get { return Adapter.ItemTemplateId; }
			set { Adapter.ItemTemplateId = value; }
		}

		public new ICommand ItemClick { get; set; }
		public new ICommand ItemLongClick { get; set; }
	}

	public class MvxSpinner : Spinner
	{
		private object selectedItem;

		public MvxSpinner(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			var resource = MvxSingleton<IMvxAndroidBindingResource>.Instance;
			var adapter = new MvxAdapter(context);
			adapter.ItemTemplateId = MvxAttributeHelpers.ReadAttributeValue(context, attrs, resource.ListViewStylableGroupId, resource.ListItemTemplateId);
			adapter.DropDownItemTemplateId = MvxAttributeHelpers.ReadAttributeValue(context, attrs, resource.ListViewStylableGroupId, resource.DropDownListItemTemplateId);
			Adapter = adapter;
			ItemSelected += (sender, args) =>
			{
				var item = Adapter.GetRawItem(args.Position);
				if (Equals(item, selectedItem))
					return;
				selectedItem = item;
				MvxItemCommands.Execute(HandleItemSelected, Adapter, args.Position);
				var handler = SelectedItemChanged;
				if (handler != null)
					handler(this, EventArgs.Empty);
			};
		}

		public new MvxAdapter Adapter
		{
			get { return base.Adapter as MvxAdapter; }
			set { base.Adapter = value; }
		}

		[MvxSetToNullAfterBinding]
		public IEnumerable ItemsSource
		{
			get { return Adapter.ItemsSource; }
			set
			{
				Adapter.ItemsSource = value;
				if (selectedItem != null)
					SelectedItem = selectedItem;
			}
		}

		public object SelectedItem
		{
			get { return selectedItem; }
			set
			{
				selectedItem = value;
				var position = Adapter.GetPosition(value);
				if (position >= 0)
					SetSelection(position);
			}
		}

		public event EventHandler SelectedItemChanged;

		public ICommand HandleItemSelected { get; set; }
	}

	internal static class MvxItemCommands
	{
		public static bool Execute(ICommand command, MvxAdapter adapter, int position)
		{
			if (command == null || adapter == null)
				return false;
			var item = adapter.GetRawItem(position);
			if (!command.CanExecute(item))
				return false;
			command.Execute(item);
			return true;
		}
	}

	public class MvxImageView : ImageView
	{
		private readonly IMvxImageHelper<Bitmap> imageHelper;

		public MvxImageView(Context context)
			: this(context, null)
		{
		}

		public MvxImageView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			if (!Mvx.TryResolve(out imageHelper))
			{
				MvxTrace.Error("No IMvxImageHelper registered - you must provide an image helper before you can use a MvxImageView");
				return;
			}
			imageHelper.ImageChanged += (sender, args) => SetImageBitmap(args.Value);
			if (attrs != null)
			{
				var resource = MvxSingleton<IMvxAndroidBindingResource>.Instance;
				var source = MvxAttributeHelpers.ReadString(context, attrs, resource.ImageViewStylableGroupId, resource.SourceBindId);
				if (source != null)
					ImageUrl = source;
			}
		}

		public string ImageUrl
		{
			get { return imageHelper == null ? null : imageHelper.ImageUrl; }
			set { if (imageHelper != null) imageHelper.ImageUrl = value; }
		}

		public string DefaultImagePath
		{
			get { return imageHelper == null ? null : imageHelper.DefaultImagePath; }
			set { if (imageHelper != null) imageHelper.DefaultImagePath = value; }
		}

		public string ErrorImagePath
		{
			get { return imageHelper == null ? null : imageHelper.ErrorImagePath; }
			set { if (imageHelper != null) imageHelper.ErrorImagePath = value; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && imageHelper != null)
				imageHelper.Dispose();
			base.Dispose(disposing);
		}
	}
}

namespace Cirrious.MvvmCross.Binding.Droid.ListView
{
	internal static class NamespaceMarker
	{
	}
}
