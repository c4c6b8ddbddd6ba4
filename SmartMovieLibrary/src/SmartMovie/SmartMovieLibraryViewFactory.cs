/*
 * Ranks and creates a library view for models that are LibraryModel instances, and describes one
 * media file on disk. The factory rates a LibraryModel as a good match and anything else as a
 * mismatch, and Create returns a new LibraryView whatever model is passed. Media checks that a
 * path exists and then sorts it as a picture or video by its extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace SmartMovie
{
    public class SmartMovieLibraryViewFactory : IViewFactory
    {
        /// <summary>
        /// The ranking depends only on the model's runtime type; the hint is ignored.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            LibraryModel viewModel = model as LibraryModel;
            if (viewModel != null)
                return MvRanking.GoodMatch;
            return MvRanking.MisMatch;
        }

        public IView Create(IModel model, MvViewHint hint)
        {
            return new LibraryView();
        }
    }
    internal class Media
    {
        bool _isValid = false;
        string _filePath = string.Empty;
        uint _fileAssetType = DbAssetManager.InValid;

        public string GetDisplayName() 
        {
            return Path.GetFileNameWithoutExtension(_filePath);
        }
        public DateTime GetCreateTime() 
        {
            try
            {
                return File.GetCreationTime(_filePath);
            }
            catch (Exception)
            { 
            }
            // Any exception from the file system ends up here, so MinValue means the creation time
            // could not be read.
            return DateTime.MinValue;
        }
        public string GetDisplayGroup() 
        {
            return Path.GetDirectoryName(_filePath);
        }
        public Media(string fileName)
        {
            _filePath = fileName;
            // A missing file leaves the media invalid with the InValid asset type.
            if (File.Exists(fileName))
            {
                _isValid = true;
                IDbAssetSupport assetSupport = PublicInterface.Get<IDbAssetSupport>();
                List<string> imageFormats = new List<string>();
                imageFormats.AddRange(assetSupport.SupportImageFormats);

                List<string> videoFormats = new List<string>();
                videoFormats.AddRange(assetSupport.SupportVideoFormats);

                // The extension is lower-cased, so "Clip.MP4" is looked up as ".mp4". Image
                // formats are checked first, so an extension in both lists counts as a picture.
                if (imageFormats.Contains(Path.GetExtension(_filePath).ToLower()))
                {
                    _fileAssetType = DbAssetManager.PictureAsset;
                }
                else if (videoFormats.Contains(Path.GetExtension(_filePath).ToLower()))
                {
                    _fileAssetType = DbAssetManager.VideoAsset;
                }
            }
        }
        public bool Valid { get { return _isValid; } }
        public string FilePath { get { return _filePath; } }
        public uint FileAssetType { get { return _fileAssetType; } }
    }
}
