/*
 * Streams audio from Url through an Android MediaPlayer in a compound view that has a play/pause
 * button and a seek bar. The first press sets the data source, prepares synchronously and caches
 * the duration. Every press then toggles play and pause and restarts a once-per-second progress
 * loop on a Handler. Detaching stops and releases the player and clears the cached duration;
 * attaching again builds a new player, which is prepared on the next press.
 */
namespace Nortaren.Mobile.Droid.Controls
{
	using System;

	using Android.App;
	using Android.Content;
	using Android.Media;
	using Android.OS;
	using Android.Util;
	using Android.Views;
	using Android.Widget;

	using Nortaren.Mobile.Droid.Views;

	public class UrlMusicPlayer : RelativeLayout, MediaPlayer.IOnBufferingUpdateListener, MediaPlayer.IOnCompletionListener, View.IOnTouchListener
	{
		private ImageButton buttonPlayPause;

		private SeekBar seekBarProgress;

		private MediaPlayer mediaPlayer;

		/// <summary>
		/// Zero means no source has been prepared yet, and the click handler checks this before
		/// calling SetDataSource.
		/// </summary>
		private int mediaFileLengthInMilliseconds;

		public string Url { get; set; }

		private Handler handler = new Handler();

		private int playIconResource = Resource.Drawable.play;

		private int pauseIconResource = Resource.Drawable.pause;

		public UrlMusicPlayer(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.InitComponents();
		}

		private void InitComponents()
		{
			// The layout is inflated only when the context is an Activity; otherwise the child
			// views and the player stay null.
			var activity = this.Context as Activity;
			if (activity != null)
			{
				View view = activity.LayoutInflater.Inflate(Resource.Layout.url_music_player, null);
				seekBarProgress = view.FindViewById<SeekBar>(Resource.Id.seekBarProgress);
				buttonPlayPause = view.FindViewById<ImageButton>(Resource.Id.buttonPlayPause);

				seekBarProgress.Max = 99;
				seekBarProgress.SetOnTouchListener(this);
				buttonPlayPause.Click += this.ButtonPlayPauseClick;

				mediaPlayer = new MediaPlayer();
				mediaPlayer.SetOnBufferingUpdateListener(this);
				mediaPlayer.SetOnCompletionListener(this);

				this.AddView(view);
			}
		}

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			if (mediaPlayer == null)
			{
				mediaPlayer = new MediaPlayer();
				mediaPlayer.SetOnBufferingUpdateListener(this);
				mediaPlayer.SetOnCompletionListener(this);
			}
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();
			if (mediaPlayer != null)
			{
				// Queued progress updates are removed first, so none of them runs against the
				// released player.
				handler.RemoveCallbacksAndMessages(null);
				mediaPlayer.Stop();
				mediaPlayer.Release();
				mediaPlayer = null;
				mediaFileLengthInMilliseconds = 0;
			}
		}

		private void PrimarySeekBarProgressUpdater()
		{
			// For example, 30000 ms played of 120000 ms gives 0.25 * 100 = 25. The loop posts
			// itself again only while playing.
			seekBarProgress.Progress = (int)(((float)mediaPlayer.CurrentPosition / mediaFileLengthInMilliseconds) * 100);
			if (mediaPlayer.IsPlaying)
			{
				handler.PostDelayed(() => this.PrimarySeekBarProgressUpdater(), 1000);
			}
		}

		private void ButtonPlayPauseClick(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(Url))
			{
				return;
			}

			if (mediaFileLengthInMilliseconds == 0)
			{
				try
				{
					mediaPlayer.SetDataSource(Url);
					mediaPlayer.Prepare(); // might take long! (for buffering, etc)
				}
				catch
				{
					// Reset returns the player to idle, so a later press can call SetDataSource
					// again; the duration stays 0.
					mediaPlayer.Reset();
					return;
				}

				mediaFileLengthInMilliseconds = mediaPlayer.Duration; // this is the time (TOTAL Duration)
			}
			if (!mediaPlayer.IsPlaying)
			{
				mediaPlayer.Start();
				buttonPlayPause.SetImageResource(pauseIconResource);
			}
			else
			{
				mediaPlayer.Pause();
				buttonPlayPause.SetImageResource(playIconResource);
			}
			this.PrimarySeekBarProgressUpdater();
		}

		public void OnBufferingUpdate(MediaPlayer mp, int percent)
		{
			seekBarProgress.SecondaryProgress = percent;
		}

		public void OnCompletion(MediaPlayer mp)
		{
			buttonPlayPause.SetImageResource(playIconResource);
		}

		public bool OnTouch(View v, MotionEvent e)
		{
			if (mediaPlayer.IsPlaying)
			{
				// The math is in whole steps: 120000 / 100 = 1200 ms, so progress 25 seeks to
				// 30000 ms. Returning false leaves the touch for the seek bar to handle.
				int playPositionInMilliseconds = (mediaFileLengthInMilliseconds / 100) * seekBarProgress.Progress;
				mediaPlayer.SeekTo(playPositionInMilliseconds);
			}
			return false;
		}
	}
}
