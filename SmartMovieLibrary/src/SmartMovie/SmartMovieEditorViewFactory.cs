/*
 * Offers editor views to the view framework: SmartMovieEditor models rank as a perfect match and
 * every other model as a mismatch.
 */
using System.Security.RightsManagement;

namespace SmartMovie
{
    public class SmartMovieEditorViewFactory : IViewFactory
    {
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is SmartMovieEditor) return MvRanking.PerfectMatch; 
            else return MvRanking.MisMatch;
        }

   
        /// <summary>
        /// Neither argument is read, and each call returns a new view.
        /// </summary>
        public IView Create(IModel model, MvViewHint hint)
        {
            return new SmartMovieEditorView();
        }
    }
}
