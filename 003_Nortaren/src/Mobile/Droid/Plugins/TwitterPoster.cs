/*
 * Builds a send intent limited to the Twitter package and starts it from the current top activity.
 * A given photo is written to tweet.jpg in the activity's cache directory and attached as a file
 * URI, and the type becomes JPEG.
 */
using System;
using System.IO;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;

namespace Nortaren.Mobile.Droid.Plugins
{
	/// <summary>
	/// Hands a tweet to the Twitter app: the text, and the photo when there is one.
	/// </summary>
	public static class TwitterPoster
	{
		public const string TwitterPackage = "com.twitter.android";

		public static void Tweet(string text, byte[] photo, Action posted)
		{
			var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
			var intent = new Intent(Intent.ActionSend);
			intent.SetPackage(TwitterPackage);
			intent.PutExtra(Intent.ExtraText, text);
			intent.SetType("text/plain");
			if (photo != null)
			{
				var file = Path.Combine(activity.CacheDir.AbsolutePath, "tweet.jpg");
				File.WriteAllBytes(file, photo);
				intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse("file://" + file));
				intent.SetType("image/jpeg");
			}
			activity.StartActivity(intent);
			// posted runs right after the activity starts, not after the tweet is sent.
			if (posted != null)
				posted();
		}
	}
}
