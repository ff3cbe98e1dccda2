/*
 * Column kinds that ScadaSupportLibrary.GetColumnDataType assigns to a value.
 */
namespace Syrofen.SCADA.Domain
{
    public enum ColumnDataType
    {
        Unknown,
        Boolean,
        DateTime,
        Double,
        InformixTextString
    }
}
