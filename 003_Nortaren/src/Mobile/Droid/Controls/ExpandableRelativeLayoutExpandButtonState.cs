/*
 * Three states for the expand button of an expandable relative layout.
 */
namespace Nortaren.Mobile.Droid.Controls
{
    public enum ExpandableRelativeLayoutExpandButtonState
    {
        expanded,
        collaspsed,
        hiden
    }
}
