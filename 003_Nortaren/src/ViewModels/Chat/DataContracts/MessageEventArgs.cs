/*
 * Event arguments carrying one chat Message, set in the constructor and read-only to outside code.
 */
using System;

namespace Nortaren.ViewModels.Chat.DataContracts
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Message message)
        {
            this.Message = message;
        }

        public Message Message { get; private set; }
    }
}
