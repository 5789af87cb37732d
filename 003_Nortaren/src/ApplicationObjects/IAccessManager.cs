/*
 * Contract for checking access to an area asynchronously, reporting two flags through a callback.
 */
using System;

namespace Nortaren.ApplicationObjects
{
    public interface IAccessManager
    {
        void Cancel();
        void FinishUserCheck();
        void CheckAccessAsync(AccessAreas area, Action<bool, bool> callback);
    }
}
