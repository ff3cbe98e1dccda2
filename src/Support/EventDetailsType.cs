/*
 * Detail level for EventLogger.LogDebugEvent, whose name becomes the trace category.
 */
namespace Syrofen.Support.Support
{
    public enum EventDetailsType
    {
        Verbose
    }
}
