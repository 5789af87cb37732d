namespace Nortaren.ViewModels.Chat.DataContracts
{
    /// <summary>
    /// A conversation of the history: the contact and the latest message exchanged with them.
    /// </summary>
    public class ContactDetailed
    {
        public Contact Contact { get; set; }

        public Message LastMessage { get; set; }
    }
}
