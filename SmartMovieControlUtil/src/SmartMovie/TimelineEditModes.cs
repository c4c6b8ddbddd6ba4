/*
 * Edit modes; clipAdjusting is 1 and clipMoving is 2, despite their declaration order.
 */
namespace SmartMovie
{
    public enum TimelineEditModes
    {
        none = 0,
        clipMoving = 2,
        clipAdjusting = 1
    }
}
