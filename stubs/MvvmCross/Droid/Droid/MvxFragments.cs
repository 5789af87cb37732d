// Stand-in for MvvmCross 3 (Droid side, Fragging): fragments with a view model. MvxEventSourceFragment raises
// CreateViewCalled from OnCreateView. MvxFragment loads its view model from ViewModelRequest when none was set
// (in OnCreate, or at the latest in OnCreateView) and binds layouts inflated by BindingInflate to it; the binding
// context takes the inflater given to OnCreateView. MvxDialogFragment does the same for dialogs
// (EnsureBindingContextSet in OnCreateDialog).
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Fragging.Fragments.EventSource
{
	public class MvxCreateViewParameters
	{
		public MvxCreateViewParameters(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Inflater = inflater;
			Container = container;
			SavedInstanceState = savedInstanceState;
		}

		public LayoutInflater Inflater { get; private set; }
		public ViewGroup Container { get; private set; }
		public Bundle SavedInstanceState { get; private set; }
	}

	/// <summary>
	/// Only CreateViewCalled is raised in this stub. MvvmCross's event-source fragment also raises
	/// events for its other lifecycle calls, such as create, resume, pause and destroy.
	/// </summary>
	public class MvxEventSourceFragment : Fragment
	{
		public event EventHandler<MvxValueEventArgs<MvxCreateViewParameters>> CreateViewCalled;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var handler = CreateViewCalled;
			if (handler != null)
				handler(this, new MvxValueEventArgs<MvxCreateViewParameters>(new MvxCreateViewParameters(inflater, container, savedInstanceState)));
			return base.OnCreateView(inflater, container, savedInstanceState);
		}
	}

	/// <summary>
	/// This stub has an empty body and raises no events. MvvmCross's event-source dialog fragment
	/// raises events for its lifecycle calls.
	/// </summary>
	public class MvxEventSourceDialogFragment : DialogFragment
	{
	}
}

namespace Cirrious.MvvmCross.Droid.Fragging.Fragments
{
	using Cirrious.MvvmCross.Droid.Fragging.Fragments.EventSource;

	internal class MvxInflaterHolder : IMvxLayoutInflater
	{
		public MvxInflaterHolder(LayoutInflater inflater)
		{
			LayoutInflater = inflater;
		}

		public LayoutInflater LayoutInflater { get; private set; }
	}

	public class MvxFragment : MvxEventSourceFragment, IMvxView, IMvxBindingContextOwner
	{
		public MvxFragment()
		{
			BindingContext = new MvxAndroidBindingContext(null, null);
		}

		public IMvxBindingContext BindingContext { get; set; }

		// The request the view model is loaded from when no view model was set before the fragment is created.
		public MvxViewModelRequest ViewModelRequest { get; set; }

		public object DataContext
		{
			get { return BindingContext.DataContext; }
			set { BindingContext.DataContext = value; }
		}

		public IMvxViewModel ViewModel
		{
			get { return DataContext as IMvxViewModel; }
			set { DataContext = value; }
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			EnsureViewModel();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			EnsureViewModel();
			var context = BindingContext as MvxAndroidBindingContext;
			if (context != null)
			{
				context.DroidContext = Activity;
				context.LayoutInflater = inflater != null ? new MvxInflaterHolder(inflater) : Activity as IMvxLayoutInflater;
			}
			return base.OnCreateView(inflater, container, savedInstanceState);
		}

		private void EnsureViewModel()
		{
			if (ViewModel == null && ViewModelRequest != null)
				ViewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(ViewModelRequest, null);
		}

		public View BindingInflate(int resourceId, ViewGroup viewGroup)
		{
			var context = BindingContext as MvxAndroidBindingContext;
			if (context != null && context.DroidContext == null)
			{
				context.DroidContext = Activity;
				context.LayoutInflater = Activity as IMvxLayoutInflater;
			}
			return ((IMvxAndroidBindingContext)BindingContext).BindingInflate(resourceId, viewGroup);
		}

		public override void OnDestroyView()
		{
			BindingContext.ClearAllBindings();
			base.OnDestroyView();
		}
	}

	public class MvxDialogFragment : MvxEventSourceDialogFragment, IMvxView, IMvxBindingContextOwner
	{
		public MvxDialogFragment()
		{
			BindingContext = new MvxAndroidBindingContext(null, null);
		}

		public IMvxBindingContext BindingContext { get; set; }

		public object DataContext
		{
			get { return BindingContext.DataContext; }
			set { BindingContext.DataContext = value; }
		}

		public IMvxViewModel ViewModel
		{
			get { return DataContext as IMvxViewModel; }
			set { DataContext = value; }
		}

		// Gives the binding context the activity (context and inflater) if it has none yet.
		public void EnsureBindingContextSet(Bundle savedState)
		{
			var context = BindingContext as MvxAndroidBindingContext;
			if (context == null || context.DroidContext != null)
				return;
			context.DroidContext = Activity;
			context.LayoutInflater = Activity as IMvxLayoutInflater;
		}

		public override void OnDestroyView()
		{
			BindingContext.ClearAllBindings();
			base.OnDestroyView();
		}
	}
}

namespace Cirrious.MvvmCross.Droid.Fragging.Fragments.Tabs
{
	internal static class NamespaceMarker
	{
	}
}
