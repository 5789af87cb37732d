/*
 * Turns IMessageSource events into UI. Errors become alert dialogs, plain messages become short
 * toasts, and prompts become OK/Cancel dialogs whose choice is reported back as a bool. All of
 * them use the static Context, which must be set from outside; while it is null, each request is
 * dropped without any callback.
 */
using Cirrious.CrossCore;
using Nortaren.ApplicationObjects;
using System;
using Android.Content;
using Android.App;
using Android.Widget;
using Nortaren.Mobile.Droid.Localization;

namespace Nortaren.Mobile.Droid.ServiceConsumers
{
	public class MessageDisplayer
	{
		public static Context Context;

		public MessageDisplayer (Context applicationContext)
		{		
			var source = Mvx.Resolve<IMessageSource> ();
			source.ErrorReported += (sender, args) => {
				ShowError (args.Title, args.Message);
			};
			source.MessageShown += (sender, args) => {
				ShowMessage (args.Message);					
			};
			source.PromptShown += (sender, args) => {
				ShowPrompt (args.Message, args.Callback);
			};
		}

		private void ShowError (string title, string message)
		{				
			if (Context != null) {
				var dialog = new AlertDialog.Builder (Context).Create ();
				// A null title falls back to the localized error caption. The OK handler is empty
				// because a button click already dismisses the dialog.
				dialog.SetTitle (title ?? ViewLocalizationStrings.Instance.MessageDiaplayerErrorText);
				dialog.SetMessage (message);
				dialog.SetButton (ViewLocalizationStrings.Instance.MessageDiaplayerOkText, (s, e) => {
				});
				dialog.Show ();
			}
		}

		private void ShowPrompt (string message, Action<bool> callback)
		{
			if (Context != null) {
				var dialog = new AlertDialog.Builder (Context).Create ();
				dialog.SetMessage (message);
				dialog.SetButton (ViewLocalizationStrings.Instance.MessageDiaplayerOkText, (s, e) => {
					SendCallback (true, callback);
				});
				dialog.SetButton2 (ViewLocalizationStrings.Instance.MessageDiaplayerCancelText, (s, e) => {
					SendCallback (false, callback);
				});
				// Cancelling the dialog, for example with the back key, counts as a refusal just
				// like the Cancel button, so the caller gets false.
				dialog.CancelEvent += (s, e) => {
					SendCallback (false, callback);
				};
				dialog.Show ();
			}
		}

		/// <summary>
		/// Allows prompts that were raised without a callback.
		/// </summary>
		private void SendCallback (bool result, Action<bool> callback)
		{
			if (callback != null) {
				callback (result);
			}
		}

		private void ShowMessage (string message)
		{
			if (Context != null) {
				Toast.MakeText (Context, message, ToastLength.Short).Show ();
			}
		}
	}
}
