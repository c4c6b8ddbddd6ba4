/*
 * Defines a view in a tree that mirrors IModel: a name, a WPF FrameworkElement, its model and
 * MVCInfo, a view hint, parent and nested views, child-view creation and deletion, element lookup
 * by name, and finds that reach the root or a parent view, or search by name or Type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
    public interface IView : INotifyPropertyChanged
    {
        string ViewName { get; }
        FrameworkElement UIElement { get; }
        IModel Model { get; set; }
        MVCInfo MVCInfo { get; }
        MvViewHint MvViewHint { get; set; }
        IView ParentView { get; set; }
        void Initialize(MVCInfo info);
        void Shutdown();        
        void AddNestedView(IView view);
        void RemoveNestedView(IView view);
        IList<IView> NestedViews { get; }
        bool HasNestedViews { get; }
        void CreateChildViews();
        void DeleteChildViews();

        FrameworkElement GetElementByName(string name);
        bool Configure(MvViewHint hint);
        bool Inject(FrameworkElement element, string target);

        IView FindRootView();
        IView FindView(string toSearchFor, bool bRecurse);
        IView FindView(string toSearchFor, bool bRecurse, int index);
        /// <summary>
        /// The name search can also filter by IModel, and FindModel lets a view search models by
        /// Type as IModel does.
        /// </summary>
        IView FindView(string toSearchFor, bool bRecurse, IModel model, int index);
        IView FindParentView(Type toSearchFor);
        IModel FindModel(Type toSearchFor, bool bRecurse);
        IModel FindModel(Type toSearchFor, bool bRecurse, int index);
        FrameworkElement FindElementByName(string name, bool bRecurse);
    }
}
