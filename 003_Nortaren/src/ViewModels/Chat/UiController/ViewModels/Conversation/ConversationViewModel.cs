/*
 * Drives the chat screen for one contact: Init resolves the contact, starts an empty message list,
 * marks the conversation as the open one, subscribes to message-store and send-queue events, then
 * loads the first page. Older history is pulled in pages of 20 and merged into a date-ordered
 * list. The list head is trimmed once more than 40 items lie above the last visible item. Paging,
 * trimming, appends and event handlers all share LastVisibleItemIndex, Messages and the
 * UpdateSuppressed flag, and set the flag while they reshape the list. Destroy must be called to
 * drop the subscriptions and the open-conversation marker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Chat.Business.Logic;
using Nortaren.ViewModels.Chat.DataContracts;
using Nortaren.ViewModels.Chat.DAL;
using Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation.DataModel;

namespace Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation
{
    public class ConversationViewModel
        : BaseViewModel
    {
        /// <summary>
        /// Page size, used as the width of each history request.
        /// </summary>
        private const int MessagesOnPage = 20;
        /// <summary>
        /// Number of items kept above LastVisibleItemIndex before CutListStartIfNeeded drops the
        /// oldest ones.
        /// </summary>
        private const int MessagesCutOffset = 40;
        private string _NewMessageText = "";
        private bool _UpdateSuppressed = false;
        private IList<MessageModel> _Messages;
        private bool _HasPreviousPagesInHistory = true;
        /// <summary>
        /// Starts at -1, so a first page that adds 20 messages moves it to 19, the last item.
        /// </summary>
        private int _LastVisibleItemIndex = -1;

        public ConversationViewModel()
        { }

        #region Properties

        /// <summary>
        /// Joins first and last name with a space. If one is blank, only the other is returned; if
        /// both are blank, LastName is returned as is.
        /// </summary>
        public override string Title
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ConversationContact.FirstName))
                    return ConversationContact.LastName;

                if (string.IsNullOrWhiteSpace(ConversationContact.LastName))
                    return ConversationContact.FirstName;

                return string.Format("{0} {1}", ConversationContact.FirstName, ConversationContact.LastName);
            }
        }

        public Contact ConversationContact { get; private set; }

        /// <summary>
        /// Null until Init runs, and LoadMessages and AddMessage depend on it being set.
        /// </summary>
        public IList<MessageModel> Messages {
            get
            {
                return _Messages;
            }
            // Replacing the collection raises one Messages change, so bindings see a new list
            // rather than item-level collection events.
            private set
            {
                if (_Messages == value)
                    return;

                _Messages = value;
                RaisePropertyChanged("Messages");
            }
        }

        public string NewMessageText
        {
            get { return _NewMessageText; }
            set
            {
                if (_NewMessageText == value)
                    return;

                _NewMessageText = value;
                RaisePropertyChanged("NewMessageText");
                // CanSend depends on the text, so its change is raised alongside.
                RaisePropertyChanged("CanSend");
            }
        }

        public bool CanSend
        {
            get
            { 
                // True when the text holds any non-whitespace character, so text made only of
                // newlines or spaces cannot be sent.
                var trimmedString = NewMessageText.Replace ("\n", "");
                return !string.IsNullOrWhiteSpace(NewMessageText) || !string.IsNullOrWhiteSpace(trimmedString); 
            }
        }

        /// <summary>
        /// Holds the has-more-pages flag returned by the latest LoadMessages query.
        /// </summary>
        public bool HasPreviousPagesInHistory
        {
            get { return _HasPreviousPagesInHistory; }
            protected set
            {
                if (_HasPreviousPagesInHistory == value)
                    return;

                _HasPreviousPagesInHistory = value;
                RaisePropertyChanged("HasPreviousPagesInHistory");
            }
        }

        public int LastVisibleItemIndex
        {
            get { return _LastVisibleItemIndex; }
            // Every change may trim the list head through CutListStartIfNeeded before the change
            // is announced.
            set
            {
                if (_LastVisibleItemIndex == value)
                    return;

                _LastVisibleItemIndex = value;
                CutListStartIfNeeded();
                RaisePropertyChanged("LastVisibleItemIndex");
            }
        }

        /// <summary>
        /// True while paging, appending or trimming reshapes the list; LoadPreviosPage and
        /// UpdateLoadedPages return at once while it is set.
        /// </summary>
        public bool UpdateSuppressed
        {
            get { return _UpdateSuppressed; }
            private set
            {
                if (_UpdateSuppressed == value)
                    return;

                _UpdateSuppressed = value;
                RaisePropertyChanged("UpdateSuppressed");
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Requests the next 20 messages after those already loaded; for example, 20 loaded gives
        /// offsets 20 and 40.
        /// </summary>
        public void LoadPreviosPage()
        {
            if (UpdateSuppressed)
                return;

            try
            {
                UpdateSuppressed = true;

                var offsetEnd = Messages == null ? 0 : Messages.Count;
                var offsetStart = offsetEnd + MessagesOnPage;
                var messagesAdded = LoadMessages(offsetEnd, offsetStart);

                // Merged messages that sort before the visible one push it down, so the index is
                // shifted by the count added, which may also trim the list head.
                LastVisibleItemIndex += messagesAdded;
            }
            finally
            {
                UpdateSuppressed = false;
            }
        }

        /// <summary>
        /// Re-queries offsets 0 to Count to merge any messages not yet listed. An empty or null
        /// list falls back to loading the first page.
        /// </summary>
        public void UpdateLoadedPages()
        {
            if (UpdateSuppressed)
                return;

            try
            {
                if (this.Messages == null || !Messages.Any())
                {
                    LoadPreviosPage();
                    return;
                }

                UpdateSuppressed = true;

                // Captured before the merge so that a view showing the newest message moves on to
                // the new last item.
                var isLastVisibleMessage = LastVisibleItemIndex == Messages.Count - 1;

                LoadMessages(0, Messages.Count);

                if (isLastVisibleMessage)
                    LastVisibleItemIndex = Messages.Count - 1;
            }
            finally
            {
                UpdateSuppressed = false;
            }
        }

        /// <summary>
        /// Queries the contact's messages for the offset range and drops any whose Id or MessageId
        /// is already listed. It merges the rest, sorts everything by Date and returns how many
        /// items were added. Requires Init to have set Messages.
        /// </summary>
        private int LoadMessages(int offsetEnd, int offsetStart)
        {
            bool hasMorePages;
            var newMesages = MessagesLogic.GetByContact(ConversationContact.ContactId, offsetStart, offsetEnd, out hasMorePages);

            var oldMessagesCount = Messages.Count;

            // The query is lazy and runs only when the new collection is built, still checking
            // against the old list.
            var newMesageModels = (from o in newMesages
                                   where !Messages.Any(x => x.DataContract.Id == o.Id || x.DataContract.MessageId == o.MessageId)
                                   select o)
                                  .Select(o =>
                                      {
                                          o.IsSent = true;    // Defind at database
                                          return CreateMessageModel(o);
                                      });

            // OrderBy is stable, so for equal Date values the old items keep their place before
            // the new ones.
            var messages = Messages.Concat(newMesageModels).OrderBy(o => o.DataContract.Date);

            Messages = new ObservableCollection<MessageModel>(messages);

            // Difference of counts; for example, 20 before and 35 after returns 15.
            var messagesAdded = Messages.Count - oldMessagesCount;

            HasPreviousPagesInHistory = hasMorePages;

            return messagesAdded;
        }

        /// <summary>
        /// Ignores blank text. Otherwise it appends a message from the current user to the list at
        /// once, queues it for sending and clears the input, which also refreshes CanSend.
        /// </summary>
        public void Send()
        {
            if (!CanSend)
                return;

            var messageText = NewMessageText;
            var message = CreateMineMessage(messageText);
            message.ConferenceName = SettingManager.CurrentConferenceInternalName;

            AddMessage(message);
            MessageProcessingQueueLogic.ScheduleSendMessage(message, ConversationContact);
            NewMessageText = "";
        }

        /// <summary>
        /// Skips own and already-read messages. Otherwise it queues a server mark-as-read, then
        /// after 1.5 s on a pool thread marks the model read and saves it locally.
        /// </summary>
        public void OnMessageShown(MessageModel message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            if (message.IsMine || message.IsRead)
                return;

            message.DataContract.ConferenceName = SettingManager.CurrentConferenceInternalName;

            MessageProcessingQueueLogic.ScheduleMarkMessageAsRead(message.DataContract);

            ThreadPool.QueueUserWorkItem(x =>
                {
                    Thread.Sleep(1500);
                    message.OnMarkedAsRead();
                    MessagesDao.Save(message.DataContract);
                });
        }

        /// <summary>
        /// Collects unread messages in the inclusive index range, waits 1.5 s, then marks and saves
        /// the rest in one batch. Indices must lie within Messages; being async void, its
        /// exceptions never reach the caller.
        /// </summary>
        public async void OnMessagesShown(int firstIndex, int lastIndex)
        {
            var unreadMessages = new List<MessageModel>(lastIndex - firstIndex + 1);
            for (int i = firstIndex; i <= lastIndex; i++)
            {
                var message = Messages[i];
                if (!message.IsRead)
                    unreadMessages.Add(message);
            }

            if (unreadMessages.Count <= 0)
                return;

            await Task.Delay(1500);

            // Re-checks after the delay, because another path such as OnMessageShown may have
            // marked some of them read in the meantime.
            unreadMessages.RemoveAll(m => m.IsRead);

            if (unreadMessages.Count == 0)
                return;

            foreach (var message in unreadMessages)
                message.OnMarkedAsRead();

            //Save into database
            MessagesDao.Save(unreadMessages.Select(m => m.DataContract));
        }

        /// <summary>
        /// Registers this contact as the open conversation in the shared state of MessagesLogic.
        /// </summary>
        public void SetCurrentChatActive()
        {
            MessagesLogic.CurrentlyOpenedConversationContactId = ConversationContact.ContactId;
            MessagesLogic.CurrentlyOpenedConversationContactCollection = ConversationContact.ContactCollection;
        }

        public void SetCurrentChatInactive()
        {
            var currentlyOpenedConversationContactId = MessagesLogic.CurrentlyOpenedConversationContactId;
            var conversationContactId = ConversationContact.ContactId;
            // Clears the shared marker only if it still names this contact by id and collection,
            // so a conversation opened since then is left as is. A null id never matches.
            if (currentlyOpenedConversationContactId == conversationContactId && currentlyOpenedConversationContactId.HasValue
                && MessagesLogic.CurrentlyOpenedConversationContactCollection == ConversationContact.ContactCollection)
            {
                MessagesLogic.CurrentlyOpenedConversationContactId = null;
                MessagesLogic.CurrentlyOpenedConversationContactCollection = null;
            }
        }

        /// <summary>
        /// Must run before any other member, and throws if the contact cannot be found. The server
        /// refresh is not awaited, so the first page loads without waiting for it.
        /// </summary>
        public void Init(long contactId, string contactCollection)
        {
            var conversationContact = ContactsLogic.GetContact(contactId, contactCollection);
            if (conversationContact == null)
                throw new InvalidOperationException("conversationContact MUST NOT be null");

            ConversationContact = conversationContact;

            // Set through the field, so no Messages change is raised here.
            _Messages = new ObservableCollection<MessageModel>();

            MessagesLogic.CurrentlyOpenedConversationContactId = contactId;
            MessagesLogic.CurrentlyOpenedConversationContactCollection = contactCollection;

            MessageProcessingQueueLogic.MessageProcessed += MessageProcessingQueueLogic_MessageProcessed;

            MessagesDao.MessagesUpdated += MessagesLogic_MessageReceived;

            MessagesLogic.UpdateFromServerAsync();

            LoadPreviosPage();
        }

        /// <summary>
        /// Clears the open-conversation marker without any check and unsubscribes both handlers
        /// added in Init.
        /// </summary>
        public void Destroy()
        {
            MessagesLogic.CurrentlyOpenedConversationContactId = null;
            MessagesLogic.CurrentlyOpenedConversationContactCollection = null;
            MessagesDao.MessagesUpdated -= MessagesLogic_MessageReceived;
            MessageProcessingQueueLogic.MessageProcessed -= MessageProcessingQueueLogic_MessageProcessed;
        }

        /// <summary>
        /// A null message triggers a reload of the loaded range. Otherwise, a message this contact
        /// sent to the current user is appended on the main thread, unless its Id or MessageId is
        /// already listed.
        /// </summary>
        private void MessagesLogic_MessageReceived(object sender, MessageEventArgs e)
        {
            if (e.Message == null)
            {
                UpdateLoadedPages();
                return;
            }

            if (AuthenticationManager.CheckUserIsCurrent(e.Message.RecipientId, e.Message.RecipientCollection) 
                && e.Message.SenderId == ConversationContact.ContactId)
            {
                // Checked on the raising thread, before the append is dispatched.
                var existsMessage = Messages.Any(x => x.DataContract.MessageId == e.Message.MessageId || x.DataContract.Id == e.Message.Id);

                if (!existsMessage)
                    UiThreadDispatcher.RequestMainThreadAction(() => AddMessage(e.Message));
            }
        }

        /// <summary>
        /// When a send succeeds, the model whose data contract matches by == is marked read and the
        /// list is re-sorted by Date on the main thread. When a message fails, the model with the
        /// same Id is removed and an error is shown.
        /// </summary>
        private void MessageProcessingQueueLogic_MessageProcessed(object sender, MessageProcessedResultEventArgs e)
        {
            switch (e.Status)
            {
                case MessageProcessedResultStatus.Success:
                    UiThreadDispatcher.RequestMainThreadAction(() =>
                        {
                            switch (e.Action)
                            {
                                case MessageProcessingAction.Send:
                                    {
                                        var message = Messages.FirstOrDefault(x => x.DataContract == e.Message);
                                        if (message != null)
                                        {
                                            message.OnMarkedAsRead();

                                            // A locally appended message sits at the end, and
                                            // re-sorting puts it in date order among messages
                                            // merged since.
                                            Messages = new ObservableCollection<MessageModel>(Messages.OrderBy(o => o.DataContract.Date));
                                        }

                                        break;
                                    }
                            }
                        });

                    break;

                case MessageProcessedResultStatus.Failed:
                    // Looked up on the raising thread; if nothing is found, the error is still
                    // shown.
                    var sendedMessage = Messages.FirstOrDefault(o => o.DataContract.Id == e.Message.Id);
                    OnServerOperationError(sendedMessage);
                    break;
            }
        }

        /// <summary>
        /// Refreshes the base data, then starts a server update without awaiting it.
        /// </summary>
        public override void UpdateData()
        {
            base.UpdateData();

            MessagesLogic.UpdateFromServerAsync();
        }

        private void OnServerOperationError(MessageModel message)
        {
            UiThreadDispatcher.RequestMainThreadAction(() =>
            {
                if (message != null)
                    Messages.Remove(message);

                
                ShowMessage(LocalizationStrings.ConversationViewModelSendMessageError);
            });
        }

        /// <summary>
        /// Built as already read and stamped with UtcNow, with the current user as sender and this
        /// contact as recipient.
        /// </summary>
        private Message CreateMineMessage(string messageText)
        {
            if (string.IsNullOrEmpty(messageText))
                throw new ArgumentNullException("messageText");

            var message = new Message
                {
                    Date = DateTime.UtcNow,
                    IsRead = true,
                    RecipientId = ConversationContact.ContactId,
                    RecipientCollection = ConversationContact.ContactCollection,
                    SenderId = AuthenticationManager.CurrentUserId,
                    SenderCollection = AuthenticationManager.CurrentUserCollectionName,
                    Text = messageText
                };

            return message;
        }

        private void AddMessage(Message message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            var messageModel = CreateMessageModel(message);
                    
            if (Messages == null)
                throw new InvalidOperationException("Messages list MUST NOT be null");

            try
            {
                UpdateSuppressed = true;

                // The new item is appended at the end rather than in date order. If the last item
                // was visible, the index follows the new one, which may trim the list head.
                var isLastVisibleMessage = LastVisibleItemIndex == Messages.Count - 1;

                Messages.Add(messageModel);

                if (isLastVisibleMessage)
                    LastVisibleItemIndex = Messages.Count - 1;
            }
            finally
            {
                UpdateSuppressed = false;
            }
        }

        private MessageModel CreateMessageModel(Message message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            var isMine = AuthenticationManager.CheckUserIsCurrent(message.SenderId, message.SenderCollection);
            var messageModel = new MessageModel(message, isMine);
            return messageModel;
        }
            
        /// <summary>
        /// Removes items from the head so that at most 40 stay above the last visible item; for
        /// example, index 50 removes indices 9 down to 0 and sets the index to 40. Removing
        /// backwards keeps the remaining indices valid, and the nested setter call finds nothing
        /// more to cut.
        /// </summary>
        private void CutListStartIfNeeded()
        {
            var indexesToRemove = LastVisibleItemIndex - MessagesCutOffset;

            if (indexesToRemove > 0)
            {
                try
                {
                    UpdateSuppressed = true;

                    for (int i = indexesToRemove - 1; i >= 0; i--)
                        Messages.RemoveAt(i);

                    LastVisibleItemIndex -= indexesToRemove;
                }
                finally
                {
                    UpdateSuppressed = false;
                }
            }
        }

        #endregion Methods
    }
}
