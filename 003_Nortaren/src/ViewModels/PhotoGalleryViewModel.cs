/*
 * Gallery view model that receives its list of links through NavigationServiceExtender by a
 * numeric key, then finds the starting photo. IndexOf yields -1 when startFrom is absent. Both
 * properties are announced after loading so the view can bind to them.
 */
using System;
using System.Collections.Generic;
using Nortaren.Helpers;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Nortaren.ViewModels
{
    public class PhotoGalleryViewModel : BaseViewModel
    {
        public List<string> PhotoLinks
        {
            get;
            set;
        }

        public int StartIndex
        {
            get;
            set;
        }


        public void Init(long photoLinksKey, string startFrom)
        {
            PhotoLinks = NavigationServiceExtender.Get<List<string>>(photoLinksKey);

            StartIndex = PhotoLinks.IndexOf(startFrom);

            RaisePropertyChanged(() => PhotoLinks);
            RaisePropertyChanged(() => StartIndex);
        }

        public void Close()
        {
            Close(this);
        }
    }
}
