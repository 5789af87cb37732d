// Stand-in of the device (support library v4): Fragment, DialogFragment and FragmentActivity; the fragment manager makes their lifecycle calls in step with the activity.
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	public class Fragment : Java.Lang.Object
	{
		internal const int Initializing = 0, Created = 1, ActivityCreated = 2, Started = 4, Resumed = 5;

		internal int State;
		internal FragmentManager Manager;
		internal FragmentManager Child;
		internal FragmentActivity Host;
		internal Fragment ParentOf;
		internal bool Added, Removing, Detached, Hidden;

		public Fragment() { }
		protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public FragmentActivity Activity { get { return Host; } }
		public Context Context { get { return Host; } }
		public View View { get; internal set; }
		/// <summary>
		/// Android throws IllegalStateException here; this stub throws InvalidOperationException.
		/// </summary>
		public Resources Resources { get { if (Host == null) throw new InvalidOperationException("Fragment " + this + " not attached to Activity"); return Host.Resources; } }
		public FragmentManager FragmentManager { get { return Manager; } }
		public FragmentManager ChildFragmentManager { get { return Child ?? (Child = new FragmentManager(Host, this)); } }
		public Fragment ParentFragment { get { return ParentOf; } }
		public string Tag { get; internal set; }
		public int Id { get; internal set; }
		public Bundle Arguments { get; set; }
		public bool RetainInstance { get; set; }
		public bool HasOptionsMenu { get; private set; }
		public bool UserVisibleHint { get; set; } = true;
		public bool MenuVisibility { get; private set; } = true;
		public bool IsAdded { get { return Host != null && Added; } }
		public bool IsDetached { get { return Detached; } }
		public bool IsRemoving { get { return Removing; } }
		public bool IsResumed { get { return State >= Resumed; } }
		public bool IsHidden { get { return Hidden; } }
		public bool IsVisible { get { return IsAdded && !Hidden && View != null && View.Visibility == ViewStates.Visible; } }
		/// <summary>
		/// Always false, unlike Android, where a fragment inflated from a &lt;fragment&gt; tag in a
		/// layout reports true.
		/// </summary>
		public bool IsInLayout { get { return false; } }

		public void SetHasOptionsMenu(bool hasMenu) { HasOptionsMenu = hasMenu; }
		public void SetMenuVisibility(bool visible) { MenuVisibility = visible; }
		public string GetString(int resId) { return Resources.GetString(resId); }
		public void StartActivity(Intent intent) { Host.StartActivity(intent); }
		/// <summary>
		/// The support library tags the request code with the fragment's index, so only this
		/// fragment gets the result. Here the code goes to the activity unchanged, and
		/// FragmentActivity.OnActivityResult hands every result to all fragments.
		/// </summary>
		public void StartActivityForResult(Intent intent, int requestCode) { Host.StartActivityForResult(intent, requestCode); }
		public virtual LayoutInflater GetLayoutInflater(Bundle savedInstanceState) { return Host.LayoutInflater; }

		public virtual void OnAttach(Android.App.Activity activity) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnViewStateRestored(Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }
		public virtual void OnLowMemory() { }
		public virtual void OnSaveInstanceState(Bundle outState) { }
		public virtual void OnConfigurationChanged(Configuration newConfig) { }
		public virtual void OnHiddenChanged(bool hidden) { }
		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }

		public override string ToString() { return GetType().Name + (Tag != null ? "{" + Tag + "}" : ""); }
	}

	public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
	{
		public const int StyleNormal = 0, StyleNoTitle = 1, StyleNoFrame = 2, StyleNoInput = 3;

		bool dismissed, shownByMe, viewDestroyed;

		public DialogFragment() { }
		protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Dialog Dialog { get; private set; }
		public bool ShowsDialog { get; set; } = true;
		public bool Cancelable { get; set; } = true;
		public int Style { get; private set; }
		public int Theme { get; private set; }

		public void SetStyle(int style, int theme) { Style = style; Theme = theme; }
		public virtual void Show(FragmentManager manager, string tag) { dismissed = false; shownByMe = true; manager.BeginTransaction().Add(this, tag).Commit(); }
		public virtual int Show(FragmentTransaction transaction, string tag) { dismissed = false; shownByMe = true; return transaction.Add(this, tag).Commit(); }
		// Added by a transaction of the app's own, it counts as shown once it is attached.
		public override void OnAttach(Android.App.Activity activity) { base.OnAttach(activity); if (!shownByMe) dismissed = false; }
		public virtual void Dismiss() { DismissInternal(); }
		public virtual void DismissAllowingStateLoss() { DismissInternal(); }

		void DismissInternal()
		{
			if (dismissed) return;
			dismissed = true;
			if (Dialog != null) { Dialog.Dismiss(); Dialog = null; }
			viewDestroyed = true;
			if (Manager != null) Manager.BeginTransaction().Remove(this).Commit();
		}

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) { return new Dialog(Activity, Theme); }
		public virtual void OnCancel(IDialogInterface dialog) { }
		public virtual void OnDismiss(IDialogInterface dialog) { if (!viewDestroyed) DismissInternal(); }

		public override LayoutInflater GetLayoutInflater(Bundle savedInstanceState)
		{
			if (!ShowsDialog) return base.GetLayoutInflater(savedInstanceState);
			Dialog = OnCreateDialog(savedInstanceState);
			// Android's DialogFragment makes the window unfocusable for StyleNoInput and drops its
			// title. Here StyleNoInput does neither.
			if (Style == StyleNoFrame || Style == StyleNoTitle) Dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
			return LayoutInflater.From(Dialog.Context);
		}
		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			if (Dialog == null) return;
			if (View != null) Dialog.SetContentView(View);
			Dialog.SetCancelable(Cancelable);
			Dialog.SetOnCancelListener(this);
			Dialog.SetOnDismissListener(this);
		}
		public override void OnStart() { base.OnStart(); if (Dialog != null) { viewDestroyed = false; Dialog.Show(); } }
		public override void OnStop() { base.OnStop(); if (Dialog != null) Dialog.Hide(); }
		public override void OnDestroyView()
		{
			base.OnDestroyView();
			if (Dialog != null) { viewDestroyed = true; Dialog.Dismiss(); Dialog = null; }
		}
		internal bool AddsToContainer { get { return !ShowsDialog; } }
	}

	public class FragmentActivity : Android.App.Activity
	{
		FragmentManager manager;

		public FragmentActivity() { }
		protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public FragmentManager SupportFragmentManager { get { return manager ?? (manager = new FragmentManager(this, null)); } }
		public virtual void OnAttachFragment(Fragment fragment) { }

		// A back press pops the fragment back stack first, as the support library does.
		public override void OnBackPressed() { if (!SupportFragmentManager.PopBackStackImmediate()) Finish(); }
		public override void OnLowMemory() { base.OnLowMemory(); SupportFragmentManager.ForEach(f => f.OnLowMemory()); }
		public override void OnConfigurationChanged(Configuration newConfig) { base.OnConfigurationChanged(newConfig); SupportFragmentManager.ForEach(f => f.OnConfigurationChanged(newConfig)); }
		/// <summary>
		/// Each fragment saves into a fresh Bundle that is then dropped, and the manager passes
		/// null saved state to every lifecycle call. So nothing a fragment saves ever comes back to
		/// it.
		/// </summary>
		protected internal override void OnSaveInstanceState(Bundle outState) { base.OnSaveInstanceState(outState); SupportFragmentManager.ForEach(f => f.OnSaveInstanceState(new Bundle())); }
		protected internal override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data) { base.OnActivityResult(requestCode, resultCode, data); SupportFragmentManager.ForEach(f => f.OnActivityResult(requestCode, (int)resultCode, data)); }

		internal override void DispatchState(ActivityState state)
		{
			switch (state)
			{
				case ActivityState.Created: SupportFragmentManager.DispatchState(Fragment.Created); break;
				case ActivityState.Started: SupportFragmentManager.DispatchState(Fragment.Started); break;
				case ActivityState.Resumed: SupportFragmentManager.DispatchState(Fragment.Resumed); break;
				case ActivityState.Paused: SupportFragmentManager.DispatchState(Fragment.Started); break;
				case ActivityState.Stopped: SupportFragmentManager.DispatchState(Fragment.ActivityCreated); break;
				case ActivityState.Destroyed: SupportFragmentManager.DispatchState(Fragment.Initializing); break;
			}
		}
	}
}
