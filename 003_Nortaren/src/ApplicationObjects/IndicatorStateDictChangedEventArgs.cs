/*
 * Event data that carries a collection's internal name and a dictionary of integer indicators
 * keyed by string. The dictionary reference is stored as passed, so later changes to that
 * dictionary show through the event.
 */
using System;
using System.Collections.Generic;

namespace Nortaren.ApplicationObjects
{
    public class IndicatorStateDictChangedEventArgs : EventArgs
    {
        public IndicatorStateDictChangedEventArgs (string internalCollectionName, IDictionary<string, int> indicatorDict)
        {
            InternalCollectionName = internalCollectionName;
            IndicatorDict = indicatorDict;
        }

        public string InternalCollectionName { get; private set; }
        public IDictionary<string, int> IndicatorDict { get; private set; }
    }
}
