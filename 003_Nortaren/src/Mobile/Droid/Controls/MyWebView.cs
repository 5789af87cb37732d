namespace Nortaren.Mobile.Droid.Controls
{
    using System;
    using System.Linq;

    using Android.App;
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Webkit;

    using Nortaren.Converters;
    using Nortaren.Mobile.Core.DAL;
    using Nortaren.Mobile.Droid.Localization;

    using WebView = Android.Webkit.WebView;

    /// <summary>
    /// The my web view.
    /// </summary>
    public class MyWebView : WebView
    {
        /// <summary>
        /// The html text.
        /// </summary>
        private string htmlText;

        /// <summary>
        /// The can zoom.
        /// </summary>
        private bool canZoom;

        /// <summary>
        /// The client loading complete.
        /// </summary>
        private EventHandler<EventArgs> clientLoadingComplete = new EventHandler<EventArgs>((param0, param1) => { });

        /// <summary>
        /// Initializes a new instance of the <see cref="MyWebView"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        public MyWebView(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MyWebView"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="attrs">
        /// The attrs.
        /// </param>
        public MyWebView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MyWebView"/> class.
        /// </summary>
        /// <param name="javaReference">
        /// The java reference.
        /// </param>
        /// <param name="transfer">
        /// The handle ownership.
        /// </param>
        public MyWebView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MyWebView"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="attrs">
        /// The attrs.
        /// </param>
        /// <param name="defStyle">
        /// The def style.
        /// </param>
        public MyWebView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// The client loading complete.
        /// </summary>
        public event EventHandler<EventArgs> ClientLoadingComplete
        {
            add
            {
                EventHandler<EventArgs> eventHandler;
                EventHandler<EventArgs> handler = this.clientLoadingComplete;
                do
                {
                    eventHandler = handler;
                    EventHandler<EventArgs> newHandler = (EventHandler<EventArgs>)Delegate.Combine(eventHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.clientLoadingComplete, newHandler, eventHandler);
                }
                while ((object)handler != (object)eventHandler);
            }

            remove
            {
                EventHandler<EventArgs> eventHandler;
                EventHandler<EventArgs> handler = this.clientLoadingComplete;
                do
                {
                    eventHandler = handler;
                    EventHandler<EventArgs> newHandler = (EventHandler<EventArgs>)Delegate.Remove(eventHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.clientLoadingComplete, newHandler, eventHandler);
                }
                while ((object)handler != (object)eventHandler);
            }
        }

        /// <summary>
        /// The current activity.
        /// </summary>
        public static Activity CurrentActivity { get; set; }

        /// <summary>
        /// Gets or sets NavigateRequestCommand.
        /// </summary>
        public Func<string, bool> NavigateRequestCommand { get; set; }

        /// <summary>
        /// Gets or sets UseLocalWebBrowser.
        /// </summary>
        public bool UseLocalWebBrowser { get; set; }

        /// <summary>
        /// Sets the html text.
        /// </summary>
        public string HtmlText
        {
            set
            {
                this.htmlText = HtmlConverter.BuildHtml(value, 0, false);
                this.SetHtmlText(this.htmlText);
            }
        }

        /// <summary>
        /// Sets CanZoom.
        /// </summary>
        public bool CanZoom
        {
            set
            {
                this.canZoom = value;
                this.SetHtmlText(this.htmlText);
            }
        }

        /// <summary>
        /// Gets or sets IsInList.
        /// </summary>
        public bool IsInList { get; set; }

        private void SetHtmlText(string content)
        {
            var colorEntity = DataManager.GetItemsWhere("Parameter", "AccentColor", "Metadata").First();
            var color = colorEntity.Fields["Value"].Value.ToString();
            if (color[0] != '#')
            {
                color = "#" + color;
            }

            if (color.Length == 9)
            {
                color = '#' + color.Substring(3, 6);
            }

            this.SetBackgroundColor(Color.Argb(1, 0, 0, 0));
            if (this.IsInList == false)
            {
                this.SetLayerType(LayerType.Software, null);
            }

            Settings.JavaScriptEnabled = true;
            Settings.BuiltInZoomControls = this.canZoom;
            Settings.DisplayZoomControls = false;
            Settings.SetSupportZoom(this.canZoom);
            Settings.LoadWithOverviewMode = this.canZoom;
            Settings.UseWideViewPort = this.canZoom;
            if (this.canZoom == true)
            {
                this.SetInitialScale(1);
            }

            this.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
            this.ScrollbarFadingEnabled = true;

            var cl = new MyWebViewClient();
            cl.UseLocalWebBrowser = this.UseLocalWebBrowser;
            cl.ClientUrlChangeCommand = url =>
                {
                    if (this.NavigateRequestCommand == null)
                    {
                        return false;
                    }

                    return this.NavigateRequestCommand(url);
                };
            cl.UrlLoading += (s, e) =>
                {
                    this.NavigateRequestCommand?.Invoke(e.Url);
                };
            cl.ClientLoadingComplete += this.LoadingComplete;

            this.SetWebViewClient(cl);
            this.LoadDataWithBaseURL(null, content, "text/html", "utf-8", null);
        }

        private void LoadingComplete(object sender, EventArgs e)
        {
            this.clientLoadingComplete(sender, e);
        }
    }
}
