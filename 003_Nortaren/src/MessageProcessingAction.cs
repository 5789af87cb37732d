/*
 * Actions applicable to a message: mark it as read or send it.
 */
namespace Nortaren
{
    public enum MessageProcessingAction
    {
        MarkAsRead,
        Send
    }
}
