/*
 * Open, close and test a data-source connection; Open and TestConnection report problems to the
 * given message handler.
 */
using Syrofen.Support.User;

namespace Syrofen.SCADA.Domain
{
    public interface IDataSourceConnection
    {
        #region methods
        bool Open(IMessageHandler messageHandler);
        void Close();
        TestConnectionResult TestConnection(IMessageHandler messageHandler);
        #endregion methods

        #region properties
        bool IsOpen { get; }
        #endregion properties
    }
}
