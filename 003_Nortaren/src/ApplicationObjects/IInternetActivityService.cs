/*
 * Signals when the internet activity display is shown or hidden.
 */
using System;

namespace Nortaren.ApplicationObjects
{
    public interface IInternetActivityService
    {
        event EventHandler ActivityShown;
        event EventHandler ActivityHidden;
    }
}
