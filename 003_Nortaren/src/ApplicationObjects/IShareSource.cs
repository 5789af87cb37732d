/*
 * Exposes one event raised with ShareEventArgs when a share is shown.
 */
using System;
using Nortaren.Mobile.Core.BL.Managers;

namespace Nortaren.ApplicationObjects
{
    public interface IShareSource
    {
        event EventHandler<ShareEventArgs> ShareShown;
    }
}
