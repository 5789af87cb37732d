/*
 * When IShareSource raises ShareShown, opens the system share chooser with a plain-text send
 * intent. It uses the static Context, which must be set from outside; without it the request is
 * dropped.
 */
using Cirrious.CrossCore;
using Nortaren.ApplicationObjects;
using Android.Content;

namespace Nortaren.Mobile.Droid.ServiceConsumers
{
	public class ShareDisplayer
	{
		public static Context Context;

		public ShareDisplayer (Context applicationContext)
		{
			var source = Mvx.Resolve<IShareSource> ();
			source.ShareShown += (sender, args) => {
				ShowShare (args.Subject, args.Text, args.Link);
			};
		}			

		private void ShowShare (string subject, string text, string link)
		{
			if (Context != null) {
				var shareIntent = new Intent (Android.Content.Intent.ActionSend);
				shareIntent.PutExtra (Intent.ExtraSubject, subject);
				// Text and link are joined with a space, so "Hi" and "L" give "Hi L", and a null
				// link leaves "Hi " with a trailing space.
				shareIntent.PutExtra (Intent.ExtraText, text + " " + link);
				shareIntent.SetType ("text/plain");
				Context.StartActivity (Intent.CreateChooser (shareIntent, "Поделиться"));
			}
		}
	}
}
