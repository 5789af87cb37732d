/*
 * Generic base for list rows. It holds one item and calls the OnItemChanged hook only when
 * SetProperty reports a real change of Item. It binds TapCommand to the subclass's TapAction.
 */
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.ViewModels.BasedViewModels
{
    public abstract class ListItemViewModel<TItem> : BaseViewModel
        where TItem : class
    {
        private TItem item;

        public TItem Item
        {
            get { return item; }
            set
            {
                if (SetProperty(ref item, value, "Item"))
                    OnItemChanged();
            }
        }

        public MvxCommand TapCommand { get; private set; }

        public ListItemViewModel()
        {
            TapCommand = new MvxCommand(TapAction);
        }

        public void Update(TItem item)
        {
            Item = item;
        }

        protected virtual void OnItemChanged()
        {
        }

        protected abstract void TapAction();
    }
}
