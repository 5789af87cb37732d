/*
 * An item with an integer Id and a selected flag.
 */
namespace Nortaren.ViewModels.Menu
{
    public interface ISelectable
    {
        int Id { get; set; }
        bool IsSelected { get; set; }
    }
}
