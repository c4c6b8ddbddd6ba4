/*
 * Builds a view for a model and hint, and ranks how well the pair matches.
 */
namespace SmartMovie
{
    public interface IViewFactory
    {
        IView Create(IModel model, MvViewHint hint);
        MvRanking GetRanking(IModel model, MvViewHint hint);
    }
}
