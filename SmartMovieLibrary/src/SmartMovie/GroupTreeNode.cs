/*
 * Represents a group tree node that tracks selection, expansion and a new flag, raising
 * property-change notifications only when a value actually changes. Expansion can be locked on, so
 * later attempts to collapse are ignored. Clone copies the base data through CopyFrom plus
 * selection, expansion and ValueRange, and leaves IsNew and the expansion lock at their defaults.
 * Lookups walk the Children hierarchy recursively.
 */
using System;
using System.Collections.Generic;

namespace SmartMovie
{
    public class GroupTreeNode : TreeNode
    {
        private bool _selected = false;
        private bool _isExpandedAlways = false;
        private bool _isExpanded = false;
        private bool _isNew = false;

        public override object Clone()
        {
            var node = new GroupTreeNode();
            node.CopyFrom(this);

            node._selected = this._selected;
            node._isExpanded = this._isExpanded;
            node.ValueRange = this.ValueRange;
            return node;
        }


        public GroupTreeNode()
            : base()
        {
        }

        public GroupTreeNode(string name) : base(name) { }

        public bool IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool IsRootNode
        {
            get { return Parent == null; }
        }

        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                if (_isNew != value)
                {
                    _isNew = value;
                    this.RaisePropertyChanged("IsNew");
                }
            }
        }

        /// <summary>
        /// Appends a space and the translated unavailable-media text to FullPath.
        /// </summary>
        public string FullPathMissing
        {
            get { return FullPath + " " + StringTranslator.GetString("unavailableMediaString"); }
        }

        /// <summary>
        /// Looks only at descendants; this node's own IsSelected is not counted.
        /// </summary>
        public bool IsSubNodeSelected
        {
            get
            {
                return FindSelectedNodeRec(this.Children);
            }
        }

        public bool IsNodeExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // While the lock is set, any assigned value becomes true, so setting false has no
                // effect.
                value = _isExpandedAlways ? true : value;

                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    this.RaisePropertyChanged("IsNodeExpanded");
                }
            }
        }

        /// <summary>
        /// This is set-only. Turning the lock on expands the node at once; turning it off leaves
        /// the node expanded until IsNodeExpanded is set false.
        /// </summary>
        public bool IsExpandedAlways
        {
            set
            {
                if (_isExpandedAlways != value)
                {
                    _isExpandedAlways = value;
                    if (_isExpandedAlways)
                    {
                        IsNodeExpanded = true;
                    }
                }
            }
        }

        public GroupValueRange ValueRange { get; set; }

        /// <summary>
        /// Checks every node at one level before descending into any of them. The foreach casts
        /// each child to GroupTreeNode, so every child must be one.
        /// </summary>
        private bool FindSelectedNodeRec(IEnumerable<TreeNode> nodes)
        {
            foreach (GroupTreeNode n in nodes)
            {
                if (n.IsSelected)
                {
                    return true;
                }
            }

            foreach (GroupTreeNode n in nodes)
            {
                if (FindSelectedNodeRec(n.Children))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches depth-first, checking this node first, and returns the first node whose
        /// FullPath equals fullPath exactly (ordinal, case-sensitive), or null. A null fullPath
        /// throws.
        /// </summary>
        public GroupTreeNode FindNode(string fullPath)
        {
            if (fullPath.Equals(this.FullPath))
            {
                return this;
            }

            foreach (GroupTreeNode node in this.Children)
            {
                GroupTreeNode matchNode = node.FindNode(fullPath);
                if (matchNode != null)
                {
                    return matchNode;
                }
            }

            return null;
        }
    }
}
