/*
 * Exposes events for reported errors, shown messages and shown prompts, each carrying
 * MessageEventArgs.
 */
using System;

namespace Nortaren.ApplicationObjects
{
    public interface IMessageSource
    {
        event EventHandler<MessageEventArgs> ErrorReported;

        event EventHandler<MessageEventArgs> MessageShown;

        event EventHandler<MessageEventArgs> PromptShown;
    }
}
