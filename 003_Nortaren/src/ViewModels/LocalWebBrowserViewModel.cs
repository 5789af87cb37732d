/*
 * Holds the URL for an in-app browser page; Init receives it as a navigation parameter, and
 * CancelCommand closes this view model.
 */
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Droid.Localization;

namespace Nortaren.ViewModels
{
    public class LocalWebBrowserViewModel : BaseViewModel
    {
        public string Url { get; set; }

        public ICommand CancelCommand
        {
            get
            {
                return new MvxCommand(() => { Close(this);});
            }
        }

        public void Init(string url)
        {
            Url = url;
        }
    }
}
