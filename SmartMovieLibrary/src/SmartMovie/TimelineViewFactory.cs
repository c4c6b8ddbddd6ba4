/*
 * Offers TimelineView for any TimelineModel, subclasses included; GetRanking returns MisMatch for
 * every other model, and Create ignores its arguments and returns a new view with no model set.
 */
namespace SmartMovie
{
    public class TimelineViewFactory : IViewFactory
    {
        #region IModelViewFactory Members

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            TimelineModel timelineModel = model as TimelineModel;


            if (timelineModel != null)
            {
                return MvRanking.PerfectMatch;
            }

            return MvRanking.MisMatch;
        }

        public IView Create(IModel model, MvViewHint hint)
        {

            return new TimelineView();

        }

        #endregion
    }
}
