/*
 * Creates a historical OPC data source from a host and server name by wrapping a new connection.
 * The private constructor prevents instances, so only the static method is usable.
 */
namespace Syrofen.SCADA.Domain.HOPC
{
    public class HOPCScadaFactory
    {
        #region constructor
        private HOPCScadaFactory() { }
        #endregion constructor


        #region methods

        public static DataSourceBase NewHOPCDataSource(string hostName, string serverName)
        {
            return new HOPCDataSource(new HOPCDataSourceConnection(hostName, serverName));
        }
        #endregion methods
    }
}
