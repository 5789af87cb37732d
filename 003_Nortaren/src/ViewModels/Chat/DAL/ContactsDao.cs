/*
 * Keeps chat contacts as generic system entities in the "Contacts" collection through DataManager,
 * converting each between a Contact object and its four named fields. Reads fetch every entity and
 * unpack it. Saving a Contact first searches for an entity with the same contact id and
 * collection, so an existing contact is overwritten in place and a new entity is built only when
 * none matches. Each lookup scans the whole collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Chat.DataContracts;

namespace Nortaren.ViewModels.Chat.DAL
{
    /// <summary>
    /// Représente les accès base de données pour les contacts.
    /// </summary>
    public static class ContactsDao
    {
        #region Constants

        private const string InternalCollectionName = "Contacts";

        #endregion

        #region Static methods

        /// <summary>
        /// Gets all the contacts saved locally.
        /// </summary>
        public static IEnumerable<Contact> GetAll()
        {
            // Unpacking is deferred until the result is enumerated and runs again on every
            // enumeration, so a bad field throws there rather than here.
            IEnumerable<Contact> contacts = DataManager.GetSystemItems(InternalCollectionName)
                .Select<BusinessEntityBase, Contact>(x => UnpackContact(x));

            return contacts;
        }

        /// <summary>
        /// Gets a contact by its contact collection and contact identifier.
        /// </summary>
        /// <param name="id">
        /// The identifier of the contact.
        /// </param>
        /// <param name="collection">
        /// The contact collection of the contact.
        /// </param>
        public static Contact GetByIdAndCollection(long id, string collection)
        {
            // A null entity means no stored contact has both this id and this collection.
            BusinessEntityBase entity = GetBusinessEntityByContactIdAndCollection(id, collection);

            if (entity == null)
            {
                return null;
            }

            Contact contact = UnpackContact(entity);

            return contact;
        }

        /// <summary>
        /// Saves a business entity representing a contact in the Contacts table.
        /// </summary>
        /// <param name="contact">
        /// The contact to save.
        /// </param>
        public static void Save(BusinessEntityBase contact)
        {
            // This overload stores the entity as given, with no lookup by contact id and
            // collection, unlike the Contact overload below.
            DataManager.SaveSystemItem(contact, InternalCollectionName);
        }

        /// <summary>
        /// Saves a contact in the Contacts table.
        /// </summary>
        public static void Save(Contact contact)
        {
            // Reusing a matching entity means saving the same contact again updates it rather than
            // adding a second row.
            BusinessEntityBase entity = GetBusinessEntityByContactIdAndCollection(contact.ContactId, contact.ContactCollection);

            if (entity == null)
            {
                
                // The new entity is built from the schema registered under "Contacts", so it has
                // the fields that PackContact assigns.
                entity = new SystemEntityBase(EntitiesManager.SystemEntities[InternalCollectionName]);
            }

            PackContact(contact, entity);

            DataManager.SaveSystemItem(entity, InternalCollectionName);
        }

        #region Search contacts

        public static IEnumerable<BusinessEntityBase> GetContactEntityCollection()
        {
            return DataManager.GetSystemItems(InternalCollectionName);
        }

        public static IEnumerable<BusinessEntityBase> GetAllContactsForSearch()
        {
            return GetContactEntityCollection();
        }

        #endregion

        #region Helpers

        private static BusinessEntityBase GetBusinessEntityByContactIdAndCollection(long contactId, string collection)
        {
            // The first entity that matches is returned, and null is returned when none matches.
            BusinessEntityBase entity = GetContactEntityCollection().FirstOrDefault(x =>
            {
                IBusinessEntityField contactIdField = x.Fields["ContactId"];
                IBusinessEntityField contactCollectionField = x.Fields["ContactCollection"];

                // Entities missing either field, or holding a null in it, are skipped so the scan
                // does not throw on them.
                if (contactIdField == null || contactIdField.Value == null || contactCollectionField == null || contactCollectionField.Value == null)
                {
                    return false;
                }

                // Equals on the boxed value only matches a stored long; for example, a stored int
                // 5 is not equal to the long 5. Because null collection values are already
                // skipped, a null collection argument never matches.
                return contactIdField.Value.Equals(contactId) && (string)contactCollectionField.Value == collection;
            });

            return entity;
        }

        private static void UnpackContact(Contact contact, BusinessEntityBase entity)
        {
            // These casts have no null checks, so a missing field or a value of another type
            // throws here.
            contact.ContactId = (long)entity.Fields["ContactId"].Value;
            contact.FirstName = (string)entity.Fields["FirstName"].Value;
            contact.LastName = (string)entity.Fields["LastName"].Value;
            contact.ContactCollection = (string)entity.Fields["ContactCollection"].Value;
        }

        private static Contact UnpackContact(BusinessEntityBase entity)
        {
            Contact contact = new Contact();

            UnpackContact(contact, entity);

            return contact;
        }

        private static void PackContact(Contact contact, BusinessEntityBase entity)
        {
            // All four fields are written, including the id and collection, so the saved entity is
            // found by later lookups on those values.
            entity.Fields["ContactId"].Value = contact.ContactId;
            entity.Fields["FirstName"].Value = contact.FirstName;
            entity.Fields["LastName"].Value = contact.LastName;
            entity.Fields["ContactCollection"].Value = contact.ContactCollection;
        }

        #endregion

        #endregion
    }
}
