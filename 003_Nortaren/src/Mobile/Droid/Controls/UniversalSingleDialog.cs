/*
 * Shows a single-choice dialog over SourceItems, reusing the multiple-selection layout, with
 * SelectedItem as the initial choice. When a row is picked, the adapter raises SelectionChanged.
 * The handler sets SelectedItem to the first checked item, raises ItemSelected and closes the
 * dialog at once, so no Done button is wired. Cancelling also raises ItemSelected, but with the
 * default value, which lets subscribers tell a cancel from a choice.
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
using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Controls
{
    /// <summary>
    /// Carries the chosen item, or the type's default value when the dialog was cancelled.
    /// </summary>
    public class UniversalSingleDialogSelectedEventArgs<TItemDataModel> : EventArgs
    {
        public TItemDataModel SelectedItem
        {
            get;
            set;
        }
    }


    public class UniversalSingleDialog<TItemControl, TItemDataModel> 
        where TItemControl : View, IDialogListItemControl<TItemDataModel>, new()
    {
        #region members

        Dialog dialog;
        Context context;
        ListView dialogListView;
        TextView headerTextView;

        public event EventHandler<UniversalSingleDialogSelectedEventArgs<TItemDataModel>> ItemSelected;
        #endregion

        #region properties
        public List<TItemDataModel> SourceItems
        {
            get;
            set;
        }

        public TItemDataModel SelectedItem
        {
            get;
            set;
        }

        public string PopupTitle
        {
            get;
            set;
        }
        #endregion

        public UniversalSingleDialog(Context context, List<TItemDataModel> sourceItems, TItemDataModel selectedItem)
        {
            this.context = context;
            SourceItems = sourceItems;
            SelectedItem = selectedItem;
        }

        public void Show()
        {
            LayoutInflater mInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            View v = mInflater.Inflate(Resource.Layout.MultipleSelectionDialogLayout, null);

            headerTextView = v.FindViewById<TextView>(Resource.Id.headerTextView);
            dialogListView = v.FindViewById<ListView>(Resource.Id.mainDialogListView);
            // The Done view from the shared layout is only recolored here; it gets no text and no
            // click handler.
            var doneTextView = v.FindViewById<TextView>(Resource.Id.doneTextView);
            doneTextView.SetTextColor(Color.ParseColor(BaseViewModel.StaticAccentColor));
            var adapter = new UniversalDialogListAdapter<TItemControl, TItemDataModel>(context, SourceItems, SelectedItem);
            adapter.SelectionChanged += Adapter_SelectionChanged;
            dialogListView.Adapter = adapter;

            if (PopupTitle != null)
            {
                headerTextView.Text = PopupTitle;
            }
            else
                headerTextView.Visibility = ViewStates.Gone;
            dialog = new Dialog(context);
            dialog.SetContentView(v);
            dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            dialog.CancelEvent += Dialog_CancelEvent;
            dialog.Show();
        }

        /// <summary>
        /// Requires Show to have run first, since the dialog is created there.
        /// </summary>
        public void Dismiss()
        {
            dialog.Dismiss();
        }

        private void Dialog_CancelEvent(object sender, EventArgs e)
        {
            // For reference types this is null, and that is the value ItemSelected reports on
            // cancel.
            SelectedItem = default(TItemDataModel);

            if (ItemSelected != null)
                ItemSelected(this, new UniversalSingleDialogSelectedEventArgs<TItemDataModel>() { SelectedItem = SelectedItem});
            dialogListView.InvalidateViews();
            this.Dismiss();
        }

        void Adapter_SelectionChanged (object sender, EventArgs e)
        {
            // Takes the first entry of the adapter's checked list, so the adapter must hold at
            // least one checked item when it raises the event; First throws on an empty sequence.
            SelectedItem = ((UniversalDialogListAdapter<TItemControl, TItemDataModel>)sender).CheckedList.First();

            if (ItemSelected != null)
                ItemSelected(this, new UniversalSingleDialogSelectedEventArgs<TItemDataModel>() { SelectedItem = SelectedItem});
            
            // Rows are redrawn so their check state is current before the dialog closes.
            dialogListView.InvalidateViews();
            this.Dismiss();
        }
    }
}
