/*
 * Two byte-sized colors, Red as 0 and Black as 1.
 */
namespace SmartMovie
{
    public enum RBColor : byte
    {
        Red = 0,
        Black = 1,
    }
}
