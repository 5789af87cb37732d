/*
 * Shows one chat conversation as a scrolling list of message bubbles, with a text box and a send
 * button, and keeps the list position in step with the view model. OnCreateView inflates the
 * layout and builds a ConversationViewListAdapter whose item callback fills a MessageCell and
 * subscribes it to its message's IsSent and IsRead changes. Scroll events report the last visible
 * message and the shown messages back to the view model. Changes to LastVisibleItemIndex,
 * NewMessageText or Messages move the list or swap its source. While previous history pages exist,
 * a load button sits at list position 0, so each list position is one more than its message index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Java.Lang;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.Views.NewFolder1;
using Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation;
using Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation.DataModel;
using Nortaren.ViewModels.ApplicationObjects;
using Cirrious.MvvmCross.Binding.BindingContext;
using Nortaren.ViewModels.Chat.Business.Logic;

namespace Nortaren.Mobile.Droid.Views
{
    public class ConversationView
        : BaseView<ConversationViewModel>
    {
        #region Fields

        /// <summary>
        /// Visible item count from the previous scroll event; scroll handling reports positions
        /// only when the count has not shrunk since then.
        /// </summary>
        private int _PreviousVisibleItemCount;
        private ConversationViewListAdapter listAdapter;
        /// <summary>
        /// Maps each cell to the message it last showed and the handler subscribed to that message,
        /// so a recycled cell can be detached from its old message before binding a new one.
        /// </summary>
        private readonly Dictionary<MessageCell, Tuple<MessageModel, System.ComponentModel.PropertyChangedEventHandler>> cellHandlers = new Dictionary<MessageCell, Tuple<MessageModel, System.ComponentModel.PropertyChangedEventHandler>>();

        #endregion

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            SetHeaderContent(2130903103);

            // The bound layout inflated here is the view this method returns; the list, text box
            // and button are looked up inside it.
            var ignored = this.BindingInflate(2130903104, null);
            // Subscribed here and removed in OnDestroyView, so each create and destroy pair adds
            // and removes one subscription.
            ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;

            this.lvMessageLog = ignored.FindViewById<ListView>(2131427460);
            this.txtNewMessage = ignored.FindViewById<EditText>(2131427461);
            this.btnSend = ignored.FindViewById<ButtonRelativeLayout>(2131427462);

            // The adapter calls this with the message, the recycled view, the parent and the
            // message index, after removing the load-button offset from the list position.
            this.listAdapter = new ConversationViewListAdapter(activity, ViewModel, 
                    (MessageModel item, View existingItemView, ViewGroup parent, int index) =>
                 {
                     // A recycled view is reused only when it is a MessageCell; null or any other
                     // view, such as the load button, gets a new cell.
                     var cell = existingItemView as MessageCell;
                     if (cell == null)
                     {
                         cell = new MessageCell(this.activity, inflater);
                     }

                     cell.MessageText = item.DataContract.Text;
                     cell.DateTimeText = item.MessageDateTime;

                     cell.IsLeft = !item.IsMine;
                     cell.IsSent = item.IsSent;
                     cell.IsRead = item.IsRead;
                     Tuple<MessageModel, System.ComponentModel.PropertyChangedEventHandler> previous;
                     // A reused cell may still be subscribed to the message it showed before;
                     // without this, that message's IsSent or IsRead changes would overwrite the
                     // cell now showing another message.
                     if (this.cellHandlers.TryGetValue(cell, out previous))
                     {
                         previous.Item1.PropertyChanged -= previous.Item2;
                     }

                     // Only IsSent and IsRead are tracked live; text, time and side are set once
                     // per bind.
                     System.ComponentModel.PropertyChangedEventHandler handler = (s, e) =>
                     {
                         if (e.PropertyName == "IsSent")
                         {
                             cell.IsSent = item.IsSent;
                         }

                         if (e.PropertyName == "IsRead")
                         {
                             cell.IsRead = item.IsRead;
                         }
                     };
                     item.PropertyChanged += handler;
                     // The indexer replaces any earlier entry, so the map holds at most one
                     // message and handler per cell.
                     this.cellHandlers[cell] = Tuple.Create(item, handler);

                     return cell;
                 }) { ItemsSource = ViewModel.Messages };

            this.lvMessageLog.Adapter = this.listAdapter;
            // Moves to the view model's saved position as soon as the adapter is attached.
            this.ScrollToLastVisiblePositionIfNeed();
            this.lvMessageLog.LayoutChange += lvMessageLog_LayoutChange;
            this.lvMessageLog.Scroll += this.lvMessageLog_Scroll;

            this.btnSend.Click += this.btnSend_Click;

            return ignored;
        }

        private ListView lvMessageLog;
        private EditText txtNewMessage;
        private ButtonRelativeLayout btnSend;

        public override void OnStart()
        {
            base.OnStart();

            // Runs on every start, so the data is refreshed each time the view becomes visible
            // again.
            ViewModel.UpdateData();
        }

        public override void OnResume()
        {
            base.OnResume();
            AdvertisingManager.Instance.StopBarBanner();
            AdvertisingManager.Instance.StopPageBanner();

            // Records the open conversation's contact while the view is resumed; OnPause sets both
            // values back to null.
            MessagesLogic.CurrentlyOpenedConversationContactId = ViewModel.ConversationContact.ContactId;
            MessagesLogic.CurrentlyOpenedConversationContactCollection = ViewModel.ConversationContact.ContactCollection;
        }

        public override void OnPause()
        {
            base.OnPause();
            AdvertisingManager.Instance.StartBarBanner();
            AdvertisingManager.Instance.StartPageBanner();

            MessagesLogic.CurrentlyOpenedConversationContactId = null;
            MessagesLogic.CurrentlyOpenedConversationContactCollection = null;
        }

        /// <summary>
        /// Detaches the view model and every tracked message before the base call, and clears the
        /// map so no message keeps a handler that refers to a cell.
        /// </summary>
        public override void OnDestroyView()
        {
            ViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
            foreach (var entry in this.cellHandlers.Values)
            {
                entry.Item1.PropertyChanged -= entry.Item2;
            }

            this.cellHandlers.Clear();
            base.OnDestroyView();
        }

        /// <summary>
        /// Selects the view model's LastVisibleItemIndex plus one when the load button is shown;
        /// for example index 9 with history gives position 10. Nothing happens without a list or
        /// view model, or when the list's last visible position already matches.
        /// </summary>
        private void ScrollToLastVisiblePositionIfNeed()
        {
            if (this.lvMessageLog != null)
            {
                var viewModel = this.ViewModel;
                if (viewModel != null)
                {
                    int historyOffset = viewModel.HasPreviousPagesInHistory ? 1 : 0;

                    var desiredSelectionPosition = this.ViewModel.LastVisibleItemIndex + historyOffset;
                    if (this.lvMessageLog.LastVisiblePosition != desiredSelectionPosition)
                    {
                        this.lvMessageLog.SetSelection(desiredSelectionPosition);
                    }
                }
            }
        }

        #region Events

        /// <summary>
        /// Acts only when the list's bottom edge moves up, meaning its height shrank; the re-scroll
        /// is posted 100 ms later on the main looper so that it runs after the new layout.
        /// </summary>
        void lvMessageLog_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            if (e.OldBottom > e.Bottom)
            {
                new Handler(Looper.MainLooper).PostDelayed(() => this.ScrollToLastVisiblePositionIfNeed(), 100);
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LastVisibleItemIndex")
            {
                this.ScrollToLastVisiblePositionIfNeed();
            }

            if (e.PropertyName == "NewMessageText")
            {
                if (string.IsNullOrEmpty(ViewModel.NewMessageText))
                {
                    // When the new message text becomes null or empty, selects position
                    // Messages.Count plus the button offset, which is the last list position: 5
                    // messages with history give positions 0 to 5, and 5 is selected. Post defers
                    // this until the list handles pending work.
                    this.lvMessageLog.Post(() => this.lvMessageLog.SetSelection(ViewModel.Messages.Count + (this.ViewModel.HasPreviousPagesInHistory ? 1 : 0)));
                }
            }

            if (e.PropertyName == "Messages")
            {
                // Skips the source swap while no adapter exists.
                if (listAdapter == null) return;
                this.listAdapter.ItemsSource = ViewModel.Messages;
            }
        }

        /// <summary>
        /// Example: first visible 3, visible count 5, load button shown gives 3 + 5 - 1 - 1 = 6,
        /// clamped to Count - 1 past the end, so Count 6 gives 5. Messages 2 through 5 are then
        /// passed to OnMessageShown.
        /// </summary>
        void lvMessageLog_Scroll(object sender, AbsListView.ScrollEventArgs e)
        {
            // A shrinking visible count skips reporting but still updates the stored count below.
            if (_PreviousVisibleItemCount <= e.VisibleItemCount)
            {
                int historyItemCount = this.ViewModel.HasPreviousPagesInHistory ? 1 : 0;
                
                var lastVisibleItemIndex = e.FirstVisibleItem + e.VisibleItemCount - 1 - historyItemCount;
                if (lastVisibleItemIndex >= this.ViewModel.Messages.Count)
                {
                    lastVisibleItemIndex = this.ViewModel.Messages.Count - 1;
                }

                // Raises the LastVisibleItemIndex change handled above, which scrolls only if the
                // list's last visible position differs.
                this.ViewModel.LastVisibleItemIndex = lastVisibleItemIndex;

                if (lastVisibleItemIndex >= this.ViewModel.Messages.Count)
                {
                    lastVisibleItemIndex = this.ViewModel.Messages.Count - 1;
                }

                // Starts at -1 when the load button is the first visible row; the index >= 0 check
                // skips that row.
                for (var index = e.FirstVisibleItem - historyItemCount; index <= lastVisibleItemIndex; index++)
                {
                    if (index >= 0)
                    {
                        var message = this.ViewModel.Messages[index];
                        this.ViewModel.OnMessageShown(message);
                    }
                }
            }

            _PreviousVisibleItemCount = e.VisibleItemCount;
        }

        /// <summary>
        /// Empty text is ignored; otherwise the text is handed to the view model before Send, and
        /// the box is cleared afterwards.
        /// </summary>
        private void btnSend_Click(object sender, EventArgs eventArgs)
        {
            if (string.IsNullOrEmpty(txtNewMessage.Text)) return;

            ViewModel.NewMessageText = txtNewMessage.Text;
            ViewModel.Send();
            txtNewMessage.Text = "";
        }

        #endregion

        /// <summary>
        /// Puts an optional load-previous button in front of the messages while the view model has
        /// previous history pages; Count and GetView shift every message position by one for it.
        /// </summary>
        public class ConversationViewListAdapter : GenericListAdapter<MessageModel>
        {
            #region Properties

            public ConversationViewModel ViewModel { get; private set; }
            public Activity Activity { get; private set; }

            #endregion

            #region Constructor

            public ConversationViewListAdapter(Activity activity, ConversationViewModel viewModel, Func<MessageModel, View, ViewGroup, int, View> createItemViewFunc)
                : base(createItemViewFunc)
            {
                ViewModel = viewModel;
                Activity = activity;
            }

            #endregion

            public bool ShowLoadPreviousMessagesButton
            {
                get { return this.ViewModel.HasPreviousPagesInHistory; }
            }

            public override int Count
            {
                get
                {
                    return base.Count + (this.ShowLoadPreviousMessagesButton ? 1 : 0);
                }
            }

            /// <summary>
            /// Position 0 with the button shown gets a new Button on each call; other positions
            /// lose the offset, so list position 1 renders message 0.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                if (position == 0 && this.ShowLoadPreviousMessagesButton)
                {

                    var btnLoadPreviousMessages = new Button(this.Activity)
                    {
                        Text = "Load previous messages"
                    };

                    btnLoadPreviousMessages.Click += this.btnLoadPreviousMessages_Click;

                    return btnLoadPreviousMessages;
                }

                var offset = this.ShowLoadPreviousMessagesButton ? 1 : 0;
                return base.GetView(position - offset, convertView, parent);
            }

            private void btnLoadPreviousMessages_Click(object sender, EventArgs e)
            {
                this.ViewModel.LoadPreviosPage();
            }
        }
    }
}
