/*
 * Adapts a historical OPC connection to the DataSourceBase contract. Signal listing and value
 * reads go straight to the HOPCDataSourceConnection held by the base class, and the table name is
 * fixed rather than settable.
 */
using System;
using System.Collections.Generic;


namespace Syrofen.SCADA.Domain.HOPC
{
    public class HOPCDataSource : DataSourceBase
    {
        #region constructor
        public HOPCDataSource(IDataSourceConnection dataSourceConnection) : base(dataSourceConnection)
        {
        }
        #endregion constructor

        #region methods
        public override IEnumerable<ScadaSignal> GetAvailableSignals()
        {
            // Each returned signal is tagged with TableName, which is always the empty string
            // here.
            return OPCConnection.ReadSignalsPresentInSource(TableName);
        }

        public override IEnumerable<ISignalValue> ReadSignalValues(string signalName, DateTime fromDateTime, DateTime toDateTime)
        {
            return ReadSignalValues(signalName, fromDateTime, toDateTime, false);
        }

        /// <summary>
        /// The isRealtime flag is ignored, so realtime and historical reads take the same raw-data
        /// path.
        /// </summary>
        protected override IEnumerable<ISignalValue> ReadSignalValues(string signalName, DateTime fromDateTime, DateTime toDateTime, bool isRealtime)
        {
            return OPCConnection.ReadSignalValues(signalName, fromDateTime, toDateTime);
        }
        #endregion methods

        #region Properties
        public override string TableName
        {
            get
            {
                return string.Empty;
            }
            set
            {
                throw new NotSupportedException("HOPCDataSource does not support setting the TableName.");
            }
        }

        private HOPCDataSourceConnection OPCConnection
        {
            // The cast uses 'as', so this is null when the base holds a connection of another
            // type.
            get { return (this.Connection as HOPCDataSourceConnection); }
        }
        #endregion Properties
    }
}
