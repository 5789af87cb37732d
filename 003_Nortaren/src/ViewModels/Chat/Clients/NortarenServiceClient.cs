/*
 * Keeps one SignalR hub connection for the chat and exposes it through blocking calls.
 * StartAutoreconnect turns on the autoreconnect flag and runs a single background loop that keeps
 * creating and starting connections every two seconds until one connects. When the current
 * connection closes, OnClosed clears it and starts that loop again after a delay. Disconnect and
 * DestroyConnection clear the flag and the connection under SyncRoot, which makes a running loop
 * and any later Closed event stop instead of reconnecting. The Connected event lets
 * IsChatConnected wait briefly for a connection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Chat.DataContracts;
using ChatAppContext = Nortaren.Chat.AppContext;

namespace Nortaren.ViewModels.Chat.Clients
{
    /// <summary>
    /// The chat transport: an ASP.NET Core SignalR connection to the chat hub ("/chat") of the CMS host
    /// (the host of CoreConstants.ServiceBaseUrl, on CoreConstants.ChatPort, or the port the NORTAREN_CHAT_PORT
    /// variable names), made as the signed-in participant. StartAutoreconnect keeps it open, connecting again
    /// whenever it is lost, until Disconnect or DestroyConnection.
    /// </summary>
    public static class NortarenServiceClient
    {
        private const string HubPath = "/chat";
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(2);

        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Set once a connection is stored and reset when it is cleared. IsChatConnected waits on
        /// it.
        /// </summary>
        private static readonly ManualResetEventSlim Connected = new ManualResetEventSlim(false);
        private static HubConnection connection;
        private static bool autoreconnect;
        /// <summary>
        /// True while a connect loop runs, so that repeated Connect calls start no second loop.
        /// </summary>
        private static bool connecting;

        /// <summary>
        /// Occurs when the hub delivers a message to the connected participant.
        /// </summary>
        public static event EventHandler<MessageEventArgs> MessageReceived;

        /// <summary>
        /// Whether the connection is open. While it is not, the getter waits a moment for it, since the message queue
        /// asks again and again until it is.
        /// </summary>
        public static bool IsChatConnected
        {
            get
            {
                // Returns as soon as a connection is stored, and after at most two seconds
                // otherwise, then checks the actual hub state.
                Connected.Wait(ReconnectDelay);
                var current = connection;
                return current != null && current.State == HubConnectionState.Connected;
            }
        }

        public static void StartAutoreconnect()
        {
            lock (SyncRoot)
            {
                autoreconnect = true;
            }

            Connect();
        }

        /// <summary>
        /// Closes the connection and stops connecting again.
        /// </summary>
        public static void Disconnect()
        {
            HubConnection current;
            lock (SyncRoot)
            {
                autoreconnect = false;
                current = connection;
                // The connection is cleared before it is stopped. Its Closed handler then sees a
                // different connection in OnClosed and schedules no reconnect.
                connection = null;
                Connected.Reset();
            }

            if (current != null)
            {
                current.StopAsync().Wait();
            }
        }

        /// <summary>
        /// Closes the connection for good (on logout); the next StartAutoreconnect connects as the participant signed in then.
        /// </summary>
        public static void DestroyConnection()
        {
            // The connection is taken before Disconnect clears the field, so it can still be
            // disposed afterwards.
            HubConnection current = connection;

            Disconnect();

            if (current != null)
            {
                current.DisposeAsync().AsTask().Wait();
            }
        }

        public static SendMessageResult SendMessage(string text, string recipientCollection, long recipientId)
        {
            // Blocks the calling thread until the hub answers. It throws InvalidOperationException
            // when no connection is stored, and passes on hub errors.
            return OpenConnection.InvokeAsync<SendMessageResult>("SendMessage", text, recipientCollection, recipientId).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Marks the messages that the sender sent to the current participant up to the date as read.
        /// </summary>
        public static bool MarkAsRead(long senderId, DateTime date)
        {
            return OpenConnection.InvokeAsync<bool>("MarkAsRead", senderId, date).GetAwaiter().GetResult();
        }

        private static HubConnection OpenConnection
        {
            get
            {
                var current = connection;
                if (current == null)
                {
                    throw new InvalidOperationException("The chat is not connected");
                }

                return current;
            }
        }

        private static void Connect()
        {
            lock (SyncRoot)
            {
                // Returns when autoreconnect is off, when a loop is already running, or when a
                // connection already exists.
                if (!autoreconnect || connecting || connection != null)
                {
                    return;
                }

                connecting = true;
            }

            Task.Run(async () =>
            {
                while (true)
                {
                    var attempt = CreateConnection();
                    try
                    {
                        // A failed start is not rethrown. The state check below decides whether to
                        // retry.
                        await attempt.StartAsync();
                    }
                    catch (Exception)
                    {
                    }

                    bool isConnected, isStopped;
                    lock (SyncRoot)
                    {
                        // A start that succeeded after Disconnect cleared autoreconnect is not
                        // kept. The attempt is disposed, and the loop ends.
                        isConnected = autoreconnect && attempt.State == HubConnectionState.Connected;
                        isStopped = !autoreconnect;
                        if (isConnected)
                        {
                            connection = attempt;
                            Connected.Set();
                        }
                        if (isConnected || isStopped)
                        {
                            connecting = false;
                        }
                    }

                    if (isConnected)
                    {
                        return;
                    }

                    await attempt.DisposeAsync();

                    if (isStopped)
                    {
                        return;
                    }

                    await Task.Delay(ReconnectDelay);
                }
            });
        }

        private static HubConnection CreateConnection()
        {
            var context = new ChatAppContext
            {
                KonferenceName = SettingManager.CurrentConferenceInternalName,
                AppInternalName = CoreConstants.AppInternalName,
                UserId = SettingManager.MobileUserId,
                SenderCollection = AuthenticationManager.CurrentUserCollectionName,
                SenderId = AuthenticationManager.CurrentUserId
            };

            int port;
            var url = new UriBuilder(CoreConstants.ServiceBaseUrl)
            {
                Port = int.TryParse(Environment.GetEnvironmentVariable("NORTAREN_CHAT_PORT"), out port) ? port : CoreConstants.ChatPort,
                Path = HubPath,
                Query = string.Format("KonferenceName={0}&AppInternalName={1}&UserId={2}&SenderCollection={3}&SenderId={4}",
                    Uri.EscapeDataString(context.KonferenceName ?? string.Empty), Uri.EscapeDataString(context.AppInternalName ?? string.Empty),
                    context.UserId, Uri.EscapeDataString(context.SenderCollection ?? string.Empty), context.SenderId)
            };

            var hubConnection = new HubConnectionBuilder().WithUrl(url.Uri).Build();

            hubConnection.On<Message>("MessageReceived", message =>
            {
                var handler = MessageReceived;
                if (handler != null)
                {
                    // The event is raised with a null sender on the connection's receive thread.
                    handler(null, new MessageEventArgs(message));
                }
            });

            hubConnection.Closed += error =>
            {
                OnClosed(hubConnection);
                return Task.CompletedTask;
            };

            return hubConnection;
        }

        private static void OnClosed(HubConnection closed)
        {
            lock (SyncRoot)
            {
                // Closed events from a connection that has already been replaced or cleared are
                // ignored.
                if (connection != closed)
                {
                    return;
                }

                connection = null;
                Connected.Reset();
            }

            // Connect checks autoreconnect again after the delay, so a Disconnect in between
            // prevents the reconnect.
            Task.Delay(ReconnectDelay).ContinueWith(t => Connect());
        }
    }
}
