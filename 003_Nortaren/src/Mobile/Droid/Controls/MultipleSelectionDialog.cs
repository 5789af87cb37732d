/*
 * Shows a dialog that lists SourceItems as rows of the given control type, where several rows can
 * be checked. It starts from SelectedItems, and an optional select-all entry is passed to the
 * adapter. Show builds the view, adapter and dialog. Done compares the adapter's checked list with
 * the initial selection, reports the difference through ItemSelected and closes the dialog.
 * Cancelling closes the dialog without raising any event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Droid.Adapters;
using Nortaren.Mobile.Droid.Controls.Dialogs;
using Nortaren.Mobile.Droid.Localization;

namespace Nortaren.Mobile.Droid.Controls
{
    public class MultipleSelectionDialog<TItemControl, TItemDataModel> 
        where TItemControl : View, IDialogListItemControl<TItemDataModel>, new()
    {
        #region members

        Dialog dialog;
        Context context;
        ListView dialogListView;
        TextView headerTextView;

        public event EventHandler<SelectionChangedEventArgs> ItemSelected;
        #endregion

        #region properties
        public List<TItemDataModel> SourceItems
        {
            get;
            private set;
        }

        public List<TItemDataModel> SelectedItems
        {
            get;
            private set;
        }

        public TItemDataModel SelectAllItem
        {
            get;
            private set;
        }

        /// <summary>
        /// Read only inside Show, so it must be set before Show is called; when it is null the
        /// header is hidden.
        /// </summary>
        public string PopupTitle
        {
            get;
            set;
        }
        #endregion

        public MultipleSelectionDialog(Context context, List<TItemDataModel> sourceItems, List<TItemDataModel> selectedItems, TItemDataModel selectAllItem)
        {
            this.context = context;
            SourceItems = sourceItems;
            SelectedItems = selectedItems;
            SelectAllItem = selectAllItem;
        }

        public void Show()
        {
            LayoutInflater mInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            View v = mInflater.Inflate(Resource.Layout.MultipleSelectionDialogLayout, null);

            headerTextView = v.FindViewById<TextView>(Resource.Id.headerTextView);
            dialogListView = v.FindViewById<ListView>(Resource.Id.mainDialogListView);
            // The adapter receives the source list, the initial selection and the select-all item,
            // and later exposes the rows checked so far as CheckedList.
            dialogListView.Adapter = new UniversalDialogListAdapter<TItemControl, TItemDataModel>(context, SourceItems, SelectedItems, SelectAllItem);

            if (PopupTitle != null)
            {
                headerTextView.Text = PopupTitle;
            }
            else
                headerTextView.Visibility = ViewStates.Gone;

            TextView doneTextView = v.FindViewById<TextView>(Resource.Id.doneTextView);
            doneTextView.Text = ViewLocalizationStrings.Instance.SendExpertMessagePageDone;
            doneTextView.SetTextColor(Color.ParseColor(ViewModels.BaseViewModel.StaticAccentColor));
            doneTextView.Click += DoneButtonClick;
            doneTextView.Visibility = ViewStates.Visible;

            dialog = new Dialog(context);
            dialog.SetContentView(v);
            // A transparent window background lets only the inflated layout's own background show
            // instead of the default dialog frame.
            dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            dialog.CancelEvent += DialogCanceled;
            dialog.Show();
        }

        private void DialogCanceled(object sender, EventArgs e)
        {
            dialog.Dismiss();
        }

        private void DoneButtonClick(object sender, EventArgs e)
        {
            // Without subscribers the selection is never read and the dialog simply closes.
            if (ItemSelected != null)
            {
                IEnumerable<TItemDataModel> checkedList = ((UniversalDialogListAdapter<TItemControl, TItemDataModel>)dialogListView.Adapter).CheckedList;

                // The first sequence holds items that were initially selected but are now
                // unchecked, and the second holds newly checked items; for initial {A, B} and
                // checked {B, C} they are {A} and {C}. Both are deferred LINQ queries using
                // default equality, evaluated when a handler enumerates them.
                SelectionChangedEventArgs args = new SelectionChangedEventArgs(SelectedItems.Except(checkedList), checkedList.Except(SelectedItems));

                ItemSelected(this, args);
            }
                
            dialog.Dismiss();
        }
    }
}
