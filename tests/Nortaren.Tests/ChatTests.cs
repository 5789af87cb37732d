// The chat, through the app's own code as NortarenApp joins it after a login (MessagesLogic.Init,
// NortarenServiceClient.StartAutoreconnect, MessageProcessingQueueLogic.Init), against the CMS stand-in and its chat hub,
// started on free loopback ports (NORTAREN_SERVICE_URL, NORTAREN_CHAT_PORT) over a copy of its data folder.
// Each participant is a device of its own: this assembly and the app's loaded again in an AssemblyLoadContext, with their
// own statics, settings, database and chat connection (ChatDevice runs there), so the shared database stays untouched.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Microsoft.AspNetCore.Builder;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DL;
using Nortaren.ViewModels.Chat.Business.Logic;
using Nortaren.ViewModels.Chat.Clients;
using Nortaren.ViewModels.Chat.DAL;
using Nortaren.ViewModels.Chat.DataContracts;
using Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation;
using Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation.DataModel;
using Nortaren.ViewModels.Chat.ViewModels.History;
using QuaroLin.CMS.Nortaren.MobileService.V2;
using Xunit;

namespace Nortaren.Tests
{
    public class ChatTests : IDisposable
    {
        /// <summary>
        /// Picked once, when the class is first used, so every test and every device context in the
        /// process share one chat port. A static field initializer runs before the static
        /// constructor body, so ChatPort already holds the port when it is published in
        /// NORTAREN_CHAT_PORT.
        /// </summary>
        private static readonly int ChatPort = FreePort();
        /// <summary>
        /// Private copy of the service's data for one test. The service reads and writes it, and
        /// ServerMessages reads messages.json from it.
        /// </summary>
        private readonly string dataDir;
        /// <summary>
        /// Null while the service is stopped. StopService checks this, so it can be called in a
        /// test and again in Dispose.
        /// </summary>
        private WebApplication service;

        static ChatTests()
        {
            Environment.SetEnvironmentVariable("NORTAREN_CHAT_PORT", ChatPort.ToString());
        }

        public ChatTests()
        {
            // xUnit builds a new instance for each test, so each test gets its own data copy and a
            // freshly started service.
            dataDir = TestEnvironment.CopyServiceData();
            StartService();
        }

        public void Dispose()
        {
            // The service is stopped before its folder is deleted, so it no longer writes into it.
            StopService();
            Directory.Delete(dataDir, true);
        }

        [Fact]
        public void MessageFromOneParticipantReachesTheOtherAndIsReadThere()
        {
            // Disposal runs in reverse order: peter signs out first, then david.
            using (var david = new PeerDevice())
            using (var peter = new PeerDevice())
            {
                david.Call("SignIn", "4444");
                peter.Call("SignIn", "6666");
                // The history must be open before peter sends. OpenHistory installs the
                // MessageReceived handler, and a message arriving earlier would never complete the
                // wait in ExpectConversation.
                david.Call("OpenHistory");

                // Call returns object, so the message id that Send returns is unboxed here. The
                // long literals pass the contact id as the long that Send declares.
                var serverId = (long)peter.Call("Send", "See you at the keynote?", 4L, "Participants");

                david.Call("ExpectConversation", serverId, 6L, "Peter", "See you at the keynote?");
                david.Call("ReadConversation", 6L);
                // The service's own record, found by the id the sender got back, must now be
                // marked read. This shows the read travelled from david's device to the hub.
                Assert.True(ServerMessages().Single(o => o["ServerId"].GetValue<long>() == serverId)["IsRead"].GetValue<bool>());
            }
        }

        [Fact]
        public void MessageSentWhileTheHubIsDownWaitsAndGoesOutAfterReconnect()
        {
            using (var david = new PeerDevice())
            {
                david.Call("SignIn", "4444");
                // The conversation is opened while connected, so SendWhileTheHubIsDown can write
                // into it after the connection drops.
                david.Call("OpenConversation", 6L);

                // Stopping the host drops the device's chat connection; SendWhileTheHubIsDown
                // waits until the device sees that.
                StopService();
                david.Call("SendWhileTheHubIsDown", "Are you at the stand?");
                // The message must not have reached the service's store while it was down.
                Assert.DoesNotContain(ServerMessages(), o => o["Text"].GetValue<string>() == "Are you at the stand?");

                // The service starts again on the same service and chat ports. The autoreconnect
                // started in SignIn then finds the hub at the address it already uses.
                StartService();
                // The id the queued message got once sent must be the ServerId stored for it, sent
                // by user 4 to user 6.
                var serverId = (long)david.Call("ExpectSent");
                var stored = ServerMessages().Single(o => o["Text"].GetValue<string>() == "Are you at the stand?");
                Assert.Equal(serverId, stored["ServerId"].GetValue<long>());
                Assert.Equal(4, stored["SenderId"].GetValue<long>());
                Assert.Equal(6, stored["RecipientId"].GetValue<long>());
            }
        }

        [Fact]
        public void ConversationOpenedBeforeItsHistoryIsDownloadedShowsItWhenItComes()
        {
            using (var anna = new PeerDevice())
            {
                anna.Call("SignIn", "1111");
                // Anna's database starts empty. The conversation with contact 2 is opened before
                // any history is downloaded, and ExpectMessages waits for the two stored messages
                // to show.
                anna.Call("OpenConversation", 2L);
                anna.Call("ExpectMessages", 2);
            }
        }

        private void StartService()
        {
            service = MobileServiceHost.Start(TestEnvironment.ServicePort, dataDir, ChatPort);
        }

        private void StopService()
        {
            if (service == null)
                return;
            // The host is stopped and then disposed, each waited for synchronously, so its ports
            // are released before a later StartService binds them again.
            service.StopAsync().Wait();
            service.DisposeAsync().AsTask().Wait();
            service = null;
        }

        private List<JsonObject> ServerMessages()
        {
            // The file is read afresh on every call, so each query sees what the service has
            // stored by then. OfType skips array entries that are not objects.
            return JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "messages.json"))).AsArray().OfType<JsonObject>().ToList();
        }

        internal static int FreePort()
        {
            // Binding port 0 lets the operating system choose an unused loopback port. The
            // listener is stopped again so the service can bind that port.
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A device: this test assembly and the app's assemblies loaded again in their own context. Its module initializer
        /// gives it a HOME of its own, where it opens its database before HOME is set back.
        /// </summary>
        private class PeerDevice : AssemblyLoadContext, IDisposable
        {
            /// <summary>
            /// ChatDevice as loaded in this context. Its statics are separate from the ChatDevice
            /// of the default context and of every other device.
            /// </summary>
            private readonly Type device;

            public PeerDevice() : base("device")
            {
                // HOME is read before the assembly loads, because loading it changes HOME. The
                // service URL is taken from this process and handed to the device.
                var home = Environment.GetEnvironmentVariable("HOME");
                var serviceUrl = Environment.GetEnvironmentVariable("NORTAREN_SERVICE_URL");
                device = LoadFromAssemblyPath(typeof(ChatDevice).Assembly.Location).GetType(typeof(ChatDevice).FullName);
                // Open must run before HOME is restored: it opens the device's database under the
                // device's own HOME.
                Call("Open", serviceUrl);
                Environment.SetEnvironmentVariable("HOME", home);
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                // Assemblies found as dlls next to the tests are loaded again into this context,
                // so the app gets fresh statics per device. Returning null for others, such as
                // framework assemblies, lets the default context resolve them, and those are
                // shared.
                var path = Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }

            public object Call(string method, params object[] args)
            {
                try
                {
                    // The method is looked up by name on the static ChatDevice, and null is passed
                    // as the target because every method called is static.
                    return device.GetMethod(method).Invoke(null, args);
                }
                catch (TargetInvocationException e)
                {
                    // Rethrows what the device threw, for example an assertion failure, with its
                    // original stack trace instead of the reflection wrapper. The throw after it
                    // is never reached but ends the block for the language.
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }

            public void Dispose()
            {
                // Disposal only destroys the chat connection. The load context and its assemblies
                // stay loaded.
                Call("SignOut");
            }
        }
    }

    /// <summary>
    /// What a participant's device does; runs in the device's own load context.
    /// </summary>
    public static class ChatDevice
    {
        /// <summary>
        /// Upper bound for every wait in the device.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// -1 until the messages indicator reports a count, so a check for 1 or 0 fails if no
        /// indicator event ever came.
        /// </summary>
        private static int unread = -1;
        /// <summary>
        /// Set by OpenHistory; ExpectConversation and ReadConversation read it in later calls.
        /// </summary>
        private static ConversationHistoryViewModel history;
        /// <summary>
        /// Completed by the first MessageReceived event only. TrySetResult ignores later messages.
        /// </summary>
        private static TaskCompletionSource<Message> received;
        /// <summary>
        /// Set by OpenConversation and used by the later calls, which destroy it when they finish
        /// with it.
        /// </summary>
        private static ConversationViewModel conversation;
        /// <summary>
        /// These two carry the queued message across two calls, SendWhileTheHubIsDown and
        /// ExpectSent, between which the service is restarted.
        /// </summary>
        private static MessageModel pending;
        private static Task<MessageProcessedResultEventArgs> pendingSent;

        public static void Open(string serviceUrl)
        {
            Environment.SetEnvironmentVariable("NORTAREN_SERVICE_URL", serviceUrl);
            // Forces MainDatabase's static constructor to run now, while HOME points at the
            // device's folder. Left to first use, it would run after PeerDevice has set HOME back.
            RuntimeHelpers.RunClassConstructor(typeof(MainDatabase).TypeHandle);
        }

        /// <summary>
        /// Registers the device, loads the manifest and the conference, logs in with the participant's code and
        /// starts the chat as NortarenApp does after a login.
        /// </summary>
        public static void SignIn(string code)
        {
            // A language the app offers is chosen, so no language choice is waited for.
            SettingManager.SelectedLanguage = "en-Us";
            // Each step waits for its finished event and must succeed. The order matters:
            // registration, then the manifest that fills Conferencies, then the chosen
            // conference's update.
            Assert.True(LoadingSequenceTests.Wait<EnsureUserRegistrationFinishedEventArgs>(h => UsersManager.EnsureUserRegistrationFinished += h,
                h => UsersManager.EnsureUserRegistrationFinished -= h, UsersManager.EnsureUserRegistration).Success);
            Assert.True(LoadingSequenceTests.Wait<UpdateFinishedEventArgs>(h => UpdateManager.UpdateManifestFinished += h,
                h => UpdateManager.UpdateManifestFinished -= h, UpdateManager.UpdateManifest).Success);
            var conference = EntitiesManager.Conferencies.Single(c => c.InternalName == "nortaren2027");
            EntitiesManager.CurrentConference = conference;
            Assert.True(LoadingSequenceTests.Wait<UpdateConferenceFinishedEventArgs>(h => UpdateManager.UpdateConferenceFinished += h,
                h => UpdateManager.UpdateConferenceFinished -= h, () => UpdateManager.UpdateConference(conference)).Success);

            // The handler is attached before Login, so a completion raised during Login is not
            // missed. It is detached in finally so this device's static manager keeps no reference
            // to it.
            var login = new TaskCompletionSource<bool>();
            Action<AuthenticationManager.AuthenticationEventArg> completed = e => login.TrySetResult(e.IsAuthenticated);
            AuthenticationManager.Instance.LoginCompleted += completed;
            try
            {
                AuthenticationManager.Instance.Login(code);
                // Wait returns false on timeout, and && then skips Result, so the assertion fails
                // instead of blocking.
                Assert.True(login.Task.Wait(Timeout) && login.Task.Result, "login failed");
            }
            finally
            {
                AuthenticationManager.Instance.LoginCompleted -= completed;
            }

            // Started in the order NortarenApp uses after a login. SpinUntil then polls the
            // connection flag for up to the timeout.
            MessagesLogic.Init();
            NortarenServiceClient.StartAutoreconnect();
            MessageProcessingQueueLogic.Init();
            Assert.True(SpinWait.SpinUntil(() => NortarenServiceClient.IsChatConnected, Timeout), "the chat did not connect");
        }

        /// <summary>
        /// Shows the conversation history (empty) and the menu's unread count, and watches for messages.
        /// </summary>
        public static void OpenHistory()
        {
            Mvx.RegisterSingleton<ApplicationObjects.IFavoritesManagerClient>(new ApplicationObjects.FavoritesManager());
            // Only the messages indicator's value is kept in unread. The manager object is not
            // stored anywhere, only subscribed.
            new ApplicationObjects.IndicatorManager().IndicatorStateChanged += (s, e) =>
            {
                if (e.InternalCollectionName == ApplicationObjects.IndicatorManager.MessagesIndicatorName)
                    unread = e.IndicatorValue;
            };
            history = new ConversationHistoryViewModel();
            history.UpdateData();
            Assert.True(history.IsConversationHistoryEmpty);

            // A fresh source per OpenHistory, so a message from an earlier call cannot complete
            // it.
            received = new TaskCompletionSource<Message>();
            MessagesLogic.MessageReceived += (s, e) => received.TrySetResult(e.Message);
        }

        /// <summary>
        /// The message comes; the open history got the conversation as it came, and read afresh lists it too, unread.
        /// </summary>
        public static void ExpectConversation(long serverId, long senderId, string senderName, string text)
        {
            // Result is read only after Wait succeeds, so it never blocks.
            Assert.True(received.Task.Wait(Timeout), "the message did not come");
            Assert.Equal(serverId, received.Task.Result.Id);
            Assert.Equal(senderId, received.Task.Result.SenderId);

            // Before any reload, the already open history must list the sender; this shows it
            // updated itself when the message came. UpdateData then checks the same from the
            // database.
            Assert.Equal(new[] { senderName }, history.HistoryItems.Select(o => o.Contact.FirstName));
            history.UpdateData();
            var item = history.HistoryItems.Single();
            Assert.Equal(senderId, item.Contact.ContactId);
            Assert.Equal(text, item.LastMessageText);
            Assert.False(item.AllMessagesIsRead);
            Assert.Equal(1, unread);
        }

        /// <summary>
        /// Opens the conversation and sees its message: it is marked read on the hub, the unread count clears.
        /// </summary>
        public static void ReadConversation(long contactId)
        {
            // The MarkAsRead result is awaited from a handler attached before the message is
            // shown, so a fast result is not missed.
            var marked = WaitForProcessed(MessageProcessingAction.MarkAsRead);
            OpenConversation(contactId);
            // The conversation must show exactly one message. Reporting it shown starts the
            // mark-as-read.
            conversation.OnMessageShown(conversation.Messages.Single());
            Assert.True(marked.Wait(Timeout), "the message was not marked read");
            Assert.Equal(MessageProcessedResultStatus.Success, marked.Result.Status);
            // The indicator event can follow the processed result, so the count is polled until it
            // drops to 0.
            Assert.True(SpinWait.SpinUntil(() => unread == 0, Timeout), "the unread count stayed");
            Assert.True(history.HistoryItems.Single().AllMessagesIsRead);
            conversation.Destroy();
        }

        public static void OpenConversation(long contactId)
        {
            conversation = new ConversationViewModel();
            conversation.Init(contactId, "Participants");
        }

        /// <summary>
        /// The conversation, opened on an empty database, shows the messages of the history that its opening downloads.
        /// </summary>
        public static void ExpectMessages(int count)
        {
            // The history downloads after Init, so the shown count is polled until it reaches the
            // expected number.
            Assert.True(SpinWait.SpinUntil(() => conversation.Messages.Count == count, Timeout), "the history did not show");
            conversation.Destroy();
        }

        /// <summary>
        /// With the hub gone the connection drops; a message written then stays in the queue, shown as not sent.
        /// </summary>
        public static void SendWhileTheHubIsDown(string text)
        {
            // Waits until the device sees the connection down, so the message is queued rather
            // than sent.
            Assert.True(SpinWait.SpinUntil(() => !NortarenServiceClient.IsChatConnected, Timeout));
            pendingSent = WaitForProcessed(MessageProcessingAction.Send);
            conversation.NewMessageText = text;
            conversation.Send();
            pending = conversation.Messages.Single();
            // This three-second wait is expected to time out: no Send result may come while the
            // hub is down.
            Assert.False(pendingSent.Wait(TimeSpan.FromSeconds(3)), "a message went out with the hub down");
            Assert.False(pending.IsSent);
            // The queued message is not yet in the device's database.
            Assert.False(MessagesDao.IsMessageSaved(pending.DataContract));
        }

        /// <summary>
        /// Once the chat connects again the queued message goes out, shows as sent and is kept with the server's id.
        /// </summary>
        public static long ExpectSent()
        {
            Assert.True(pendingSent.Wait(Timeout), "the message did not go out");
            Assert.Equal(MessageProcessedResultStatus.Success, pendingSent.Result.Status);
            Assert.True(pending.IsSent);
            Assert.True(MessagesDao.IsMessageSaved(pending.DataContract));
            conversation.Destroy();
            // After a successful send, the message's Id is the one ChatTests compares with the
            // ServerId the service stored.
            return pending.DataContract.Id;
        }

        public static long Send(string text, long recipientId, string recipientCollection)
        {
            // The sender's own message is built as read, with the signed-in user and the current
            // conference.
            var message = new Message
            {
                Date = DateTime.UtcNow,
                IsRead = true,
                SenderId = AuthenticationManager.CurrentUserId,
                SenderCollection = AuthenticationManager.CurrentUserCollectionName,
                ConferenceName = SettingManager.CurrentConferenceInternalName,
                Text = text
            };
            var sent = WaitForProcessed(MessageProcessingAction.Send);
            // Sent through the processing queue directly, without a conversation view model.
            MessageProcessingQueueLogic.ScheduleSendMessage(message, ContactsLogic.GetContact(recipientId, recipientCollection));
            Assert.True(sent.Wait(Timeout), "the message did not go out");
            Assert.Equal(MessageProcessedResultStatus.Success, sent.Result.Status);
            // The caller looks this Id up as ServerId in the service's store, so it relies on the
            // queue writing the assigned id back into this Message.
            return message.Id;
        }

        public static void SignOut()
        {
            NortarenServiceClient.DestroyConnection();
        }

        private static Task<MessageProcessedResultEventArgs> WaitForProcessed(MessageProcessingAction action)
        {
            var processed = new TaskCompletionSource<MessageProcessedResultEventArgs>();
            // The variable is declared null first so the lambda can refer to itself and
            // unsubscribe.
            EventHandler<MessageProcessedResultEventArgs> handler = null;
            handler = (s, e) =>
            {
                // Results of other actions are ignored and the handler stays subscribed. The first
                // matching result unsubscribes it and completes the task, on whatever thread
                // raised the event.
                if (e.Action == action)
                {
                    MessageProcessingQueueLogic.MessageProcessed -= handler;
                    processed.TrySetResult(e);
                }
            };
            MessageProcessingQueueLogic.MessageProcessed += handler;
            return processed.Task;
        }
    }
}
