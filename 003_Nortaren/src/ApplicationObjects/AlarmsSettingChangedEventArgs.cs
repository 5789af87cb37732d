using System;
namespace Nortaren.ApplicationObjects
{
	/// <summary>
	/// Event args used when the alarms setting changed
	/// </summary>
	public sealed class AlarmsSettingChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the value of the setting.
		/// </summary>
		public bool State;

		/// <summary>
		/// Initializes a new instance of the <see cref="AlarmsSettingChangedEventArgs"/> class.
		/// </summary>
		/// <param name="state">If set to <c>true</c> state.</param>
		public AlarmsSettingChangedEventArgs(bool state)
		{
			State = state;
		}
	}
}
