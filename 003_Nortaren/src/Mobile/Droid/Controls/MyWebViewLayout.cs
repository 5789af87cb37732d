/*
 * Shows HTML content that may contain embedded YouTube iframes. Without such an embed the whole
 * text goes into one full-size MyWebView. With embeds, the text is cut into HTML chunks and video
 * IDs, stacked in a vertical layout inside a ScrollView: each chunk becomes its own MyWebView and
 * each video a YouTube player fragment in its own FrameLayout. Setting HtmlText rebuilds
 * everything. The navigation, zoom and list settings are stored for new web views and pushed to
 * the existing ones in webViewsList, so they may be assigned before or after HtmlText.
 */
namespace Nortaren.Mobile.Droid.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Runtime;
    using Android.Support.V4.App;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    using Google.YouTube.Player;

    using Nortaren.Mobile.Droid.Views;

    using Fragment = Android.Support.V4.App.Fragment;

    using ItemClickEventArgs = Android.Widget.AdapterView.ItemClickEventArgs;
    using TextView = Android.Widget.TextView;
    using View = Android.Views.View;

    /// <summary>
    /// The my web view layout.
    /// </summary>
    public class MyWebViewLayout : RelativeLayout
    {
        /// <summary>
        /// The exact embed prefix that SeparateHtml matches; the video ID is the text after it up
        /// to the next double quote. An embed written in any other form stays inside the HTML
        /// chunks.
        /// </summary>
        private const string YOUTUBE_FRAME_TEXT_START = "<p><iframe src=\"https://www.youtube.com/embed/";

        private const string YOUTUBE_FRAME_TEXT_END = "</iframe></p>";

        private string htmlText;

        private bool isInList;

        private bool canZoom;

        private bool useLocalWebBrowser;

        private Func<string, bool> navigateRequestCommand;

        private List<MyWebView> webViewsList = new List<MyWebView>();

        /// <summary>
        /// Id given to the next video FrameLayout. It goes up by one per video and is never reset,
        /// so each frame this instance creates has its own id for the fragment Replace call.
        /// </summary>
        private int framelayoutId = 123;

        /// <summary>
        /// Initializes a new instance of the <see cref="MyWebViewLayout"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        public MyWebViewLayout(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MyWebViewLayout"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="attrs">
        /// The attrs.
        /// </param>
        public MyWebViewLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Sets NavigateRequestCommand.
        /// </summary>
        public Func<string, bool> NavigateRequestCommand
        {
            set
            {
                this.navigateRequestCommand = value;
                // Only web views created so far are updated; ones created later read the stored
                // field in CreateWebView.
                if (this.webViewsList.Any())
                {                    
                    this.webViewsList.ForEach(x => x.NavigateRequestCommand = value);
                }
            }
        }

        /// <summary>
        /// Sets UseLocalWebBrowser.
        /// </summary>
        public bool UseLocalWebBrowser
        {
            set
            {
                this.useLocalWebBrowser = value;
                if (this.webViewsList.Any())
                {
                    this.webViewsList.ForEach(x => x.UseLocalWebBrowser = value);
                }
            }
        }

        /// <summary>
        /// The html text.
        /// </summary>
        public string HtmlText
        {
            set
            {
                // Assigning the same text again does nothing, so a binding that repeats the value
                // does not tear down and recreate the web views and video fragments.
                if (this.htmlText == value)
                {
                    return;
                }

                this.htmlText = value;
                this.CreateViews();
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
                if (this.webViewsList.Any())
                {
                    this.webViewsList.ForEach(x => x.CanZoom = value);
                }
            }
        }

        /// <summary>
        /// Sets IsInList.
        /// </summary>
        public bool IsInList
        {
            set
            {
                this.isInList = value;
                if (this.webViewsList.Any())
                {
                    this.webViewsList.ForEach(x => x.IsInList = value);
                }
            }
        }

        private void CreateViews()
        {
            // The tracked list and the child views are both emptied first, so each rebuild starts
            // from nothing and later setters reach only the new web views.
            this.webViewsList.Clear();
            this.RemoveAllViews();

            // Null or empty text also takes this path and gives one web view with no content.
            if (string.IsNullOrEmpty(htmlText) == true ||
                htmlText.Contains(YOUTUBE_FRAME_TEXT_START) == false)
            {
                // Create common webview
                var webView = this.CreateWebView();
                webView.HtmlText = htmlText;
                this.AddView(webView, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
                webViewsList.Add(webView);
                return;
            }

            // Create separated webviews
            var parts = this.SeparateHtml();
            if (parts.Any())
            {
                // The API key for the YouTube player is read from the application's manifest
                // meta-data under this name.
                var applicationInfo = this.Context.PackageManager.GetApplicationInfo(this.Context.PackageName, PackageInfoFlags.MetaData);
                var key = (string)applicationInfo.MetaData.Get("com.google.android.maps.v2.API_KEY");

                ScrollView scrollView = new ScrollView(this.Context);
                LinearLayout internallayout = new LinearLayout(this.Context);
                internallayout.Orientation = Android.Widget.Orientation.Vertical;
                scrollView.AddView(internallayout, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));

                this.AddView(scrollView, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));   
 
                // Add views to fragments to be able to create YouTubeView fragment
                var currentFragmentContainer = this.Context as FragmentContainer;
                // The player fragments need a child fragment manager, which is taken from the
                // first non-null fragment of the hosting FragmentContainer. If the context is not
                // a FragmentContainer, or it has no fragment, the transaction stays null and video
                // parts are skipped with no frame added.
                FragmentTransaction fragmentTransaction = null;
                if (currentFragmentContainer != null)
                {  
                    if (currentFragmentContainer.SupportFragmentManager.Fragments.Any())
                    {
                        var currentSubFragment = currentFragmentContainer.SupportFragmentManager.Fragments.FirstOrDefault(x => x != null);
                        if (currentSubFragment != null)
                        {
                            fragmentTransaction = currentSubFragment.ChildFragmentManager.BeginTransaction();
                        }
                    }
                }

                foreach (var webViewPart in parts)
                {
                    switch (webViewPart.Type)
                    {
                        case WebViewPartType.Html:
                            // Add WebView
                            var webView = this.CreateWebView();
                            webView.HtmlText = webViewPart.Content;
                            // The chunk does not scroll itself and is sized to its content, so the
                            // outer ScrollView scrolls all chunks and videos as one column.
                            webView.SetScrollContainer(false);
                            internallayout.AddView(
                                webView, 
                                new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
                            webViewsList.Add(webView);
                            break;
                        case WebViewPartType.YouTubeVideo:
                            if (fragmentTransaction != null)
                            {
                                // Add FrameView for YouTubeVideo and add initialized YouTubeFragment
                                var frameLayout = new FrameLayout(this.Context);
                                frameLayout.Id = this.framelayoutId;
                                // Each video frame is a fixed 200 dp high, converted to pixels.
                                internallayout.AddView(frameLayout, new LinearLayout.LayoutParams(LayoutParams.MatchParent, (int)ScreenHelper.ConvertDPIToPixels((float)200.0)));
                                var youTubePlayerFragment = new YouTubePlayerSupportFragment();
                                youTubePlayerFragment.Initialize(key, new YouTubePlayerOnInitializedListener(webViewPart.Content));
                                fragmentTransaction.Replace(this.framelayoutId, youTubePlayerFragment);
                                this.framelayoutId++;
                            }

                            break;
                    }
                }

                // The commit happens only while the container reports it has not yet saved its
                // state; otherwise the video fragments are not added. CommitAllowingStateLoss does
                // not throw if the state turns out to be saved already.
                if (fragmentTransaction != null && currentFragmentContainer.IsAfterSaveInstanceState == false)
                { 
                    fragmentTransaction.CommitAllowingStateLoss();
                }
            }
        }

        private List<WebViewPart> SeparateHtml()
        {
            string html = this.htmlText;

            List<WebViewPart> parts = new List<WebViewPart>();
            var index = html.IndexOf(YOUTUBE_FRAME_TEXT_START);
            // A match at position 0 adds no empty HTML part before the video.
            while (index >= 0)
            {
                // Without "<p><iframe..."
                if (index > 0)
                {
                    // WebView - html
                    parts.Add(new WebViewPart(WebViewPartType.Html, html.Substring(0, index)));
                }

                // After this removal the text starts with the video ID, so the quote and
                // closing-tag searches below start from the ID.
                html = html.Remove(0, index + YOUTUBE_FRAME_TEXT_START.Length);

                var videoIdEnd = html.IndexOf("\"");
                // YouTube - video ID
                parts.Add(new WebViewPart(WebViewPartType.YouTubeVideo, html.Substring(0, videoIdEnd)));

                var frameEndIndex = html.IndexOf(YOUTUBE_FRAME_TEXT_END);
                var frameEnd = frameEndIndex + YOUTUBE_FRAME_TEXT_END.Length;
                // Everything through the closing tag is dropped, so the iframe's other attributes
                // and body appear in no chunk.
                html = html.Remove(0, frameEnd);

                index = html.IndexOf(YOUTUBE_FRAME_TEXT_START);
            }

            // Text after the last embed becomes a final HTML part, unless it is empty.
            if (html.Length > 0)
            {
                parts.Add(new WebViewPart(WebViewPartType.Html, html));
            }

            return parts;
        }

        private MyWebView CreateWebView()
        {
            // The CanZoom setter already loads content in MyWebView before UseLocalWebBrowser and
            // NavigateRequestCommand are set. The HtmlText assignment that CreateViews makes
            // afterwards loads again with a new client that carries all of them.
            var webView = new MyWebView(this.Context)
                              {
                                  ScrollbarFadingEnabled = false, 
                                  HorizontalScrollBarEnabled = false, 
                                  VerticalScrollBarEnabled = false, 
                                  IsInList = this.isInList,
                                  CanZoom = this.canZoom,
                                  UseLocalWebBrowser = this.useLocalWebBrowser,
                                  NavigateRequestCommand = this.navigateRequestCommand
                              };
            webView.Settings.CacheMode = Android.Webkit.CacheModes.NoCache;
            // MyWebView's HtmlText setter later sets these two from its CanZoom value, so they
            // stay true only when zoom is enabled.
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.UseWideViewPort = true;
            return webView;
        }

        private enum WebViewPartType
        {
            Html,
            YouTubeVideo
        }

        /// <summary>
        /// Holds one piece produced by SeparateHtml: HTML text for a web view, or a video ID for a
        /// player.
        /// </summary>
        private class WebViewPart
        {
            public WebViewPart(WebViewPartType type, string content)
            {
                this.Type = type;
                this.Content = content;
            }

            public WebViewPartType Type { get; set; }

            public string Content { get; set; }
        }

        private class YouTubePlayerOnInitializedListener : Java.Lang.Object, IYouTubePlayerOnInitializedListener
        {
            private string videoId;

            public YouTubePlayerOnInitializedListener(string videoId)
            {
                this.videoId = videoId;
            }

            public void OnInitializationFailure(IYouTubePlayerProvider p0, YouTubeInitializationResult p1)
            {
            }

            public void OnInitializationSuccess(IYouTubePlayerProvider provider, IYouTubePlayer player, bool wasRestored)
            {
                // A restored player already has its video, so cueing happens only on a fresh
                // start; CueVideo loads the video without playing it.
                if (wasRestored == false)
                {
                    player.CueVideo(this.videoId);
                }
            }
        }
    }
}
