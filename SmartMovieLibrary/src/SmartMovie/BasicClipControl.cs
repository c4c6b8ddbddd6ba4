/*
 * A WPF timeline clip control for one clip on one track. It shows the clip's name, duration,
 * selection border and thumbnail, and offers delete commands through its context menu. Refresh
 * reads the clip from the sequence model and updates the display. Thumbnail work does not run
 * inline: property setters queue the control in a shared static list. A registered background
 * thread proc takes controls from that list one at a time and loads the bitmap, then hands it to
 * the UI thread. The control also supplies static drawing routines for the simple and block views,
 * using skin brushes that are loaded once per process.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SmartMovie
{
  /// <summary>
  /// Represents a document clip UI component displayed on a timeline track.
  /// </summary>
  public partial class BasicClipControl : UserControl, ITimelineClipControl, IBasicControlInfo, IBasicClipRenderInfo, IBasicClipInternalAreaInfo, INotifyPropertyChanged
  {
    /// <summary>
    /// Brush used for the outline of a selected clip in RenderSimple. It defaults to blue, and
    /// AffectsRender makes a new value trigger a redraw.
    /// </summary>
    public static readonly DependencyProperty ClipSelectionBrushProperty =
        DependencyProperty.Register("ClipSelectionBrush",
        typeof(Brush),
        typeof(BasicClipControl),
        new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Blue,
        FrameworkPropertyMetadataOptions.AffectsRender));

    public event PropertyChangedEventHandler PropertyChanged;
    #region Private Members
    /// <summary>
    /// Both commands are built in the constructor with no second argument and are exposed to the
    /// context menu through DeleteCommand and DeleteAllCommand.
    /// </summary>
    private ModelCommand _deleteCommand;
    private ModelCommand _deleteAllCommand;
    /// <summary>
    /// Formatted duration text bound by the view. Refresh sets it, and the setter raises
    /// PropertyChanged only when the text actually differs.
    /// </summary>
    private string _clipDuration;

    private void OnPropertyChanged(string propName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
      }
    }

    BitmapSource _source;
    uint _clipIndex;
    ID _objID;
    ITrackViewStructure _trackStructure;
    ITrack _track;
    bool _isUsed;
    string _genericViewID;
    IClip _clip;
    SequenceModel _seqModel;
    bool _isSelected;
    /// <summary>
    /// Starts empty, so the first Refresh that assigns a real record Guid counts as a change and
    /// queues a thumbnail load.
    /// </summary>
    Guid _recID = Guid.Empty;
    MTime _thumbMarkIn;

    static Brush _clipTypeAudioBrush;
    static Brush _clipSequenceBrush;
    static Brush _clipStillBrush;
    static Brush _clipTypeVideoBrush;

    static Brush _clipStrokeInactiveBrush;
    static Brush _clipSelectedBrush;
    static Brush _blockSelectedBrush;
    static Brush _blockNonSelectedBrush;
    /// <summary>
    /// FIFO queue of controls waiting for a thumbnail load, shared by every instance and by the
    /// render thread. All access goes through _lock, and a control appears in it at most once.
    /// </summary>
    static List<BasicClipControl> _renderList = new List<BasicClipControl>();
    static object _lock = new object();



    #endregion

    #region Constructors
    public BasicClipControl()
    {
      InitializeComponent();
      _deleteCommand = new ModelCommand(new ModelCommandExecute(ExecuteDelete), null);
      _deleteAllCommand = new ModelCommand(new ModelCommandExecute(ExecuteDeleteAll), null);
    }

    private void _this_Loaded(object sender, RoutedEventArgs e)
    {
      // Makes the context menu bind to this control, so its items can reach DeleteCommand,
      // DeleteAllCommand and ClipDuration.
      this.menuContext.DataContext = this;
    }

    private void MenuContext_Opened(object sender, RoutedEventArgs e)
    {
      uint trackIndex = 0;
      List<uint> clipIndexes = new List<uint>();
      // Asks the model for the current selection. The number of selected clip indexes picks the
      // menu label: more than one gives the "delete selected" wording, and otherwise the
      // single-delete wording is used.
      SequenceModel.GetSelectTrackClipIndex(ref trackIndex, ref clipIndexes);

      if (clipIndexes.Count > 1)
      {
        this.menuContext.DeleteMenuItem.Header = StringTranslator.GetString("ContextMenu.DeleteSelected");
      }
      else
      {
        this.menuContext.DeleteMenuItem.Header = StringTranslator.GetString("ContextMenu.Delete");
      }
    }

    /// <summary>
    /// Runs once before the first instance is used. FindResource throws if a key is missing, while
    /// the Resources indexer just leaves the field null. A null block brush makes RenderBlock draw
    /// nothing visible.
    /// </summary>
    static BasicClipControl()
    {
      // Get the skin resources for the timeline
      _blockSelectedBrush = Application.Current.FindResource("Skin02_TimelineSelectedClipsBlock_Style") as Brush;
      _blockNonSelectedBrush = Application.Current.FindResource("Skin02_TimelineNonSelectedClipsBlock_Style") as Brush;

      _clipStrokeInactiveBrush = Application.Current.Resources["Skin02_TLClipStrokeInactive_Brush"] as Brush;
      _clipTypeAudioBrush = Application.Current.Resources["Skin05_AudioClipBG_Brush"] as Brush;
      _clipTypeVideoBrush = Application.Current.Resources["Skin05_VideoClipBG_Brush"] as Brush;
      _clipSequenceBrush = Application.Current.Resources["Skin05_SequenceClipBG_Brush"] as Brush;
      _clipStillBrush = Application.Current.Resources["Skin05_ImageClipBG_Brush"] as Brush;
      _clipSelectedBrush = Application.Current.Resources["Skin02_TimelineClipSelected_Brush"] as Brush;
    }

    public static void RegisterThread()
    {
      IThreadManager threadManager = PublicInterface.Get<IThreadManager>();
      // Hands RenderThreadProc to the thread manager. Until this is called, queued controls never
      // get thumbnails, and UnRegisterThread must pass the same method to detach it.
      threadManager.Register(RenderThreadProc);
    }

    public static void UnRegisterThread()
    {
      IThreadManager threadManager = PublicInterface.Get<IThreadManager>();
      threadManager.UnRegister(RenderThreadProc);
    }

    /// <summary>
    /// Processes at most one queued control per call. It removes the oldest entry under the lock,
    /// then calls RefreshImg outside the lock, so the slow thumbnail query does not block the UI
    /// threads that are enqueueing. It returns true in every case.
    /// </summary>
    private static bool RenderThreadProc()
    {
      BasicClipControl clipControl = null;
      lock (_lock)
      {
        if (_renderList.Count != 0)
        {
          clipControl = _renderList[0];
          _renderList.RemoveAt(0);
        }
      }
      if (clipControl != null)
      {
        clipControl.RefreshImg();
      }
      return true;
    }

    /// <summary>
    /// Runs on the render thread. It re-resolves the track and clip through the document manager,
    /// rather than using the cached Track or _clip, and gives up silently at the first missing
    /// piece. Bitmap creation and the thumb.Source assignment are posted to the control's
    /// Dispatcher, because WPF elements may only be touched on their owning thread.
    /// </summary>
    private void RefreshImg()
    {
      IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
      TimelineModel timelineModel = SequenceModel as TimelineModel;
      // UInt32.MaxValue serves as the "no document" marker for the timeline model.
      if (timelineModel == null || timelineModel.DocumentID == UInt32.MaxValue ||
          TrackStructure == null)
      {
        return;
      }

      IDocument document = documentManager.GetDocument(timelineModel.DocumentID);
      IObjectSnapshot objSnapshot = document.GetObject(document.RootObjectId);
      ISequence sequence = (objSnapshot == null) ? null : objSnapshot.As<ISequence>();
      ITrack track = (sequence == null) ? null : sequence.GetTrack(TrackStructure.TrackIndex);
      if (track == null)
      {
        return;
      }

      IClip clip = track.GetClip(ClipIndex);
      if (clip == null)
      {
        return;
      }

      DbFileRecord record = SequenceHelper.GetClipDbObject(clip) as DbFileRecord;
      if (record == null)
      {
        return;
      }

      // if the file is not found, create a placeholder thumbnail
      if (!System.IO.File.Exists(record.FullPath))
      {
        // A 160 by 120 Bgr24 buffer, three bytes per pixel. Only the first invalidBytes bytes are
        // set to 255, and the rest stay zero.
        byte[] notExistThumb = new byte[160 * 120 * 3];
        int invalidBytes = 28800;
        for (int i = 0; i < invalidBytes; i++)
        {
          notExistThumb[i] = 255;
        }
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new System.Action(delegate ()
            {
              _source = BitmapSource.Create(160, 120, 96.0, 96.0,
              System.Windows.Media.PixelFormats.Bgr24, null,
              notExistThumb, 160 * 3);
              thumb.Source = _source;
            }));
      }
      else
      {
        IAssetDbQuery assetQuery = PublicInterface.Get<IAssetDbQuery>();
        IThumbnailLoader loader = PublicInterface.Get<IThumbnailLoader>();
        // The clip's mark-in on the track selects which frame of the source record the thumbnail
        // shows.
        double markin = (double)track.GetMarkIn(ClipIndex);
        EntityID recID = assetQuery.GetRecordID(record.Guid);
        ThumbnailQueryStruct query = new ThumbnailQueryStruct(recID, markin, ThumbnailColorSpace.BGR);
        ISample sample = loader.GetRecordThumb(query);
        byte[] data;
        if (sample != null)
        {
          // The sample data is read here on the render thread, so the UI-thread delegate only
          // wraps the bytes. The stride is width times three to match Bgr24.
          data = sample.GetSampleData();
          this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
              new System.Action(delegate ()
              {
                _source = BitmapSource.Create(sample.Width, sample.Height, 96.0, 96.0,
                          System.Windows.Media.PixelFormats.Bgr24, null,
                          data, sample.Width * 3);
                thumb.Source = _source;
              }));
        }
      }
      // Raised from the render thread after the bitmap work has been posted, not after it has run.
      OnPropertyChanged("IsTimeRangeControlVisible");
    }

    public Brush ClipSelectionBrush
    {
      get { return ((Brush)GetValue(ClipSelectionBrushProperty)); }
      set { this.SetValue(ClipSelectionBrushProperty, value); }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Refreshes the last retrieved state of the clip control object.
    /// </summary>
    public void Refresh(IList<ObjectChangedInfo> changeInfos,
                        ViewChangeStates viewChangeState,
                        bool bForceRefresh)
    {
      // Each lookup step returns early when its target is missing, so the name, selection and
      // duration keep their previous values in that case.
      if (SequenceModel.Sequence == null || TrackStructure == null)
      {
        return;
      }
      ITrack track = SequenceModel.Sequence.GetTrack(TrackStructure.TrackIndex);
      if (track == null)
      {
        return;
      }
      IClip clip = track.GetClip(ClipIndex);
      if (clip == null)
      {
        return;
      }

      DbFileRecord record = SequenceHelper.GetClipDbObject(clip) as DbFileRecord;
      if (record == null)
      {
        return;
      }

      this.nameTextBlock.Text = record.DisplayName;
      // Setting RecID to a different Guid queues a thumbnail reload on its own, and setting
      // IsSelected to a new value updates the border at once.
      this.RecID = record.Guid;
      this.IsSelected = track.IsSelected(ClipIndex);

      // Depending on viewChangeState, this either queues a reload directly or only updates
      // ThumbMarkIn, which queues one if the mark-in moved.
      RefreshThumbnail(viewChangeState);
      RefreshBorderColor(this.IsSelected);
      // The duration is shown with one decimal and an "s" suffix, so for example 12.34 becomes
      // "12.3s".
      this.ClipDuration = ((double)track.GetDuration(ClipIndex)).ToString("f1") + "s";
    }

    private void TriggerRefreshThumbnail()
    {
      lock (_lock)
      {
        // The Contains check keeps one pending entry per control, so several setters firing in one
        // Refresh cause a single load.
        if (!_renderList.Contains(this))
        {
          _renderList.Add(this);
        }
      }
    }

    private void RefreshThumbnail(ViewChangeStates viewChangeState)
    {
      // A document-level change always forces a reload. Any other change reloads only when the
      // clip's mark-in changed, through the ThumbMarkIn setter.
      if (viewChangeState == ViewChangeStates.document ||
          viewChangeState == ViewChangeStates.documentSimulateEnd)
      {
        TriggerRefreshThumbnail();
        return;
      }

      ITrack track = (this.SequenceModel.Sequence == null) ? null : this.SequenceModel.Sequence.GetTrack(TrackStructure.TrackIndex);
      if (track == null)
      {
        return;
      }
      IClip clip = track.GetClip(ClipIndex);
      if (clip == null)
      {
        return;
      }

      ThumbMarkIn = track.GetMarkIn(ClipIndex);
      return;
    }

    #endregion

    #region ITimelineTrackClipControl Properties and Methods
    /// <summary>
    /// Gets the current (i.e. last refreshed) clip control view detail.
    /// </summary>
    public ViewDetail GetViewDetail(double w)
    {
      // The view detail follows the width in pixels. Below 5 gives block, 5 up to but not
      // including 20 gives simple, and 20 or more gives fullcontrol. For example, w = 12 gives
      // simple.
      if (w < 5) return ViewDetail.block;
      else if (w < 20) return ViewDetail.simple;
      else return ViewDetail.fullcontrol;
    }
    /// <summary>
    /// Gets the current (i.e. last refreshed) clip control view detail.
    /// </summary>
    public ViewDetail GetViewDetailOverride(double w, uint clipIndex, ITrack track)
    {
      // Ignores all of its arguments and always asks for the full control view.
      return ViewDetail.fullcontrol;
    }

    /// <summary>
    /// Renders the simple Visual Child of the clip control.
    /// </summary>
    public void RenderSimple(DrawingContext dc, Rect rect, ITrack track, uint clipIndex, bool isSelected)
    {
      // Rectangles two units tall or less are skipped entirely.
      if (rect.Height <= 2)
        return;
      // An unselected clip is drawn half a unit higher and one unit taller, with a 0.5 pen instead
      // of the selection brush at 1. Together with the guideline set this snaps the edges to
      // device pixels.
      double y = isSelected ? rect.Y : rect.Y - 0.5;
      double height = isSelected ? rect.Height : rect.Height + 1;
      // The width is clamped to at least 1 so that very short clips still show as a sliver.
      Rect drawRect = new Rect(
          rect.X, y,
          Math.Max(1, rect.Width), height);
      dc.PushGuidelineSet(
      new GuidelineSet(
      new double[] { drawRect.X, drawRect.X + drawRect.Width },
      new double[] { drawRect.Y, drawRect.Y + drawRect.Height }));
      dc.DrawRectangle(GetClipTypeBackgroundBrush(track.GetClip(clipIndex)),
          new Pen(isSelected ? ClipSelectionBrush : _clipStrokeInactiveBrush, isSelected ? 1 : 0.5),
          drawRect);
      // Pops the guideline set pushed above. Pushes and pops must stay paired on the
      // DrawingContext.
      dc.Pop();
    }

    /// <summary>
    /// Renders the block Visual Child of the clip control.
    /// </summary>
    public void RenderBlock(DrawingContext dc, Rect rect, ObjectType blockType, bool isSelected)
    {
      if (rect.Height <= 2)
        return;
      Rect drawRect = new Rect(
          rect.X, rect.Y,
          Math.Max(1, rect.Width), rect.Height);
      dc.PushGuidelineSet(
      new GuidelineSet(
      new double[] { drawRect.X, drawRect.X + drawRect.Width },
      new double[] { drawRect.Y, drawRect.Y + drawRect.Height }));
      // Block view only fills the rectangle with the selected or unselected brush and draws no
      // outline.
      dc.DrawRectangle(isSelected ? _blockSelectedBrush : _blockNonSelectedBrush,
          null,
          drawRect);
      dc.Pop();
    }

    /// <summary>
    /// Renders the full-controll Visual Child of the clip control.
    /// </summary>
    public void RenderFull(DrawingContext dc, Rect rect, uint clipIndex)
    {
    }


    private void RefreshBorderColor(bool isSelected)
    {
      // The unselected brush is looked up on every call with FindResource, which throws if the key
      // is absent, while the selected brush is cached in the static field.
      this.rect.BorderBrush = isSelected ? _clipSelectedBrush :
        Application.Current.FindResource("Skin05_TextColor_Select") as Brush;
    }


    private Brush GetClipTypeBackgroundBrush(IClip clip)
    {
      // Audio clips, sequences and stills get their own backgrounds. Every other object type falls
      // back to the video brush.
      switch (clip.ObjectType)
      {
        case ObjectType.Audio_Clip:
          {
            return _clipTypeAudioBrush;
          }
        case ObjectType.Sequence:
          {
            return _clipSequenceBrush;
          }
        case ObjectType.Still:
          {
            return _clipStillBrush;
          }
        default:
          {
            return _clipTypeVideoBrush;
          }
      }
    }
    #endregion ITimelineTrackClipControl Properties and Methods


    #region Private Event Handlers

    /// <summary>
    /// The cached clip and the ClipIndex notification are updated only when Track has been set.
    /// Otherwise the new index is stored without either of them.
    /// </summary>
    private void OnClipIndexChanged(uint newClipIndex)
    {
      if (Track != null)
      {
        _clip = Track.GetClip(newClipIndex);
        this.OnPropertyChanged("ClipIndex");
      }
    }
    #endregion Private Event Handlers

    #region Private Methods
    private void ExecuteDelete(object parameter)
    {
      // Both commands ignore their parameter and pass an empty parameter object. The model decides
      // what is deleted, presumably from its current selection.
      this.SequenceModel.DoEditAction(EditActions.clipDelete, new EditActionParameterBase());
    }

    private void ExecuteDeleteAll(object parameter)
    {
      this.SequenceModel.DoEditAction(EditActions.ClipDeleteAll, new EditActionParameterBase());
    }
    #endregion Private Methods

    #region ITimelineTrackClipControl Members

    /// <summary>
    /// Gets or sets the track clip index associated with this control.
    /// </summary>
    public uint ClipIndex
    {
      get { return _clipIndex; }
      // A new index updates the cached clip and queues a thumbnail reload. Assigning the same
      // index again does nothing.
      set
      {
        if (_clipIndex != value)
        {
          _clipIndex = value;
          OnClipIndexChanged(value);
          TriggerRefreshThumbnail();
        }
      }
    }

    /// <summary>
    /// Gets or sets the track associated with this control.
    /// </summary>
    public ITrack Track
    {
      get { return _track; }
      set
      {
        if (_track != value)
        {
          _track = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets the ID of the object in the repository originally abstracted to produce the GUI.
    /// </summary>
    public ID ObjectId
    {
      get { return _objID; }
      set
      {
        if (_objID != value)
        {
          _objID = value;
        }
      }
    }
    /// <summary>
    /// Guid of the asset database record behind the clip. A change queues a thumbnail reload.
    /// </summary>
    public Guid RecID
    {
      get { return _recID; }
      set
      {
        if (_recID != value)
        {
          _recID = value;
          TriggerRefreshThumbnail();
        }
      }
    }
    /// <summary>
    /// Gets or sets the view metadata for this control.
    /// </summary>
    public ITrackViewStructure TrackStructure
    {
      get { return _trackStructure; }
      set
      {
        if (_trackStructure != value)
        {
          _trackStructure = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets whether or not this control is used.
    /// </summary>
    public bool IsUsed
    {
      get { return _isUsed; }
      set
      {
        if (_isUsed != value)
        {
          _isUsed = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets the generic view ID assigned to this control.
    /// </summary>
    public string GenericViewID
    {
      get { return _genericViewID; }
      set
      {
        if (_genericViewID != value)
        {
          _genericViewID = value;
        }
      }
    }
    #endregion

    #region IBasicClipRenderInfo members

    /// <summary>
    /// A change updates the border brush immediately, with no PropertyChanged notification.
    /// </summary>
    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        if (_isSelected != value)
        {
          _isSelected = value;
          RefreshBorderColor(value);
        }
      }
    }
    /// <summary>
    /// Mark-in of the clip on its track. A change queues a thumbnail reload, because RefreshImg
    /// fetches the frame at this position.
    /// </summary>
    public MTime ThumbMarkIn
    {
      get { return _thumbMarkIn; }
      set
      {
        if (_thumbMarkIn != value)
        {
          _thumbMarkIn = value;
          TriggerRefreshThumbnail();
        }
      }
    }
    /// <summary>
    /// Used by Refresh, RefreshThumbnail and the delete commands without a null check, so it must
    /// be assigned before any of them run.
    /// </summary>
    public SequenceModel SequenceModel
    {
      get { return _seqModel; }
      set
      {
        if (_seqModel != value)
        {
          _seqModel = value;
        }
      }
    }


    public ISequence ISeq
    {
      get;
      set;
    }

    public double ParentVisibleStartTime { get; set; }

    public double ParentVisibleTimespan { get; set; }
    #endregion

    #region IBasicClipInternalAreaInfo members
    public ICommand DeleteCommand { get { return _deleteCommand; } }

    public ICommand DeleteAllCommand { get { return _deleteAllCommand; } }

    /// <summary>
    /// Text bound to the duration display. Refresh writes it in the "12.3s" form.
    /// </summary>
    public String ClipDuration { get { return _clipDuration; }
      set
      {
        if (_clipDuration != value)
        {
          _clipDuration = value;
          OnPropertyChanged("ClipDuration");
        }
      }
    }

    #endregion

  }
}
