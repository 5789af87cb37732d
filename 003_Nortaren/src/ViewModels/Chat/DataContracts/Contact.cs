namespace Nortaren.ViewModels.Chat.DataContracts
{
    /// <summary>
    /// A participant the user chats with, as the local "Contacts" table keeps it.
    /// </summary>
    public class Contact
    {
        public long ContactId { get; set; }

        public string ContactCollection { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
