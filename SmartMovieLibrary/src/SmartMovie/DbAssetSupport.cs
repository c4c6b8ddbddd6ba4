namespace SmartMovie
{
    /// <summary>
    /// The picture and video files the library imports, by extension (lower case, with the dot),
    /// and the file dialog patterns made from them.
    /// </summary>
    public class DbAssetSupport : IDbAssetSupport
    {
        private static readonly string[] _imageFormats = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        private static readonly string[] _videoFormats = { ".mp4", ".m4v", ".mov", ".avi", ".wmv", ".asf", ".mpg", ".mpeg", ".mts", ".m2ts", ".mkv", ".3gp" };

        public string Description
        {
            get { return "DbAssetSupport"; }
        }

        public string[] SupportImageFormats
        {
            get { return _imageFormats; }
        }

        public string[] SupportVideoFormats
        {
            get { return _videoFormats; }
        }

        /// <summary>
        /// "*.jpg;*.jpeg..." with the separator between the patterns.
        /// </summary>
        private static string Patterns(string[] formats, string separator)
        {
            return "*" + string.Join(separator + "*", formats);
        }

        public string GetImportMediaFormatString()
        {
            return Patterns(_imageFormats, ";") + ";" + Patterns(_videoFormats, ";");
        }

        public string GetImportImageFormatString()
        {
            return Patterns(_imageFormats, ";");
        }

        public string GetImportImageFormatDescriptString()
        {
            return Patterns(_imageFormats, ", ");
        }

        public string GetImportVideoFormatString()
        {
            return Patterns(_videoFormats, ";");
        }

        public string GetImportVideoFormatDescriptString()
        {
            return Patterns(_videoFormats, ", ");
        }
    }
}
