/*
 * Event data for a favorite being toggled. The abstract base holds the new State and the
 * collection name. One sealed subclass is built from a list item view model and keeps both that
 * view model and its entity. The other is built from a bare entity.
 */
using System;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ApplicationObjects
{
	public abstract class FaveStateChangedEventArgs : EventArgs
	{
	    public bool State;
	    public string InternalCollectionName;

        /// <summary>
        /// Protected, so only the subclasses can create instances.
        /// </summary>
        protected FaveStateChangedEventArgs ()
	    {
	    }
	}

	public sealed class FaveStateChangedEventArgs<T> : FaveStateChangedEventArgs where T : BusinessEntityBase
	{
		public ListItemViewModel<T> Info;
		public BusinessEntityBase Item;

		public FaveStateChangedEventArgs (ListItemViewModel<T> item, bool state, string internalCollectionName)
		{
            Info = item;
			Item = item.Item;
			State = state;
			InternalCollectionName = internalCollectionName;
		}
	}
    public sealed class NotEventFaveStateChangedEventArgs : FaveStateChangedEventArgs
    {
        public BusinessEntityBase Item;

        public NotEventFaveStateChangedEventArgs (BusinessEntityBase item, bool state, string internalCollectionName)
        {
            Item = item;
            State = state;
            InternalCollectionName = internalCollectionName;
        }
    }
}
