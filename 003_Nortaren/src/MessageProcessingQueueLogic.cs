/*
 * Sends chat messages and mark-as-read requests one at a time, on a background worker fed by a
 * shared static queue. The Schedule methods enqueue under a lock on the queue and start the worker
 * if none is running. The worker dequeues items while the chat connection is up and exits once it
 * finds the queue empty. Each item's outcome is published through MessageProcessed, and the last
 * published status decides whether Retry restarts the worker. The queue object is also the lock
 * that guards the running flag when a worker is started or stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Nortaren.Localization;
using Nortaren.ViewModels.Chat.Clients;
using Nortaren.ViewModels.Chat.DataContracts;
using Cirrious.CrossCore;
using Nortaren.ApplicationObjects;
using Nortaren.ViewModels.Chat.DAL;
using Nortaren.ViewModels.Chat.Business.Logic;

namespace Nortaren
{
    public static class MessageProcessingQueueLogic
    {
        /// <summary>
        /// Pairs a message with the action to perform on it; the Message of a waiting mark-as-read
        /// item can be swapped for a newer one.
        /// </summary>
        class QueueItem
        {
            public Message Message { get; set; }
            public MessageProcessingAction Action { get; set; }
        }

        /// <summary>
        /// Every read and change of the queue happens inside lock (messageQueue).
        /// </summary>
        static Queue<QueueItem> messageQueue = new Queue<QueueItem>();
        /// <summary>
        /// Status of the most recently published result, read by Retry.
        /// </summary>
        static MessageProcessedResultStatus lastProcessingStatus;
        /// <summary>
        /// True from the moment a caller claims the worker until the processing routine's finally
        /// block clears it; it prevents a second concurrent worker.
        /// </summary>
        static bool isProcessingThreadRunning = false;

        /// <summary>
        /// Raised on the pool thread that processed the item, with a null sender.
        /// </summary>
        public static event EventHandler<MessageProcessedResultEventArgs> MessageProcessed;

        public static void Init()
        {

        }       

        /// <summary>
        /// Copies the recipient from the contact onto the message before queueing, so the caller's
        /// Message object is changed.
        /// </summary>
        public static void ScheduleSendMessage(Message message, Contact contact)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            if (contact == null)
                throw new ArgumentNullException("contact");

			message.RecipientId = contact.ContactId;
			message.RecipientCollection = contact.ContactCollection;

            lock (messageQueue)
            {
                messageQueue.Enqueue(new QueueItem() { Message = message, Action = MessageProcessingAction.Send });
            }

            StartProcessingThreadIfNeeded();
        }

        /// <summary>
        /// Coalesces read receipts so at most one pending mark-as-read per SenderId is kept,
        /// holding the newest message. E.g. with an item dated 10:00 pending for sender 7, a new
        /// message from sender 7 dated 10:05 replaces it, while one dated 09:55 is dropped.
        /// </summary>
        public static void ScheduleMarkMessageAsRead(Message message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            lock (messageQueue)
            {
                var existingQueueItem = messageQueue.FirstOrDefault(x => x.Action == MessageProcessingAction.MarkAsRead && x.Message.SenderId == message.SenderId);

                if (existingQueueItem != null)
                {
                    if (existingQueueItem.Message.Date < message.Date)
                        existingQueueItem.Message = message;
                }
                else
                    messageQueue.Enqueue(new QueueItem() { Message = message, Action = MessageProcessingAction.MarkAsRead });
            }

            StartProcessingThreadIfNeeded();
        }

        /// <summary>
        /// Restarts the worker only after a Failed or ExceptionThrown result. The failed item
        /// itself is not put back in the queue, so the worker only processes what is still queued.
        /// </summary>
        public static void Retry()
        {
            if (lastProcessingStatus == MessageProcessedResultStatus.Failed || 
				lastProcessingStatus == MessageProcessedResultStatus.ExceptionThrown)
            {
                StartProcessingThreadIfNeeded();
            }
        }

        /// <summary>
        /// Records the status before notifying, then copies the delegate so a subscriber removed
        /// concurrently cannot cause a null invocation.
        /// </summary>
        static void InvokeMessageProcessed(MessageProcessedResultEventArgs e)
        {
            lastProcessingStatus = e.Status;
            var handler = MessageProcessed;
            if (handler != null)
                handler(null, e);
        }

        /// <summary>
        /// Checks and sets the flag together under the lock so two callers cannot both start a
        /// worker; the pool work item is queued after the lock is released.
        /// </summary>
        static void StartProcessingThreadIfNeeded()
        {
            lock (messageQueue)
            {
                if (isProcessingThreadRunning)
                    return;

                isProcessingThreadRunning = true;
            }

            ThreadPool.QueueUserWorkItem(x =>
            {
                DoProcessingRoutine();
            });
        }

        static void DoProcessingRoutine()
        {
            try
            {
                isProcessingThreadRunning = true;

                // The loop ends only through the break below, once the queue is found empty while
                // connected. While the chat is not connected nothing is dequeued and the loop
                // tests the connection again.
                while (true)
                {
                    try
                    {
                        if (NortarenServiceClient.IsChatConnected)
                        {
                            QueueItem item = null;

                            lock (messageQueue)
                            {
                                item = messageQueue.Count != 0 ? messageQueue.Dequeue() : null;
                            }

                            // If no elements were left in queue terminate itself not to stay in idle mode
                            if (item != null)
                            {
                                ProcessItemQueueItem(item);
                            }
                            else
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // Reached when processing rethrows an unhandled exception. The item was
                        // already dequeued, so it is not processed again. The error is shown only
                        // when a conversation is open, and the loop then moves on.
                        if (MessagesLogic.CurrentlyOpenedConversationContactCollection != null || MessagesLogic.CurrentlyOpenedConversationContactId != null)
                            Mvx.Resolve<IMessageReporter>().ShowMessage(LocalizationStrings.Instance.ChatConnectionError);

                        continue;
                    }
                }
            }
            finally
            {
                // A message enqueued after the empty queue was seen found the flag still set.
                lock (messageQueue)
                {
                    // Clearing the flag and rechecking the queue under one lock closes the gap
                    // with StartProcessingThreadIfNeeded; the lock is reentrant, so the nested
                    // restart call does not block.
                    isProcessingThreadRunning = false;
                    if (messageQueue.Count != 0)
                        StartProcessingThreadIfNeeded();
                }
            }
        }

        /// <summary>
        /// Dispatches on the action. An action with no case leaves result false and is reported as
        /// Failed. Exceptions are published as ExceptionThrown and rethrown to the worker loop
        /// unless a subscriber marked them handled.
        /// </summary>
        static void ProcessItemQueueItem(QueueItem item)
        {
            try
            {
                bool result = false;
                switch (item.Action)
                {
                    case MessageProcessingAction.MarkAsRead:
                        result = ProcessMessageMarkAsRead(item);
                        break;
                    case MessageProcessingAction.Send:
                        result = ProcessMessageSend(item);
                        break;
                }

                OnQueueItemProcessed(item, result);
            }
            catch (Exception ex)
            {
                bool rethrow;
                OnExceptionWhileProcessingQueueItem(item, ex, out rethrow);

                if (rethrow)
                    throw;
            }
        }

        static void OnQueueItemProcessed(QueueItem item, bool result)
        {
            var e = new MessageProcessedResultEventArgs(
                item.Action,
                item.Message,
                result ? MessageProcessedResultStatus.Success : MessageProcessedResultStatus.Failed,
                null);

            InvokeMessageProcessed(e);
        }

        static void OnExceptionWhileProcessingQueueItem(QueueItem item, Exception ex, out bool rethrow)
        {
            var e = new MessageProcessedResultEventArgs(
                item.Action,
                item.Message,
                MessageProcessedResultStatus.ExceptionThrown,
                ex);

            InvokeMessageProcessed(e);
            // Handlers run synchronously inside InvokeMessageProcessed, so IsExceptionHandled
            // already holds whatever a subscriber set.
            rethrow = !e.IsExceptionHandled;
        }

        /// <summary>
        /// Marks and saves the message only on a non-null, successful result. The server id and
        /// send time replace the local values only when MessageId is nonzero. A null or
        /// unsuccessful result returns false without saving.
        /// </summary>
        static bool ProcessMessageSend(QueueItem item)
        {
			SendMessageResult result = NortarenServiceClient.SendMessage(
                item.Message.Text,
               	item.Message.RecipientCollection,
                item.Message.RecipientId);

            if (result != null && result.Result)
            {
                item.Message.IsSent = true;
                if (result.MessageId != 0)
                {
                    item.Message.Id = result.MessageId;
                    item.Message.Date = result.TimeSent;
                }
                MessagesDao.Save(item.Message);
            }

            return (result != null && result.Result);   
        }

        static bool ProcessMessageMarkAsRead(QueueItem item)
        {
            // Because scheduling coalesces per sender, the date sent here is the newest one queued
            // for that sender while the item waited.
            return NortarenServiceClient.MarkAsRead(item.Message.SenderId, item.Message.Date);
        }
    }
}
