/*
 * Declares the writing side of the asset database: start-up, shut-down and load waiting; adding,
 * updating, relinking and deleting records; creating and renaming tags; and building, merging and
 * trimming face groups within a folder. Every record edit reports its outcome as a bool, while the
 * face-group moves and merges return nothing.
 */
using System;
using System.Windows;

namespace SmartMovie
{
    public enum GroupByEnum
    {
        Year,
        Month,
        Day,
        Face,
        FileType,
        None
    };

    public interface IAssetDb: IPublicInterface
    {
        void StartUp();
        void ShutDown();

        bool AddRecord(DbRecord record);
        bool UpdateRecord(DbRecord record);
        bool UpdateMainRecord(DbRecord record);
        /// <summary>
        /// Face and tag IDs are uint here but int in several other members, so callers may need
        /// casts between them.
        /// </summary>
        bool UpdateRecordFaceName(uint faceID, string faceName, int tagID);
        bool DeleteRecords(uint[] recordIDs, uint tagID);
        bool DeleteAllRecords(uint tagID);
        bool DeleteTagRecords(uint TagID);
        bool RelinkRecord(uint recordID, String file);

        int CreateTag(string tagName, TagType tagType);
        bool UpdateTagName(string tagName, uint tagID);

        uint CreateFaceGroup(uint[] recordIDs, int folderID);
        uint CreateNewFaceGroup(int folderID);
        void SetAdditionFace(uint[] recordIDs, int faceId, int folderID);
        void MergeFaceGroup(int from, int to, int folderID);
        void MoveToFaceGroup(uint[] recordIDs, int from, int to, int folderID);
        void RemoveFromFaceGroup(uint[] recordIDs, int from, int folderID);
        void RemoveEmptyFaceGroup(int faceID, int folderID);
        /// <summary>
        /// Frame, rectangle and second come back through out parameters alongside the bool.
        /// </summary>
        bool FindFaceInfo(Guid id, int faceID, int folderID, out int frame, out Rect rec, out int second);

        void WaitForDBLoad();
        int GetMostCentralImg(uint[] recordIDs, int faceID, int folderID);
    }
}
