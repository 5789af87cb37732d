// Stand-in of the device (Mono.Android): Android.Webkit; a WebView keeps what it was asked to load and its history, and reports page start/finish to its client; it renders nothing.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Webkit
{
	public enum CacheModes { Default = -1, Normal = 0, CacheElseNetwork = 1, NoCache = 2, CacheOnly = 3 }
	public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8, FileNotFound = -14 }

	[AttributeUsage(AttributeTargets.Method)]
	public class JavascriptInterfaceAttribute : Attribute { }

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public string DefaultTextEncodingName { get; set; }
		public bool BuiltInZoomControls { get; set; }
		public bool DisplayZoomControls { get; set; } = true;
		public bool LoadWithOverviewMode { get; set; }
		public bool UseWideViewPort { get; set; }
		public bool SupportZoom { get; private set; } = true;
		public CacheModes CacheMode { get; set; }
		public void SetSupportZoom(bool support) { SupportZoom = support; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
	}

	public class ConsoleMessage : Java.Lang.Object
	{
		public sealed class MessageLevel : Java.Lang.Object
		{
			readonly string name;
			MessageLevel(string name) { this.name = name; }
			public override string ToString() { return name; }
			public static readonly MessageLevel Debug = new MessageLevel("DEBUG"), Error = new MessageLevel("ERROR"), Log = new MessageLevel("LOG"), Tip = new MessageLevel("TIP"), Warning = new MessageLevel("WARNING");
		}
		readonly string message, sourceId; readonly int line; readonly MessageLevel level;
		public ConsoleMessage(string message, string sourceId, int lineNumber, MessageLevel level) { this.message = message; this.sourceId = sourceId; line = lineNumber; this.level = level; }
		public string Message() { return message; }
		public string SourceId() { return sourceId; }
		public int LineNumber() { return line; }
		public MessageLevel InvokeMessageLevel() { return level; }
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) { return false; }
	}

	public class WebView : AbsoluteLayout
	{
		readonly List<string> history = new List<string>();
		int index = -1;
		WebViewClient client;
		readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();

		public WebView(Context context) : base(context) { }
		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public WebView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get { return index >= 0 ? history[index] : null; } }
		public string OriginalUrl { get { return Url; } }
		// What the page shows: the HTML given to LoadData*, or null for a loaded URL.
		public string Data { get; private set; }
		public string BaseUrl { get; private set; }
		// Every "javascript:" URL the app ran in the page, in order.
		public List<string> ExecutedScripts { get; } = new List<string>();
		public IDictionary<string, Java.Lang.Object> JavascriptInterfaces { get { return interfaces; } }
		public WebChromeClient ChromeClient { get; private set; }
		public WebViewClient Client { get { return client; } }
		public int InitialScale { get; private set; }

		public void SetWebViewClient(WebViewClient c) { client = c; }
		public void SetWebChromeClient(WebChromeClient c) { ChromeClient = c; }
		public void AddJavascriptInterface(Java.Lang.Object obj, string name) { interfaces[name] = obj; }

		public void LoadUrl(string url)
		{
			// A javascript: URL is only recorded here, without its prefix, and nothing is run; on
			// a device the script is evaluated in the current page.
			if (url != null && url.StartsWith("javascript:")) { ExecutedScripts.Add(url.Substring(11)); return; }
			Navigate(url, null, null, false);
		}
		public void LoadData(string data, string mimeType, string encoding) { Navigate("data:" + (mimeType ?? "text/html") + "," + (data ?? "").Length, data, null, false); }
		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { Navigate(historyUrl ?? baseUrl ?? "about:blank", data, baseUrl, false); }

		// A link followed in the page (the host's tap on a link): the client may take it over, else the page loads.
		public void FollowLink(string url) { Navigate(url, null, null, true); }

		void Navigate(string url, string data, string baseUrl, bool askClient)
		{
			Post(() =>
			{
				if (askClient && client != null && client.ShouldOverrideUrlLoading(this, url)) return;
				if (index < history.Count - 1) history.RemoveRange(index + 1, history.Count - index - 1);
				history.Add(url);
				index = history.Count - 1;
				Data = data; BaseUrl = baseUrl;
				Finish(url);
			});
		}

		void Finish(string url)
		{
			// Both callbacks come back to back in one posted step, and nothing is fetched or
			// rendered; on a device the page loads between OnPageStarted and OnPageFinished.
			if (client != null) client.OnPageStarted(this, url, null);
			if (client != null) client.OnPageFinished(this, url);
		}

		public bool CanGoBack() { return index > 0; }
		public bool CanGoForward() { return index < history.Count - 1; }
		public void GoBack() { if (CanGoBack()) { index--; Post(() => Finish(Url)); } }
		public void GoForward() { if (CanGoForward()) { index++; Post(() => Finish(Url)); } }
		public void SetInitialScale(int scale) { InitialScale = scale; }
		/// <summary>
		/// This does nothing here; on a device it marks the view as a scroll container that may be
		/// resized when the input method shows.
		/// </summary>
		public void SetScrollContainer(bool isContainer) { }
	}

}
