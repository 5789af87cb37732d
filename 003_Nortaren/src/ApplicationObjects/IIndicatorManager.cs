/*
 * Exposes two events for indicator state changes, each with its own argument type.
 */
using System;

namespace Nortaren.ApplicationObjects
{
    public interface IIndicatorManager
    {
        event EventHandler<IndicatorStateChangedEventArgs> IndicatorStateChanged;
        event EventHandler<IndicatorStateDictChangedEventArgs> IndicatorStateDictChanged;
    }
}
