// Stand-in of the device's part of the start (no Android counterpart): a console program that launches the app as
// Android does and no more. It finds the [Activity(MainLauncher = true)] activity, starts it and each activity an intent
// asks for with their lifecycle (Android.StandIn.Device), runs the UI thread (Looper.MainLooper), and delivers back presses.
// After each change it prints the screen: the top activity and its fragments as a tree of views (type#id "text", state,
// list items, a web view's page: its URL, or the start of its HTML's body and its links; a map's markers) and any open
// dialog with its buttons; then what the app hands to the device: another app's activity that waits for its result, a
// scan in progress, the notifications and the alarms. Each activity of another app that the app starts (share chooser,
// e-mail, browser, phone call, a file to open) is printed once as "started" with its action, data, type and extras.
// It reads commands from standard input:
//   tap <view>          taps a view (in the top dialog first, else in the activity)
//   tap <view> <n>      taps the n-th item of a list (picks it in a spinner, turns a pager to page n, taps a map's marker
//                       n, gives a rating bar n stars); "tap items <n>" picks a dialog's list item
//   tap <view> <url>    taps a link to the URL in a web view's page (the web view's own client may take it over)
//   tap <view> <lat>,<lng>   taps a map there
//   type <view> <text>  types text into a view
//   call <view> <interface>.<method> [<argument> ...]   calls a method of a web view's JavaScript interface as a script
//                       of its page does (on a thread of its own)
// <view> is an id (a view without an id goes by its type), <id>:<n> for the n-th shown view of that id or type
// (from 0), or "<text>" for the shown view whose text (or, while empty, hint) that is.
//   tap notification <n>   taps the n-th notification
//   alarm <n>           lets the n-th alarm's time come
//   push <key>=<value> ...   hands the app a push message with these extras (a value may be quoted), as GCM does
//   scan <code>         hands the code to the barcode scanner that waits for one
//   pick <file>         picks the image file for the app that waits for a picture (from the gallery or the camera)
//   back              presses the back key (it cancels a scan in progress, or another app's activity that waits for its
//                     result)
//   quit              ends the program
// Usage: AndroidHost [<app assembly name>]   (default Nortaren)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using PushSharp.Client;
using ZXing.Mobile;
using ViewPager = Android.Support.V4.View.ViewPager;

namespace AndroidHost
{
	public static class Program
	{
		// The screen goes to standard output; what the app itself writes to the console (the device's log) goes to standard error.
		static readonly TextWriter screen = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
		static readonly object output = new object();
		static int screens, toasts, started;

		public static int Main(string[] args)
		{
			Console.SetOut(Console.Error);
			var app = Assembly.Load(args.Length > 0 ? args[0] : "Nortaren");
			Device.AllActivitiesFinished += (s, e) => { Print("(no activity: the app has closed)"); Environment.Exit(0); };
			Device.LaunchMain(app);
			new Thread(Watch) { IsBackground = true, Name = "screen" }.Start();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var words = Words(line.Trim());
				if (words.Length == 0) continue;
				if (words[0] == "quit") break;
				try { Run(words); Print("ok " + line.Trim()); }
				catch (Exception e) { Print("? " + line.Trim() + ": " + (e is AggregateException ? e.InnerException : e).Message); }
			}
			return 0;
		}

		static void Print(string text) { lock (output) screen.WriteLine(text); }

		// The command, the view (a quoted text may hold spaces) and the rest of the line.
		static string[] Words(string line)
		{
			var words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries).ToList();
			if (words.Count < 2) return words.ToArray();
			var rest = words[1];
			var end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) + 1 : rest.IndexOf(' ');
			if (end <= 0) end = rest.Length;
			words[1] = rest.Substring(0, end);
			if (rest.Substring(end).Trim().Length > 0) words.Add(rest.Substring(end).Trim());
			return words.ToArray();
		}

		static void Run(string[] w)
		{
			var rest = string.Join(" ", w.Skip(1));
			if (w[0] == "back" && w.Length == 1) { if (MobileBarcodeScanner.IsScanning) new MobileBarcodeScanner().Cancel(); else Device.Back(); return; }
			if (w[0] == "alarm" && w.Length == 2) { var alarms = Device.Alarms.ToList(); Device.UiThread.Invoke(() => Device.Ring(alarms[Index(w[1], alarms.Count, "the device", "alarms")])); return; }
			if (w[0] == "push" && w.Length > 1) { Push(rest); return; }
			if (w[0] == "scan" && w.Length > 1) { if (!MobileBarcodeScanner.Deliver(Unquote(rest))) throw new ArgumentException("no scan waits for a code"); return; }
			if (w[0] == "pick" && w.Length > 1) { Pick(Unquote(rest)); return; }
			if (w[0] == "call" && w.Length == 3) { Call(w[1], w[2].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)); return; }
			if ((w[0] != "tap" && w[0] != "type") || w.Length < 2 || (w[0] == "type" && w.Length < 3))
				throw new ArgumentException("commands: tap <view> [<n> | <url> | <lat>,<lng>], tap notification <n>, type <view> <text>, call <view> <interface>.<method> [<argument> ...], alarm <n>, push <key>=<value> ..., scan <code>, pick <file>, back, quit");
			Device.UiThread.Invoke(() =>
			{
				if (w[0] == "tap" && w[1] == "notification" && w.Length == 3 && FindIn(w[1]) == null) { var posted = Device.Notifications.ToList(); Device.TapNotification(posted[Index(w[2], posted.Count, "the device", "notifications")]); return; }
				var dialog = Device.Dialogs.LastOrDefault() as AlertDialog;
				if (w[0] == "tap" && dialog != null && w[1].StartsWith("button") && FindIn(w[1]) == null) { dialog.PerformButtonClick(-int.Parse(w[1].Substring(6))); return; }
				if (w[0] == "tap" && dialog != null && w[1] == "items" && dialog.Items != null) { dialog.PerformItemClick(int.Parse(w[2])); return; }
				var view = FindIn(w[1]);
				if (view == null) throw new ArgumentException("no view " + w[1] + " on the screen");
				if (w[0] == "type")
				{
					var text = view as TextView;
					if (text == null) throw new ArgumentException(w[1] + " takes no text");
					text.RequestFocus();
					text.Text = w[2];
				}
				else if (w.Length == 3) TapItem(view, w[2]);
				else Tap(view);
			});
		}

		static string Unquote(string s) { return s.Length > 1 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s; }

		static int Index(string n, int count, object owner, string what)
		{
			int i;
			if (!int.TryParse(n, out i) || i < 0 || i >= count) throw new ArgumentException(owner + " has " + count + " " + what);
			return i;
		}

		// A GCM message as the push client hands it on: a broadcast to the app's receiver, its extras as strings.
		static void Push(string extras)
		{
			var message = new Intent(PushClient.IntentFromGcmMessage).AddCategory(Device.PackageName);
			foreach (Match m in Regex.Matches(extras, "(\\S+?)=(\"[^\"]*\"|\\S*)")) message.PutExtra(m.Groups[1].Value, Unquote(m.Groups[2].Value));
			Device.Application.SendBroadcast(message);
		}

		// The picture app's answer: a camera writes the picture where the app asked (extra "output"), a gallery hands its URI.
		static void Pick(string file)
		{
			var request = Device.AwaitingResult;
			if (request == null) throw new ArgumentException("no app waits for a picture");
			if (!File.Exists(file)) throw new ArgumentException("no file " + file);
			var output = request.GetStringExtra("output");
			if (output != null) File.Copy(file, Android.Net.Uri.Parse(output).Path, true);
			Device.AnswerResult(Result.Ok, output != null ? null : new Intent { Data = Android.Net.Uri.Parse("file://" + Path.GetFullPath(file)) });
		}

		// A script of the page calls the interface's method by its exported name; the device runs it on a thread of its own.
		static void Call(string spec, string[] call)
		{
			WebView web = null;
			Device.UiThread.Invoke(() => web = FindIn(spec) as WebView);
			if (web == null) throw new ArgumentException("no web view " + spec + " on the screen");
			var name = call[0].Split('.');
			Java.Lang.Object target;
			if (name.Length != 2 || !web.JavascriptInterfaces.TryGetValue(name[0], out target)) throw new ArgumentException(spec + " has no JavaScript interface " + call[0]);
			var method = target.GetType().GetMethods().FirstOrDefault(m => m.IsDefined(typeof(JavascriptInterfaceAttribute), false) && m.GetParameters().Length == call.Length - 1
				&& m.GetCustomAttributes(typeof(ExportAttribute), false).Cast<ExportAttribute>().Any(e => (e.Name ?? m.Name) == name[1]));
			if (method == null) throw new ArgumentException(name[0] + " has no method " + name[1] + " of " + (call.Length - 1) + " arguments");
			var args = method.GetParameters().Select((p, i) => Convert.ChangeType(call[i + 1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
			Task.Run(() => method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null)).Wait();
		}

		// The top dialog's window, else the top activity's: the n-th shown view (the first where no n is given) of that id
		// (or of that type, where it has no id), or the first that shows that text.
		static View FindIn(string spec)
		{
			var dialog = Device.Dialogs.LastOrDefault();
			var activity = Device.TopActivity;
			var root = dialog != null ? dialog.Window.DecorView : activity != null ? activity.Window.DecorView : null;
			var shown = new List<View>();
			if (root != null) Shown(root, shown);
			if (spec.Length > 1 && spec.StartsWith("\"") && spec.EndsWith("\""))
				return shown.FirstOrDefault(v => v is TextView && ShownText((TextView)v) == spec.Substring(1, spec.Length - 2).Trim());
			int n = 0, colon = spec.LastIndexOf(':');
			var id = colon > 0 && int.TryParse(spec.Substring(colon + 1), out n) ? spec.Substring(0, colon) : spec;
			return shown.Where(v => ResourceTable.IdName(v.Id) == id || (ResourceTable.IdName(v.Id) == null && v.GetType().Name == id)).Skip(n).FirstOrDefault();
		}

		static void Shown(View v, List<View> shown)
		{
			if (v.Visibility != ViewStates.Visible || ClosedDrawer(v)) return;
			shown.Add(v);
			var g = v as ViewGroup;
			for (int i = 0; g != null && i < g.ChildCount; i++) Shown(g.GetChildAt(i), shown);
		}

		static string ShownText(TextView v) { return (v is EditText && v.Text.Length == 0 && v.Hint != null ? v.Hint : v.Text).Trim(); }

		static bool ClosedDrawer(View v)
		{
			var drawer = v.LayoutParameters as DrawerLayout.LayoutParams;
			return v.Parent is DrawerLayout && drawer != null && drawer.Gravity != 0 && !((DrawerLayout)v.Parent).IsDrawerOpen(v);
		}

		// A touch goes to the view, else to the nearest parent that takes clicks; a row of a list is an item click.
		static void Tap(View view)
		{
			for (var v = view; v != null; v = v.Parent as View)
			{
				if (v.PerformClick()) return;
				var list = v.Parent as AdapterView;
				if (list != null) { var p = list.GetPositionForView(v); list.PerformItemClick(v, p, list.GetItemIdAtPosition(p)); return; }
			}
			throw new ArgumentException(view + " takes no tap");
		}

		// The n-th item of a list or pager, a link of a web view, a marker of a map or a point on it.
		static void TapItem(View view, string at)
		{
			var list = view as AdapterView;
			var pager = view as ViewPager;
			var map = view as MapView;
			var point = at.Split(',');
			if (view is WebView) ((WebView)view).FollowLink(at);
			else if (map != null && point.Length == 2) map.Map.TapMap(new LatLng(double.Parse(point[0], CultureInfo.InvariantCulture), double.Parse(point[1], CultureInfo.InvariantCulture)));
			else if (map != null) map.Map.TapMarker(map.Map.Markers[Index(at, map.Map.Markers.Count, view, "markers")]);
			else if (list != null)
			{
				var n = Index(at, list.Count, view, "items");
				// A spinner's pick selects the item (the item-selected event follows its layout).
				if (list is AbsSpinner) { list.SetSelection(n); return; }
				var row = Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt).FirstOrDefault(c => list.GetPositionForView(c) == n);
				// The finger lands on the innermost view that fills the row (a row's single child, and so on).
				while (row is ViewGroup && ((ViewGroup)row).ChildCount == 1 && ((ViewGroup)row).GetChildAt(0).Visibility == ViewStates.Visible) row = ((ViewGroup)row).GetChildAt(0);
				if (row != null) Tap(row); else list.PerformItemClick(n);
			}
			else if (pager != null) pager.SetCurrentItem(int.Parse(at), true);
			else if (view is RatingBar) ((RatingBar)view).SetRating(int.Parse(at), true);
			else throw new ArgumentException(view + " is not a list");
		}

		// Prints the screen whenever it has changed and stayed so while the UI thread was idle.
		static void Watch()
		{
			string seen = null, shown = null;
			while (true)
			{
				Thread.Sleep(150);
				if (!Device.UiThread.WaitIdle(0, 2000)) continue;
				string now = null;
				var newToasts = new List<Toast>();
				var newIntents = new List<Intent>();
				try { Device.UiThread.Invoke(() => { now = Screen(); newToasts.AddRange(Device.Toasts.Skip(toasts)); newIntents.AddRange(Device.ExternalIntents.Skip(started)); }); }
				catch (Exception e) { now = "(the screen cannot be read: " + e.InnerException.Message + ")\n"; }
				toasts += newToasts.Count;
				started += newIntents.Count;
				foreach (var t in newToasts) Print("toast \"" + t.Text + "\"");
				foreach (var i in newIntents) Print("started " + Describe(i));
				if (now == seen && now != shown) { shown = now; Print("=== screen " + ++screens + " ===\n" + now + "=== end ==="); }
				seen = now;
			}
		}

		static string Screen()
		{
			var s = new StringBuilder();
			var activity = Device.TopActivity;
			if (activity == null) return "(no activity)\n";
			var fragments = new Dictionary<View, Fragment>();
			var fa = activity as FragmentActivity;
			s.Append("activity ").Append(activity.GetType().Name);
			if (fa != null) s.Append(" fragments ").Append(Fragments(fa.SupportFragmentManager, fragments));
			s.Append('\n');
			Tree(s, activity.Window.DecorView, 1, fragments);
			foreach (var d in Device.Dialogs)
			{
				var alert = d as AlertDialog;
				s.Append("dialog ").Append(d.GetType().Name).Append(d.Title != null ? " \"" + d.Title + "\"" : "").Append('\n');
				if (alert != null && alert.Message != null) s.Append("  message \"").Append(alert.Message).Append("\"\n");
				if (d.Window.DecorView.ChildCount > 0) Tree(s, d.Window.DecorView, 1, fragments);
				if (alert != null && alert.Items != null) for (int i = 0; i < alert.Items.Length; i++) s.Append("  items [").Append(i).Append("] \"").Append(alert.Items[i]).Append("\"\n");
				if (alert != null) foreach (var b in alert.Buttons.OrderByDescending(b => b.Key)) s.Append("  button").Append(-b.Key).Append(" \"").Append(b.Value).Append("\"\n");
			}
			if (Device.AwaitingResult != null) s.Append("awaiting the result of ").Append(Describe(Device.AwaitingResult)).Append('\n');
			if (MobileBarcodeScanner.IsScanning) s.Append("scanner waiting for a code\n");
			var notifications = Device.Notifications.ToList();
			for (int i = 0; i < notifications.Count; i++)
				s.Append("notification [").Append(i).Append("] \"").Append(notifications[i]).Append("\" ").Append(Describe(notifications[i].Notification.ContentIntent.Intent)).Append('\n');
			var alarms = Device.Alarms.ToList();
			for (int i = 0; i < alarms.Count; i++)
				s.Append("alarm [").Append(i).Append("] ").Append(DateTimeOffset.FromUnixTimeMilliseconds(alarms[i].TriggerAtMillis).LocalDateTime.ToString("yyyy-MM-dd HH:mm ")).Append(Describe(alarms[i].Operation.Intent)).Append('\n');
			return s.ToString();
		}

		// An intent with its action, data, type, component and extras (an intent among them described in turn).
		static string Describe(Intent i)
		{
			var extras = i.Extras;
			var values = extras == null ? "" : " {" + string.Join(", ", extras.KeySet().Select(k =>
			{
				var v = Java.Lang.Object.Unwrap(extras.Get(k));
				return k + "=" + (v is Intent ? Describe((Intent)v) : v is string ? "\"" + v + "\"" : v);
			})) + "}";
			return "Intent { " + (i.Action != null ? "act=" + i.Action + " " : "") + (i.Data != null ? "dat=" + i.Data + " " : "") + (i.Type != null ? "typ=" + i.Type + " " : "")
				+ (i.Component != null ? "cmp=" + i.Component.ClassName + " " : "") + "}" + values;
		}

		static string Fragments(FragmentManager m, Dictionary<View, Fragment> views)
		{
			var list = (m.Fragments ?? new List<Fragment>()).Where(f => f != null && f.IsAdded).ToList();
			foreach (var f in list) if (f.View != null) views[f.View] = f;
			return "[" + string.Join(", ", list.Select(f => f.GetType().Name + (f.IsHidden ? " (hidden)" : "") + (f.ChildFragmentManager.Fragments != null ? " " + Fragments(f.ChildFragmentManager, views) : ""))) + "]";
		}

		static void Tree(StringBuilder s, View v, int depth, Dictionary<View, Fragment> fragments, int item = -1)
		{
			s.Append(' ', depth * 2);
			if (item >= 0) s.Append('[').Append(item).Append("] ");
			s.Append(v.GetType().Name);
			var id = ResourceTable.IdName(v.Id);
			if (id != null) s.Append('#').Append(id);
			Fragment f;
			if (fragments.TryGetValue(v, out f)) s.Append(" <").Append(f.GetType().Name).Append('>');
			var text = v as TextView;
			if (text != null && text.Text.Length > 0) s.Append(" \"").Append(text.Text.Replace("\n", "\\n")).Append('"');
			if (text is EditText && text.Text.Length == 0 && text.Hint != null) s.Append(" hint \"").Append(text.Hint).Append('"');
			if (v is ImageView && ((ImageView)v).Drawable is ResourceDrawable) s.Append(' ').Append(((ImageView)v).Drawable);
			if (v is ICheckable) s.Append(((ICheckable)v).Checked ? " [x]" : " [ ]");
			if (v.Background is ColorDrawable) s.Append(" background ").Append(v.Background);
			if (v is RatingBar) s.Append(" rating ").Append(((RatingBar)v).Rating).Append('/').Append(((RatingBar)v).NumStars);
			else if (v is ProgressBar) s.Append(" progress ").Append(((ProgressBar)v).Progress).Append('/').Append(((ProgressBar)v).Max);
			var web = v as WebView;
			var html = web != null && web.Data != null ? web.Data.Substring(Math.Max(0, web.Data.LastIndexOf("<body", StringComparison.OrdinalIgnoreCase))).Replace("\n", " ") : null;
			if (html != null) s.Append(" html \"").Append(html.Length > 100 ? html.Substring(0, 100) + "..." : html).Append('"');
			else if (web != null && web.Url != null) s.Append(" page \"").Append(web.Url).Append('"');
			if (web != null && web.JavascriptInterfaces.Count > 0) s.Append(" js ").Append(string.Join(", ", web.JavascriptInterfaces.Keys));
			if (!v.Enabled) s.Append(" disabled");
			if (v.Visibility != ViewStates.Visible) { s.Append(v.Visibility == ViewStates.Gone ? " gone\n" : " invisible\n"); return; }
			if (ClosedDrawer(v)) { s.Append(" (drawer closed)\n"); return; }
			var list = v as AdapterView;
			var pager = v as ViewPager;
			if (list != null) s.Append(" (").Append(list.Count).Append(" items)");
			if (pager != null && pager.Adapter != null) s.Append(" (page ").Append(pager.CurrentItem).Append(" of ").Append(pager.Adapter.Count).Append(')');
			s.Append('\n');
			if (html != null)
				foreach (Match m in Regex.Matches(html, "href=[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase)) s.Append(' ', depth * 2 + 2).Append("link \"").Append(m.Groups[1].Value).Append("\"\n");
			var markers = v is MapView ? ((MapView)v).Map.Markers : new List<Marker>();
			for (int i = 0; i < markers.Count; i++)
				s.Append(' ', depth * 2 + 2).Append('[').Append(i).Append("] marker \"").Append(markers[i].Title).Append("\" \"").Append(markers[i].Snippet).Append("\" ").Append(markers[i].Position.Latitude.ToString(CultureInfo.InvariantCulture)).Append(',').Append(markers[i].Position.Longitude.ToString(CultureInfo.InvariantCulture)).Append('\n');
			var g = v as ViewGroup;
			for (int i = 0; g != null && i < g.ChildCount; i++)
			{
				var c = g.GetChildAt(i);
				Tree(s, c, depth + 1, fragments, list != null ? list.GetPositionForView(c) : -1);
			}
		}
	}
}
