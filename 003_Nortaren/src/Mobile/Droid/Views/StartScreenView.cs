/*
 * Start screen with the header and menu hidden; it picks a landscape or portrait layout depending
 * on whether the activity is in tablet mode.
 */
using System.Threading;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.ViewModels.Menu;

namespace Nortaren.Mobile.Droid.Views
{
  public class StartScreenView : BaseView<StartScreenViewModel>
  {
    public StartScreenView()
    {
      IsHeaderHidden = true;
      IsMenuHidden = true;
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      // UpdateData is queued on a thread-pool thread before the base call, so inflation does not
      // wait for it and the update may still be running after the view is returned.
      ThreadPool.QueueUserWorkItem(o => ViewModel.UpdateData());
      base.OnCreateView(inflater, null, savedInstanceState);
      return this.BindingInflate(activity.IsInTabletMode ? Resource.Layout.start_screen_landscape : Resource.Layout.start_screen_portrait, null);
    }
  }
}
