/*
 * Builds the chat history for the current conference. Each stored message is keyed by the other
 * party in the conversation, and messages are grouped per contact. Each group yields one entry
 * holding the resolved contact and its newest message. Resolving the contact through
 * ContactsLogic.GetContact may save a placeholder contact as a side effect.
 */
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Chat.Business.Logic;
using Nortaren.ViewModels.Chat.DAL;
using Nortaren.ViewModels.Chat.DataContracts;
using System.Collections.Generic;
using System.Linq;

namespace Nortaren.ViewModels.Chat.BusinessLogic
{
    public static class HistoryLogic
    {
        public static IList<ContactDetailed> GetHistory()
        {
            var messages = MessagesDao.GetAll();
            var currentUserId = AuthenticationManager.CurrentUserId;

            var indexed = (from x in messages
                           where x.ConferenceName == SettingManager.CurrentConferenceInternalName
                           select new
                           {
                               // For a message the current user sent, the other party is the
                               // recipient; for a received message, it is the sender.
                               ContactId = x.SenderId == currentUserId ? x.RecipientId : x.SenderId,
                               ContactCollection = x.SenderId == currentUserId ? x.RecipientCollection : x.SenderCollection,
                               Message = x
                           }).ToList();

            // Grouping is by id alone, so each contact's collection comes from its first message.
            // Entries follow the order in which contacts first appear, not message date.
            var orderedAndGrouped = (from x in indexed
                                     group x by x.ContactId into g
                                     select g).ToList();

            var history = new List<ContactDetailed>();

            foreach (var group in orderedAndGrouped)
            {
                var grouppedItem = new ContactDetailed
                {
                    Contact = ContactsLogic.GetContact(group.Key, group.First().ContactCollection),
                    LastMessage = (from x in @group
                                   orderby x.Message.Date descending
                                   select x.Message).FirstOrDefault()
                };

                history.Add(grouppedItem);
            }

            return history;
        }
    }
}
