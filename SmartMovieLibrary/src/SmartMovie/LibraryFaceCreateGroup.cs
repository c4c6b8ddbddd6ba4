/*
 * Defines a LibraryGroup subtype that adds no state or behavior of its own.
 */
using System.Windows;

namespace SmartMovie
{
    public class LibraryFaceCreateGroup : LibraryGroup
    {
        public LibraryFaceCreateGroup() : base()
        {
        }
    }
}
