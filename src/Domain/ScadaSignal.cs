/*
 * Read-only pair of a table name and a signal name, both set once in the internal constructor;
 * other assemblies create it through ScadaFactory.NewScadaSignal.
 */
namespace Syrofen.SCADA.Domain
{
    public class ScadaSignal
    {
        private string m_tableName;
        private string m_signalName;

        #region constructor
        internal ScadaSignal(string tableName, string signalName)
        {
            m_tableName = tableName;
            m_signalName = signalName;
        }
        #endregion constructor

        #region properties
        public string TableName
        {
            get { return m_tableName; }
        }

        public string SignalName
        {
            get { return m_signalName; }
        }
        #endregion properties
    }
}
