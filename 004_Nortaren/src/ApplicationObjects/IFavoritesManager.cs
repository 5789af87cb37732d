/*
 * Contracts for changing an item's favorite state within a named collection and the alarms
 * setting, and for the events a client raises when either changes.
 */
using System;
using Nortaren.Mobile.Core.BL.Contracts;

namespace Nortaren.ApplicationObjects
{
    public interface IFavoritesManager
    {
        void ChangeFaveState(BusinessEntityBase item,string internalCollectionName);
        void ChangeAlarmsSettins(bool newState);
    }

	public interface IFavoritesManagerClient
	{
		event EventHandler<FaveStateChangedEventArgs> FaveStateChanged;
		event EventHandler<AlarmsSettingChangedEventArgs> AlarmsSettingChanged;
	}
}
