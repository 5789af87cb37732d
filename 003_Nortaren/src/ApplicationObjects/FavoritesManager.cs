/*
 * Toggles whether an entity is a favorite in a named collection and tells listeners about it. Both
 * ChangeFaveState overloads go through ChangeFavoriteState. That method flips the stored state
 * through DataManager, raises LocalFaveStateChanged and records a vote. Each overload then raises
 * its own event with the new state. Every event starts with an empty handler, so raising one never
 * needs a null check.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ApplicationObjects
{
	public class FavoritesManager : MvxNavigatingObject, IFavoritesManagerClient, IFavoritesManager
	{
	    /// <summary>
	    /// Only reads the stored state; nothing is toggled or raised.
	    /// </summary>
	    public static bool GetFaveState<T> (T item, string internalCollectionName) where T : BusinessEntityBase
	    {
            return DataManager.IsFavoriteItem (item, internalCollectionName);
	    }

        public event EventHandler<FaveStateChangedEventArgs> FaveStateChanged = (param0, param1) => { };
        public event EventHandler<FaveStateChangedEventArgs> LocalFaveStateChanged = (param0, param1) => { };
		public event EventHandler<NotEventFaveStateChangedEventArgs> NotEventFaveStateChanged = (param0, param1) => { };
		public event EventHandler<AlarmsSettingChangedEventArgs> AlarmsSettingChanged = (param0, param1) => { };

        public void ChangeFaveState<T> (ListItemViewModel<T> item, string internalCollectionName) where T : BusinessEntityBase
        {
            var state = ChangeFavoriteState(item.Item, internalCollectionName);
            // ChangeFavoriteState returns the state before the toggle, so the new state is its
            // negation: an item that was a favorite returns true and the event reports false.
            FaveStateChanged(this, new FaveStateChangedEventArgs<T>(item, !state, internalCollectionName));
        }

        public void ChangeFaveState (BusinessEntityBase item, string internalCollectionName)
        {
            var state = ChangeFavoriteState(item, internalCollectionName);
            NotEventFaveStateChanged(this, new NotEventFaveStateChangedEventArgs(item, !state, internalCollectionName));
        }

        private bool ChangeFavoriteState (BusinessEntityBase item, string internalCollectionName)
        {
            var isFav = DataManager.IsFavoriteItem(item, internalCollectionName);
            if (isFav)
            {
                DataManager.UnfaveItem(item, internalCollectionName);
            }
            else
            {
                DataManager.FaveItem(item, internalCollectionName);
            }
            // Raised with null args, so handlers must not read the args.
            LocalFaveStateChanged(this, null);

            // A vote of 1 is recorded when the item becomes a favorite and 0 when it stops being
            // one.
            VotesManager.SetVote(internalCollectionName, item.ID, isFav ? 0 : 1);
            return isFav;
        }

        /// <summary>
        /// Only raises AlarmsSettingChanged with the given state; nothing is stored here.
        /// </summary>
        public void ChangeAlarmsSettins(bool newState)
        {
            AlarmsSettingChanged(this, new AlarmsSettingChangedEventArgs(newState));
        }
	}
}
