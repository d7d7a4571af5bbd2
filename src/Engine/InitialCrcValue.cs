/*
 * Starting CRC register values: zero, 0xFFFF and 0x1D0F.
 */
namespace PritaLia.Engine
{
    public enum InitialCrcValue
    {
        Zeros,
        NonZero1 = 0xffff,
        NonZero2 = 0x1D0F,
    }
}
