/*
 * Keeps a process-wide list of view factories. For a given model and hint, GetView chooses one
 * factory by its ranking, lets it create the view, and then hands the model and hint to that view
 * before its child views are built.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using SmartMovie;

namespace SmartMovie
{
    //=======================================================================
    public static class ModelViewManager
    {
        //-----------------------------------------------------------------------
        public static void RegisterView(IViewFactory vf)
        {
            // There is no duplicate check, so a factory registered twice is asked twice.
            VFList.Add(vf);
        }

        //-----------------------------------------------------------------------
        public static IView GetView(IModel model, MvViewHint hint)
        {
            //-----------   Find highest priority   -------------------------
            MvRanking   hrk = 0;
            IViewFactory    hitem = null;
            foreach(IViewFactory vf in VFList)
            {
                MvRanking   rk = vf.GetRanking(model, hint);
                
                //-----------   Found    -------------------------
                if(hint.level == MvExpertLevel.Debug)
                {
                    // At the Debug expert level, only the first factory in registration order that
                    // ranks DebugOnly can be chosen; all other rankings are skipped.
                    if (rk == MvRanking.DebugOnly)
                    {
                        hitem = vf;
                        break;
                    }
                    continue;
                }
                //-----------   Found    -------------------------
                if ((rk > hrk) && (rk != MvRanking.DebugOnly))
                {
                    hitem = vf;
                    hrk = rk;
                    if (rk == MvRanking.MaxRanking)
                        break;
                }
            }
            if (hitem == null)
                return(null);

            IView   view = hitem.Create(model, hint);

            // A null view from the factory is returned as is.
            if(view != null)
            {
                view.Model = model;
                view.MvViewHint = hint;
                // Model and hint are assigned first, so they are already in place when child views
                // are built.
                view.CreateChildViews();
            }

            return(view);
        }

        //-----------------------------------------------------------------------
        private static List<IViewFactory> VFList    =new List<IViewFactory>();
    }

}
