/*
 * Kinds of note; values start at 1, so zero matches no member.
 */
namespace Nortaren.ViewModels.Notes
{
    public enum NoteType
    {
        Person = 1,
        Event = 2,
        Company = 3,
        Note = 4
    }
}
