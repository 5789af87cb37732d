// Stand-in of the device (Mono.Android): Dialog and AlertDialog; a shown dialog is listed in Android.StandIn.Device.Dialogs, where the host reads and answers it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		bool cancelable = true, created;
		IDialogInterfaceOnKeyListener keyListener;
		IDialogInterfaceOnCancelListener cancelListener;
		IDialogInterfaceOnDismissListener dismissListener;

		public Dialog(Context context) : this(context, 0) { }
		public Dialog(Context context, int theme) { Context = context; Window = new Window(context); Theme = theme; }
		protected Dialog(Context context, bool cancelable, EventHandler cancelHandler) : this(context) { this.cancelable = cancelable; if (cancelHandler != null) CancelEvent += cancelHandler; }

		public Context Context { get; private set; }
		public Window Window { get; private set; }
		public int Theme { get; private set; }
		public bool IsShowing { get; private set; }
		public string Title { get; private set; }
		public bool Cancelable { get { return cancelable; } }
		public bool CanceledOnTouchOutside { get; private set; } = true;
		public Activity OwnerActivity { get { return Context as Activity; } }
		public LayoutInflater LayoutInflater { get { return LayoutInflater.From(Context); } }

		public void SetTitle(string title) { Title = title; }
		public void SetTitle(int resId) { Title = Context.Resources.GetString(resId); }
		public void SetContentView(View view) { Window.SetContentView(view); }
		public void SetContentView(View view, ViewGroup.LayoutParams lp) { Window.SetContentView(view, lp); }
		public void SetContentView(int layoutResID) { Window.SetContentView(LayoutInflater.Inflate(layoutResID, Window.DecorView, false)); }
		public View FindViewById(int id) { return Window.FindViewById(id); }
		public T FindViewById<T>(int id) where T : View { return Window.FindViewById<T>(id); }
		/// <summary>
		/// featureId is ignored and true is always returned; Android's Dialog passes the request to
		/// its window, which reports whether the feature is supported and throws once content has
		/// been set.
		/// </summary>
		public bool RequestWindowFeature(int featureId) { return true; }
		public void SetCancelable(bool flag) { cancelable = flag; }
		public void SetCanceledOnTouchOutside(bool cancel) { CanceledOnTouchOutside = cancel; }
		public void SetOnKeyListener(IDialogInterfaceOnKeyListener l) { keyListener = l; }
		public void SetOnCancelListener(IDialogInterfaceOnCancelListener l) { cancelListener = l; }
		public void SetOnDismissListener(IDialogInterfaceOnDismissListener l) { dismissListener = l; }

		public event EventHandler CancelEvent;
		public event EventHandler DismissEvent;
		public event EventHandler ShowEvent;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnStop() { }

		public virtual void Show()
		{
			if (IsShowing) return;
			if (!created) { created = true; OnCreate(null); }
			OnStart();
			IsShowing = true;
			Window.Attach();
			Device.AddDialog(this);
			if (ShowEvent != null) ShowEvent(this, EventArgs.Empty);
		}
		// A hidden dialog is off the screen; Show brings it back, Dismiss then does nothing (as on the device).
		public void Hide() { if (!IsShowing) return; IsShowing = false; Device.RemoveDialog(this); Window.Detach(); }
		public virtual void Dismiss()
		{
			if (!IsShowing) return;
			IsShowing = false;
			Device.RemoveDialog(this);
			Window.Detach();
			OnStop();
			// Here the listener and the event both fire; in Mono.Android, DismissEvent and
			// SetOnDismissListener share the dialog's one dismiss listener, so setting one
			// replaces the other, and likewise for CancelEvent and SetOnCancelListener.
			if (dismissListener != null) dismissListener.OnDismiss(this);
			if (DismissEvent != null) DismissEvent(this, EventArgs.Empty);
		}
		public void Cancel()
		{
			if (cancelListener != null) cancelListener.OnCancel(this);
			if (CancelEvent != null) CancelEvent(this, EventArgs.Empty);
			Dismiss();
		}
		public virtual void OnBackPressed() { if (cancelable) Cancel(); }

		// The host's back key while the dialog shows: the key listener first, else OnBackPressed.
		public void BackKey()
		{
			if (keyListener != null && keyListener.OnKey(this, Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back))) return;
			OnBackPressed();
		}

		public override string ToString() { return GetType().Name + (Title != null ? " \"" + Title + "\"" : ""); }
	}

	public class AlertDialog : Dialog
	{
		readonly Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
		EventHandler<DialogClickEventArgs> itemHandler;

		protected internal AlertDialog(Context context) : base(context) { }
		protected AlertDialog(Context context, int theme) : base(context, theme) { }

		public string Message { get; private set; }
		public string[] Items { get; private set; }
		public View View { get; private set; }
		// The buttons by DialogButtonType value (-1 positive, -2 negative, -3 neutral) and their texts.
		public IDictionary<int, string> Buttons { get { var d = new SortedDictionary<int, string>(); foreach (var b in buttons) d[b.Key] = b.Value.Key; return d; } }

		public void SetMessage(string message) { Message = message; }
		public void SetView(View view) { View = view; SetContentView(view); }
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) { SetButton((int)DialogButtonType.Positive, text, handler); }
		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) { SetButton((int)DialogButtonType.Negative, text, handler); }
		public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) { SetButton((int)DialogButtonType.Neutral, text, handler); }
		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) { buttons[whichButton] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler); }
		internal void SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { Items = items; itemHandler = handler; }

		// The host's tap on a button (which: -1, -2, -3); the dialog then closes.
		public void PerformButtonClick(int which)
		{
			KeyValuePair<string, EventHandler<DialogClickEventArgs>> b;
			if (!buttons.TryGetValue(which, out b)) throw new ArgumentException("The dialog has no button " + which);
			if (b.Value != null) b.Value(this, new DialogClickEventArgs(which));
			Dismiss();
		}
		// The host's tap on a list item; the dialog then closes.
		public void PerformItemClick(int index)
		{
			if (Items == null || index < 0 || index >= Items.Length) throw new ArgumentOutOfRangeException("index");
			if (itemHandler != null) itemHandler(this, new DialogClickEventArgs(index));
			Dismiss();
		}

		public override string ToString() { return base.ToString() + (Message != null ? ": " + Message : ""); }

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			string title, message;
			string[] items;
			View view;
			bool cancelable = true;
			EventHandler<DialogClickEventArgs> itemHandler;
			readonly Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

			public Builder(Context context) { this.context = context; }
			/// <summary>
			/// The theme is ignored, so the built dialog always gets theme 0; Android builds it
			/// with the given theme.
			/// </summary>
			public Builder(Context context, int theme) : this(context) { }
			public Context Context { get { return context; } }
			public Builder SetTitle(string text) { title = text; return this; }
			public Builder SetTitle(int resId) { title = context.Resources.GetString(resId); return this; }
			public Builder SetMessage(string text) { message = text; return this; }
			public Builder SetMessage(int resId) { message = context.Resources.GetString(resId); return this; }
			/// <summary>
			/// The icon is dropped; Android shows it in the dialog's title.
			/// </summary>
			public Builder SetIcon(int resId) { return this; }
			public Builder SetView(View v) { view = v; return this; }
			public Builder SetCancelable(bool flag) { cancelable = flag; return this; }
			public Builder SetItems(string[] list, EventHandler<DialogClickEventArgs> handler) { items = list; itemHandler = handler; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[(int)DialogButtonType.Positive] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[(int)DialogButtonType.Negative] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler); return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[(int)DialogButtonType.Neutral] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler); return this; }
			public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener l) { cancelListener = l; return this; }
			IDialogInterfaceOnCancelListener cancelListener;

			public AlertDialog Create()
			{
				var d = new AlertDialog(context);
				d.SetTitle(title);
				d.SetMessage(message);
				d.SetCancelable(cancelable);
				if (view != null) d.SetView(view);
				if (items != null) d.SetItems(items, itemHandler);
				foreach (var b in buttons) d.SetButton(b.Key, b.Value.Key, b.Value.Value);
				if (cancelListener != null) d.SetOnCancelListener(cancelListener);
				return d;
			}
			public AlertDialog Show() { var d = Create(); d.Show(); return d; }
		}
	}
}
