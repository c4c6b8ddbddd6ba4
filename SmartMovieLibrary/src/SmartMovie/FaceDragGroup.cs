/*
 * Pairs a library group with a face image in one settable holder object.
 */
using System.Windows.Media;

namespace SmartMovie
{
    public class FaceDragGroup
    {
        public LibraryGroup Group { get; set; }

        public ImageSource FaceImg { get; set; }

        public FaceDragGroup()
        {

        }
    }    
}
