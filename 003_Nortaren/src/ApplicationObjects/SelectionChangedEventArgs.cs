using System;
using System.Collections;

namespace Nortaren.ApplicationObjects
{
    /// <summary>
    /// The items taken out of and put into a selection.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs (IEnumerable removedItems, IEnumerable addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IEnumerable RemovedItems { get; private set; }
        public IEnumerable AddedItems { get; private set; }
    }
}
