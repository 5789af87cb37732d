// Stand-in of the YouTube Android player API: the player fragment initialises on the UI thread and its player records the videos it is cued; nothing plays.
using System;
using System.Collections.Generic;

namespace Google.YouTube.Player
{
	public interface IYouTubePlayerProvider { void Initialize(string developerKey, IYouTubePlayerOnInitializedListener listener); }

	public interface IYouTubePlayerOnInitializedListener
	{
		void OnInitializationFailure(IYouTubePlayerProvider provider, YouTubeInitializationResult errorReason);
		void OnInitializationSuccess(IYouTubePlayerProvider provider, IYouTubePlayer player, bool wasRestored);
	}

	public interface IYouTubePlayer
	{
		void CueVideo(string videoId);
	}

	public sealed class YouTubeInitializationResult : Java.Lang.Object
	{
		readonly string name;
		YouTubeInitializationResult(string name) { this.name = name; }
		public override string ToString() { return name; }
		public static readonly YouTubeInitializationResult DeveloperKeyInvalid = new YouTubeInitializationResult("DEVELOPER_KEY_INVALID");
	}

	public class YouTubePlayer : Java.Lang.Object, IYouTubePlayer
	{
		// Videos cued or loaded, in order.
		public List<string> Videos { get; } = new List<string>();
		public string CurrentVideo { get; private set; }
		public void CueVideo(string videoId) { CurrentVideo = videoId; Videos.Add(videoId); }
	}

	public class YouTubePlayerSupportFragment : Android.Support.V4.App.Fragment, IYouTubePlayerProvider
	{
		public YouTubePlayerSupportFragment() { }
		public static YouTubePlayerSupportFragment NewInstance() { return new YouTubePlayerSupportFragment(); }
		public YouTubePlayer Player { get; private set; }
		public string DeveloperKey { get; private set; }

		// Initialisation succeeds on the UI thread whenever a key is given.
		public void Initialize(string developerKey, IYouTubePlayerOnInitializedListener listener)
		{
			DeveloperKey = developerKey;
			Android.OS.Looper.MainLooper.Post(() =>
			{
				// Only a null or empty key fails here; the real player also checks the key and the
				// installed YouTube service.
				if (string.IsNullOrEmpty(developerKey)) { listener.OnInitializationFailure(this, YouTubeInitializationResult.DeveloperKeyInvalid); return; }
				var restored = Player != null;
				Player = Player ?? new YouTubePlayer();
				listener.OnInitializationSuccess(this, Player, restored);
			});
		}
		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			// An empty frame is returned where the real fragment shows its player view.
			return new Android.Widget.FrameLayout(Activity);
		}
	}
}
