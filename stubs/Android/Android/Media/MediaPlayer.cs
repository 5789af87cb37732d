// Stand-in of the device (Mono.Android): Android.Media.MediaPlayer; it keeps the play state and position by the clock, plays no sound, and reports completion when the track's time is up.
using System;
using System.Diagnostics;

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object
	{
		public interface IOnBufferingUpdateListener { void OnBufferingUpdate(MediaPlayer mp, int percent); }
		public interface IOnCompletionListener { void OnCompletion(MediaPlayer mp); }

		// The length the stand-in gives every track, in milliseconds.
		public static int TrackDuration = 180000;

		readonly Stopwatch clock = new Stopwatch();
		int startPosition;
		bool prepared;
		IOnBufferingUpdateListener buffering;
		IOnCompletionListener completion;

		public string DataSource { get; private set; }
		public bool IsPlaying { get { return clock.IsRunning && Position < Duration; } }
		/// <summary>
		/// Once prepared, any data source gives TrackDuration, and before that it gives 0; Android
		/// reads the length of the track itself.
		/// </summary>
		public int Duration { get { return prepared ? TrackDuration : 0; } }
		public int CurrentPosition { get { return Math.Min(Position, Duration); } }
		int Position { get { return startPosition + (int)clock.ElapsedMilliseconds; } }


		public void SetDataSource(string path) { DataSource = path; }
		public void Prepare() { prepared = true; if (buffering != null) buffering.OnBufferingUpdate(this, 100); }
		public void Start()
		{
			if (!prepared) return;
			clock.Start();
			Android.OS.Looper.MainLooper.PostDelayed(() => { if (clock.IsRunning && Position >= Duration) Complete(); }, Math.Max(0, Duration - Position));
		}
		void Complete()
		{
			clock.Reset(); startPosition = Duration;
			if (completion != null) completion.OnCompletion(this);
		}
		public void Pause() { if (!clock.IsRunning) return; startPosition = CurrentPosition; clock.Reset(); }
		public void Stop() { startPosition = 0; clock.Reset(); prepared = false; }
		public void SeekTo(int msec) { var running = clock.IsRunning; startPosition = Math.Max(0, Math.Min(msec, Duration)); clock.Reset(); if (running) Start(); }
		public void Release() { Stop(); DataSource = null; }
		public void Reset() { Release(); }
		public void SetOnBufferingUpdateListener(IOnBufferingUpdateListener l) { buffering = l; }
		public void SetOnCompletionListener(IOnCompletionListener l) { completion = l; }
	}
}
