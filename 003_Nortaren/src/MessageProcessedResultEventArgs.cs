/*
 * Event data for the outcome of one processed queue item: which action ran, on which message, the
 * resulting status and any exception. All of these are fixed at construction. The one exception is
 * IsExceptionHandled, which stays writable so a subscriber can report back to the code that raised
 * the event.
 */
using System;
using Nortaren.ViewModels.Chat.DataContracts;

namespace Nortaren
{
    public class MessageProcessedResultEventArgs : EventArgs
    {
        public MessageProcessedResultEventArgs(MessageProcessingAction action, Message message, MessageProcessedResultStatus status, Exception exception)
        {
            Action = action;
            Message = message;
            Status = status;
            Exception = exception;
        }

        public MessageProcessingAction Action
        {
            get; private set;
        }

        public Message Message
        {
            get; private set;
        }

        public MessageProcessedResultStatus Status
        {
            get; private set;
        }

        public Exception Exception
        {
            get; private set;
        }

        public bool IsExceptionHandled
        {
            get;
            set;
        }
    }
}
