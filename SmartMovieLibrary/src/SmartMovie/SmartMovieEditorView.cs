/*
 * Builds a movie editor screen out of three child views (library, timeline and preview).
 * Initialize looks each one up by name through FindView, passing the matching sub-model of the
 * editor model. It then places each view's UIElement into its content slot on the editor control.
 * Initialize needs Model to already be a SmartMovieEditor, because EditorModel is dereferenced
 * without a null check.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Point = System.Windows.Point;
using Microsoft.Win32;
using System.Windows.Markup.Localizer;


namespace SmartMovie
{
    public class SmartMovieEditorView : View
    {
        public override System.Windows.FrameworkElement UIElement
        {
            get
            {
                return _control;
            }
        }

        public override string ViewName
        {
            get
            {
                return "Smart Movie Editor View";
            }
        }

      

        private SmartMovieEditorControl _control = new SmartMovieEditorControl();

        /// <summary>
        /// Yields null when Model is unset or is not a SmartMovieEditor.
        /// </summary>
        private SmartMovieEditor EditorModel
        {
            get
            {
                return this.Model as SmartMovieEditor;
            }
        }

        IView _previewView;
        IView _libraryView;
        IView _timelineView;

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // Bindings in the control resolve against this view's properties, such as ViewName.
            _control.DataContext = this;
            _control.Loaded += _control_Loaded;          //control Loaded

            //library
            var libraryView=  FindView("Library View", true, EditorModel.LibraryModel);
            _control.libraryContent.Content = libraryView.UIElement;
            // The child views are kept so they stay reachable after their elements are placed.
            _libraryView = libraryView;
            //timeline
            var timelineView = FindView("TimelineView", true, EditorModel.TimelineModel);
            _control.timelineContent.Content = timelineView.UIElement;
            _timelineView = timelineView;
            //preview
            var previewView = FindView("PreviewView", true, EditorModel.PreviewModel);
            _control.previewContent.Content = previewView.UIElement;
            _previewView = previewView;
        }

       

        private void _control_Loaded(object sender, RoutedEventArgs e)
        {
            var editorModel = this.EditorModel;
            if(editorModel == null)
            {
                return;
            }

        }

    }
}
