using CSharpUtilities;
using SmartMovie.Api;
using SmartMotion;
using SmartMovie.Timeline;
using SmartMovie.MMVisualization;
using SmartMoviePluginShared;
using SmartMovieSchemas;
using SmartMovieUtils;
using SmartMovieUtils.Memory;
using EventAggregator;
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using UtilityLocalization;
using FileAccessControl;
using MMUtilities;
using SmartMovie.Plugins;

namespace SmartMovie
{
    internal class BasicClipControlFactory : IClipControlFactory
    {
        #region IClipControlFactory Members

        /// <summary>
        /// Ranks Second for "TimelineView" and None for any other id, including null, since the
        /// comparison is a plain string equality.
        /// </summary>
        public MultiMedia.MvRanking GetRanking(string viewId)
        {
            if (viewId == "TimelineView")
            {
                return MultiMedia.MvRanking.Second;
            }
            else
            {
                return MultiMedia.MvRanking.None;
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
