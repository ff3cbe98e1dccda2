/*
 * The three quality levels that SignalValueQualityFrom derives from OPC quality bits.
 */
namespace Syrofen.SCADA.Domain
{
    public enum SignalValueQuality
    {
        Good,
        Uncertain,
        Bad
    }
}
