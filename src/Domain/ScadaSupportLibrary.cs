/*
 * Static conversions from raw OPC data to domain types: a quality word to a SignalValueQuality,
 * and a value's runtime type to the ColumnDataType that can hold it.
 */
using System;

namespace Syrofen.SCADA.Domain
{
    public class ScadaSupportLibrary
    {
        #region constructor
        private ScadaSupportLibrary() { }
        #endregion constructor

        #region methods
        /// <summary>
        /// Only the OPC quality bits count; the HDA flags in the high word don't change the quality.
        /// </summary>
        public static SignalValueQuality SignalValueQualityFrom(int opcQuality)
        {
            // Only bits 0xC0 are kept: 0xC0 is Good, 0x40 Uncertain, 0x80 and 0 Bad; e.g. 262336
            // is 0x400C0, masked 0xC0, so Good.
            switch (opcQuality & 0xC0)
            {
                case 0xC0:
                    return SignalValueQuality.Good;
                case 0x40:
                    return SignalValueQuality.Uncertain;
                default:
                    return SignalValueQuality.Bad;
            }
        }

        public static ColumnDataType GetColumnDataType(object value)
        {
            // Convert.GetTypeCode(null) is TypeCode.Empty, so a null value, like a char or any
            // other object, ends as Unknown.
            switch (Convert.GetTypeCode(value))
            {
                case TypeCode.Boolean:
                    return ColumnDataType.Boolean;
                case TypeCode.DateTime:
                    return ColumnDataType.DateTime;
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Every numeric type is stored as a double, so an Int32 7 gets a Double
                    // column.
                    return ColumnDataType.Double;
                case TypeCode.String:
                    return ColumnDataType.InformixTextString;
                default:
                    return ColumnDataType.Unknown;
            }
        }
        #endregion methods
    }
}
