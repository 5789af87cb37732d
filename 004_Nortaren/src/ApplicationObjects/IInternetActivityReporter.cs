/*
 * Contract for counting internet activity up, down, or back to zero.
 */
namespace Nortaren.ApplicationObjects
{
    public interface IInternetActivityReporter
    {
        void AddInternetActivity();
        void RemoveInternetActivity();
        void ResetInternetActivity();
    }

    

}
