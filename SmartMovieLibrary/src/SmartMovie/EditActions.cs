using System.Collections.Generic;

namespace SmartMovie
{
    /// <summary>
    /// The edits the timeline control asks the sequence model for.
    /// </summary>
    public enum EditActions
    {
        doNothing,
        clipInsert,
        clipDelete,
        clipSelect,
        clipAdjust,
        clipMove,
        clipSelectionClear,
        ClipDeleteAll,
        ClipSelectAll,
    }

    /// <summary>
    /// The result of an edit action. ErrorResult and SuccessResult give a new result each time,
    /// since callers set CanDo on the one they get.
    /// </summary>
    public class EditActionResultBase : IEditActionResult, IEditActionErrorProcessor
    {
        public EditActionResultBase(bool canDo)
        {
            CanDo = canDo;
        }

        public static EditActionResultBase ErrorResult
        {
            get { return new EditActionResultBase(false); }
        }

        public static EditActionResultBase SuccessResult
        {
            get { return new EditActionResultBase(true); }
        }

        public bool CanDo { get; set; }

        public IEditActionErrorProcessor GetProcessor()
        {
            return this;
        }

        /// <summary>
        /// A failed command leaves the sequence as it was, so there is nothing more to undo here.
        /// </summary>
        public virtual void ProcessError()
        {
        }
    }

    public class EditActionParameterBase
    {
    }

    public class EditActionParameterClipInsert : EditActionParameterBase
    {
        /// <summary>
        /// data is the dragged IDataObject, or the record ids as an IList&lt;uint&gt;.
        /// </summary>
        public EditActionParameterClipInsert(uint toTrackIndex, object data, double toTime)
        {
            ToTrackIndex = toTrackIndex;
            Data = data;
            ToTime = toTime;
        }

        public uint ToTrackIndex { get; private set; }
        public object Data { get; private set; }
        public double ToTime { get; private set; }
    }

    public class EditActionParameterTrackClipIndex : EditActionParameterBase
    {
        public EditActionParameterTrackClipIndex(uint trackIndex, List<uint> clipIndexs)
        {
            TrackIndex = trackIndex;
            ClipIndexs = clipIndexs;
        }

        public uint TrackIndex { get; private set; }
        public List<uint> ClipIndexs { get; private set; }
    }

    public class EditActionParameterClipAdjust : EditActionParameterBase
    {
        /// <summary>
        /// shift is in seconds; isClipIn trims the clip's start, else its end.
        /// </summary>
        public EditActionParameterClipAdjust(double shift, uint trackIndex, uint clipIndex, bool isClipIn)
        {
            Shift = shift;
            TrackIndex = trackIndex;
            ClipIndex = clipIndex;
            IsClipIn = isClipIn;
        }

        public double Shift { get; private set; }
        public uint TrackIndex { get; private set; }
        public uint ClipIndex { get; private set; }
        public bool IsClipIn { get; private set; }
    }

    public class EditActionParameterClipMove : EditActionParameterBase
    {
        public EditActionParameterClipMove(double position, uint trackIndex)
        {
            Position = position;
            TrackIndex = trackIndex;
        }

        public double Position { get; private set; }
        public uint TrackIndex { get; private set; }
    }

    /// <summary>
    /// The timeline's mouse edit states: an area under the mouse, waiting for the drag after a
    /// press, and the running trim or move.
    /// </summary>
    public enum EditStates
    {
        off,
        selectionRect,
        selectionClearArea,
        clipMoveArea,
        clipAdjustAreaLeft,
        clipAdjustAreaRight,
        clipAdjustWaitForMoveLeft,
        clipAdjustWaitForMoveRight,
        clipAdjustingLeft,
        clipAdjustingRight,
        clipWaitForMove,
        clipMoving,
    }

    public enum CursorModes
    {
        None,
        AdjustLeft,
        AdjustRight,
        Adjusting,
    }
}
