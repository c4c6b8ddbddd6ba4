/*
 * Tag is one node in the folder list. Its display text is read from the asset database whenever
 * its ID changes, and it exposes bindable flags for selection, sorting, the "all" folder, renaming
 * and file counts. Its delete command asks the user to confirm, then collects the tag's record
 * IDs. It offers them to PreDeleteTagEvent, which either takes over by having the whole tag
 * removed or returns the records that must be kept. After either path it raises a "RefreshTags"
 * change so that the owning model reloads the list.
 */
namespace SmartMovie
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    public class Tag : TreeNode
    {
        /// <summary>
        /// A true return means the handler wants the tag removed as a whole. On false,
        /// intersectList holds the record IDs that are to be kept out of the deletion.
        /// </summary>
        public delegate bool PreDeleteTagEventHandler(List<uint> recordIDs, ref List<uint> intersectList);

        private bool _isInitCountText = false;
        private int _fileCount = 0;
        private string _label = string.Empty;
        private string _shortLabel = string.Empty;
        private bool _isChangingFolderName;
        private bool _isSelected;
        private string _tagName;
        /// <summary>
        /// This starts at uint.MaxValue so that even assigning 0 counts as a change. For example, a
        /// new Tag given TagID 0 goes from MaxValue to 0, so Refresh runs and the label becomes the
        /// "all" text.
        /// </summary>
        private uint _tagID = uint.MaxValue;
        private ModelCommand _deleteCommand;
        private ModelCommand _renameCommand;
        private bool _isSortEnable = true;
        private bool _isAll;
        /// <summary>
        /// This flag is set without a change notification, so bindings do not see it update.
        /// </summary>
        private bool _textBoxWillLoseFocus;

        public Tag()
        {
            this._deleteCommand = new ModelCommand(new ModelCommandExecute(this.ExecuteDelete), null);
            this._renameCommand = new ModelCommand(new ModelCommandExecute(this.ExecuteRename), null);
        }

        public event PreDeleteTagEventHandler PreDeleteTagEvent;

        /// <summary>
        /// Tag 0 shows the translated "all" text instead of a stored name; Label and ShortLabel
        /// always get the same text, and the node's name in the folder tree follows it, so a
        /// renamed folder is found there under its new name.
        /// </summary>
        public void Refresh()
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            string tagName = string.Empty;
            if (this.TagID == 0)
            {
                tagName = StringTranslator.GetString("Library.LibraryInitialFolder.All");
            }
            else
            {
                tagName = query.GetTagName(_tagID);
            }

            Label = tagName;
            ShortLabel = tagName;
            FullPath = tagName;
        }

        public uint TagID
        {
            get
            {
                return _tagID;
            }

            set
            {
                if (_tagID != value)
                {
                    _tagID = value;
                    // Refresh queries the database only on a real change, so assigning the same ID
                    // again leaves the labels untouched.
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Refresh does not set TagName, so it can differ from Label, which holds the text read
        /// from the database.
        /// </summary>
        public string TagName
        {
            get
            {
                return _tagName;
            }

            set
            {
                if (_tagName != value)
                {
                    _tagName = value;
                    this.RaisePropertyChanged("TagName");
                }
            }
        }

        public string Label
        {
            get
            {
                return _label;
            }

            set
            {
                if (_label != value)
                {
                    _label = value;
                    this.RaisePropertyChanged("Label");
                }
            }
        }

        public string ShortLabel
        {
            get
            {
                return _shortLabel;
            }

            set
            {
                if (_shortLabel != value)
                {
                    _shortLabel = value;
                    this.RaisePropertyChanged("ShortLabel");
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool IsSortEnable
        {
            get
            {
                return _isSortEnable;
            }

            set
            {
                if (_isSortEnable != value)
                {
                    _isSortEnable = value;
                    this.RaisePropertyChanged("IsSortEnable");
                }
            }
        }

        public bool IsAll
        {
            get
            {
                return _isAll;
            }

            set
            {
                if (_isAll != value)
                {
                    _isAll = value;
                    this.RaisePropertyChanged("IsAll");
                    // IsChangeTagPropertyEnable is computed from IsAll and has no field of its
                    // own, so this is the only place its change is announced.
                    this.RaisePropertyChanged("IsChangeTagPropertyEnable");
                }
            }
        }

        public bool IsInitCountText
        {
            get
            {
                return _isInitCountText;
            }

            set
            {
                if (_isInitCountText != value)
                {
                    _isInitCountText = value;
                    this.RaisePropertyChanged("IsInitCountText");
                }
            }
        }

        public int FileCount
        {
            get
            {
                return _fileCount;
            }
            
            set
            {
                if (_fileCount != value)
                {
                    _fileCount = value;
                    this.RaisePropertyChanged("FileCount");
                }
            }
        }

        public bool IsChangingFolderName
        {
            get
            {
                return _isChangingFolderName;
            }

            set
            {
                if (_isChangingFolderName != value)
                {
                    _isChangingFolderName = value;
                    this.RaisePropertyChanged("IsChangingFolderName");
                }
            }
        }

        private void ExecuteDelete(object parameter)
        {
            IAssetDb assetDB = PublicInterface.Get<IAssetDb>();

            string title = StringTranslator.GetString("Library.Tag.Delete");
            string message = StringTranslator.GetString("Library.Tag.DeleteMessage");
            HRMessageBox messageBox = new HRMessageBox();
            messageBox.Topmost = true;
            // The TagID check comes first, so the "all" folder, tag 0, never shows the
            // confirmation box and can never be deleted from here.
            if (this.TagID != 0 && messageBox.Show(title, message, MessageBoxButton.OKCancel, false) == MessageBoxResult.OK)
            {
                IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
                // TagID is a uint, so only digits are formatted into the query.
                string sql = string.Format("SELECT RecordID from RecordPropertys WHERE PropertyName='Tag' and PropertyValue in ({0});", this.TagID);
                List<uint> recordIDs = query.Query(sql);
                List<uint> intersectList = new List<uint>();
                // With no subscriber, or with a false return, the code falls through to per-record
                // deletion using whatever intersectList now holds.
                if (PreDeleteTagEvent != null && PreDeleteTagEvent(recordIDs, ref intersectList))
                {
                    assetDB.DeleteTagRecords(this.TagID);
                    // "RefreshTags" names no property. TagEditorModel listens for this name and
                    // reloads its tag list when it sees it.
                    this.RaisePropertyChanged("RefreshTags");
                    return;
                }

                // Each Remove takes out only the first matching ID, so any records listed in
                // intersectList are kept out of the deletion.
                for(int i=0;i<intersectList.Count;i++)
                {
                    recordIDs.Remove(intersectList[i]);
                }

                // Only the remaining records are deleted, together with this tag's ID.
                assetDB.DeleteRecords(recordIDs.ToArray(), this.TagID);
                this.RaisePropertyChanged("RefreshTags");

                string caption = StringTranslator.GetString("DeleteFilesErrorCaptionString");
                // The number shown in the message is the count of records the handler put in
                // intersectList.
                string str = String.Format(StringTranslator.GetString("DeleteFilesErrorString"), intersectList.Count);
                var filesIllegalPromptBox = new HRMessageBox();
                filesIllegalPromptBox.Show(caption, str, MessageBoxButton.OK, false);
            }
        }

        private void ExecuteRename(object parameter)
        {
            // The focus flag is reset before edit mode turns on, so whatever reacts to
            // IsChangingFolderName reads it as false.
            this.TextBoxWillLoseFocus = false;
            this.IsChangingFolderName = true;
        }

        /// <summary>
        /// This is false only for the "all" folder, so rename and delete can be disabled for it.
        /// </summary>
        public bool IsChangeTagPropertyEnable
        {
            get
            {
                return !this.IsAll;
            }
        }

        public bool TextBoxWillLoseFocus
        {
            get 
            { 
                return this._textBoxWillLoseFocus; 
            }
            set
            {
                if(_textBoxWillLoseFocus!=value)
                {
                    _textBoxWillLoseFocus = value; 
                }
            }
        }

        /// <summary>
        /// Both commands are built once in the constructor and run ExecuteDelete and ExecuteRename
        /// respectively.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand;
            }
        }

        public ICommand RenameCommand
        {
            get
            {
                return _renameCommand;
            }
        }
    }
}
