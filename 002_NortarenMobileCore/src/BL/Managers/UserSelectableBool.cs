/*
 * Four states pairing a true/false value with either Selected or Predefined.
 */
namespace Nortaren.Mobile.Core.BL.Managers
{
    public enum UserSelectableBool
    {
        SelectedFalse,
        SelectedTrue,
        PredefinedFalse,
        PredefinedTrue
    }
}
