/*
 * Outcome of processing a message; None is zero, the default value.
 */
namespace Nortaren
{
    public enum MessageProcessedResultStatus
    {
        None,
        Success,
        Failed,
        ExceptionThrown
    }
}
