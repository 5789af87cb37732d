/*
 * Event data that carries a collection's internal name and one integer indicator value. Both are
 * set once in the constructor and are read-only afterwards.
 */
using System;

namespace Nortaren.ApplicationObjects
{
    public class IndicatorStateChangedEventArgs : EventArgs
    {
        public IndicatorStateChangedEventArgs (string internalCollectionName, int indicatorValue)
        {
            InternalCollectionName = internalCollectionName;
            IndicatorValue = indicatorValue;
        }

        public string InternalCollectionName { get; private set; }
        public int IndicatorValue { get; private set; }
    }
}
