/*
 * One read value of a signal, with its time stamp and quality.
 */
using System;

namespace Syrofen.SCADA.Domain
{
    public interface ISignalValue
    {
        #region properties
        object Value { get; }
        DateTime TimeStamp { get; }
        SignalValueQuality Quality { get; }
        #endregion properties
    }
}
