// Stand-in for the chat hub that the app's NortarenServiceClient connects to (ASP.NET Core SignalR, path /chat, on the
// chat port: CoreConstants.ChatPort, or NORTAREN_CHAT_PORT, when the program starts; the port a test gives to MobileServiceHost.Start).
// A connection names its mobile user and conference in the query (the fields of Nortaren.Chat.AppContext); it is taken
// as the participant that users.json has that user logged in as at that conference, else refused.
// SendMessage keeps the message in messages.json (the store GetHistoryUpdate answers from), hands it to the recipient's
// open connections ("MessageReceived") and answers the server id and time; MarkAsRead marks read what a sender sent the
// caller up to a date.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace QuaroLin.CMS.Nortaren.MobileService.V2
{
    public class ChatHub : Hub
    {
        private readonly ServiceBackend service;

        public ChatHub(ServiceBackend service)
        {
            this.service = service;
        }

        private ChatParticipant Me
        {
            get { return (ChatParticipant)Context.Items["Participant"]; }
        }

        public override Task OnConnectedAsync()
        {
            var query = Context.GetHttpContext().Request.Query;
            Guid userId;
            Guid.TryParse(query["UserId"], out userId);
            var participant = service.ChatParticipant(query["KonferenceName"], userId);
            if (participant == null)
                throw new HubException("The user is not logged in at " + query["KonferenceName"]);
            Context.Items["Participant"] = participant;
            return Groups.AddToGroupAsync(Context.ConnectionId, participant.Key);
        }

        public async Task<object> SendMessage(string text, string recipientCollection, long recipientId)
        {
            var message = service.AddChatMessage(Me, text, recipientCollection, recipientId);
            var recipient = new ChatParticipant { Conference = Me.Conference, Collection = recipientCollection, Id = recipientId };
            await Clients.Group(recipient.Key).SendAsync("MessageReceived", message);
            return new { Result = true, MessageId = message.Id, TimeSent = message.Date };
        }

        public bool MarkAsRead(long senderId, DateTime date)
        {
            service.MarkChatMessagesRead(Me, senderId, date);
            return true;
        }
    }

    public class ChatParticipant
    {
        public string Conference { get; set; }
        public string Collection { get; set; }
        public long Id { get; set; }

        public string Key
        {
            get { return Conference + "/" + Collection + "/" + Id; }
        }
    }

    /// <summary>
    /// A message as the hub hands it to the app (the members of its Message class).
    /// </summary>
    public class ChatMessage
    {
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
    }

    public partial class ServiceBackend
    {
        private const string ChatStore = "messages.json";

        public ChatParticipant ChatParticipant(string conference, Guid userId)
        {
            lock (sync)
            {
                var user = ReadArray("users.json").OfType<JsonObject>().FirstOrDefault(o => o["UserId"].GetValue<string>() == userId.ToString());
                var login = user == null || user["Logins"] == null || conference == null ? null : user["Logins"][conference];
                if (login == null)
                    return null;
                return new ChatParticipant
                {
                    Conference = conference,
                    Collection = login["ParticipantCollection"].GetValue<string>(),
                    Id = login["ParticipantId"].GetValue<long>()
                };
            }
        }

        public ChatMessage AddChatMessage(ChatParticipant sender, string text, string recipientCollection, long recipientId)
        {
            lock (sync)
            {
                var messages = ReadArray(ChatStore);
                var message = new ChatMessage
                {
                    Id = messages.Count == 0 ? 1 : messages.Max(o => o["ServerId"].GetValue<long>()) + 1,
                    MessageId = Guid.NewGuid().ToString(),
                    Date = DateTime.UtcNow,
                    Text = text,
                    SenderId = sender.Id,
                    SenderCollection = sender.Collection,
                    RecipientId = recipientId,
                    RecipientCollection = recipientCollection,
                    ConferenceName = sender.Conference
                };
                messages.Add(new JsonObject
                {
                    ["ServerId"] = message.Id,
                    ["MessageId"] = message.MessageId,
                    ["Date"] = Stamp(message.Date),
                    ["Text"] = message.Text,
                    ["SenderId"] = message.SenderId,
                    ["SenderCollection"] = message.SenderCollection,
                    ["RecipientId"] = message.RecipientId,
                    ["RecipientCollection"] = message.RecipientCollection,
                    ["ConferenceName"] = message.ConferenceName,
                    ["IsRead"] = false
                });
                Write(ChatStore, messages);
                Console.WriteLine("chat: message {0} from {1}/{2} to {3}/{4}", message.Id, sender.Collection, sender.Id, recipientCollection, recipientId);
                return message;
            }
        }

        public void MarkChatMessagesRead(ChatParticipant reader, long senderId, DateTime date)
        {
            lock (sync)
            {
                var until = ToUtc(date);
                var messages = ReadArray(ChatStore);
                foreach (var message in messages.OfType<JsonObject>().Where(o =>
                    o["SenderId"].GetValue<long>() == senderId && o["ConferenceName"].GetValue<string>() == reader.Conference &&
                    o["RecipientId"].GetValue<long>() == reader.Id && o["RecipientCollection"].GetValue<string>() == reader.Collection &&
                    ParseUtc(o["Date"]) <= until))
                {
                    message["IsRead"] = true;
                }
                Write(ChatStore, messages);
            }
        }
    }
}
