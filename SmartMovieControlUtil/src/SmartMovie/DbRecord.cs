using System;
using System.Collections.Generic;

namespace SmartMovie
{
    /// <summary>
    /// The asset type values a record's AssetType holds.
    /// </summary>
    public static class DbAssetManager
    {
        public const uint InValid = 0;
        public const uint VideoAsset = 1;
        public const uint PictureAsset = 2;
        public const uint MusicAsset = 3;
    }

    [Flags]
    public enum DbObjectStatusFlags
    {
        None = 0x0000,
        /// <summary>
        /// The record is not yet in the store.
        /// </summary>
        New = 0x0001,
    }

    /// <summary>
    /// One record of the media store.
    /// </summary>
    public class DbRecord
    {
        public DbRecord()
        {
            StatusFlags = DbObjectStatusFlags.New;
        }

        public uint Id { get; set; }
        public Guid Guid { get; set; }
        public uint AssetType { get; set; }
        /// <summary>
        /// 16 marks a favourite; 0 is a plain record.
        /// </summary>
        public uint FavoriteStatus { get; set; }
        public DbObjectStatusFlags StatusFlags { get; set; }

        /// <summary>
        /// Marks the record as stored.
        /// </summary>
        public void MarkClean()
        {
            StatusFlags = DbObjectStatusFlags.None;
        }
    }

    /// <summary>
    /// A record of a media file. FaceIDs and AdditionFaceIDs map a folder id to the face groups
    /// the record belongs to in that folder.
    /// </summary>
    public class DbFileRecord : DbRecord
    {
        public DbFileRecord()
        {
            FaceIDs = new Dictionary<int, List<int>>();
            AdditionFaceIDs = new Dictionary<int, List<int>>();
        }

        public string FullPath { get; set; }
        public string DisplayName { get; set; }
        public DateTime DateTaken { get; set; }
        public MTime Duration { get; set; }
        public MTime FrameLength { get; set; }
        public Dictionary<int, List<int>> FaceIDs { get; set; }
        public Dictionary<int, List<int>> AdditionFaceIDs { get; set; }
    }

    /// <summary>
    /// What a record is looked up by.
    /// </summary>
    public abstract class DbRecordKeyPattern
    {
    }

    public class DbFileRecordKeyPattern : DbRecordKeyPattern
    {
        public string FullPath { get; set; }
    }

    public class AssetDbChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A record id as the thumbnail loader takes it.
    /// </summary>
    public struct EntityID
    {
        private readonly uint _id;

        public EntityID(uint id)
        {
            _id = id;
        }

        public static implicit operator EntityID(uint id)
        {
            return new EntityID(id);
        }

        public static implicit operator uint(EntityID id)
        {
            return id._id;
        }
    }

    /// <summary>
    /// Which thumbnail to load: of a record at a time, or of one face of a record in a folder.
    /// FaceID -1 asks for the whole picture.
    /// </summary>
    public class ThumbnailQueryStruct
    {
        public ThumbnailQueryStruct()
        {
            FaceID = -1;
        }

        public ThumbnailQueryStruct(uint recordID, ThumbnailColorSpace colorSpace)
            : this()
        {
            RecordID = recordID;
            ColorSpace = colorSpace;
        }

        public ThumbnailQueryStruct(uint recordID, int faceID, int folderID)
            : this()
        {
            RecordID = recordID;
            FaceID = faceID;
            FolderID = folderID;
        }

        public ThumbnailQueryStruct(EntityID recordID, double markIn, ThumbnailColorSpace colorSpace)
            : this(recordID, colorSpace)
        {
            MarkIn = markIn;
        }

        public uint RecordID { get; set; }
        public int FaceID { get; set; }
        public int FolderID { get; set; }
        public double MarkIn { get; set; }
        public ThumbnailColorSpace ColorSpace { get; set; }
    }
}
