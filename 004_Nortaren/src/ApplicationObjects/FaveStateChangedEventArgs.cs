/*
 * Carries the entity whose favorite state flipped and its new state, where true means it is now a
 * favorite.
 */
using System;
using Nortaren.Mobile.Core.BL.Contracts;

namespace Nortaren.ApplicationObjects
{
	public sealed class FaveStateChangedEventArgs : EventArgs
	{
		public BusinessEntityBase Item;
		public bool State;

		public FaveStateChangedEventArgs(BusinessEntityBase item, bool state)
		{
			Item = item;
			State = state;
		}
	}
}
