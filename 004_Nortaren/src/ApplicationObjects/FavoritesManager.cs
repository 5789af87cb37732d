/*
 * Toggles an entity's favorite status in a named collection through DataManager, broadcasts the
 * new state, and relays alarms-setting changes to subscribers. Both events are backed by fields
 * that start as an empty lambda, so they are raised without a null check. Their accessors swap the
 * delegate chain with a compare-exchange loop, so concurrent subscribe and unsubscribe calls do
 * not overwrite each other.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ApplicationObjects
{
	public class FavoritesManager : MvxApplicationObject, IFavoritesManagerClient, IFavoritesManager
	{
		/// <summary>
		/// Outside code cannot remove this private no-op lambda, so it stays in the chain and the
		/// field does not become null when subscribers leave.
		/// </summary>
		private EventHandler<FaveStateChangedEventArgs> _faveStateChanged = (s, e) => { };
		private EventHandler<AlarmsSettingChangedEventArgs> _alarmsSettingChanged = (s, e) => { };

	    public FavoritesManager()
	    {
	        
	    }

		public event EventHandler<FaveStateChangedEventArgs> FaveStateChanged
		{
			add
			{
				EventHandler<FaveStateChangedEventArgs> handler = _faveStateChanged;
				EventHandler<FaveStateChangedEventArgs> assumed;

				// CompareExchange returns the value it found, which equals assumed only if no
				// other thread replaced the chain since it was read; otherwise the loop retries
				// with the newer chain.
				do
				{
					assumed = handler;
					EventHandler<FaveStateChangedEventArgs> desired = (EventHandler<FaveStateChangedEventArgs>) Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _faveStateChanged, desired, assumed);
				}
				while (handler != assumed);
			}
			remove
			{
				EventHandler<FaveStateChangedEventArgs> handler = _faveStateChanged;
				EventHandler<FaveStateChangedEventArgs> assumed;

				do
				{
					assumed = handler;
					EventHandler<FaveStateChangedEventArgs> desired = (EventHandler<FaveStateChangedEventArgs>) Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _faveStateChanged, desired, assumed);
				}
				while (handler != assumed);
			}
		}

		public event EventHandler<AlarmsSettingChangedEventArgs> AlarmsSettingChanged
		{
			add
			{
				EventHandler<AlarmsSettingChangedEventArgs> handler = _alarmsSettingChanged;
				EventHandler<AlarmsSettingChangedEventArgs> assumed;

				// Same compare-exchange loop as FaveStateChanged.
				do
				{
					assumed = handler;
					EventHandler<AlarmsSettingChangedEventArgs> desired = (EventHandler<AlarmsSettingChangedEventArgs>) Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _alarmsSettingChanged, desired, assumed);
				}
				while (handler != assumed);
			}
			remove
			{
				EventHandler<AlarmsSettingChangedEventArgs> handler = _alarmsSettingChanged;
				EventHandler<AlarmsSettingChangedEventArgs> assumed;

				do
				{
					assumed = handler;
					EventHandler<AlarmsSettingChangedEventArgs> desired = (EventHandler<AlarmsSettingChangedEventArgs>) Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _alarmsSettingChanged, desired, assumed);
				}
				while (handler != assumed);
			}
		}

		/// <summary>
		/// Reads the current state, stores the opposite through DataManager, then raises the
		/// negation. For example, an item that is already a favorite is unfaved and reported with
		/// State false.
		/// </summary>
		public void ChangeFaveState(BusinessEntityBase item, String internalCollectionName)
		{
			var itemIsFavorite = DataManager.IsFavoriteItem(item, internalCollectionName);

			if (itemIsFavorite)
				DataManager.UnfaveItem(item, internalCollectionName);
			else
				DataManager.FaveItem(item, internalCollectionName);

			_faveStateChanged(this, new FaveStateChangedEventArgs(item, !itemIsFavorite));
		}

		/// <summary>
		/// The state is not stored here; it only goes to AlarmsSettingChanged subscribers.
		/// </summary>
		public void ChangeAlarmsSettins(Boolean newState)
		{
			_alarmsSettingChanged(this, new AlarmsSettingChangedEventArgs(newState));
		}
	}
}
