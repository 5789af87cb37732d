/*
 * Carries whether user registration succeeded and the Guid of that user to event handlers.
 */
using System;

namespace Nortaren.Mobile.Core.BL.Managers
{
    public class EnsureUserRegistrationFinishedEventArgs : EventArgs
    {
        public EnsureUserRegistrationFinishedEventArgs(bool success, Guid userId)
        {
            Success = success;
            UserId = userId;
        }

        public bool Success { get; set; }
        public Guid UserId { get; set; }
    }
}
