using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Chat.DataContracts;
using Nortaren.ViewModels.Chat.Clients;
using Nortaren.ViewModels.Chat.DAL;
using Nortaren.Mobile.Core.SAL;

namespace Nortaren.ViewModels.Chat.Business.Logic
{
    /// <summary>
    /// Logique métier pour les conversations.
    /// </summary>
    public static class MessagesLogic
    {
        #region Static members

        /// <summary>
        /// Occurs when a message is received by the connected participant.
        /// </summary>
        public static event EventHandler<MessageEventArgs> MessageReceived;

        /// <summary>
        /// Gets or sets the contact identifier of the currently opened conversation.
        /// </summary>
        public static long? CurrentlyOpenedConversationContactId { get; set; }

        /// <summary>
        /// Gets or sets the contact collection of the currently opened conversation.
        /// </summary>
        public static string CurrentlyOpenedConversationContactCollection { get; set; }

        #endregion

        #region Public and internal methods

        public static DateTime LastUpdatedDate 
        {
            get
            {
                return SettingManager.GetChatLastHistoryUpdateTime();
            }
            private set
            {
                SettingManager.SetChatLastHistoryUpdateTime(value);
            }
        }

        /// <summary>
        /// Initializes this manager.
        /// </summary>
        public static void Init()
        {
            NortarenServiceClient.MessageReceived += new EventHandler<MessageEventArgs>(NortarenSignalRClient_MessageReceived);
        }

        /// <summary>
        /// Destroys this manager.
        /// </summary>
        public static void Destroy()
        {
            NortarenServiceClient.Disconnect();
        }

        /// <summary>
        /// Gets the message list with the specified offsets.
        /// </summary>
        /// <param name="contactId">
        /// The contact the messages belong to.
        /// </param>
        /// <param name="offsetStart">
        /// The start offset to filter messages.
        /// </param>
        /// <param name="offsetEnd">
        /// The end offset to filter messages.
        /// </param>
        /// <param name="hasMessagesBefore">
        /// Specifies whether the list of messages has a previous list of messages.
        /// </param>
        /// <returns>
        /// The list of messages found.
        /// </returns>
        public static IList<Message> GetByContact(long contactId, int offsetStart, int offsetEnd, out bool hasMessagesBefore)
        {
            IList<Message> messages = MessagesDao.GetByContact(contactId, offsetStart, offsetEnd, out hasMessagesBefore);

            return messages;
        }

        private static bool IsChatHistoryUpdating = false;
        /// <summary>
        /// Met à jour la table chatHistory uniquement.
        /// </summary>
        public static async void UpdateFromServer()
        {
            if (IsChatHistoryUpdating)
            {
                return;
            }

            IsChatHistoryUpdating = true;

            var response = await new ServiceClient().GetChatHistoryUpdate(LastUpdatedDate).ContinueWith(t => t.IsFaulted ? null : t.Result);

            if (response == null || !response.Success || !((Dictionary<string, object>)response.Result).ContainsKey("Messages"))
            {
                IsChatHistoryUpdating = false;
                return;
            }

            var messages = ((Dictionary<string, object>)response.Result)["Messages"] as List<Dictionary<string, object>>;

            if (messages == null || messages.Count == 0)
            {
                IsChatHistoryUpdating = false;
                return;
            }

            var saveResult = MessagesDao.Save(messages);

            if (saveResult)
            {
                var lastDateSync = messages.OrderBy(o => (DateTime)o["Date"]).Last()["Date"];

                //on met a jour la date du chathistory pour les tables system
                LastUpdatedDate = new DateTime(((DateTime)lastDateSync).Ticks, DateTimeKind.Utc);
            }

            IsChatHistoryUpdating = false;
        }

        public static void UpdateFromServerAsync()
        {
            ThreadPool.QueueUserWorkItem(o => UpdateFromServer());
        }

        /// <summary>
        /// Fires the MessageReceived event.
        /// </summary>
        /// <param name="e">
        /// The event data.
        /// </param>
        private static void InvokeMessageReceived(MessageEventArgs e)
        {
            if (MessageReceived != null)
            {
                MessageReceived(null, e);
            }
        }

        private static void OnMessageReceived(MessageEventArgs e)
        {
            if (!MessagesDao.IsMessageSaved(e.Message))
            {
                // Sauvegarde le message dans la base de données
                MessagesDao.Save(e.Message);
                InvokeMessageReceived(e);
            }
        }



        #region Event handlers

        private static void NortarenSignalRClient_MessageReceived(object sender, MessageEventArgs e)
        {
            
            if (AuthenticationManager.CheckUserIsCurrent(e.Message.RecipientId, e.Message.RecipientCollection))
            {
                OnMessageReceived(e);
            }
        }

        #endregion

        #endregion
    }
}
