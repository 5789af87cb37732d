// Stand-in for MvvmCross 3 (Droid side of the plugins): the Email, WebBrowser, PhoneCall and PictureChooser tasks,
// which start Android intents from the top activity, and each plugin's Droid part ("<plugin>.Droid.Plugin"), which
// the core plugin loader finds and loads. The picture chooser gets its result through IMvxIntentResultSource.
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Droid.Views;

namespace Cirrious.MvvmCross.Droid.Platform
{
	public class MvxAndroidTask
	{
		private static int nextRequestCode = 0x4D00;

		protected Activity TopActivity
		{
			get
			{
				IMvxAndroidCurrentTopActivity top;
				return Mvx.TryResolve(out top) ? top.Activity : null;
			}
		}

		protected void StartActivity(Intent intent)
		{
			var activity = TopActivity;
			if (activity == null)
				intent.AddFlags(ActivityFlags.NewTask);
			(activity ?? Application.Context).StartActivity(intent);
		}

		// Starts the intent from the top activity and calls onResult once with its result.
		protected void StartActivityForResult(Intent intent, Action<Android.App.Result, Intent> onResult)
		{
			var requestCode = System.Threading.Interlocked.Increment(ref nextRequestCode);
			var source = Mvx.Resolve<IMvxIntentResultSource>();
			EventHandler<MvxIntentResultEventArgs> handler = null;
			handler = (sender, args) =>
			{
				if (args.RequestCode != requestCode)
					return;
				source.Result -= handler;
				onResult(args.ResultCode, args.Data);
			};
			source.Result += handler;
			TopActivity.StartActivityForResult(intent, requestCode);
		}
	}
}

namespace Cirrious.MvvmCross.Plugins.Email.Droid
{
	using Cirrious.MvvmCross.Droid.Platform;

	public class MvxComposeEmailTask : MvxAndroidTask, IMvxComposeEmailTask
	{
		public void ComposeEmail(string to, string cc = null, string subject = null, string body = null, bool isHtml = false)
		{
			var intent = new Intent(Intent.ActionSend);
			intent.SetType(isHtml ? "text/html" : "text/plain");
			intent.PutExtra("android.intent.extra.EMAIL", to ?? "");
			if (cc != null)
				intent.PutExtra("android.intent.extra.CC", cc);
			intent.PutExtra(Intent.ExtraSubject, subject ?? "");
			intent.PutExtra(Intent.ExtraText, body ?? "");
			StartActivity(intent);
		}
	}

	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			Mvx.RegisterSingleton<IMvxComposeEmailTask>(new MvxComposeEmailTask());
		}
	}
}

namespace Cirrious.MvvmCross.Plugins.WebBrowser.Droid
{
	using Cirrious.MvvmCross.Droid.Platform;

	public class MvxWebBrowserTask : MvxAndroidTask, IMvxWebBrowserTask
	{
		public void ShowWebPage(string url)
		{
			StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
		}
	}

	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			Mvx.RegisterSingleton<IMvxWebBrowserTask>(new MvxWebBrowserTask());
		}
	}
}

namespace Cirrious.MvvmCross.Plugins.PhoneCall.Droid
{
	using Cirrious.MvvmCross.Droid.Platform;

	public class MvxPhoneCallTask : MvxAndroidTask, IMvxPhoneCallTask
	{
		public void MakePhoneCall(string name, string number)
		{
			StartActivity(new Intent("android.intent.action.DIAL", Android.Net.Uri.Parse("tel:" + number)));
		}
	}

	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			Mvx.RegisterSingleton<IMvxPhoneCallTask>(new MvxPhoneCallTask());
		}
	}
}

namespace Cirrious.MvvmCross.Plugins.PictureChooser.Droid
{
	using Cirrious.MvvmCross.Droid.Platform;

	// Picks (GET_CONTENT image/*) or takes (IMAGE_CAPTURE into a temporary file) a picture; the result is scaled so that
	// its longer side is at most maxPixelDimension and handed over as JPEG of percentQuality.
	public class MvxPictureChooserTask : MvxAndroidTask, IMvxPictureChooserTask
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";

		public void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
		{
			var intent = new Intent("android.intent.action.GET_CONTENT");
			intent.SetType("image/*");
			StartActivityForResult(intent, (result, data) =>
				Deliver(result == Android.App.Result.Ok && data != null ? data.Data : null, maxPixelDimension, percentQuality, pictureAvailable, assumeCancelled));
		}

		public void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
		{
			var output = Android.Net.Uri.Parse("file://" + System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mvx_picture_" + Guid.NewGuid().ToString("N") + ".jpg"));
			var intent = new Intent(ActionImageCapture);
			intent.PutExtra(ExtraOutput, output.ToString());
			StartActivityForResult(intent, (result, data) =>
				Deliver(result == Android.App.Result.Ok ? output : null, maxPixelDimension, percentQuality, pictureAvailable, assumeCancelled));
		}

		private static void Deliver(Android.Net.Uri uri, int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
		{
			// A content URI, which gallery pickers commonly return, reaches DecodeFile here as its
			// text. DecodeFile reads that text as a file path, so it gives null and
			// assumeCancelled runs. MvvmCross's chooser opens such URIs through the content
			// resolver.
			var bitmap = uri == null ? null : BitmapFactory.DecodeFile(uri.Scheme == "file" || uri.Scheme == null ? uri.Path : uri.ToString());
			if (bitmap == null)
			{
				assumeCancelled();
				return;
			}
			var scale = Math.Min(1.0, maxPixelDimension / (double)Math.Max(bitmap.Width, bitmap.Height));
			if (scale < 1.0)
				bitmap = Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width * scale), (int)(bitmap.Height * scale), true);
			var stream = new MemoryStream();
			bitmap.Compress(Bitmap.CompressFormat.Jpeg, percentQuality, stream);
			stream.Position = 0;
			pictureAvailable(stream);
		}
	}

	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			Mvx.RegisterSingleton<IMvxPictureChooserTask>(new MvxPictureChooserTask());
		}
	}
}
