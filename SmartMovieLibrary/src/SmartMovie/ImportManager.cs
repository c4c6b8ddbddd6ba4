namespace SmartMovie
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Imports files into the media database on a worker thread: a record per supported file,
    /// put in the folder, with progress per file. Face detection and smart tags are the engine's,
    /// and its stand-in finds no faces, so no smart tag is ever waiting.
    /// </summary>
    public class ImportManager : IImportManager
    {
        private volatile bool _isImport;

        private volatile bool _cancel;

        public event ImportProgressEventHandler ImportProgress;

        public event ImportSmartProgressEventHandler ImportSmartProgress;

        public string Description
        {
            get { return "ImportManager"; }
        }

        public bool IsLoaded { get; set; }

        public uint CurSelectFolderID { get; set; }

        public bool IsCalTotalAnalyzedFile
        {
            get { return true; }
        }

        public bool CreateSmartTagComplete
        {
            get { return true; }
        }

        public bool ImportIdle
        {
            get { return !this._isImport; }
        }

        public bool IsImport
        {
            get { return this._isImport; }
        }

        public void ImportFiles(string[] files, uint uTagIndex)
        {
            this._cancel = false;
            this._isImport = true;
            Thread worker = new Thread(() => this.Import(files, uTagIndex));
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Unsupported, missing and repeated files go to the error list. Progress counts the files
        /// still to do, the current one included; the last report, with none left, carries the
        /// errors and also comes after a cancel.
        /// </summary>
        private void Import(string[] files, uint tagID)
        {
            List<string> errors = new List<string>();
            for (int i = 0; i < files.Length && !this._cancel; i++)
            {
                this.ImportProgress?.Invoke(new ImportProgressEventArgs { RemainFiles = files.Length - i, CurrentFileName = files[i] });
                uint assetType = new Media(files[i]).FileAssetType;
                if (assetType == DbAssetManager.InValid || !this.AddToFolder(this.AddFile(files[i], assetType), tagID))
                {
                    errors.Add(files[i]);
                }
            }
            this._isImport = false;
            this.ImportProgress?.Invoke(new ImportProgressEventArgs { RemainFiles = 0, ErrorList = errors });
        }

        /// <summary>
        /// The id of the file's record, added when the file has none yet and dated by the file;
        /// 0 for a missing file.
        /// </summary>
        private uint AddFile(string file, uint assetType)
        {
            uint recordId = 0;
            if (File.Exists(file) && !PublicInterface.Get<IAssetDbQuery>().FindRecord(new DbFileRecordKeyPattern { FullPath = file }, out recordId))
            {
                DbFileRecord record = new DbFileRecord { FullPath = file, DisplayName = Path.GetFileName(file), DateTaken = File.GetLastWriteTime(file), AssetType = assetType };
                if (assetType != DbAssetManager.PictureAsset)
                {
                    record.Duration = MediaDuration(file);
                }
                PublicInterface.Get<IAssetDb>().AddRecord(record);
                recordId = record.Id;
            }
            return recordId;
        }

        /// <summary>
        /// The length of a video or music file as its container gives it (read by TagLibSharp);
        /// unassigned when the file gives none.
        /// </summary>
        private static MTime MediaDuration(string file)
        {
            try
            {
                using (TagLib.File media = TagLib.File.Create(file))
                {
                    if (media.Properties != null && media.Properties.Duration > TimeSpan.Zero)
                    {
                        return media.Properties.Duration.TotalSeconds;
                    }
                }
            }
            catch (Exception)
            {
                // The file is not a container TagLibSharp can read.
            }
            return MTime.Unassigned;
        }

        /// <summary>
        /// False when there is no record or it is in the folder already.
        /// </summary>
        private bool AddToFolder(uint recordId, uint tagID)
        {
            List<object[]> rows = NativeMethods.Execute("INSERT INTO RecordPropertys SELECT @p0, 'Tag', @p1, NULL WHERE @p0<>0 AND NOT EXISTS (SELECT 1 FROM RecordPropertys WHERE RecordID=@p0 AND PropertyName='Tag' AND PropertyValue=@p1); SELECT changes();", recordId, tagID);
            return rows != null && (long)rows[0][0] == 1;
        }

        /// <summary>
        /// Music is added at once and in no folder.
        /// </summary>
        public void ImportMusicFiles(string[] files)
        {
            foreach (string file in files)
            {
                this.AddFile(file, DbAssetManager.MusicAsset);
            }
        }

        public void CancelImport()
        {
            this._cancel = true;
        }

        /// <summary>
        /// The analysis of the records finds no faces, so it is done at once.
        /// </summary>
        public void CreateSmartTag(uint[] recordIds)
        {
            this.ImportSmartProgress?.Invoke(new ImportSmartProgressEventArgs());
        }

        public void ClearSmartTag()
        {
        }

        public int GetRemainSmartTagCount()
        {
            return 0;
        }

        public string GetCurSmartTagCreatingFile()
        {
            return null;
        }

        /// <summary>
        /// Regrouping the faces with a new threshold finds no faces either: it starts and ends
        /// at once, and the library refreshes.
        /// </summary>
        public void NeedRecalc()
        {
            this.ImportProgress?.Invoke(new ImportProgressEventArgs { IsReCalcLabel = true });
            this.ImportProgress?.Invoke(new ImportProgressEventArgs { IsSetFaceIDs = true });
        }
    }
}
