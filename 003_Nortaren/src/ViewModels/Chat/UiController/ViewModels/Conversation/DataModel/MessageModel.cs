/*
 * Wraps a stored chat message for display, with whether the current user sent it fixed at
 * construction. Read state, sent state and display time are derived from the wrapped message.
 * OnSent and OnMarkedAsRead update the message and raise change notifications for the affected
 * properties.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Chat.DataContracts;

namespace Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation.DataModel
{
    public class MessageModel : MvxNotifyPropertyChanged
    {
        public MessageModel(Message dataContract, bool isMine)
        {
            if (dataContract == null)
                throw new ArgumentNullException("dataContract");

            IsMine = isMine;
            DataContract = dataContract;
        }

        #region Properties

        public Message DataContract { get; private set; }
        public bool IsMine { get; private set; }

        /// <summary>
        /// Own messages always count as read.
        /// </summary>
        public bool IsRead
        {
            get
            {
                return IsMine || DataContract.IsRead;
            }
        }

        /// <summary>
        /// Only own messages can be unsent; other messages always report true.
        /// </summary>
        public bool IsSent
        {
            get
            {
                if (!IsMine)
                    return true;

                return DataContract.IsSent;
            }
        }

        /// <summary>
        /// Shows the local short time, with the month-day pattern in front when the message is not
        /// from today. Both patterns follow the current culture.
        /// </summary>
        public String MessageDateTime
        {
            get
            {
                var localTime = DataContract.Date.ToLocalTime();

                var messageDateTimeFormat = "{0:t}";
                if (localTime.Date != DateTime.Today)
                    messageDateTimeFormat = "{0:m} " + messageDateTimeFormat;

                return string.Format(messageDateTimeFormat, localTime);
            }
        }
            
        #endregion Properties

        #region Methods

        internal void OnSent()
        {
            DataContract.IsSent = true;
            RaisePropertyChanged("IsSent");
        }

        /// <summary>
        /// IsSent and MessageDateTime are raised as well, so every bound status field is refreshed.
        /// </summary>
        internal void OnMarkedAsRead()
        {
            DataContract.IsRead = true;
            RaisePropertyChanged("IsRead");
            RaisePropertyChanged("IsSent");
            RaisePropertyChanged("MessageDateTime");
        }

        /// <summary>
        /// Two models are equal when either MessageId or Id matches, the same rule the view model
        /// uses to skip duplicates.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MessageModel;

            if (ReferenceEquals(other, null))
                return false;

            return DataContract.MessageId == other.DataContract.MessageId || DataContract.Id == other.DataContract.Id;
        }

        #endregion Methods
    }
}
