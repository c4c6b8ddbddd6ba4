/*
 * Models the preview of a document: its position and aspect, playback and navigation commands, and
 * cut-clip work such as mark in, mark out, picking a photo and playing a cut clip. Its border and
 * mark-in drawing events pair with the timeline model's drawing methods.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace SmartMovie
{
    public interface IPreviewModel : IPublicInterface, IModel, INotifyPropertyChanged
    {
        AspectType AspectType { get; }
        IDocument Document { get; set; }
        double Position { get; set; }
        /// <summary>
        /// SmartMovie.Command is not imported here, so these are not the registry's CanDo and Do
        /// commands.
        /// </summary>
        ICommand PlayCommand { get; }
        ICommand PauseCommand { get; }
        ICommand PreviousClipCommand { get; }
        ICommand NextClipCommand { get; }
        ICommand BackToStartCommand { get; }
        ICommand SkipToEndCommand { get; }
        bool IsModifyPositionBySample { get; set; }  // whether can re-setting position by sample.
        bool IsReCreate { get; set; }
        CreateModeEnum CurCreateMode { get; set; }
        /// <summary>
        /// Same list-of-CutClipPos type that IDocumentManager.NewCutDocument takes.
        /// </summary>
        List<CutClipPos> CutClipPosList { get; }

        void SetFile(DbFileRecord file, PlayerAdditionContentParameter pacp);
        void SetPlayerDocument(IDocument doc);
        void ClosePlayer();
        void DoMarkIn();
        void DoMarkOut();
        void DoPickPhoto();
        void RefreshAllCutBtnState();
        void DoPlayCutClip();
        void RefreshListWhenBorderChanged(CutClipPos newPos);
        void RefreshDurationWhenDocumentChanged();

        event DrawBorderEventHandler DrawBorderEvent;
        event DrawMarkInIconEventHandler DrawMarkInIconEvent;
    }
}
