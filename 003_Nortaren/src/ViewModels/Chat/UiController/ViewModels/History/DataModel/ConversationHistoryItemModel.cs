using System.Linq;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation;
using Nortaren.ViewModels.Chat.DAL;
using Nortaren.ViewModels.Chat.DataContracts;

namespace Nortaren.ViewModels.Chat.UiController.ViewModels.History.DataModel
{
    /// <summary>
    /// One conversation of the history: the contact, the latest message, and whether the contact's messages are all read.
    /// A tap opens the conversation.
    /// </summary>
    public class ConversationHistoryItemModel : ListItemViewModel<Contact>
    {
        private Message _LastMessage;

        public ConversationHistoryItemModel(Contact contact, Message lastMessage)
        {
            Item = contact;
            _LastMessage = lastMessage;
        }

        #region Properties

        public Contact Contact
        {
            get { return Item; }
        }

        public Message LastMessage
        {
            get { return _LastMessage; }
            set
            {
                if (_LastMessage == value)
                    return;

                _LastMessage = value;
                RaisePropertyChanged("LastMessage");
                RaisePropertyChanged("LastMessageText");
            }
        }

        public string LastMessageText
        {
            get { return LastMessage == null ? string.Empty : LastMessage.Text; }
        }

        /// <summary>
        /// True when no message that the contact sent to the current user in the current conference is unread.
        /// </summary>
        public bool AllMessagesIsRead
        {
            get
            {
                return !MessagesDao.GetAll().Any(x => !x.IsRead &&
                    x.ConferenceName == SettingManager.CurrentConferenceInternalName &&
                    x.SenderId == Contact.ContactId && x.SenderCollection == Contact.ContactCollection &&
                    AuthenticationManager.CheckUserIsCurrent(x.RecipientId, x.RecipientCollection));
            }
        }

        #endregion Properties

        #region Methods

        public void UpdateIndicator()
        {
            RaisePropertyChanged("AllMessagesIsRead");
        }

        protected override void TapAction()
        {
            ShowViewModel<ConversationViewModel>(new { contactId = Contact.ContactId, contactCollection = Contact.ContactCollection });
        }

        #endregion Methods
    }
}
