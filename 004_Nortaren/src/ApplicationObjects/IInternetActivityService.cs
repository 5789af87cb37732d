/*
 * Events signalling that internet activity should be shown or hidden.
 */
namespace Nortaren.ApplicationObjects
{
    using System;

    public interface IInternetActivityService
    {
        event EventHandler ActivityShown;
        event EventHandler ActivityHidden;
    }
}
