// Stand-in of the device (support library v4): FragmentManager and FragmentTransaction; commits and pops run later on the UI thread, fragments follow the host's state, and the back stack undoes transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	public interface IBackStackEntry { int Id { get; } string Name { get; } }

	public class FragmentManager : Java.Lang.Object
	{
		public const int PopBackStackInclusive = 1;

		readonly FragmentActivity host;
		readonly Fragment parent;
		readonly List<Fragment> added = new List<Fragment>();
		readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
		readonly List<Action> pending = new List<Action>();
		bool scheduled, executing;
		int state;
		int nextIndex;

		internal FragmentManager(FragmentActivity host, Fragment parent) { this.host = host; this.parent = parent; if (parent != null) state = parent.State; }

		public event EventHandler BackStackChanged;

		public IList<Fragment> Fragments { get { return added.Count == 0 ? null : added.ToList(); } }
		public int BackStackEntryCount { get { return backStack.Count; } }
		public IBackStackEntry GetBackStackEntryAt(int index) { return backStack[index]; }
		public bool IsDestroyed { get { return state == Fragment.Initializing && host != null && host.IsDestroyed; } }
		public Fragment FindFragmentById(int id) { return added.LastOrDefault(f => f.Id == id); }
		public Fragment FindFragmentByTag(string tag) { return added.LastOrDefault(f => f.Tag == tag); }
		public FragmentTransaction BeginTransaction() { return new FragmentTransaction(this); }
		internal void ForEach(Action<Fragment> action) { foreach (var f in added.ToList()) { action(f); if (f.Child != null) f.Child.ForEach(action); } }

		internal int Enqueue(FragmentTransaction t)
		{
			var index = t.AddToStack ? nextIndex++ : -1;
			Schedule(() => Execute(t));
			return index;
		}
		void Schedule(Action a)
		{
			pending.Add(a);
			if (scheduled) return;
			scheduled = true;
			Looper.MainLooper.Post(() => ExecutePendingTransactions());
		}

		public bool ExecutePendingTransactions()
		{
			if (executing) return false;
			bool any = false;
			executing = true;
			try
			{
				while (pending.Count > 0) { var a = pending[0]; pending.RemoveAt(0); a(); any = true; }
			}
			finally { executing = false; scheduled = false; }
			return any;
		}

		public void PopBackStack() { Schedule(() => PopOne(null, 0)); }
		public void PopBackStack(string name, int flags) { Schedule(() => PopOne(name, flags)); }
		public void PopBackStack(int id, int flags) { Schedule(() => PopTo(id, flags)); }
		// A pop asked for while a transaction runs (a fragment that closes itself as it starts) follows that transaction.
		public bool PopBackStackImmediate() { if (executing) { PopBackStack(); return true; } ExecutePendingTransactions(); return PopOne(null, 0); }
		public bool PopBackStackImmediate(string name, int flags) { ExecutePendingTransactions(); return PopOne(name, flags); }

		bool PopOne(string name, int flags)
		{
			if (backStack.Count == 0) return false;
			if (name == null && (flags & PopBackStackInclusive) == 0) return PopCount(1);
			var i = backStack.FindLastIndex(t => t.Name == name);
			if (i < 0) return false;
			return PopCount(backStack.Count - i - ((flags & PopBackStackInclusive) != 0 ? 0 : 1));
		}
		bool PopTo(int id, int flags)
		{
			var i = backStack.FindLastIndex(t => t.Id == id);
			if (i < 0) return false;
			return PopCount(backStack.Count - i - ((flags & PopBackStackInclusive) != 0 ? 0 : 1));
		}
		bool PopCount(int n)
		{
			if (n <= 0) return false;
			for (int k = 0; k < n && backStack.Count > 0; k++)
			{
				var t = backStack[backStack.Count - 1];
				backStack.RemoveAt(backStack.Count - 1);
				Undo(t);
			}
			RaiseBackStackChanged();
			return true;
		}
		void RaiseBackStackChanged() { var h = BackStackChanged; if (h != null) h(this, EventArgs.Empty); }

		void Execute(FragmentTransaction t)
		{
			foreach (var op in t.Ops)
			{
				switch (op.Kind)
				{
					case FragmentTransaction.OpKind.Add: AddFragment(op.Fragment, op.ContainerId, op.Tag); break;
					case FragmentTransaction.OpKind.Replace:
						foreach (var old in added.Where(f => f.Id == op.ContainerId && op.ContainerId != 0).ToList()) { op.Removed.Add(old); RemoveFragment(old, t.AddToStack); }
						AddFragment(op.Fragment, op.ContainerId, op.Tag);
						break;
					case FragmentTransaction.OpKind.Remove: RemoveFragment(op.Fragment, t.AddToStack); break;
					case FragmentTransaction.OpKind.Hide: SetHidden(op.Fragment, true); break;
					case FragmentTransaction.OpKind.Show: SetHidden(op.Fragment, false); break;
					case FragmentTransaction.OpKind.Detach: op.Fragment.Detached = true; MoveToState(op.Fragment, Math.Min(state, Fragment.Created)); added.Remove(op.Fragment); break;
					case FragmentTransaction.OpKind.Attach: op.Fragment.Detached = false; if (!added.Contains(op.Fragment)) added.Add(op.Fragment); MoveToState(op.Fragment, state); break;
				}
			}
			if (t.AddToStack) { t.Id = backStack.Count == 0 ? 0 : backStack[backStack.Count - 1].Id + 1; backStack.Add(t); RaiseBackStackChanged(); }
		}

		void Undo(FragmentTransaction t)
		{
			// Detach and Attach operations are left as they are when a transaction is popped,
			// unlike Android, which reverses them as well.
			foreach (var op in Enumerable.Reverse(t.Ops))
			{
				switch (op.Kind)
				{
					case FragmentTransaction.OpKind.Add: RemoveFragment(op.Fragment, false); break;
					case FragmentTransaction.OpKind.Replace:
						RemoveFragment(op.Fragment, false);
						foreach (var old in op.Removed) AddFragment(old, old.Id, old.Tag);
						break;
					case FragmentTransaction.OpKind.Remove: AddFragment(op.Fragment, op.Fragment.Id, op.Fragment.Tag); break;
					case FragmentTransaction.OpKind.Hide: SetHidden(op.Fragment, false); break;
					case FragmentTransaction.OpKind.Show: SetHidden(op.Fragment, true); break;
				}
			}
		}

		void AddFragment(Fragment f, int containerId, string tag)
		{
			if (added.Contains(f)) throw new InvalidOperationException("Fragment already added: " + f);
			f.Manager = this; f.Host = host; f.ParentOf = parent; f.Id = containerId; f.Tag = tag; f.Added = true; f.Removing = false;
			added.Add(f);
			if (host != null && f.State == Fragment.Initializing) host.OnAttachFragment(f);
			MoveToState(f, state);
		}

		void RemoveFragment(Fragment f, bool keepForBackStack)
		{
			if (!added.Remove(f)) return;
			f.Removing = true; f.Added = false;
			MoveToState(f, keepForBackStack ? Math.Min(f.State, Fragment.Created) : Fragment.Initializing);
			f.Removing = false;
		}

		void SetHidden(Fragment f, bool hidden)
		{
			if (f.Hidden == hidden) return;
			f.Hidden = hidden;
			if (f.View != null) f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
			f.OnHiddenChanged(hidden);
		}

		internal void DispatchState(int newState)
		{
			state = newState;
			foreach (var f in added.ToList()) MoveToState(f, newState);
		}

		ViewGroup FindContainer(int id)
		{
			var v = parent != null ? (parent.View != null ? parent.View.FindViewById(id) : null) : host.FindViewById(id);
			var g = v as ViewGroup;
			if (g == null) throw new ArgumentException("No view found for id 0x" + id.ToString("X8") + " (" + Android.StandIn.ResourceTable.IdName(id) + ") for fragment " + parent);
			return g;
		}

		void MoveToState(Fragment f, int target)
		{
			if (f.Detached && target > Fragment.Created) target = Fragment.Created;
			while (f.State < target)
			{
				switch (f.State)
				{
					case Fragment.Initializing:
						f.Host = host;
						f.OnAttach(host);
						f.OnCreate(null);
						f.State = Fragment.Created;
						if (f.Child != null) f.Child.DispatchState(Fragment.Created);
						break;
					case Fragment.Created:
						var inflater = f.GetLayoutInflater(null);
						ViewGroup container = null;
						var dialog = f as DialogFragment;
						if (f.Id != 0 && (dialog == null || dialog.AddsToContainer)) container = FindContainer(f.Id);
						f.View = f.OnCreateView(inflater, container, null);
						if (f.View != null)
						{
							if (container != null) { if (f.View.Parent != null) ((ViewGroup)f.View.Parent).RemoveView(f.View); container.AddView(f.View); }
							if (f.Hidden) f.View.Visibility = ViewStates.Gone;
							f.OnViewCreated(f.View, null);
						}
						f.OnActivityCreated(null);
						f.OnViewStateRestored(null);
						f.State = Fragment.ActivityCreated;
						if (f.Child != null) f.Child.DispatchState(Fragment.ActivityCreated);
						break;
					case Fragment.ActivityCreated:
						f.OnStart();
						f.State = Fragment.Started;
						if (f.Child != null) f.Child.DispatchState(Fragment.Started);
						break;
					case Fragment.Started:
						f.OnResume();
						f.State = Fragment.Resumed;
						if (f.Child != null) f.Child.DispatchState(Fragment.Resumed);
						break;
				}
			}
			while (f.State > target)
			{
				switch (f.State)
				{
					case Fragment.Resumed:
						if (f.Child != null) f.Child.DispatchState(Fragment.Started);
						f.OnPause();
						f.State = Fragment.Started;
						break;
					case Fragment.Started:
						if (f.Child != null) f.Child.DispatchState(Fragment.ActivityCreated);
						f.OnStop();
						f.State = Fragment.ActivityCreated;
						break;
					case Fragment.ActivityCreated:
						if (f.Child != null) f.Child.DispatchState(Fragment.Created);
						f.OnDestroyView();
						if (f.View != null && f.View.Parent is ViewGroup) ((ViewGroup)f.View.Parent).RemoveView(f.View);
						f.View = null;
						f.State = Fragment.Created;
						break;
					case Fragment.Created:
						if (f.Child != null) f.Child.DispatchState(Fragment.Initializing);
						f.OnDestroy();
						f.OnDetach();
						f.Child = null;
						f.State = Fragment.Initializing;
						break;
				}
			}
		}
	}

	public class FragmentTransaction : Java.Lang.Object, IBackStackEntry
	{
		public const int TransitNone = 0, TransitFragmentOpen = 4097, TransitFragmentClose = 8194, TransitFragmentFade = 4099;
		internal enum OpKind { Add, Replace, Remove, Hide, Show, Detach, Attach }
		internal class Op { public OpKind Kind; public Fragment Fragment; public int ContainerId; public string Tag; public List<Fragment> Removed = new List<Fragment>(); }

		readonly FragmentManager manager;
		internal readonly List<Op> Ops = new List<Op>();
		internal bool AddToStack;
		bool committed, allowAddToBackStack = true;

		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }
		public int Id { get; internal set; }
		public string Name { get; private set; }
		public bool IsEmpty { get { return Ops.Count == 0; } }

		FragmentTransaction Do(OpKind kind, int containerId, Fragment f, string tag)
		{
			if (f == null) throw new ArgumentNullException("fragment");
			if (kind == OpKind.Add || kind == OpKind.Replace) f.Manager = manager;
			Ops.Add(new Op { Kind = kind, Fragment = f, ContainerId = containerId, Tag = tag });
			return this;
		}
		public FragmentTransaction Add(Fragment fragment, string tag) { return Do(OpKind.Add, 0, fragment, tag); }
		public FragmentTransaction Add(int containerViewId, Fragment fragment) { return Do(OpKind.Add, containerViewId, fragment, null); }
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { return Do(OpKind.Add, containerViewId, fragment, tag); }
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) { return Do(OpKind.Replace, containerViewId, fragment, null); }
		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) { return Do(OpKind.Replace, containerViewId, fragment, tag); }
		public FragmentTransaction Remove(Fragment fragment) { return Do(OpKind.Remove, 0, fragment, null); }
		public FragmentTransaction Hide(Fragment fragment) { return Do(OpKind.Hide, 0, fragment, null); }
		public FragmentTransaction Show(Fragment fragment) { return Do(OpKind.Show, 0, fragment, null); }
		public FragmentTransaction Detach(Fragment fragment) { return Do(OpKind.Detach, 0, fragment, null); }
		public FragmentTransaction Attach(Fragment fragment) { return Do(OpKind.Attach, 0, fragment, null); }
		/// <summary>
		/// Animations and transitions are ignored in this stub, so fragments appear and go at once.
		/// </summary>
		public FragmentTransaction SetCustomAnimations(int enter, int exit) { return this; }
		public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) { return this; }
		public FragmentTransaction SetTransition(int transit) { return this; }
		public FragmentTransaction SetBreadCrumbTitle(string text) { return this; }
		public FragmentTransaction AddToBackStack(string name)
		{
			if (!allowAddToBackStack) throw new InvalidOperationException("This FragmentTransaction is not allowed to be added to the back stack.");
			AddToStack = true; Name = name; return this;
		}
		public FragmentTransaction DisallowAddToBackStack()
		{
			if (AddToStack) throw new InvalidOperationException("This transaction is already being added to the back stack");
			allowAddToBackStack = false; return this;
		}
		/// <summary>
		/// Commit and CommitAllowingStateLoss behave alike here, and neither checks whether the
		/// activity has saved its state. Android's Commit throws IllegalStateException in that
		/// case. A second commit throws InvalidOperationException rather than Android's
		/// IllegalStateException.
		/// </summary>
		public int Commit() { return CommitInternal(); }
		public int CommitAllowingStateLoss() { return CommitInternal(); }
		int CommitInternal()
		{
			if (committed) throw new InvalidOperationException("commit already called");
			committed = true;
			return manager.Enqueue(this);
		}
	}
}
