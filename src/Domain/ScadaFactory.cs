/*
 * Static entry point for creating domain values; ScadaSignal's constructor and the SignalValue
 * class are internal, so other assemblies get them only through these methods.
 */
using System;

namespace Syrofen.SCADA.Domain
{
    public class ScadaFactory
    {
        #region constructor
        private ScadaFactory() { }
        #endregion constructor

        #region methods
        public static ScadaSignal NewScadaSignal(string tableName, string signalName)
        {
            return new ScadaSignal(tableName, signalName);
        }

        public static ISignalValue NewSignalValue(object value, DateTime timeStamp, SignalValueQuality quality)
        {
            return new SignalValue(value, timeStamp, quality);
        }
        #endregion methods
    }
}
