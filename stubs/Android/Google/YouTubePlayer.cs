// Stand-in of the YouTube Android player API: the player fragment initialises at once and its player records the videos it is given; nothing plays.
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
		void CueVideo(string videoId, int timeMillis);
		void LoadVideo(string videoId);
		void Play();
		void Pause();
		void Release();
		bool IsPlaying { get; }
		void SetFullscreen(bool fullscreen);
	}

	public sealed class YouTubeInitializationResult : Java.Lang.Object
	{
		readonly string name;
		YouTubeInitializationResult(string name) { this.name = name; }
		public override string ToString() { return name; }
		public static readonly YouTubeInitializationResult Success = new YouTubeInitializationResult("SUCCESS"), ServiceMissing = new YouTubeInitializationResult("SERVICE_MISSING"),
			InvalidApplicationSignature = new YouTubeInitializationResult("INVALID_APPLICATION_SIGNATURE"), DeveloperKeyInvalid = new YouTubeInitializationResult("DEVELOPER_KEY_INVALID");
		public bool IsUserRecoverableError { get { return false; } }
	}

	public class YouTubePlayer : Java.Lang.Object, IYouTubePlayer
	{
		// Videos cued or loaded, in order.
		public List<string> Videos { get; } = new List<string>();
		public string CurrentVideo { get; private set; }
		public bool IsPlaying { get; private set; }
		public bool Fullscreen { get; private set; }
		public void CueVideo(string videoId) { CurrentVideo = videoId; Videos.Add(videoId); IsPlaying = false; }
		public void CueVideo(string videoId, int timeMillis) { CueVideo(videoId); }
		public void LoadVideo(string videoId) { CueVideo(videoId); IsPlaying = true; }
		public void Play() { IsPlaying = CurrentVideo != null; }
		public void Pause() { IsPlaying = false; }
		public void Release() { IsPlaying = false; CurrentVideo = null; }
		public void SetFullscreen(bool fullscreen) { Fullscreen = fullscreen; }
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
				if (string.IsNullOrEmpty(developerKey)) { listener.OnInitializationFailure(this, YouTubeInitializationResult.DeveloperKeyInvalid); return; }
				var restored = Player != null;
				Player = Player ?? new YouTubePlayer();
				listener.OnInitializationSuccess(this, Player, restored);
			});
		}
		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			return new Android.Widget.FrameLayout(Activity);
		}
	}
}
