/*
 * Wraps a MenuListItem for display and handles taps in the menu list.
 */
namespace Nortaren.ViewModels.Menu
{
    using System;

    using Cirrious.MvvmCross.Interfaces.ViewModels;

    using Nortaren.ViewModels.BasedViewModels;

    public class MenuListItemViewModel : ListItemViewModel<MenuListItem>
    {
        /// <summary>
        /// Because the event is static, ClearTop reaches every subscriber regardless of which item
        /// raises it; it is raised with null sender and arguments.
        /// </summary>
        public static event EventHandler ClearTopReqested;

        public static void ClearTop()
        {
            if (ClearTopReqested != null)
            {
                ClearTopReqested(null, null); 
            }
        }

        /// <summary>
        /// Raises a change for Item because the wrapped flag has no notification of its own.
        /// </summary>
        public bool IsSelected
        {
            get 
            {
                return this.Item.IsSelected;
            }

            set 
            {
                this.Item.IsSelected = value; 
                this.RaisePropertyChanged("Item");
            }
        }

        protected override void TapAction()
        {
            // Every target except the conference list becomes the selected entry and raises
            // ClearTop before navigating. The conference list opens without changing the
            // selection.
            if (this.Item.NavigationViewModelString != "Nortaren.ViewModels.Conferences.ConferenceListViewModel")
            {
                MenuListViewModel.Instance.SelectedMeniItemId = this.Item.Id;
                MenuListItemViewModel.ClearTop();
            }

            this.RequestNavigate(this.Item.NavigationViewModelType, this.Item.NavigationParams, true, new MvxRequestedBy());
        }

        public override string Title
        {
            get
            {
                return this.Item.Title;
            }
        }
    }
}
