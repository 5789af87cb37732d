// Jobs J13-J15, the chat, through the app's own code as NortarenApp joins it after a login (MessagesLogic.Init,
// NortarenServiceClient.StartAutoreconnect, MessageProcessingQueueLogic.Init), against the CMS stand-in and its chat hub,
// started on free loopback ports (NORTAREN_SERVICE_URL, NORTAREN_CHAT_PORT) over a copy of its data folder.
// A second participant is a second device: the same assemblies loaded once more in an AssemblyLoadContext of their own,
// with their own statics, settings, database and chat connection.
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
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.DL;
using Nortaren.ViewModels.Chat.Business.Logic;
using Nortaren.ViewModels.Chat.Clients;
using Nortaren.ViewModels.Chat.DAL;
using Nortaren.ViewModels.Chat.DataContracts;
using Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation;
using Nortaren.ViewModels.Chat.ViewModels.History;
using QuaroLin.CMS.Nortaren.MobileService.V2;
using Xunit;

namespace Nortaren.Tests
{
    public class ChatTests : IDisposable
    {
        private static readonly int ChatPort = FreePort();
        private readonly string dataDir;
        private WebApplication service;

        static ChatTests()
        {
            Environment.SetEnvironmentVariable("NORTAREN_CHAT_PORT", ChatPort.ToString());
        }

        public ChatTests()
        {
            dataDir = Path.Combine(Path.GetTempPath(), "nortaren-service-" + Guid.NewGuid().ToString("N"));
            var source = Path.Combine(AppContext.BaseDirectory, "data");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(dataDir, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            StartService();
        }

        /// <summary>
        /// Signs out and leaves an empty database, as the other tests of the shared database expect to find it.
        /// </summary>
        public void Dispose()
        {
            ChatDevice.SignOut();
            StopService();
            Directory.Delete(dataDir, true);
            EntitiesManager.RecreateDataBase();
            DBCache.InvalidateCache();
            SettingManager.CurrentConferenceInternalName = null;
        }

        [Fact]
        public void MessageFromOneParticipantReachesTheOtherAndIsReadThere()
        {
            ChatDevice.SignIn("4444");
            using (var peter = new PeerDevice())
            {
                peter.Call("SignIn", "6666");

                Mvx.RegisterSingleton<ApplicationObjects.IFavoritesManagerClient>(new ApplicationObjects.FavoritesManager());
                var unread = -1;
                new ApplicationObjects.IndicatorManager().IndicatorStateChanged += (s, e) =>
                {
                    if (e.InternalCollectionName == ApplicationObjects.IndicatorManager.MessagesIndicatorName)
                        unread = e.IndicatorValue;
                };
                var history = new ConversationHistoryViewModel();
                history.UpdateData();
                Assert.True(history.IsConversationHistoryEmpty);

                var received = new TaskCompletionSource<Message>();
                EventHandler<MessageEventArgs> onReceived = (s, e) => received.TrySetResult(e.Message);
                MessagesLogic.MessageReceived += onReceived;
                try
                {
                    var serverId = (long)peter.Call("Send", "See you at the keynote?", 4L, "Participants");
                    Assert.True(received.Task.Wait(TimeSpan.FromSeconds(30)), "the message did not come");
                    Assert.Equal(serverId, received.Task.Result.Id);
                    Assert.Equal(6, received.Task.Result.SenderId);
                }
                finally
                {
                    MessagesLogic.MessageReceived -= onReceived;
                }

                // The open history got the conversation as it came; read afresh it lists it too.
                Assert.Equal(new[] { "Peter" }, history.HistoryItems.Select(o => o.Contact.FirstName));
                history.UpdateData();
                var item = history.HistoryItems.Single();
                Assert.Equal(6, item.Contact.ContactId);
                Assert.Equal("See you at the keynote?", item.LastMessageText);
                Assert.False(item.AllMessagesIsRead);
                Assert.Equal(1, unread);

                // David opens the conversation and sees the message: it is marked read on the hub and here.
                var markedOnHub = WaitForProcessed(MessageProcessingAction.MarkAsRead);
                var conversation = new ConversationViewModel();
                conversation.Init(6, "Participants");
                conversation.OnMessageShown(conversation.Messages.Single());
                Assert.Equal(MessageProcessedResultStatus.Success, Await(markedOnHub).Status);
                Assert.True(ServerMessages().Single(o => o["Text"].GetValue<string>() == "See you at the keynote?")["IsRead"].GetValue<bool>());
                Assert.True(SpinWait.SpinUntil(() => unread == 0, TimeSpan.FromSeconds(10)), "the unread count stayed");
                Assert.True(item.AllMessagesIsRead);
                conversation.Destroy();
            }
        }

        [Fact]
        public void MessageSentWhileTheHubIsDownWaitsAndGoesOutAfterReconnect()
        {
            ChatDevice.SignIn("4444");
            var conversation = new ConversationViewModel();
            conversation.Init(6, "Participants");

            StopService();
            Assert.True(SpinWait.SpinUntil(() => !NortarenServiceClient.IsChatConnected, TimeSpan.FromSeconds(10)));

            var sent = WaitForProcessed(MessageProcessingAction.Send);
            conversation.NewMessageText = "Are you at the stand?";
            conversation.Send();
            var message = conversation.Messages.Single();
            Assert.False(sent.Wait(TimeSpan.FromSeconds(3)), "a message went out with the hub down");
            Assert.False(message.IsSent);
            Assert.False(MessagesDao.IsMessageSaved(message.DataContract));

            StartService();
            Assert.Equal(MessageProcessedResultStatus.Success, Await(sent).Status);
            Assert.True(message.IsSent);
            var stored = ServerMessages().Single(o => o["Text"].GetValue<string>() == "Are you at the stand?");
            Assert.Equal(4, stored["SenderId"].GetValue<long>());
            Assert.Equal(6, stored["RecipientId"].GetValue<long>());
            Assert.Equal(stored["ServerId"].GetValue<long>(), message.DataContract.Id);
            Assert.True(MessagesDao.IsMessageSaved(message.DataContract));
            conversation.Destroy();
        }

        private void StartService()
        {
            service = MobileServiceHost.Start(TestEnvironment.ServicePort, dataDir, ChatPort);
        }

        private void StopService()
        {
            if (service == null)
                return;
            service.StopAsync().Wait();
            service.DisposeAsync().AsTask().Wait();
            service = null;
        }

        private List<JsonObject> ServerMessages()
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "messages.json"))).AsArray().OfType<JsonObject>().ToList();
        }

        private static Task<MessageProcessedResultEventArgs> WaitForProcessed(MessageProcessingAction action)
        {
            var processed = new TaskCompletionSource<MessageProcessedResultEventArgs>();
            EventHandler<MessageProcessedResultEventArgs> handler = null;
            handler = (s, e) =>
            {
                if (e.Action == action)
                {
                    MessageProcessingQueueLogic.MessageProcessed -= handler;
                    processed.TrySetResult(e);
                }
            };
            MessageProcessingQueueLogic.MessageProcessed += handler;
            return processed.Task;
        }

        private static T Await<T>(Task<T> task)
        {
            Assert.True(task.Wait(TimeSpan.FromSeconds(30)), "no " + typeof(T).Name + " came");
            return task.Result;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A second device: this test assembly and the app's assemblies loaded again in their own context; its module
        /// initializer gives it a HOME of its own, where it opens its database before HOME is set back.
        /// </summary>
        private class PeerDevice : AssemblyLoadContext, IDisposable
        {
            private readonly Type device;

            public PeerDevice() : base("peer device")
            {
                var home = Environment.GetEnvironmentVariable("HOME");
                var serviceUrl = Environment.GetEnvironmentVariable("NORTAREN_SERVICE_URL");
                device = LoadFromAssemblyPath(typeof(ChatDevice).Assembly.Location).GetType(typeof(ChatDevice).FullName);
                Call("Open", serviceUrl);
                Environment.SetEnvironmentVariable("HOME", home);
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                var path = Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }

            public object Call(string method, params object[] args)
            {
                try
                {
                    return device.GetMethod(method).Invoke(null, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }

            public void Dispose()
            {
                Call("SignOut");
            }
        }
    }

    /// <summary>
    /// What a participant's device does, in whichever load context it runs.
    /// </summary>
    public static class ChatDevice
    {
        private static bool messagingStarted;

        public static void Open(string serviceUrl)
        {
            Environment.SetEnvironmentVariable("NORTAREN_SERVICE_URL", serviceUrl);
            RuntimeHelpers.RunClassConstructor(typeof(MainDatabase).TypeHandle);
        }

        /// <summary>
        /// Registers the device, loads the manifest and the conference, logs in with the participant's code and
        /// starts the chat as NortarenApp does after a login.
        /// </summary>
        public static void SignIn(string code)
        {
            SettingManager.SelectedLanguage = "en-Us";
            SettingManager.MobileUserId = Guid.Empty;
            Assert.True(Wait<EnsureUserRegistrationFinishedEventArgs>(h => UsersManager.EnsureUserRegistrationFinished += h,
                h => UsersManager.EnsureUserRegistrationFinished -= h, UsersManager.EnsureUserRegistration).Success);
            Assert.True(Wait<UpdateFinishedEventArgs>(h => UpdateManager.UpdateManifestFinished += h,
                h => UpdateManager.UpdateManifestFinished -= h, UpdateManager.UpdateManifest).Success);
            var conference = EntitiesManager.Conferencies.Single(c => c.InternalName == "nortaren2027");
            EntitiesManager.CurrentConference = conference;
            Assert.True(Wait<UpdateConferenceFinishedEventArgs>(h => UpdateManager.UpdateConferenceFinished += h,
                h => UpdateManager.UpdateConferenceFinished -= h, () => UpdateManager.UpdateConference(conference)).Success);

            var login = new TaskCompletionSource<bool>();
            Action<AuthenticationManager.AuthenticationEventArg> completed = e => login.TrySetResult(e.IsAuthenticated);
            AuthenticationManager.Instance.LoginCompleted += completed;
            try
            {
                AuthenticationManager.Instance.Login(code);
                Assert.True(login.Task.Wait(TimeSpan.FromSeconds(60)) && login.Task.Result, "login failed");
            }
            finally
            {
                AuthenticationManager.Instance.LoginCompleted -= completed;
            }

            if (!messagingStarted)
            {
                MessagesLogic.Init();
                messagingStarted = true;
            }
            NortarenServiceClient.StartAutoreconnect();
            MessageProcessingQueueLogic.Init();
            Assert.True(SpinWait.SpinUntil(() => NortarenServiceClient.IsChatConnected, TimeSpan.FromSeconds(30)), "the chat did not connect");
        }

        public static long Send(string text, long recipientId, string recipientCollection)
        {
            var message = new Message
            {
                Date = DateTime.UtcNow,
                IsRead = true,
                SenderId = AuthenticationManager.CurrentUserId,
                SenderCollection = AuthenticationManager.CurrentUserCollectionName,
                ConferenceName = SettingManager.CurrentConferenceInternalName,
                Text = text
            };
            var processed = Wait<MessageProcessedResultEventArgs>(h => MessageProcessingQueueLogic.MessageProcessed += h,
                h => MessageProcessingQueueLogic.MessageProcessed -= h,
                () => MessageProcessingQueueLogic.ScheduleSendMessage(message, ContactsLogic.GetContact(recipientId, recipientCollection)));
            Assert.Equal(MessageProcessedResultStatus.Success, processed.Status);
            return message.Id;
        }

        public static void SignOut()
        {
            NortarenServiceClient.DestroyConnection();
            if (AuthenticationManager.IsUserAuthenticated)
                AuthenticationManager.Instance.Logout();
        }

        private static T Wait<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Action start) where T : EventArgs
        {
            var finished = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<T> handler = (sender, e) => finished.TrySetResult(e);
            subscribe(handler);
            try
            {
                start();
                Assert.True(finished.Task.Wait(TimeSpan.FromSeconds(60)), typeof(T).Name + " did not come");
                return finished.Task.Result;
            }
            finally
            {
                unsubscribe(handler);
            }
        }
    }
}
