/*
 * Holds the text of a list subtitle for binding; the constructor sets it, and it can be changed
 * later.
 */
using System;
using System.Linq.Expressions;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Email;
using Cirrious.MvvmCross.Plugins.PhoneCall;
using Nortaren.Link;


namespace Nortaren.ViewModels
{
    public class ListSubtitleViewModel : BaseViewModel
    {
        public ListSubtitleViewModel(String subtitleText)
        {
            this.SubTitleText = subtitleText;
        }

		#region Properties

        public String SubTitleText { get; set; }

		#endregion
    }
}
