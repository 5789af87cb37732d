/*
 * Adds favourite handling to list items backed by a BusinessEntityBase. LikeCommand asks the
 * resolved IFavoritesManager to change the item's favourite state within its collection. Both
 * favourite events from IFavoritesManagerClient only re-raise IsFavorite, which then reads the
 * state again from DataManager.
 */
#region using

using System.Linq.Expressions;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;

#endregion

namespace Nortaren.ViewModels.BasedViewModels
{
    public abstract class BusinessItemViewModel<TItem> : ListItemViewModel<TItem>
        where TItem : BusinessEntityBase
    {
        public BusinessItemViewModel()
        {
            // Each instance subscribes to both events as soon as it is constructed, before any
            // Item has been set.
            Mvx.Resolve<IFavoritesManagerClient>().FaveStateChanged += new WeakEventHandler<FaveStateChangedEventArgs>(OnFavoriteStateChanged).Handler;
            Mvx.Resolve<IFavoritesManagerClient>().LocalFaveStateChanged += new WeakEventHandler<FaveStateChangedEventArgs>(OnLocalFavoriteStateChanged).Handler;
            this.LikeCommand = new MvxCommand(this.ChangeFavoriteState);
        }

        public string CollectionName
        {
            get
            {
                return this.Item.CollectionName;
            }
        }

        public bool IsFavorite
        {
            get
            {
                // The null check short-circuits, so CollectionName, which dereferences Item, is
                // not read while no item is set.
                return this.Item != null && DataManager.IsFavoriteItem(this.Item, this.CollectionName);
            }
        }

        public ICommand LikeCommand { get; private set; }

        private void ChangeFavoriteState()
        {
            Mvx.Resolve<IFavoritesManager>().ChangeFaveState(this, this.Item.CollectionName);
        }

        private void OnFavoriteStateChanged(object sender, FaveStateChangedEventArgs e)
        {
            this.RaisePropertyChanged(() => this.IsFavorite);
        }

        private void OnLocalFavoriteStateChanged(object sender, FaveStateChangedEventArgs e)
        {
            this.RaisePropertyChanged(() => this.IsFavorite);
        }
    }
}
