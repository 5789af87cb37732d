// Stand-in of the device (Mono.Android): Android.Views.Animations; an animation started on a view ends on the UI thread after its duration (nothing is drawn).
using System;
using Android.Content;

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		public class AnimationEndEventArgs : EventArgs { public AnimationEndEventArgs(Animation a) { Animation = a; } public Animation Animation { get; private set; } }

		bool cancelled;

		public Animation() { }
		internal Animation(int resourceId) { ResourceId = resourceId; }
		public int ResourceId { get; private set; }
		public long Duration { get; set; }

		public event EventHandler<AnimationEndEventArgs> AnimationEnd;
		public void Cancel() { cancelled = true; }

		internal void Run(View view)
		{
			cancelled = false;
			view.PostDelayed(() => { if (!cancelled && AnimationEnd != null) AnimationEnd(this, new AnimationEndEventArgs(this)); }, Duration);
		}
	}

	public static class AnimationUtils
	{
		public static Animation LoadAnimation(Context context, int id) { return new Animation(id); }
	}
}
