/*
 * Defines a WPF ContentPresenter subtype whose parameterless constructor only calls the base
 * constructor, so it adds no behavior.
 */
using SmartMovie;
using System.Windows.Controls;

namespace SmartMovie
{
    public class LibraryNavigationContentPresenter : ContentPresenter
    {
        public LibraryNavigationContentPresenter() : base()
        {
        }
    }
}
