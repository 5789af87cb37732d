/*
 * Events a subscriber can listen to for favorite-state changes, in three variants with their own
 * argument types, and for changes to the alarms setting.
 */
using System;

namespace Nortaren.ApplicationObjects
{
    public interface IFavoritesManagerClient
    {
        event EventHandler<FaveStateChangedEventArgs> FaveStateChanged;
        event EventHandler<FaveStateChangedEventArgs> LocalFaveStateChanged;
        event EventHandler<NotEventFaveStateChangedEventArgs> NotEventFaveStateChanged;

        /// <summary>
        /// Событие изменения состояния настроек будильников
        /// </summary>
        event EventHandler<AlarmsSettingChangedEventArgs> AlarmsSettingChanged;
    }
}
