/*
 * Outcome of TestConnection: success, or the connection could not be opened.
 */
namespace Syrofen.SCADA.Domain
{
    public enum TestConnectionResult
    {
        Success,
        ConnectionFailed
    }
}
