/*
 * Supplies fixed pixel sizes for entries on the library page through one shared object that
 * callers reach via Instance. Each value comes from a field initializer and is exposed through a
 * getter with no setter, so the sizes cannot change at run time and every reader sees the same
 * numbers.
 */
namespace SmartMovie
{
    public class LibraryPreviewDefinition
    {
        /// <summary>
        /// Stays null until Instance is first read, and every later read returns this same object.
        /// </summary>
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
        private double _libraryItemWidth = 160;
        public double LibraryItemWidth
        {
            get
            {
                return _libraryItemWidth;
            }
        }

        /// <summary>
        /// Item height 120 equals thumbnail height 90 plus label height 30. Item width 160 equals
        /// thumbnail width.
        /// </summary>
        private double _libraryItemHeight = 120;
        /// <summary>
        /// The three heights are separate literals, so changing the thumbnail or label height needs
        /// this value changed too to keep the sum.
        /// </summary>
        public double LibraryItemHeight
        {
            get
            {
                return _libraryItemHeight;
            }
        }

        // 缩略图尺寸
        private double _libraryItemThumbWidth = 160;
        public double LibraryItemThumbWidth
        {
            get
            {
                return _libraryItemThumbWidth;
            }
        }

        /// <summary>
        /// A 160 by 90 thumbnail has a 16:9 aspect ratio.
        /// </summary>
        private double _libraryItemThumbHeight = 90;
        public double LibraryItemThumbHeight
        {
            get
            {
                return _libraryItemThumbHeight;
            }
        }

        // 标签高度
        private double _libraryItemBottomHeight = 30;
        public double LibraryItemBottomHeight
        {
            get
            {
                return _libraryItemBottomHeight;
            }
        }

        // 列表项离边框的距离
        private double _libraryItemMinSpace;
        /// <summary>
        /// Nothing in this class assigns the field, so this returns 0.
        /// </summary>
        public double LibraryItemMinSpace
        {
            get
            {
                return _libraryItemMinSpace;
            }
        }
    }
}
