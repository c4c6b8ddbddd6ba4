using System;
using System.Collections.Generic;
using System.Windows;

namespace SmartMovie
{
    public enum DocumentChangeType
    {
        Undefined,
        Save,
        RTSimulateStart,
        RTSimulating,
        RTSimulateEnd,
    }

    /// <summary>
    /// One changed object of a document; CustomChangeInfo holds the engine's own details, such as
    /// the list changes of a sequence.
    /// </summary>
    public class ObjectChangedInfo
    {
        public ID ObjectId { get; set; }
        public ObjectChangeType ChangeType { get; set; }
        public object CustomChangeInfo { get; set; }
    }

    public abstract class DocumentChangedEventArgs : EventArgs
    {
        public abstract IList<ObjectChangedInfo> ChangedObjectIds { get; }
        public abstract uint DocumentVersion { get; }
        public abstract DocumentChangeType ChangeType { get; }
    }

    public interface IClip : IObjectSnapshot, IQueryInterface
    {
    }

    public interface ISequenceClipSelectionClearCommand : ISequenceEditCommand
    {
    }

    /// <summary>
    /// A record to insert into a sequence: its media, where in it to start and how long.
    /// </summary>
    public class RecordInsertInfo
    {
        public RecordInsertInfo(Guid recordGuid, MTime markIn, MTime duration)
        {
            RecordGuid = recordGuid;
            MarkIn = markIn;
            Duration = duration;
        }

        public Guid RecordGuid { get; private set; }
        public MTime MarkIn { get; private set; }
        public MTime Duration { get; private set; }
    }

    /// <summary>
    /// One range marked in cut mode, in seconds.
    /// </summary>
    public struct CutClipPos
    {
        public double MarkInPos { get; set; }
        public double MarkOutPos { get; set; }
        /// <summary>
        /// The MarkInPos the range had before a border on the timeline moved it.
        /// </summary>
        public double Tag { get; set; }
    }

    /// <summary>
    /// A face to mark in the preview: the rectangle on the given frame, at the given second.
    /// </summary>
    public class PlayerAdditionContentParameter
    {
        public int Frame;
        public Rect AdditionRect = Rect.Empty;
        public int Second;
    }

    public enum PlayerType
    {
        FilePlayer,
        SequencePlayer,
    }
}
