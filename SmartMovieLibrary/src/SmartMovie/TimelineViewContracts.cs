using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SmartMovie
{
    /// <summary>
    /// Why a timeline view is asked to refresh.
    /// </summary>
    public enum ViewChangeStates
    {
        notspecified,
        document,
        documentSimulateStart,
        documentSimulating,
        documentSimulateEnd,
        refreshall,
        changeVisible,
        changeViewSize,
    }

    public delegate void ViewRefreshEventHandler(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh);

    /// <summary>
    /// How much of a clip is drawn: merged into a block, painted simply, painted fully, or shown as
    /// its own control.
    /// </summary>
    public enum ViewDetail
    {
        none,
        block,
        simple,
        full,
        fullcontrol,
    }

    /// <summary>
    /// What a track panel draws: the clips painted in OnRender, the clip controls, or both.
    /// </summary>
    [Flags]
    public enum GenericPanelRenderLogic
    {
        RenderClips = 1,
        RenderFullControl = 2,
        RenderBlockingAndFullControl = RenderClips | RenderFullControl,
    }

    public interface ITrackViewStructure
    {
        uint TrackIndex { get; }
    }

    /// <summary>
    /// One track row of the timeline.
    /// </summary>
    public class TrackStructure : ITrackViewStructure
    {
        public uint TrackIndex { get; set; }
        public bool IsCollapse { get; set; }
    }

    public interface IReuseRequest
    {
        uint ClipIndex { get; }
        uint SearchClipIndex { get; }
    }

    /// <summary>
    /// A clip control as a track panel places it.
    /// </summary>
    public interface IBasicControlInfo
    {
        ITrackViewStructure TrackStructure { get; set; }
        uint ClipIndex { get; set; }
        string GenericViewID { get; set; }
        bool IsUsed { get; set; }
        SequenceModel SequenceModel { get; set; }
        ITrack Track { get; set; }
        double ParentVisibleStartTime { get; set; }
        double ParentVisibleTimespan { get; set; }
        void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh);
    }

    /// <summary>
    /// A clip control as a track panel uses it to paint the clips that get no control of their own.
    /// </summary>
    public interface IBasicClipRenderInfo : IBasicControlInfo
    {
        ViewDetail GetViewDetail(double w);
        ViewDetail GetViewDetailOverride(double w, uint clipIndex, ITrack track);
        void RenderSimple(DrawingContext dc, Rect rect, ITrack track, uint clipIndex, bool isSelected);
        void RenderFull(DrawingContext dc, Rect rect, uint clipIndex);
        void RenderBlock(DrawingContext dc, Rect rect, ObjectType blockType, bool isSelected);
    }

    public interface IBasicClipInternalAreaInfo
    {
    }

    public interface ITimelineClipControl : IBasicClipRenderInfo
    {
    }

    public interface IClipControlFactory
    {
        MvRanking GetRanking(string viewId);
        bool IsControlMatchViewId(object control, string viewId);
        ITimelineClipControl Create();
    }

    public interface IClipControlRegister
    {
        bool IsControlMatchViewId(object control, string viewId);
        ITimelineClipControl CreateControl(string viewId);
    }

    /// <summary>
    /// The list changes of a sequence, as an ObjectChangedInfo carries them in CustomChangeInfo.
    /// </summary>
    public class SequenceChangeInfo
    {
        public IList<ListElementChangeInfo> Changes { get; set; }
    }
}
