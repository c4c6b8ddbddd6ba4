/*
 * The base class for views, which are kept in a tree: each view subscribes to its current model's
 * property changes and holds nested views that point back through ParentView. CreateChildViews
 * fills the tree from the model's nested models, using the hint that Configure stored. Shutdown
 * takes the tree down from the leaves and drops the model. Lookups walk the tree: FindView and
 * FindElementByName go down through nested views, FindRootView and FindParentView go up, and
 * FindModel goes to the model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
    /// <summary>
    /// Base of the views: it follows its model's property changes, holds the views of the nested
    /// models (made through ModelViewManager) and finds views, models and elements by name.
    /// </summary>
    public abstract class View : IView
    {
        private IModel _model;
        private MVCInfo _mvcInfo;
        private readonly List<IView> _nestedViews = new List<IView>();

        public abstract string ViewName { get; }
        public abstract FrameworkElement UIElement { get; }

        public virtual IModel Model
        {
            get { return _model; }
            // The old model is unsubscribed before the new one is subscribed, so only the current
            // model reaches OnModelPropertyChanged. Setting the same model again leaves exactly
            // one handler, and "Model" is still raised.
            set
            {
                if (_model != null)
                {
                    _model.PropertyChanged -= OnModelPropertyChanged;
                }
                _model = value;
                if (_model != null)
                {
                    _model.PropertyChanged += OnModelPropertyChanged;
                }
                OnPropertyChanged("Model");
            }
        }

        public MVCInfo MVCInfo { get { return _mvcInfo; } }
        public MvViewHint MvViewHint { get; set; }
        public IView ParentView { get; set; }
        public IList<IView> NestedViews { get { return _nestedViews; } }
        public bool HasNestedViews { get { return _nestedViews.Count > 0; } }

        /// <summary>
        /// Only views already nested when this is called receive the info. Views that
        /// CreateChildViews adds afterwards do not get it from this call.
        /// </summary>
        public virtual void Initialize(MVCInfo info)
        {
            _mvcInfo = info;
            foreach (IView view in _nestedViews)
            {
                view.Initialize(info);
            }
        }

        public virtual void Shutdown()
        {
            // Children are shut down before the model is dropped. Setting Model to null also
            // unsubscribes from its PropertyChanged.
            DeleteChildViews();
            Model = null;
        }

        public virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public void AddNestedView(IView view)
        {
            view.ParentView = this;
            _nestedViews.Add(view);
        }

        public void RemoveNestedView(IView view)
        {
            // ParentView is cleared only when the view was actually in the list, so removing a
            // view owned by another parent leaves its link alone.
            if (_nestedViews.Remove(view))
            {
                view.ParentView = null;
            }
        }

        /// <summary>
        /// Makes a view for each nested model of the model, as ModelViewManager finds one.
        /// </summary>
        public virtual void CreateChildViews()
        {
            if (_model == null)
            {
                return;
            }
            foreach (IModel nestedModel in _model.NestedModels)
            {
                // The view type comes from the hint stored by Configure. Nested models that get no
                // view are skipped, so the two lists need not line up.
                IView view = ModelViewManager.GetView(nestedModel, MvViewHint);
                if (view != null)
                {
                    AddNestedView(view);
                }
            }
        }

        public virtual void DeleteChildViews()
        {
            // The loop removes the last view on each pass instead of using foreach, because the
            // list shrinks inside the loop. Each view is detached before its Shutdown runs, so its
            // ParentView is already null while it shuts down.
            while (_nestedViews.Count > 0)
            {
                IView view = _nestedViews[_nestedViews.Count - 1];
                RemoveNestedView(view);
                view.Shutdown();
            }
        }

        public FrameworkElement GetElementByName(string name)
        {
            // FindName searches only the name scope of this view's own element.
            return UIElement == null ? null : UIElement.FindName(name) as FrameworkElement;
        }

        public virtual bool Configure(MvViewHint hint)
        {
            MvViewHint = hint;
            return true;
        }

        public virtual bool Inject(FrameworkElement element, string target)
        {
            FrameworkElement host = FindElementByName(target, true);
            // A null host, meaning no element had that name, matches none of these types and gives
            // false. A ContentControl or Decorator has its content replaced, while a Panel gets
            // the element appended.
            if (host is ContentControl)
            {
                ((ContentControl)host).Content = element;
            }
            else if (host is Panel)
            {
                ((Panel)host).Children.Add(element);
            }
            else if (host is Decorator)
            {
                ((Decorator)host).Child = element;
            }
            else
            {
                return false;
            }
            return true;
        }

        public IView FindRootView()
        {
            IView view = this;
            while (view.ParentView != null)
            {
                view = view.ParentView;
            }
            return view;
        }

        public IView FindView(string toSearchFor, bool bRecurse)
        {
            return FindView(toSearchFor, bRecurse, null, 0);
        }

        public IView FindView(string toSearchFor, bool bRecurse, int index)
        {
            return FindView(toSearchFor, bRecurse, null, index);
        }

        public IView FindView(string toSearchFor, bool bRecurse, IModel model)
        {
            return FindView(toSearchFor, bRecurse, model, 0);
        }

        /// <summary>
        /// Searches the nested views breadth first; a null model matches any model.
        /// </summary>
        public IView FindView(string toSearchFor, bool bRecurse, IModel model, int index)
        {
            foreach (IView view in _nestedViews)
            {
                // Because of short-circuiting, index drops only on a name and model match. For
                // example, with index 1 and direct children A (a match) then B (not a match), A
                // brings index to 0, and the recursion then returns the first match in A's
                // subtree.
                if (view.ViewName == toSearchFor && (model == null || view.Model == model) && index-- == 0)
                {
                    return view;
                }
            }
            if (bRecurse)
            {
                foreach (IView view in _nestedViews)
                {
                    // Each child's subtree is searched with the index left over after the direct
                    // children were counted.
                    IView found = view.FindView(toSearchFor, true, model, index);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public IView FindParentView(Type toSearchFor)
        {
            // The search starts at the parent, so this view itself is never returned. The result
            // is null when no ancestor is of that type.
            IView view = ParentView;
            while (view != null && !toSearchFor.IsInstanceOfType(view))
            {
                view = view.ParentView;
            }
            return view;
        }

        public IModel FindModel(Type toSearchFor, bool bRecurse)
        {
            return FindModel(toSearchFor, bRecurse, 0);
        }

        public IModel FindModel(Type toSearchFor, bool bRecurse, int index)
        {
            return _model == null ? null : _model.FindModel(toSearchFor, bRecurse, index);
        }

        public FrameworkElement FindElementByName(string name, bool bRecurse)
        {
            FrameworkElement element = GetElementByName(name);
            // This view's own name scope is checked first, then nested views depth first, and the
            // first hit is returned.
            if (element == null && bRecurse)
            {
                foreach (IView view in _nestedViews)
                {
                    element = view.FindElementByName(name, true);
                    if (element != null)
                    {
                        break;
                    }
                }
            }
            return element;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
