using System;

namespace Nortaren.ViewModels.Chat.DataContracts
{
    /// <summary>
    /// A chat message as the chat hub and the local "Messages" table keep it. Id is the server's id (the ServerId column),
    /// MessageId a GUID that tells a message apart before the server has given it an id.
    /// </summary>
    public class Message
    {
        public Message()
        {
            MessageId = Guid.NewGuid().ToString();
        }

        public long Id { get; set; }

        public string MessageId { get; set; }

        public DateTime Date { get; set; }

        public string Text { get; set; }

        public long SenderId { get; set; }

        public string SenderCollection { get; set; }

        public long RecipientId { get; set; }

        public string RecipientCollection { get; set; }

        public string ConferenceName { get; set; }

        public bool IsRead { get; set; }

        public bool IsSent { get; set; }
    }
}
