using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace SmartMovie
{
    internal class BasicClipControlFactory : IClipControlFactory
    {
        #region IClipControlFactory Members

        /// <summary>
        /// Ranks PartialMatch for "TimelineView" and MisMatch for any other id, including null, since the
        /// comparison is a plain string equality.
        /// </summary>
        public MvRanking GetRanking(string viewId)
        {
            if (viewId == "TimelineView")
            {
                return MvRanking.PartialMatch;
            }
            else
            {
                return MvRanking.MisMatch;
            }
        }

        /// <summary>
        /// Both checks must hold: a BasicClipControl shown in another view does not match.
        /// </summary>
        public bool IsControlMatchViewId(Object control, string viewId)
        {
            if (control is BasicClipControl && viewId == "TimelineView")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a new control on each call; no instance is reused here.
        /// </summary>
        public ITimelineClipControl Create()
        {
            return new BasicClipControl();
        }

        #endregion
    }
}
