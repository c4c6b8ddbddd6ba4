/*
 * Field-order values; OddLinesOnEvenFields is 0x10, that is 16, not 2.
 */
namespace SmartMovie
{
    public enum InterlacedType
    {
        Progressive = 0x00000000,
        OddLinesOnOddFields = 0x00000001,
        OddLinesOnEvenFields = 0x00000010,
    }
}
