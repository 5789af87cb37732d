/*
 * Carries the new alarms on/off state raised by FavoritesManager.ChangeAlarmsSettins.
 */
using System;

namespace Nortaren.ApplicationObjects
{
	public sealed class AlarmsSettingChangedEventArgs : EventArgs
	{
		public bool State;

		public AlarmsSettingChangedEventArgs(Boolean state)
		{
			State = state;
		}
	}
}
