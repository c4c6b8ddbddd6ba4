namespace SmartMovie
{
    public class LibraryPreviewDefinition
    {
        private static LibraryPreviewDefinition _instance;
        /// <summary>
        /// Created on first read, without locking.
        /// </summary>
        public static LibraryPreviewDefinition Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LibraryPreviewDefinition();
                }
                return _instance;
            }
        }

        // “资料库”页面Item的尺寸
        private double _LibraryItemWidth = 160;
        public double LibraryItemWidth
        {
            get
            {
                return _LibraryItemWidth;
            }
        }

        /// <summary>
        /// Item height 120 equals thumbnail height 90 plus label height 30. Item width 160 equals
        /// thumbnail width.
        /// </summary>
        private double _LibraryItemHeight = 120;
        public double LibraryItemHeight
        {
            get
            {
                return _LibraryItemHeight;
            }
        }

        // 缩略图尺寸
        private double _LibraryItemThumbWidth = 160;
        public double LibraryItemThumbWidth
        {
            get
            {
                return _LibraryItemThumbWidth;
            }
        }

        /// <summary>
        /// A 160 by 90 thumbnail has a 16:9 aspect ratio.
        /// </summary>
        private double _LibraryItemThumbHeight = 90;
        public double LibraryItemThumbHeight
        {
            get
            {
                return _LibraryItemThumbHeight;
            }
        }

        // 标签高度
        private double _LibraryItemBottomHeight = 30;
        public double LibraryItemBottomHeight
        {
            get
            {
                return _LibraryItemBottomHeight;
            }
        }

        // 列表项离边框的距离
        private double _LibraryItemMinSpace;
        public double LibraryItemMinSpace
        {
            get
            {
                return _LibraryItemMinSpace;
            }
        }
    }
}
