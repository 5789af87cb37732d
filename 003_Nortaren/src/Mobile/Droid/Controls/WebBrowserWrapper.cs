/*
 * Sets up a WebView for an HTML scheme page, with JavaScript enabled and calls in both directions
 * to a SchemeViewModel. Page script calls showDetails or hideDetails on the MobileApi object to
 * change the model's selected element. In the other direction, an id stored before loading is sent
 * to the page's viewModel.selectAndShowDetails once the page finishes. JavaScript console errors
 * are written to the Android log.
 */
namespace Nortaren.Mobile.Droid.Controls
{
	using System;

	using Android.Graphics;
	using Android.OS;
	using Android.Views;
	using Android.Webkit;

	using Java.Interop;

	using Android.Content;
	using Nortaren.ViewModels.Scheme;

	public class WebBrowserWrapper
	{
		private readonly WebView webView;

		private readonly WrappingWebViewClient wrappingWebViewClient;

		public WebBrowserWrapper(WebView webView, SchemeViewModel viewModel)
		{
			wrappingWebViewClient = new WrappingWebViewClient();
			this.webView = webView;
			this.webView.Settings.JavaScriptEnabled = true;
			this.webView.AddJavascriptInterface(new InteropJsInterface(viewModel), "MobileApi");
			this.webView.SetWebChromeClient(new MyWebChromeClient());
			this.webView.SetWebViewClient(wrappingWebViewClient);
		}

		public void LoadTemplate(Context context, string htmlToLoad)
		{
			// Relative links in the template resolve against the app's assets folder. Software
			// rendering is set only on API 11 and later, where SetLayerType exists.
			webView.LoadDataWithBaseURL("file:///android_asset/", htmlToLoad, "text/html", "UTF-8", "about:blank");
			if ((int)Build.VERSION.SdkInt >= 11)
			{
				webView.SetLayerType(LayerType.Software, null);
			}
		}

		/// <summary>
		/// The id is read only in OnPageFinished, so it takes effect on the next page finish.
		/// </summary>
		public void GoToSchemeElementOnLoadFinished(long? selectedElementId)
		{
			wrappingWebViewClient.SelectedElementId = selectedElementId;
		}

		#region MyWebChromeClient

		private class MyWebChromeClient : WebChromeClient
		{
			public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
			{
				ConsoleMessage.MessageLevel messageLevel = consoleMessage.InvokeMessageLevel();
				int lineNumber = consoleMessage.LineNumber();
				string message = consoleMessage.Message();
				string sourceId = consoleMessage.SourceId();
				if (messageLevel == ConsoleMessage.MessageLevel.Error)
				{
					Android.Util.Log.Error("WebBrowserWrapper", string.Format("Javascript error at file '{0}' line: {1}, message: '{2}'", sourceId, lineNumber, message));
				}

				return base.OnConsoleMessage(consoleMessage);
			}
		}

		#endregion

		#region InteropJsInterface

		public class InteropJsInterface : Java.Lang.Object
		{
			private SchemeViewModel schemeViewModel;

			public InteropJsInterface(SchemeViewModel viewModel)
			{
				schemeViewModel = viewModel;
			}

			[JavascriptInterface]
			[Export("showDetails")]
			public void ShowDetails(string id)
			{
				long elementId;
				// Ids that do not parse as a long are ignored.
				if (long.TryParse(id, out elementId))
				{
					schemeViewModel.SetSelectedElement(elementId);
				}
			}

			[Export("hideDetails")]
			[JavascriptInterface]
			public void HideDetails()
			{
				schemeViewModel.SetSelectedElement(null);
			}
		}

		#endregion

		#region WrappingWebViewClient

		private class WrappingWebViewClient : WebViewClient
		{
			public long? SelectedElementId { get; set; }

			public override void OnPageFinished(WebView view, string url)
			{
				base.OnPageFinished(view, url);
				if (SelectedElementId.HasValue)
				{
					// Waits 300 ms after the page loads before calling into the page script. The
					// id stays set, so every later page finish repeats the call.
					view.PostDelayed(() => view.LoadUrl(string.Format("javascript:viewModel.selectAndShowDetails({0});", this.SelectedElementId)), 300);
				}
			}
		}

		#endregion
	}
}
