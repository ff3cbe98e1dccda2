/*
 * Abstract data source that keeps the connection given to its constructor. It leaves the signal
 * list, the reading of a signal's values between two times and the table name to subclasses.
 * Callers open Connection first, as Program does before browsing and reading.
 */
using System;
using System.Collections.Generic;

namespace Syrofen.SCADA.Domain
{
    public abstract class DataSourceBase
    {
        private IDataSourceConnection m_connection;

        #region constructor
        protected DataSourceBase(IDataSourceConnection connection)
        {
            m_connection = connection;
        }
        #endregion constructor

        #region methods
        public abstract IEnumerable<ScadaSignal> GetAvailableSignals();

        public abstract IEnumerable<ISignalValue> ReadSignalValues(string signalName, DateTime fromDateTime, DateTime toDateTime);

        protected abstract IEnumerable<ISignalValue> ReadSignalValues(string signalName, DateTime fromDateTime, DateTime toDateTime, bool isRealtime);
        #endregion methods

        #region properties
        public abstract string TableName { get; set; }

        public IDataSourceConnection Connection
        {
            get { return m_connection; }
        }
        #endregion properties
    }
}
