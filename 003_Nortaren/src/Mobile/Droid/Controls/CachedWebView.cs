/*
 * A WebView that shows a bundled loading page and then loads a new address whenever
 * CachedGlobalUrl is given a different value. Each load installs a fresh MyWebViewClient whose
 * URL-change callback and UrlLoading event both forward to NavigateRequestCommand, so the owner of
 * the view handles navigation. If the address cannot be turned into a URI or loading throws, an
 * asset error page carrying a localized message is shown instead. CurrentActivity is a static slot
 * shared by every instance.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid.Localization;

namespace Nortaren.Mobile.Droid.Controls
{
    public class CachedWebView : Android.Webkit.WebView
    {
        #region Обявление переменных и событий

        private string cachedGlobalUrl;

        #endregion

        #region Конструкторы

        public CachedWebView(Context context) : base(context)
        { }

        public CachedWebView(Context context, IAttributeSet attrs) : base(context, attrs)
        { }

        public CachedWebView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        { }

        #endregion

        #region Свойства

        public static Activity CurrentActivity { get; set;}
        #region CachedGlobalUrl

        public string CachedGlobalUrl
        {
            get { return cachedGlobalUrl; }
            set
            {
                // Assigning the current value again does nothing, so it causes no reload.
                // Otherwise the loading page is shown first and is then replaced when
                // LoadUrlInternal loads the real address.
                if (this.cachedGlobalUrl != value)
                {
                    this.SetLayerType(LayerType.Software, null);
                    this.LoadUrl("file:///android_asset/Content/LoadingHtmlPage.html");
                    this.cachedGlobalUrl = value;
                    this.LoadUrlInternal(value);
                }
            }
        }

        #endregion

        #region NavigateRequestCommand

        /// <summary>
        /// Receives each URL the web view client reports. Its boolean result is handed back to the
        /// client, and a missing command counts as false.
        /// </summary>
        public Func<string, bool> NavigateRequestCommand { get; set; }

        #endregion

        #endregion

        #region Приватные методы

        #region LoadUrlInternal

        private async void LoadUrlInternal(string value)
        {
            var url = value;

            // A new client is built on every load and replaces the one installed before it.
            var webViewClient = new MyWebViewClient
                {
                    UseLocalWebBrowser = true,
                    ClientUrlChangeCommand = clientUrl => this.NavigateRequestCommand?.Invoke(clientUrl) ?? false
                };
            webViewClient.UrlLoading += (s, e) => this.NavigateRequestCommand?.Invoke(e.Url);

            this.SetWebViewClient(webViewClient);

            Settings.JavaScriptEnabled = true;
            // Sets the charset assumed for pages that do not declare their own.
            Settings.DefaultTextEncodingName = "windows-1251";
            
            try
            {
                if (url == value)
                {
                    // The Uri constructor throws UriFormatException for a relative or malformed
                    // string, and the catch below then shows the error page. AbsoluteUri gives the
                    // normalised form, for example with spaces percent-encoded.
                    var linkUri = new Uri(url);

                this.LoadUrl(linkUri.AbsoluteUri);

                    return;
                }

                var text = string.Empty;
                if (File.Exists(url))
                    using (var streamReader = new StreamReader(url))
                        text = streamReader.ReadToEnd();

                this.LoadDataWithBaseURL(null, text, "text/html", "utf-8", null);
            }
            catch
            {
                var errorHtml = string.Empty;
                // The error page is read from the app's assets rather than the network, so it can
                // be shown when the remote load fails.
                using (var stream = Context.Assets.Open("Content/ErrorHtmlPage.html"))
                        using (var sr = new StreamReader(stream))
                            errorHtml = sr.ReadToEnd();

                // The error asset is used as a String.Format template, so its {0} receives the
                // localized error text. Any other braces in that file must be doubled, or Format
                // throws.
                this.LoadData(String.Format(errorHtml, ViewLocalizationStrings.Instance.MyWebViewErrorLoading), "text/html", "utf-8");
            }
        }

        #endregion

        #endregion
    }
}
