/*
 * Android dialog list item bound to a data model, with a checked state, a list position and a
 * check-change event.
 */
using System;
using Android.Widget;

namespace Nortaren.Mobile.Droid.Controls.Dialogs
{
    public interface IDialogListItemControl<TItemDataModel>
    {
        event EventHandler<CompoundButton.CheckedChangeEventArgs> CheckedChange;
        TItemDataModel DataModel { get; set; }
        bool Checked { get; set; }
        int Position { get; set; }
    }
}
