/*
 * Shows a full-screen, transparent, untitled dialog containing the Dialog_Progress layout while
 * FragmentContainer navigates. Pressing Back while it is shown dismisses the dialog and then
 * passes the Back press on to the presenter's FragmentContainer. The spinner therefore never traps
 * navigation.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using Android.Views;
using Cirrious.CrossCore;

namespace Nortaren.Mobile.Droid.Views
{
	public class ProgressDialog : Android.Support.V4.App.DialogFragment, IDialogInterfaceOnKeyListener
	{
	    public override void OnStart()
	    {
	        base.OnStart();

            if (Dialog != null)
            {
                // Stretches the dialog window over the whole screen once the window exists.
                Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent);
            }
	    }

        public override void OnResume()
        {
            base.OnResume();

            if (Dialog == null || Dialog.Window == null)
                return;

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            SetStyle(StyleNoFrame, Resource.Style.CustomDialog);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            dialog.SetContentView(Resource.Layout.Dialog_Progress);
            // Registers OnKey below, so Back presses go to this dialog instead of closing it by
            // default.
            dialog.SetOnKeyListener(this);

            return dialog;
        }

	    public bool OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e)
	    {
            if (keyCode == Keycode.Back)
                {
                    if (Dialog != null)
                        Dialog.Dismiss();

                    NortarenPresenter presenter;
                    // The Back press is forwarded only when a NortarenPresenter can be resolved;
                    // true is returned either way, so the default dialog handling never runs.
                    if (Mvx.TryResolve(out presenter))
                    {
                        presenter.FragmentContainer.OnBackPressed();
                    }
                
                    return true;
                }

            return false;
	    }
	}
}
