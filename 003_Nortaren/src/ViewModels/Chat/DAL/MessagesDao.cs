/*
 * Stores chat messages as rows of the Messages system collection and maps them to and from Message
 * objects. Each save looks up an existing row by server id or MessageId and updates it, or creates
 * a new one. A row already marked read keeps that flag. Saves and lookups are serialised on
 * SyncRoot. Saving raises MessagesUpdated, and GetByContact pages one conversation of the current
 * user from the newest message back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Chat.DataContracts;

namespace Nortaren.ViewModels.Chat.DAL
{
    /// <summary>
    /// Database access for the chat messages, kept in the "Messages" system table.
    /// </summary>
    public static class MessagesDao
    {
        #region Constants

        private const string InternalCollectionName = "Messages";

        #endregion

        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Occurs when messages are saved: with the message when one is saved, with none when several are.
        /// </summary>
        public static event EventHandler<MessageEventArgs> MessagesUpdated;

        #region Static methods

        /// <summary>
        /// Gets all the messages saved locally.
        /// </summary>
        public static IEnumerable<Message> GetAll()
        {
            lock (SyncRoot)
            {
                // The rows are copied to a list before unpacking, so callers get a snapshot that
                // later saves do not change.
                return DataManager.GetSystemItems(InternalCollectionName).ToList().Select(x => UnpackMessage(x)).ToList();
            }
        }

        /// <summary>
        /// Gets a page of the conversation of the current user with a contact in the current conference, counted back
        /// from the latest message: the messages from offsetEnd (included) to offsetStart (excluded), oldest first.
        /// </summary>
        public static IList<Message> GetByContact(long contactId, int offsetStart, int offsetEnd, out bool hasMessagesBefore)
        {
            // A message belongs to the conversation when it is in the current conference and the
            // contact is its sender with the current user as recipient, or the other way round. It
            // is sorted newest first for paging.
            var conversation = GetAll()
                .Where(x => x.ConferenceName == SettingManager.CurrentConferenceInternalName &&
                    ((x.SenderId == contactId && AuthenticationManager.CheckUserIsCurrent(x.RecipientId, x.RecipientCollection)) ||
                     (x.RecipientId == contactId && AuthenticationManager.CheckUserIsCurrent(x.SenderId, x.SenderCollection))))
                .OrderByDescending(x => x.Date)
                .ToList();

            // For example, with 50 messages, offsetStart 20 and offsetEnd 10 return the 11th to
            // 20th newest, oldest first, with hasMessagesBefore true. When offsetStart is not
            // greater than offsetEnd, Take gets zero or less and the page is empty.
            hasMessagesBefore = conversation.Count > offsetStart;

            return conversation.Skip(offsetEnd).Take(offsetStart - offsetEnd).Reverse().ToList();
        }

        /// <summary>
        /// Tells whether a message is saved already (by its server id, or by its MessageId).
        /// </summary>
        public static bool IsMessageSaved(Message message)
        {
            lock (SyncRoot)
            {
                return GetBusinessEntity(message.Id, message.MessageId) != null;
            }
        }

        /// <summary>
        /// Saves a message in the Messages table.
        /// </summary>
        public static void Save(Message message)
        {
            SaveMessage(message);
            InvokeMessagesUpdated(new MessageEventArgs(message));
        }

        /// <summary>
        /// Saves messages in the Messages table.
        /// </summary>
        public static void Save(IEnumerable<Message> messages)
        {
            foreach (var message in messages.ToList())
            {
                SaveMessage(message);
            }

            // A batch raises MessagesUpdated only once, with a null message, and only after every
            // message is saved.
            InvokeMessagesUpdated(new MessageEventArgs(null));
        }

        /// <summary>
        /// Saves the messages of the server's chat history (GetHistoryUpdate), given with the keys of the Messages table;
        /// a message read on this device stays read.
        /// </summary>
        public static bool Save(List<Dictionary<string, object>> serverMessages)
        {
            // A missing key or an unconvertible value stops the loop and returns false without
            // raising the event. Messages saved before the failure stay saved.
            try
            {
                foreach (var values in serverMessages)
                {
                    var message = new Message
                    {
                        Id = Convert.ToInt64(values["ServerId"]),
                        MessageId = (string)values["MessageId"],
                        Date = (DateTime)values["Date"],
                        Text = (string)values["Text"],
                        SenderId = Convert.ToInt64(values["SenderId"]),
                        SenderCollection = (string)values["SenderCollection"],
                        RecipientId = Convert.ToInt64(values["RecipientId"]),
                        RecipientCollection = (string)values["RecipientCollection"],
                        ConferenceName = (string)values["ConferenceName"],
                        IsRead = Convert.ToBoolean(values["IsRead"]),
                        IsSent = true
                    };

                    SaveMessage(message);
                }
            }
            catch (Exception)
            {
                return false;
            }

            InvokeMessagesUpdated(new MessageEventArgs(null));

            return true;
        }

        #endregion

        #region Helpers

        private static void InvokeMessagesUpdated(MessageEventArgs e)
        {
            var handler = MessagesUpdated;
            if (handler != null)
            {
                handler(null, e);
            }
        }

        private static void SaveMessage(Message message)
        {
            lock (SyncRoot)
            {
                BusinessEntityBase entity = GetBusinessEntity(message.Id, message.MessageId);

                if (entity == null)
                {
                    entity = new SystemEntityBase(EntitiesManager.SystemEntities[InternalCollectionName]);
                }
                else if (!message.IsRead && entity.GetValueOrDefault<int>("IsRead") != 0)
                {
                    // An incoming unread copy does not undo a read mark stored on this device. The
                    // flag is also set on the caller's Message object.
                    message.IsRead = true;
                }

                PackMessage(message, entity);

                DataManager.SaveSystemItem(entity, InternalCollectionName);
            }
        }

        private static BusinessEntityBase GetBusinessEntity(long serverId, string messageId)
        {
            // Scans every row. A server id of 0 or a null MessageId never matches, so an unsent
            // local message is found by its MessageId alone.
            return DataManager.GetSystemItems(InternalCollectionName).ToList().FirstOrDefault(x =>
                (serverId != 0 && x.GetValueOrDefault<long>("ServerId") == serverId) ||
                (messageId != null && x.GetValueOrDefault<string>("MessageId") == messageId));
        }

        private static Message UnpackMessage(BusinessEntityBase entity)
        {
            return new Message
            {
                Id = entity.GetValueOrDefault<long>("ServerId"),
                MessageId = entity.GetValueOrDefault<string>("MessageId"),
                Date = entity.GetValueOrDefault<DateTime>("Date"),
                Text = entity.GetValueOrDefault<string>("Text"),
                SenderId = entity.GetValueOrDefault<long>("SenderId"),
                SenderCollection = entity.GetValueOrDefault<string>("SenderCollection"),
                RecipientId = entity.GetValueOrDefault<long>("RecipientId"),
                RecipientCollection = entity.GetValueOrDefault<string>("RecipientCollection"),
                ConferenceName = entity.GetValueOrDefault<string>("ConferenceName"),
                IsRead = entity.GetValueOrDefault<int>("IsRead") != 0,
                IsSent = entity.GetValueOrDefault<int>("IsSent") != 0
            };
        }

        private static void PackMessage(Message message, BusinessEntityBase entity)
        {
            entity.Fields["ServerId"].Value = message.Id;
            entity.Fields["MessageId"].Value = message.MessageId;
            entity.Fields["Date"].Value = message.Date;
            entity.Fields["Text"].Value = message.Text;
            entity.Fields["SenderId"].Value = message.SenderId;
            entity.Fields["SenderCollection"].Value = message.SenderCollection;
            entity.Fields["RecipientId"].Value = message.RecipientId;
            entity.Fields["RecipientCollection"].Value = message.RecipientCollection;
            entity.Fields["ConferenceName"].Value = message.ConferenceName;
            // Booleans are stored as 1 or 0, and UnpackMessage reads any non-zero value as true.
            entity.Fields["IsRead"].Value = message.IsRead ? 1 : 0;
            entity.Fields["IsSent"].Value = message.IsSent ? 1 : 0;
        }

        #endregion
    }
}
