/*
 * Survey control kinds, numbered explicitly from zero to four.
 */
namespace Nortaren.ViewModels.Survey
{
    public enum ControlType
    {
        CheckBox = 0,
        EditBox = 1,
        MultilineEditBox = 2,
        RadioGroup = 3,
        TextView = 4
    }
}
