/*
 * Holds one shared, mutable static display ratio, initialised to 4.
 */
namespace SmartMovie
{
    public class ItemDisplayRatioDefine
    {
        public static double DisplayRatio = 4;

        public ItemDisplayRatioDefine()
        {

        }
    }
}
