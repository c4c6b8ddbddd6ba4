/*
 * Tests the media database, file import and thumbnails through the IAssetDb, IAssetDbQuery,
 * IImportManager and IThumbnailLoader services, after TestEngine.Start has run. Each test instance
 * points HIGHLIGHTREEL_DATA at one temp folder shared by the class. The database is restarted
 * there once, and every instance seeds the "All" folder tag. MakeFiles writes small files, Import
 * loads them into a new folder tag and blocks until the final progress report, and InFolder lists
 * that folder's record ids in order. The tests then check records, folders, face groups and change
 * events with raw SQL on MainRecords, RecordPropertys, TagsTable and LabelInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SmartMovie.Tests
{
    /// <summary>
    /// The media database, import and thumbnails through the services the engine registration
    /// publishes, on a database in a temp folder, read with the library's own SQL.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Static, so every instance in one run gets the same path. The constructor's comparison
        /// therefore switches the variable and shuts the database down only for the first instance
        /// that finds a different value.
        /// </summary>
        private static readonly string _folder = Path.Combine(Path.GetTempPath(), "hr-db-" + Guid.NewGuid().ToString("N"));

        private readonly IAssetDb _db;

        private readonly IAssetDbQuery _query;

        public DatabaseTests()
        {
            // The engine is started before the two database services are looked up from
            // PublicInterface.
            TestEngine.Start();
            _db = PublicInterface.Get<IAssetDb>();
            _query = PublicInterface.Get<IAssetDbQuery>();
            // If the variable already names this folder, an earlier instance has switched to it
            // and only StartUp runs. Otherwise ShutDown runs before StartUp, so StartUp is called
            // with the new folder in place.
            if (Environment.GetEnvironmentVariable("HIGHLIGHTREEL_DATA") != _folder)
            {
                Environment.SetEnvironmentVariable("HIGHLIGHTREEL_DATA", _folder);
                _db.ShutDown();
            }
            // StartUp is called for every instance, whether or not ShutDown ran just before.
            _db.StartUp();
            // The "all" folder, id 0, as TagEditorModel makes it first.
            _db.CreateTag("All", TagType.Folder);
        }

        /// <summary>
        /// Each call writes into a new GUID-named subfolder, so tests can reuse names such as
        /// "b.jpg" without clashing. Each file holds its own name as text, and the full paths come
        /// back in argument order.
        /// </summary>
        private static string[] MakeFiles(params string[] names)
        {
            string dir = Path.Combine(_folder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return names.Select(name =>
            {
                string path = Path.Combine(dir, name);
                File.WriteAllText(path, name);
                return path;
            }).ToArray();
        }

        /// <summary>
        /// Imports into a new folder and waits for the last report.
        /// </summary>
        private List<ImportProgressEventArgs> Import(string[] files, out uint folderID, Action<ImportProgressEventArgs> onProgress = null)
        {
            // The random suffix keeps every import's folder name distinct. A second CreateTag with
            // an existing name returns that folder's id, as
            // FoldersAreCreatedRenamedAndDeletedWithTheirRecords asserts.
            folderID = (uint)_db.CreateTag("Folder " + Guid.NewGuid().ToString("N"), TagType.Folder);
            IImportManager manager = PublicInterface.Get<IImportManager>();
            List<ImportProgressEventArgs> reports = new List<ImportProgressEventArgs>();
            ManualResetEvent done = new ManualResetEvent(false);
            // Every report is recorded and passed to onProgress before done is set. The report
            // with RemainFiles 0 releases the wait, and CancelImportTest's callback runs from
            // inside this handler.
            ImportProgressEventHandler handler = args =>
            {
                reports.Add(args);
                onProgress?.Invoke(args);
                if (args.RemainFiles == 0)
                {
                    done.Set();
                }
            };
            manager.ImportProgress += handler;
            manager.ImportFiles(files, folderID);
            // Waits at most 10 seconds for the final report. The handler is then detached so later
            // imports don't add to this list, and IsImport must already be false.
            Assert.True(done.WaitOne(10000));
            manager.ImportProgress -= handler;
            Assert.False(manager.IsImport);
            return reports;
        }

        private List<uint> InFolder(uint folderID)
        {
            // TagEditorModel's count of a folder.
            List<uint> ids = _query.Query(string.Format("select a.recordid from MainRecords a, RecordPropertys b where " +
                "a.RecordID=b.RecordID and b.PropertyName='Tag' and b.PropertyValue='{0}'", folderID));
            // Ascending order lets tests compare with other sorted lists and pick records[0] and
            // records[1] predictably.
            ids.Sort();
            return ids;
        }

        [Fact]
        public void ImportAddsSupportedFilesAndListsTheRest()
        {
            string[] files = MakeFiles("b.jpg", "a.mp4", "c.txt");
            // Five entries in all: the three files, b.jpg a second time, and a path that doesn't
            // exist.
            string[] list = files.Concat(new[] { files[0], files[0] + ".missing.png" }).ToArray();
            uint folderID;
            List<ImportProgressEventArgs> reports = Import(list, out folderID);

            // One report per entry plus the final one. RemainFiles runs 5 down to 0, so
            // reports[2], with 3 remaining, names list[2], which is c.txt.
            Assert.Equal(new[] { 5, 4, 3, 2, 1, 0 }, reports.Select(r => r.RemainFiles));
            Assert.Equal(list[2], reports[2].CurrentFileName);
            // The errors are the last three entries: c.txt, the repeated b.jpg and the missing
            // .png. Only b.jpg and a.mp4 become records.
            Assert.Equal(list.Skip(2), reports.Last().ErrorList);
            Assert.Equal(2, InFolder(folderID).Count);

            // LibraryModel's query of the folder's pictures, then LibraryGroup's sort by name.
            string tagStr = string.Format("select a.recordid from MainRecords a, RecordPropertys b where a.RecordID=b.RecordID and b.PropertyName='Tag' and b.PropertyValue='{0}'", folderID);
            string dataTypeStr = string.Format("select a.recordid from MainRecords a, RecordPropertys b where a.RecordID=b.RecordID and b.PropertyName='DataType' and b.PropertyValue in ({0})", DbAssetManager.PictureAsset);
            // Joins the folder's records with the picture-typed records on recordid, leaving only
            // b.jpg.
            List<uint> pictures = _query.Query(string.Format("select a.recordid from ({0}) a, ({1}) b where a.recordid=b.recordid;", tagStr, dataTypeStr));
            DbFileRecord picture = (DbFileRecord)_query.GetDbObject(Assert.Single(pictures));
            Assert.Equal(files[0], picture.FullPath);
            Assert.Equal("b.jpg", picture.DisplayName);
            Assert.Equal(File.GetLastWriteTime(files[0]), picture.DateTaken);
            // GetRecordID maps the record's Guid back to the same id.
            Assert.Equal(picture.Id, _query.GetRecordID(picture.Guid));
            // Ascending DisplayName puts a.mp4 before b.jpg, so byName[0] must be the video.
            List<uint> byName = _query.Query(string.Format("select recordid from MainRecords where RecordID in ({0}) ORDER by DisplayName {1};", string.Join(",", InFolder(folderID)), "ASC"));
            Assert.Equal(DbAssetManager.VideoAsset, _query.GetDbObject(byName[0]).AssetType);

            // The thumbnail is made once per record; an unknown record has none.
            IThumbnailLoader loader = PublicInterface.Get<IThumbnailLoader>();
            Assert.True(loader.TryCreateThumbCache(new ThumbnailQueryStruct(picture.Id, ThumbnailColorSpace.BGR)));
            // The second call for the same record returns false; uint.MaxValue below names no
            // record and yields a null thumbnail.
            Assert.False(loader.TryCreateThumbCache(new ThumbnailQueryStruct(picture.Id, ThumbnailColorSpace.BGR)));
            Assert.Null(loader.GetRecordThumb(new ThumbnailQueryStruct(uint.MaxValue, ThumbnailColorSpace.BGR)));

            // A video's length comes from its container: here the headers of an AVI of 75 frames
            // of 40 ms.
            string avi = Path.Combine(Path.GetDirectoryName(files[0]), "clip.avi");
            File.WriteAllBytes(avi, Convert.FromBase64String("UklGRswAAABBVkkgTElTVMAAAABoZHJsYXZpaDgAAABAnAAAAAAAAAAAAAAAAAAASwAAAAAAAAABAAAAAAAAABAAAAAQAAAAAAAAAAAAAAAAAAAAAAAAAExJU1R0AAAAc3RybHN0cmg4AAAAdmlkc0RJQiAAAAAAAAAAAAAAAAABAAAAGQAAAAAAAABLAAAAAAAAAP////8AAAAAAAAAABAAEABzdHJmKAAAACgAAAAQAAAAEAAAAAEAGAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA="));
            uint aviID;
            Import(new[] { avi }, out aviID);
            // Duration is compared with 3.0 to three decimal places, which is 75 × 0.04 s.
            Assert.Equal(3.0, (double)((DbFileRecord)_query.GetDbObject(InFolder(aviID)[0])).Duration, 3);

            // The same file goes into a second folder without a second record.
            uint otherID;
            // Importing b.jpg again into another folder is not an error this time. The folder then
            // holds exactly the existing picture id.
            Assert.Empty(Import(new[] { files[0] }, out otherID).Last().ErrorList);
            Assert.Equal(pictures, InFolder(otherID));
        }

        [Fact]
        public void CancelStopsTheImport()
        {
            IImportManager manager = PublicInterface.Get<IImportManager>();
            uint folderID;
            // CancelImport is called from every report, starting with the first. Import still
            // waits for a RemainFiles 0 report, and the folder keeps one of the four files.
            Import(MakeFiles("1.jpg", "2.jpg", "3.jpg", "4.jpg"), out folderID, args => manager.CancelImport());
            Assert.Single(InFolder(folderID));
        }

        [Fact]
        public void FoldersAreCreatedRenamedAndDeletedWithTheirRecords()
        {
            string[] files = MakeFiles("x.png", "y.png");
            uint folderID, otherID;
            Import(files, out folderID);
            // x.png now sits in both folders and y.png only in folderID.
            Import(new[] { files[0] }, out otherID);
            // Including the folder id keeps the name unique across tests.
            string name = "Renamed " + folderID;
            Assert.True(_db.UpdateTagName(name, folderID));
            Assert.Equal(name, _query.GetTagName(folderID));
            // CheckName's query; a second create of the name gives the same folder.
            Assert.Equal(new List<uint> { folderID }, _query.Query(string.Format("select tagid from TagsTable where TagName='{0}';", name)));
            Assert.Equal((int)folderID, _db.CreateTag(name, TagType.Folder));
            // The native copy of a name is freed once, however often it is disposed.
            UnmanagedUnicodeString nativeName = new UnmanagedUnicodeString(name);
            unsafe
            {
                // op_Implicit is called by name to get the native pointer, which is read back as a
                // null-terminated UTF-16 string.
                Assert.Equal(name, new string((char*)nativeName.op_Implicit()));
            }
            nativeName.Dispose();
            // The second Dispose is the case under test and must not throw.
            nativeName.Dispose();

            // The record in both folders stays, the other goes.
            List<uint> records = InFolder(folderID);
            Assert.True(_db.DeleteTagRecords(folderID));
            Assert.Empty(_query.Query(string.Format("select tagid from TagsTable where TagName='{0}';", name)));
            // records[0], the lower id, is x.png, which is also in otherID and survives.
            // records[1] was only in the deleted folder.
            Assert.Equal(files[0], ((DbFileRecord)_query.GetDbObject(records[0])).FullPath);
            Assert.Null(_query.GetDbObject(records[1]));

            // ExecuteDeleteAll's "whole library".
            Assert.True(_db.DeleteAllRecords(uint.MaxValue));
            // Afterwards MainRecords is empty, including x.png even though it was still in
            // otherID.
            Assert.Empty(_query.Query("select recordid from MainRecords;"));
        }

        [Fact]
        public void FaceGroupsAreCreatedMergedAndRemoved()
        {
            uint folderID;
            Import(MakeFiles("p.jpg", "q.jpg"), out folderID);
            uint[] records = InFolder(folderID).ToArray();
            int folder = (int)folderID;
            // The first group is created with records[0] already in it. The second starts empty
            // and then receives both records as addition faces.
            int first = (int)_db.CreateFaceGroup(records.Take(1).ToArray(), folder);
            int second = (int)_db.CreateNewFaceGroup(folder);
            _db.SetAdditionFace(records, second, folder);
            Assert.True(_db.UpdateRecordFaceName((uint)second, "Ann", folder));
            Assert.Equal("Ann", _query.QueryString(string.Format("select LabelName from LabelInfo where LabelID='{0}' and TagID='{1}';", second, folder)));
            // records[0] lists both group ids for this folder, first then second.
            Assert.Equal(new[] { first, second }, ((DbFileRecord)_query.GetDbObject(records[0])).AdditionFaceIDs[folder]);

            // Merging first into second leaves second as the folder's only label.
            _db.MergeFaceGroup(first, second, folder);
            Assert.Equal(new List<uint> { (uint)second }, _query.Query(string.Format("select LabelID from LabelInfo where TagID = {0};", folder)));
            // FaceSelectorItemControl's members of the group, then its removal.
            List<uint> members = _query.Query(string.Format("SELECT distinct RecordID from RecordLabel Where label ='{0}' and FolderID = '{1}';", second, folder) +
                string.Format("SELECT RecordID FROM RecordPropertys WHERE PropertyName='AdditionFace' and PropertyValue = '{0}' and PropertyValue2='{1}';", second, folder));
            Assert.Equal(records.OrderBy(id => id), members.Distinct().OrderBy(id => id));
            _db.RemoveFromFaceGroup(members.ToArray(), second, folder);
            // Removing every member of the group also removes its LabelInfo row.
            Assert.Empty(_query.Query(string.Format("select LabelID from LabelInfo where TagID = {0};", folder)));
        }

        [Fact]
        public void DeleteAndUpdateRaiseAssetDbChanged()
        {
            uint folderID;
            Import(MakeFiles("d.jpg", "e.jpg"), out folderID);
            List<uint> records = InFolder(folderID);
            int changes = 0;
            // Counts change events raised while the handler is attached.
            EventHandler<AssetDbChangedEventArgs> handler = (sender, e) => changes++;
            _query.AssetDbChanged += handler;

            DbRecord record = _query.GetDbObject(records[0]);
            record.FavoriteStatus = 16;
            Assert.True(_db.UpdateMainRecord(record));
            // Options & 16 = 16 tests bit 16, so the favorite status set above must be stored in
            // the Options column.
            Assert.Contains(records[0], _query.Query(string.Format("select RecordID from MainRecords where Options&{0}={0};", 16)));
            Assert.True(_db.DeleteRecords(new[] { records[1] }, folderID));
            _query.AssetDbChanged -= handler;

            // One event for the update and one for the delete. The count is read without waiting,
            // so both events must be raised before those calls return.
            Assert.Equal(2, changes);
            Assert.Null(_query.GetDbObject(records[1]));
            Assert.Equal(new List<uint> { records[0] }, InFolder(folderID));
        }
    }
}
