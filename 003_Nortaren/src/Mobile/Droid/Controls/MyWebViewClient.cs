namespace Nortaren.Mobile.Droid.Controls
{
    using System;
    using System.IO;

    using Android.Content;
    using Android.Graphics;
    using Android.Net;
    using Android.OS;
    using Android.Util;
    using Android.Webkit;

    using Nortaren.Mobile.Droid.Localization;

    /// <summary>
    /// The url loading event args.
    /// </summary>
    public class UrlLoadingEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UrlLoadingEventArgs"/> class.
        /// </summary>
        /// <param name="url">
        /// The url.
        /// </param>
        public UrlLoadingEventArgs(string url)
        {
            this.Url = url;
        }

        /// <summary>
        /// Gets the url.
        /// </summary>
        public string Url { get; private set; }
    }

    /// <summary>
    /// The my web view client.
    /// </summary>
    public class MyWebViewClient : WebViewClient
    {
        /// <summary>
        /// The delegate.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        public delegate void UrlLoadingEventHandler(object sender, UrlLoadingEventArgs e);

        /// <summary>
        /// The client loading started.
        /// </summary>
        private EventHandler clientLoadingStarted;

        /// <summary>
        /// The client loading complete.
        /// </summary>
        private EventHandler clientLoadingComplete;

        /// <summary>
        /// The url loading.
        /// </summary>
        private UrlLoadingEventHandler urlLoading;

        /// <summary>
        /// The client loading started.
        /// </summary>
        public event EventHandler ClientLoadingStarted
        {
            add
            {
                EventHandler eventHandler;
                EventHandler handler = this.clientLoadingStarted;
                do
                {
                    eventHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(eventHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.clientLoadingStarted, newHandler, eventHandler);
                }
                while ((object)handler != (object)eventHandler);
            }

            remove
            {
                EventHandler eventHandler;
                EventHandler handler = this.clientLoadingStarted;
                do
                {
                    eventHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(eventHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.clientLoadingStarted, newHandler, eventHandler);
                }
                while ((object)handler != (object)eventHandler);
            }
        }

        /// <summary>
        /// The client loading complete.
        /// </summary>
        public event EventHandler ClientLoadingComplete
        {
            add
            {
                EventHandler eventHandler;
                EventHandler handler = this.clientLoadingComplete;
                do
                {
                    eventHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(eventHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.clientLoadingComplete, newHandler, eventHandler);
                }
                while ((object)handler != (object)eventHandler);
            }

            remove
            {
                EventHandler eventHandler;
                EventHandler handler = this.clientLoadingComplete;
                do
                {
                    eventHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(eventHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.clientLoadingComplete, newHandler, eventHandler);
                }
                while ((object)handler != (object)eventHandler);
            }
        }

        /// <summary>
        /// The url loading.
        /// </summary>
        public event UrlLoadingEventHandler UrlLoading
        {
            add
            {
                UrlLoadingEventHandler urlLoadingEventHandler;
                UrlLoadingEventHandler handler = this.urlLoading;
                do
                {
                    urlLoadingEventHandler = handler;
                    UrlLoadingEventHandler newHandler = (UrlLoadingEventHandler)Delegate.Combine(urlLoadingEventHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<UrlLoadingEventHandler>(ref this.urlLoading, newHandler, urlLoadingEventHandler);
                }
                while ((object)handler != (object)urlLoadingEventHandler);
            }

            remove
            {
                UrlLoadingEventHandler urlLoadingEventHandler;
                UrlLoadingEventHandler handler = this.urlLoading;
                do
                {
                    urlLoadingEventHandler = handler;
                    UrlLoadingEventHandler newHandler = (UrlLoadingEventHandler)Delegate.Remove(urlLoadingEventHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<UrlLoadingEventHandler>(ref this.urlLoading, newHandler, urlLoadingEventHandler);
                }
                while ((object)handler != (object)urlLoadingEventHandler);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use local web browser.
        /// </summary>
        public bool UseLocalWebBrowser { get; set; }

        /// <summary>
        /// Gets or sets ClientUrlChangeCommand.
        /// </summary>
        public Func<string, bool> ClientUrlChangeCommand { get; set; }

        /// <summary>
        /// The should override url loading.
        /// </summary>
        /// <param name="view">
        /// The view.
        /// </param>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (url.StartsWith("mailto:"))
            {
                this.ClientUrlChangeCommand(url);
                return true;
            }

            if (this.urlLoading != null)
            {
                this.urlLoading(this, new UrlLoadingEventArgs(url));
            }

            return true;
        }

        /// <summary>
        /// The on page started.
        /// </summary>
        /// <param name="view">
        /// The view.
        /// </param>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <param name="favicon">
        /// The favicon.
        /// </param>
        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            if (url != "about:blank" && this.UseLocalWebBrowser == false)
            {
                if (this.ClientUrlChangeCommand.Invoke(url) == false)
                {
                    if (this.clientLoadingStarted != null)
                    {
                        this.clientLoadingStarted(this, null);
                    }

                    base.OnPageStarted(view, url, favicon);
                }
                else
                {
                    if (view.CanGoBack())
                    {
                        view.GoBack();
                    }
                }
            }
        }

        /// <summary>
        /// The on received error.
        /// </summary>
        /// <param name="view">
        /// The view.
        /// </param>
        /// <param name="errorCode">
        /// The error code.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <param name="failingUrl">
        /// The failing url.
        /// </param>
        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            var text = string.Empty;
            using (var stream = view.Context.Assets.Open("Content/ErrorHtmlPage.html"))
            using (var sr = new StreamReader(stream))
            {
                text = sr.ReadToEnd();
            }

            String errorHtml = String.Format(text, ViewLocalizationStrings.Instance.MyWebViewErrorLoading);
            view.LoadData(errorHtml, "text/html", "utf-8");
        }


        /// <summary>
        /// The on page finished.
        /// </summary>
        /// <param name="view">
        /// The view.
        /// </param>
        /// <param name="url">
        /// The url.
        /// </param>
        public override void OnPageFinished(WebView view, string url)
        {
            if (this.clientLoadingComplete != null)
            {
                this.clientLoadingComplete(this, null);
            }

            base.OnPageFinished(view, url);
        }
    }
}
