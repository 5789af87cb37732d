/*
 * Page model for the about-conference screen; it adds only a read-only Url to what BaseViewModel
 * provides.
 */
using Nortaren.ViewModels;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.ViewModels
{
    public class AboutConferenceViewModel : BaseViewModel
    {
        public AboutConferenceViewModel()
        {
        }

        public string Url
        {
            get
            {
                return "";
            }
        }
    }
}
