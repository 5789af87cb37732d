/*
 * Base for one list row. It keeps the data item and the collection names that decide where a tap
 * navigates, and wires TapCommand to the subclass's TapAction.
 */
using Cirrious.MvvmCross.Commands;
using Nortaren.Mobile.Core.BL.Contracts;
using System.Collections.Generic;

namespace Nortaren.ViewModels.BasedViewModels
{
    public abstract class ListItemViewModel<TItem> : BaseViewModel
    {
        protected Dictionary<string, string> collectionNames;

        public TItem Item { get; set; }
        public MvxRelayCommand TapCommand { get; set; }

        protected abstract void TapAction();

        public ListItemViewModel()
        {
            // The lambda defers the call, so the override runs when the command executes, not
            // during base construction.
            TapCommand = new MvxRelayCommand(() => TapAction());
        }

        public void Update(TItem item, Dictionary<string, string> collectionNames)
        {
            this.collectionNames = collectionNames;
            Item = item;
        }
    }
}
