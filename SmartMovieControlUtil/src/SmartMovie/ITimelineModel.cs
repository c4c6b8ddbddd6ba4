/*
 * Models the timeline around a document: a scrubber time that the preview position can set, aspect
 * and video format, edit mode and preview-play state, seeking, cut-clip border and mark-in
 * drawing, and remaking the movie from mode settings and grouped records.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartMovie
{
    public interface ITimelineModel : IModel, INotifyPropertyChanged, IPublicInterface
    {
        void ResetAspectByPreview(AspectType type);
        void SetDocument(IDocument doc);
        void SetScrubberWhenPreviewPositionChanged(double time);
        double ScrubberTime { get; set; }
        /// <summary>
        /// Matches PreDeleteDBItemsEventHandler, so it can serve as ILibraryModel's
        /// PreDeleteDBItemsEvent handler; intersectList is passed by ref, so it may be replaced.
        /// </summary>
        bool PreDeleteDBItems(List<uint> deleteList, ref List<uint> intersectList);
        void ExecuteSeek(object parameter);
        TimelineEditModes TimelineEditModes { get; set; }
        bool IsPreviewPlay { get; set; }
        bool HasClip();
        void DoDrawBorder(CutClipPos cutClipPos, List<CutClipPos> deletePosList);
        void ClearBorder();
        void DoDrawMarkInIcon(double pos);
        VideoFormat VideoFormat { get; set; }
        /// <summary>
        /// Makes the movie shown again from the library's records by the mode settings.
        /// </summary>
        void DoModifyMovieSettings(IModeSetting mode, Dictionary<int, List<DbFileRecord>> records);
        /// <summary>
        /// Same delegate type as IPreviewModel's DrawBorderEvent.
        /// </summary>
        event DrawBorderEventHandler TimelineDrawBorderEvent;
        event RefreshCutClipListEventHandler RefreshCutClipListEvent;
        event RefreshBorderWhenDeleteClipEventHandler RefreshBorderWhenDeleteClipEvent;
    }
}
