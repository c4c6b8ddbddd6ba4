using System.Collections.Generic;

namespace SmartMovie
{
    /// <summary>
    /// The change a NotifyBraverenCollectionChangedEventHandler is given.
    /// </summary>
    public class NotifyBraverenCollectionChangedEventArgs
    {
    }

    /// <summary>
    /// A list that can add and remove a range at once.
    /// </summary>
    public class BraverenObservableCollection<T> : List<T>
    {
    }

    /// <summary>
    /// Compares doubles with a tolerance of a few units in the last place.
    /// </summary>
    public static class DoubleUtil
    {
        private const double DBL_EPSILON = 2.2204460492503131e-016;

        public static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
            {
                return true;
            }
            double eps = (System.Math.Abs(value1) + System.Math.Abs(value2) + 10.0) * DBL_EPSILON;
            double delta = value1 - value2;
            return (-eps < delta) && (eps > delta);
        }

        public static bool LessThan(double value1, double value2)
        {
            return (value1 < value2) && !AreClose(value1, value2);
        }

        public static bool LessThanOrClose(double value1, double value2)
        {
            return (value1 < value2) || AreClose(value1, value2);
        }
    }
}
