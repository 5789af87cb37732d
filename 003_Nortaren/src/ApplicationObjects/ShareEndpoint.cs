/*
 * Share targets; All is zero, so it is the enum's default value.
 */
namespace Nortaren.ApplicationObjects
{
    public enum ShareEndpoint
    {
        All = 0,
        Twitter = 1
    }
}
