/*
 * Defines a view that hosts a LibraryFolder control, with the view itself as the control's data
 * context, and a factory that builds and configures that view. The factory ranks itself a partial
 * match only for a LibraryFolderEditorModel and a mismatch for any other model. Create does not
 * look at the model: it always builds and configures a new view.
 */
using System.Windows;

namespace SmartMovie
{
    public class LibraryFolderEditorView : View
    {
        LibraryFolder _viewControl;
        public override string ViewName
        {
            get
            {
                return "LibraryFolderEditorView";
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _viewControl;
            }
        }

        public LibraryFolderEditorView()
        {
            _viewControl = new LibraryFolder();
            // Bindings inside the LibraryFolder control resolve against this view object.
            _viewControl.DataContext = this;
        }


    }

    public class LibraryFolderEditorViewFactory : IViewFactory
    {

        public IView Create(IModel model, MvViewHint hint)
        {
            LibraryFolderEditorView view = new LibraryFolderEditorView();
            view.Configure(hint);
            return view;
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is LibraryFolderEditorModel)
            {
                return MvRanking.PartialMatch;
            }
            return MvRanking.MisMatch;
        }
    }
}
