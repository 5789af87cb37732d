/*
 * Which list the events page shows; the values match the index passed to the page's switch
 * command, 0 and 1.
 */
namespace Nortaren.ViewModels.Program
{
    public enum EventsListPageState
    {
        Program=0,
        Favorites=1
    }
}
