/*
 * Read-only ISignalValue whose value, time stamp and quality are fixed by the constructor. The
 * class is internal, so other assemblies create it through ScadaFactory.NewSignalValue and see
 * only the interface.
 */
using System;

namespace Syrofen.SCADA.Domain
{
    internal class SignalValue : ISignalValue
    {
        private object m_value;
        private DateTime m_timeStamp;
        private SignalValueQuality m_quality;

        #region constructor
        internal SignalValue(object value, DateTime timeStamp, SignalValueQuality quality)
        {
            m_value = value;
            m_timeStamp = timeStamp;
            m_quality = quality;
        }
        #endregion constructor

        #region properties
        public object Value
        {
            get { return m_value; }
        }

        public DateTime TimeStamp
        {
            get { return m_timeStamp; }
        }

        public SignalValueQuality Quality
        {
            get { return m_quality; }
        }
        #endregion properties
    }
}
