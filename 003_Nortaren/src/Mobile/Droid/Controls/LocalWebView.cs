/*
 * A WebView set up for zoomable, JavaScript-enabled pages that loads a page whenever its Url
 * property changes. LocalWebViewClient detects finished loads by overriding OnPageFinished, and
 * Init connects its event to this view's own PageFinished event before installing it. CanGoBack
 * and CanGoForward expose the base methods as properties.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Webkit;

namespace Nortaren.Mobile.Droid.Controls
{
    public class LocalWebView : WebView
    {
        #region Обявление переменных и событий

        private string url;
        private LocalWebViewClient localWebViewClient;

        /// <summary>
        /// Starts as an empty lambda, so it can be raised without a null check; it is raised with
        /// this view as sender and null arguments.
        /// </summary>
        public event EventHandler PageFinished = (param0, param1) => { };
        #endregion

        #region Конструкторы

        public LocalWebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public LocalWebView(Context context)
            : base(context)
        {
            Init();
        }

        #endregion

        #region Свойства

        #region CanGoForward

        public bool CanGoForward {
            get { return base.CanGoForward(); }
        }

        #endregion

        #region CanGoBack
        public bool CanGoBack {
            get { return base.CanGoBack(); }
        }
        #endregion

        #region Url

        /// <summary>
        /// new hides the base Url. The getter returns the last value assigned here, not whatever
        /// page the view shows after in-page navigation.
        /// </summary>
        public new string Url
        {
            get { return this.url; }
            set
            {
                // Assigning the same string again does not reload the page.
                if (this.url != value)
                {
                    this.url = value;
                    this.LoadUrl(this.url);
                }
            }
        }

        #endregion

        #endregion

        #region Приватные методы

        #region Init
        private void Init()
        {
            // Alpha 1 out of 255 gives an almost fully transparent black background.
            SetBackgroundColor(Color.Argb(1, 0, 0, 0));
            Settings.JavaScriptEnabled = true;
            Settings.DisplayZoomControls = true;
            Settings.BuiltInZoomControls = true;
            Settings.SetSupportZoom(true);
            // Together with UseWideViewPort, pages open zoomed out so that their full width fits
            // the view.
            Settings.LoadWithOverviewMode = true;
            Settings.UseWideViewPort = true;
            
            localWebViewClient = new LocalWebViewClient();
            // Replaces the client as sender with this view, so subscribers see the WebView.
            localWebViewClient.PageFinished +=
                (param0, param1) => PageFinished(this, null);
    
            SetWebViewClient(localWebViewClient);
        }

        #endregion

        #endregion
    }

    public class LocalWebViewClient : WebViewClient
    {
        #region Обявление событий

        /// <summary>
        /// Starts as an empty lambda, so OnPageFinished can raise it without a null check.
        /// </summary>
        public event EventHandler PageFinished = (param0, param1) => { };

        #endregion

        #region Переопределённые методы

        #region OnPageFinished

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // Raised after the base handling, with null arguments.
            PageFinished(this, null);
        }

        #endregion

        #endregion
    }
}
