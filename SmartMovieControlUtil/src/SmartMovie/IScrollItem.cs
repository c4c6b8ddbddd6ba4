/*
 * Lets an item be given a viewport rectangle and a translation point.
 */
using System.Windows;

namespace SmartMovie
{
    public interface IScrollItem
    {
        void SetViewport(Rect viewportRect, Point transPt);
    }
}
