using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartMovie
{
    /// <summary>
    /// The editor model: the library, timeline and preview models nested in one, and the joins
    /// between them. Creating a movie from the library's selection gives a smart-movie sequence
    /// document to the timeline and the preview, and modifying makes the movie shown again; in the
    /// manual mode either cuts a movie already shown to the ranges marked in the preview instead.
    /// </summary>
    public class SmartMovieEditor : Model
    {
        private IDocument _document;

        public SmartMovieEditor()
        {
            LibraryModel = ClassTypeImplementingInterface.CreateInstance<ILibraryModel>();
            TimelineModel = ClassTypeImplementingInterface.CreateInstance<ITimelineModel>();
            PreviewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewModel>();
            AddNestedModel(LibraryModel);
            AddNestedModel(TimelineModel);
            AddNestedModel(PreviewModel);

            LibraryModel.CreateCommandEvent += OnCreateCommand;
            LibraryModel.ModifyCommandEvent += OnModifyCommand;
            LibraryModel.RefreshCreateModeEvent += OnRefreshCreateMode;
            LibraryModel.PreDeleteDBItemsEvent += TimelineModel.PreDeleteDBItems;
            LibraryModel.GenerateFaceGroupEvent += isSetFaceIDs => PublicInterface.Get<IDesktop>().GenerateFaceGroupDocument(isSetFaceIDs);
            LibraryModel.PropertyChanged += OnLibraryPropertyChanged;

            PreviewModel.DrawBorderEvent += OnDrawBorder;
            PreviewModel.DrawMarkInIconEvent += OnDrawMarkInIcon;
            PreviewModel.PropertyChanged += OnPreviewPropertyChanged;
            TimelineModel.RefreshCutClipListEvent += OnRefreshCutClipList;
            TimelineModel.PropertyChanged += OnTimelinePropertyChanged;
        }

        public ILibraryModel LibraryModel { get; private set; }
        public ITimelineModel TimelineModel { get; private set; }
        public IPreviewModel PreviewModel { get; private set; }

        /// <summary>
        /// The movie the timeline and the preview show; null when there is none.
        /// </summary>
        public IDocument Document
        {
            get { return _document; }
            private set
            {
                _document = value;
                TimelineModel.SetDocument(value);
                PreviewModel.Document = value;
                OnPropertyChanged("Document");
            }
        }

        /// <summary>
        /// The mode choices are copied first, so the movie is built from the choices of this
        /// moment.
        /// </summary>
        private void OnCreateCommand(IModeSetting modeChoices)
        {
            IModeSetting modeSetting = new TempModeSetting(modeChoices);
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            string name = "SmartMovie " + DateTime.Now.ToString("yyyyMMddHHmmss");
            uint docId;
            if (IsCut(modeSetting))
            {
                docId = documents.NewCutDocument(name, _document.DocumentId, new List<CutClipPos>(PreviewModel.CutClipPosList));
            }
            else
            {
                docId = documents.NewSmartMovieSequenceDocument(name, SelectedRecords(), modeSetting, NewVideoFormat(), new AudioFormat { Channels = 2, SampleRate = 44100 });
            }
            Document = documents.GetDocument(docId);
            PreviewModel.IsReCreate = true;
        }

        /// <summary>
        /// The movie shown is made again from the library's selection and the choices of this
        /// moment, or cut as on creation.
        /// </summary>
        private void OnModifyCommand(IModeSetting modeChoices)
        {
            if (IsCut(modeChoices))
            {
                OnCreateCommand(modeChoices);
                return;
            }
            TimelineModel.DoModifyMovieSettings(new TempModeSetting(modeChoices), SelectedRecords());
            PreviewModel.IsReCreate = true;
        }

        /// <summary>
        /// In the manual mode a movie shown is cut to the ranges marked in the preview.
        /// </summary>
        private bool IsCut(IModeSetting modeSetting)
        {
            return modeSetting.CreateMode == CreateModeEnum.MODE_MANUAL && _document != null && PreviewModel.CutClipPosList.Count > 0;
        }

        /// <summary>
        /// The records selected in the library, by group; ids of no file record are left out.
        /// </summary>
        private Dictionary<int, List<DbFileRecord>> SelectedRecords()
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            Dictionary<int, List<DbFileRecord>> records = new Dictionary<int, List<DbFileRecord>>();
            foreach (KeyValuePair<int, List<uint>> group in LibraryModel.SelectedFilesInGroups)
            {
                records[group.Key] = group.Value.ConvertAll(id => query.GetDbObject(id) as DbFileRecord).FindAll(record => record != null);
            }
            return records;
        }

        /// <summary>
        /// The project script's frame size, rate and aspect ratio when it gives them, else the
        /// timeline's video format.
        /// </summary>
        private VideoFormat NewVideoFormat()
        {
            IStartInfo startInfo = PublicInterface.Get<IStartInfo>();
            if (startInfo == null || !startInfo.HasStartInfo || startInfo.Width <= 0 || startInfo.Height <= 0 || startInfo.FrameRate <= 0)
            {
                return TimelineModel.VideoFormat;
            }
            return new VideoFormat
            {
                PixelX = (int)startInfo.Width,
                PixelY = (int)startInfo.Height,
                PixelAspect = startInfo.AspectRatio * startInfo.Height / startInfo.Width,
                FrameLength = 1.0 / startInfo.FrameRate,
                InterlacedType = InterlacedType.Progressive,
            };
        }

        private bool OnRefreshCreateMode(CreateModeEnum createMode)
        {
            PreviewModel.CurCreateMode = createMode;
            return true;
        }

        private bool OnDrawBorder(CutClipPos cutClipPos, List<CutClipPos> deletePosList)
        {
            TimelineModel.DoDrawBorder(cutClipPos, deletePosList);
            return true;
        }

        private bool OnDrawMarkInIcon(double pos)
        {
            TimelineModel.DoDrawMarkInIcon(pos);
            return true;
        }

        private bool OnRefreshCutClipList(CutClipPos pos)
        {
            PreviewModel.RefreshListWhenBorderChanged(pos);
            return true;
        }

        /// <summary>
        /// The record selected in the library plays in the preview; without one the preview shows
        /// the movie again.
        /// </summary>
        private void OnLibraryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedFile")
            {
                PreviewModel.SetFile(LibraryModel.SelectedFile, LibraryModel.AdditionContent);
            }
            else if (e.PropertyName == "SelectedFileEmpty")
            {
                PreviewModel.SetPlayerDocument(_document);
            }
        }

        private void OnPreviewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Position")
            {
                TimelineModel.SetScrubberWhenPreviewPositionChanged(PreviewModel.Position);
            }
            else if (e.PropertyName == "IsPlay")
            {
                TimelineModel.IsPreviewPlay = ((PreviewModel)PreviewModel).IsPlay;
            }
            else if (e.PropertyName == "AspectType")
            {
                TimelineModel.ResetAspectByPreview(PreviewModel.AspectType);
            }
        }

        private void OnTimelinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ScrubberTime":
                    PreviewModel.Position = TimelineModel.ScrubberTime;
                    break;
                case "RefreshDuration":
                    PreviewModel.RefreshDurationWhenDocumentChanged();
                    break;
                case "CloseDocument":
                    _document = null;
                    PreviewModel.Document = null;
                    break;
                case "ClearLibrarySelect":
                    LibraryModel.ClearSelected();
                    break;
                case "UsedInTLList":
                    // The library's used filter shows the new list, and with nothing used the
                    // Create button is on again.
                    LibraryModel.UsedInTLList = ((TimelineModel)TimelineModel).UsedInTLList;
                    LibraryModel.RefreshUsedList();
                    LibraryModel.UpdateCreateButton();
                    break;
            }
        }
    }
}
