/*
 * A bindable tree node that holds a slash-separated path, two counts and a pinned flag, and keeps
 * each child's Parent in step with its Children collection through a CollectionChanged handler.
 * Running PinCommand toggles the node, pushes the new state down to every descendant, then
 * recomputes each ancestor as pinned only when all its children are pinned. A static NotifyChanges
 * switch silences PropertyChanged for every node at once. GetClonePinSubTree walks the tree and
 * returns clones of the pinned leaves, flattened into one list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace SmartMovie
{
    public class TreeNode : INotifyPropertyChanged, ICloneable
    {
        private ObservableCollection<TreeNode> _children;
        private TreeNode _parent;
        private string _label;
        private int _count;
        private int _totalCount;
        private bool _isPinned;
        private bool _isDefaultPin;
        private ICommand _pinCommand;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The clone is filled by CopyFrom, so it carries the counts, name, path and both pin
        /// flags, but no children, parent, label or Level. Its PinCommand is its own, made by the
        /// parameterless constructor.
        /// </summary>
        public virtual object Clone()
        {
            var clonedObj = new TreeNode();
            clonedObj.CopyFrom(this);
            return clonedObj;
        }
        /// <summary>
        /// Shared by every instance: while false, RaisePropertyChanged drops notifications from all
        /// nodes, not just one.
        /// </summary>
        private static bool _notifyChanges = true;
        public static char PathSeparator { get { return '/'; } }

        public static bool NotifyChanges
        {
            get { return TreeNode._notifyChanges; }
            set { TreeNode._notifyChanges = value; }
        }

        public int Count
        {
            get { return this._count; }
            // Count and TotalCount raise PropertyChanged on every assignment, even when the value
            // is unchanged.
            set { this._count = value; this.RaisePropertyChanged("Count"); }
        }

        public int TotalCount
        {
            get { return this._totalCount; }
            set { this._totalCount = value; this.RaisePropertyChanged("TotalCount"); }
        }
        /// <summary>
        /// Level has no notification and is not copied by CopyFrom.
        /// </summary>
        public int Level { get; set; }
        private string _name = "";
        private string _path = "";

        public TreeNode()
        {
            _pinCommand = new ModelCommand(OnPinExec, null);
        }
        public TreeNode(string name)
        {
            this.FullPath = name;
            _pinCommand = new ModelCommand(OnPinExec, null);
        }

        public TreeNode Parent
        {
            get { return this._parent; }
            // The setter is private, so Parent changes only through the Children setter and
            // OnChildrenCollectionChanged.
            private set { this._parent = value; this.RaisePropertyChanged("Parent"); }
        }
        public ObservableCollection<TreeNode> Children
        {
            get
            {
                // The collection is created lazily, so the getter never returns null. Creating it
                // raises "Children" from inside the getter. Leaves therefore end up with an empty
                // collection once anything reads Children.
                if (this._children == null)
                {
                    this._children = new ObservableCollection<TreeNode>();
                    this._children.CollectionChanged += OnChildrenCollectionChanged;
                    this.RaisePropertyChanged("Children");
                }
                return this._children;
            }
            set
            {
                // The old children are detached and the handler is unhooked before the new
                // collection is attached, so a node removed by the swap keeps no stale Parent.
                // Assigning null leaves the next get to create an empty collection.
                if (this._children != null)
                {
                    this._children.CollectionChanged -= OnChildrenCollectionChanged;
                    foreach (var child in this._children)
                    {
                        child.Parent = null;
                    }
                }
                this._children = value;
                if (this._children != null)
                {
                    this._children.CollectionChanged += OnChildrenCollectionChanged;
                    foreach (var child in this._children)
                    {
                        child.Parent = this;
                    }
                }
                this.RaisePropertyChanged("Children");
            }
        }
        public string FullPath
        {
            get
            {
                // With _path "a/b" and _name "c" this returns "a/b/c"; with an empty path it
                // returns just "c".
                if (!String.IsNullOrEmpty(this._path))
                {
                    return this._path + TreeNode.PathSeparator.ToString() + this._name;
                }
                else
                {
                    return this._name;
                }
            }
            set
            {
                // The value is split at its last '/'. For "/a/b/c", idx is 4, the path becomes
                // "a/b" after the leading '/' is trimmed, and the name becomes "c". "c" alone
                // gives an empty path, and "a/" gives an empty name. The value must not be null.
                int idx = value.LastIndexOf(TreeNode.PathSeparator);
                if (idx >= 0)
                {
                    this._path = value.Substring(0, idx).TrimStart(TreeNode.PathSeparator);
                    this._name = value.Substring(idx + 1);
                }
                else
                {
                    this._path = "";
                    this._name = value;
                }

                this.RaisePropertyChanged("Name");
                this.RaisePropertyChanged("DisplayName");
                this.RaisePropertyChanged("FullPath");
                this.RaisePropertyChanged("Path");
            }
        }
        public string Name
        {
            get { return this._name; }
        }
        public string DisplayName
        {
            get
            {
                if (String.IsNullOrEmpty(this._label))
                {
                    return this.Name;
                }
                else
                {
                    return this._label;
                }
            }
            set
            {
                // Setting the label raises no PropertyChanged. An empty or null label makes
                // DisplayName fall back to Name.
                if (this._label != value)
                {
                    this._label = value;
                }
            }
        }
        public string Path
        {
            get { return this._path; }
        }
        /// <summary>
        /// Fields are written directly, so no PropertyChanged is raised and the IsPinned and
        /// IsDefaultPin setter rules are bypassed. The target's children, parent, label and Level
        /// are left as they were.
        /// </summary>
        public void CopyFrom(TreeNode otherNode)
        {
            _count = otherNode._count;
            _totalCount = otherNode._totalCount;
            _name = otherNode._name;
            _path = otherNode._path;
            _isPinned = otherNode._isPinned;
            _isDefaultPin = otherNode._isDefaultPin;
        }

        public void RaisePropertyChanged(string property)
        {
            // A notification is raised only when a handler is attached and the static
            // NotifyChanges switch is on.
            if (this.PropertyChanged != null && _notifyChanges)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Parent is set from the first new item on Add, cleared from the first old item on
            // Remove, and both on Replace; other actions leave Parent unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    (e.NewItems[0] as TreeNode).Parent = this;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    (e.OldItems[0] as TreeNode).Parent = null;
                    break;
                case NotifyCollectionChangedAction.Replace:
                    (e.OldItems[0] as TreeNode).Parent = null;
                    (e.NewItems[0] as TreeNode).Parent = this;
                    break;
            }
        }

        public bool IsPinned
        {
            get { return this._isPinned; }
            set
            {
                // A default-pinned node ignores writes here, so it stays pinned. The event fires
                // only when the value actually changes.
                if (this._isPinned != value && !_isDefaultPin)
                {
                    this._isPinned = value;
                    this.RaisePropertyChanged("IsPinned");
                }
            }
        }

        public bool IsDefaultPin
        {
            get { return _isDefaultPin; }
            set
            {
                // Turning the default pin on forces _isPinned to true and raises IsPinned. Turning
                // it off leaves _isPinned as it was, so the node stays pinned until something sets
                // it otherwise.
                if (_isDefaultPin != value)
                {
                    _isDefaultPin = value;
                    if (_isDefaultPin)
                    {
                        _isPinned = true;
                        this.RaisePropertyChanged("IsPinned");
                    }
                }
            }
        }

        // default pin tree
        public void SetDefaultPinTree(bool isDefaultPin)
        {
            // This recurses over the whole subtree, and reading Children creates empty collections
            // on the leaves.
            this.IsDefaultPin = isDefaultPin;
            foreach (var child in this.Children)
            {
                child.SetDefaultPinTree(isDefaultPin);
            }
        }

        public ICommand PinCommand { get { return _pinCommand; } }

        private void OnPinExec(object param)
        {
            // The order matters: the node toggles first, then its descendants follow, then the
            // ancestors are recomputed from the updated siblings. On a default-pinned node the
            // toggle has no effect, and the descendants are set to true. "RefreshTree" is raised
            // as a property name so listeners can redraw.
            this.IsPinned = !this.IsPinned;
            this.RefreshPinAllChildren();
            this.RefreshPinAllParent();
            RaisePropertyChanged("RefreshTree");
        }
        public void RefreshPinAllChildren()
        {
            foreach (var child in this.Children)
            {
                // Each child copies this node's flag, then passes its own flag on to its children.
                // A default-pinned child stays true, so everything below it is also set to true,
                // whatever the value at the top.
                child.IsPinned = this._isPinned;
                child.RefreshPinAllChildren();
            }
        }
        private void RefreshPinAllParent()
        {
            var parent = this.Parent;
            if (parent != null)
            {
                // The parent is pinned only if every child, this one included, is pinned. For
                // example, unpinning one of three leaves unpins the parent, then the grandparent,
                // and so on up to the root. A default-pinned ancestor stays true. The walk always
                // continues up to the root.
                bool allPinExist = true;
                foreach (var sibling in parent.Children)
                {
                    if (sibling.IsPinned == false)
                    {
                        allPinExist = false;
                        break;
                    }
                }
                parent.IsPinned = allPinExist;
                parent.RefreshPinAllParent();
            }
        }

        /// <summary>
        /// The walk is depth-first in Children order. Only leaves are cloned; an inner node is
        /// recursed into whatever its own pin, and is never included itself. The clones have no
        /// Parent or children, so the result is a flat list.
        /// </summary>
        public List<TreeNode> GetClonePinSubTree()
        {
            var clonedSubTree = new List<TreeNode>();
            foreach (var child in this.Children)
            {
                if (child.Children == null || child.Children.Count == 0)  // leaf Node
                {
                    if (child.IsPinned)
                    {
                        clonedSubTree.Add(child.Clone() as TreeNode);
                    }
                }
                else
                {
                    clonedSubTree = clonedSubTree.Concat(child.GetClonePinSubTree()).ToList();
                }
            }
            return clonedSubTree;
        }
    }
}
