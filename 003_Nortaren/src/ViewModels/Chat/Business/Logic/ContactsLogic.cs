/*
 * Resolves chat contacts. Search lists come straight from the contacts store. A single contact is
 * built from shared business data when that exists, or gets a placeholder name otherwise, and is
 * saved locally the first time it is seen.
 */
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Chat.DAL;
using Nortaren.ViewModels.Chat.DataContracts;
using System.Collections.Generic;

namespace Nortaren.ViewModels.Chat.Business.Logic
{
    public static class ContactsLogic
    {
        public static IEnumerable<BusinessEntityBase> GetContactEntityCollection()
        {
            return ContactsDao.GetAllContactsForSearch();
        }

        /// <summary>
        /// The stored contact is returned as-is only when no business item exists. Otherwise the
        /// business item's names win, and an existing stored copy is not updated.
        /// </summary>
        public static Contact GetContact(long id, string collection)
        {
            var businessEntity = DataManager.GetItem(id, collection);
            var contact = ContactsDao.GetByIdAndCollection(id, collection);

            if (businessEntity == null && contact != null)
            {
                return contact;
            }

            // With neither source present, the contact is named "Unknown User" and is still saved
            // below.
            var contactProfile = new Contact
            {
                ContactId = id,
                ContactCollection = collection,
                FirstName = businessEntity == null ? "Unknown" : (string)businessEntity.Fields["FirstName"].Value,
                LastName = businessEntity == null ? "User" : (string)businessEntity.Fields["LastName"].Value
            };

            if (contact == null)
            {
                ContactsDao.Save(contactProfile);
            }

            return contactProfile;
        }
    }
}
