/*
 * Lets the view manager choose PreviewView for a PreviewModel: PerfectMatch for one, MisMatch for
 * any other model; Create ignores model and hint.
 */
namespace SmartMovie
{
    public class PreviewViewFactory : IViewFactory
    {
        #region IModelViewFactory Members

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is PreviewModel)
            {
                return MvRanking.PerfectMatch;
            }

            return MvRanking.MisMatch;
        }

        public IView Create(IModel model, MvViewHint hint)
        {
            return new PreviewView();
        }

        #endregion
    }
}
