/*
 * The three depth units that the Converter code can choose between.
 */
namespace Evbetro.Converter
{
    public enum DepthUMType
    {
        DmSw,
        MtSw,
        FootSw
    }
}
