using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace SmartMovie
{
    /// <summary>
    /// Builds a tree of path-named nodes under a single root whose FullPath is "root". Each node
    /// keeps a Count of references ending at it and a TotalCount of references passing through it.
    /// Every attached node's PropertyChanged is forwarded through this builder's PropertyChanged
    /// event.
    /// </summary>
    public class TreeBuilder<TNode> : INotifyPropertyChanged where TNode : TreeNode, new()
    {
        private TNode _root;
        private bool _sorted;

        public event PropertyChangedEventHandler PropertyChanged;

        public TNode RootNode
        {
            get
            {
                return _root;
            }
        }

        public bool IsSorted
        {
            get
            {
                return _sorted;
            }
            set
            {
                _sorted = value;
            }
        }

        public TreeBuilder()
        {
            Clear();
        }

        /// <summary>
        /// Unhooks every node of the old tree before replacing it, so a discarded tree can no longer
        /// raise events through this builder. Called by the constructor, so RootNode is never null.
        /// </summary>
        public void Clear()
        {
            if (_root != null)
            {
                VisitNodes(node => node.PropertyChanged -= OnNodePropertyChanged);
            }
            _root = new TNode();
            _root.FullPath = "root";
            _root.PropertyChanged += OnNodePropertyChanged;
        }

        /// <summary>
        /// Add node to the tree - if node not existed, a new node is added  - referenced by node
        /// </summary>
        /// <param name="fullNodePath">path of node's parents - seperator by '/'</param>
        public void AddNode(string fullNodePath)
        {
            AddNode(fullNodePath, null);
        }

        /// <summary>
        /// Add node to the tree - if node not existed, a new node is added  - referenced by node
        /// </summary>
        /// <param name="fullNodePath">path of node's parents - seperator by '/'</param>
        /// <param name="nodeInitAction">action to do sth for each new created node</param>
        public void AddNode(string fullNodePath, Action<TNode, int> nodeInitAction)
        {
            AddNode(fullNodePath, nodeInitAction, 1);
        }

        /// <summary>
        /// Add node to the tree - if node not existed, a new node is added  - referenced by node
        /// </summary>
        /// <param name="fullNodePath">path of node's parents - seperator by '/'</param>
        /// <param name="nodeInitAction">action to do sth for each new created node</param>
        public void AddNode(string fullNodePath, Action<TNode, int> nodeInitAction, int addedReferencesCount)
        {
            // Empty segments are dropped, so "a//b/" and "/a/b" both give ["a", "b"]. An empty
            // path adds the reference to the root itself.
            string[] names = fullNodePath.Split(new char[] { TreeNode.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            AddRefPathToTreeRec(names, 0, _root, null, null, false, nodeInitAction, addedReferencesCount);
        }

        /// <summary>
        /// Add node instance to the tree - if node not existed, a new node is added - node instance is referenced by node
        /// </summary>
        /// <param name="fullNodePath">path of node's parents - seperator by '/'</param>
        /// <param name="node">new node to be added at the end</param>
        public void AddNodeInstance(string fullNodePath, TNode node)
        {
            AddNodeInstance(fullNodePath, node, TreeNode.PathSeparator);
        }

        /// <summary>
        /// Add node instance to the tree - if node not existed, a new node is added - node instance is referenced by node
        /// </summary>
        /// <param name="fullNodePath">path of node's parents - seperator by '/'</param>
        /// <param name="node">new node to be added at the end</param>
        /// <param name="separator">seperarot for words: e.g. character '/' is for path name like "Program Files/Braveren/Media"</param>
        public void AddNodeInstance(string fullNodePath, TNode node, char separator)
        {
            string[] names = fullNodePath.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            // With a node instance, only the last path segment may be created. If any parent
            // segment is missing, nothing is added and the counts stay as they were.
            AddRefPathToTreeRec(names, 0, _root, node, null, false, null, 1); // add node to end
        }

        public void InsertNodeInstance(string fullNodePath, TNode node, TNode insertRelativeNode, bool insertBefore)
        {
            string[] names = fullNodePath.Split(new char[] { TreeNode.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            AddRefPathToTreeRec(names, 0, _root, node, insertRelativeNode, insertBefore, null, 1);
        }

        public void RemoveNode(string fullNodePath)
        {
            RemoveNode(fullNodePath, TreeNode.PathSeparator);
        }

        /// <summary>
        /// Remove node from tree - if node is not in the dictionary referrenced by its path name, nothing is done!
        /// </summary>
        /// <param name="fullNodePath">path of node's parents - seperator by '/'</param>
        /// <param name="separator">seperarot for words: e.g. character '/' is for path name like "Program Files/Braveren/Media"</param>
        public void RemoveNode(string fullNodePath, char separator)
        {
            string[] names = fullNodePath.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            UnrefRemovePathFromTreeRec(names, 0, _root);
        }

        /// <summary>
        /// Enumerate the sub tree, including the node itself, return all the descendants' and leaves' nodes in the subtree
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static List<TNode> EnumSubTree(TNode node)
        {
            var descendants = new List<TNode>();
            EnumSubTreeRec(node, descendants);
            return descendants;
        }

        /// <summary>
        /// Collects nodes in pre-order: each node comes before its children.
        /// </summary>
        private static void EnumSubTreeRec(TNode node, List<TNode> nodes)
        {
            nodes.Add(node);
            foreach (TNode subNode in node.Children)
            {
                EnumSubTreeRec(subNode, nodes);
            }
        }

        /// <summary>
        /// Visit every node in the tree - Pre-order visit..
        /// </summary>
        /// <param name="visitAction">action to do with every node</param>
        public void VisitNodes(Action<TNode> visitAction)
        {
            VisitNodes(_root, visitAction);
        }

        /// <summary>
        /// Visit every node in the tree - Pre-order visit..
        /// </summary>
        /// <param name="visitAction">action to do with every node</param>
        public void VisitNodes(TNode node, Action<TNode> visitAction)
        {
            visitAction(node);
            foreach (var child in node.Children)
            {
                VisitNodes((TNode)child, visitAction);
            }
        }

        /// <summary>
        /// find node based on path - seperated by separator
        /// </summary>
        /// <param name="nodePath"></param>
        /// <param name="separator"></param>
        /// <returns>List of nodes found </returns>
        public List<TNode> FindNode(string nodePath, char separator)
        {
            string[] names = nodePath.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            List<TNode> nodes = new List<TNode>();
            TNode currNode = _root;
            nodes.Add(currNode);
            // Compared against the raw path, so this shortcut only fires when the path equals the
            // root's Name exactly.
            if (nodePath == _root.Name)
            {
                return nodes;
            }
            // Name matching ignores case, and the first matching child wins. The result lists the
            // nodes from the root to the target, or is null if any segment is missing.
            for (int i = 0; i < names.Length; i++)
            {
                bool bFound = false;
                foreach (var child in currNode.Children)
                {
                    var node = (TNode)child;
                    if (string.Compare(names[i], node.Name, true) == 0)
                    {
                        currNode = node;
                        nodes.Add(currNode);
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    return null;
                }
            }
            return nodes;
        }

        public List<TNode> FindNode(string nodePath)
        {
            return FindNode(nodePath, TreeNode.PathSeparator);
        }

        /// <summary>
        /// Walks down the path one segment at a time, adding addedRefCount to TotalCount on every
        /// node passed, including the root. Count is raised only on the final node, for example
        /// adding "a/b" twice gives a.TotalCount 2, a.Count 0, b.Count 2.
        /// </summary>
        private void AddRefPathToTreeRec(string[] names, int dirIndex, TNode node, TNode addNode, TNode insertRelativeNode, bool insertBefore, Action<TNode, int> nodeInitAction, int addedRefCount)
        {
            // Sorted insertion picks its own position, so a relative position cannot be
            // honoured. This throws before any count is raised or any node is hooked.
            if (_sorted && insertRelativeNode != null)
            {   // for sorted node, relative node info is invalid
                throw new Exception("TreeBuilder::AddRefPathToTreeRec - cannot insert node when sorted option is turned on");
            }

            // increment total count for each node in path
            node.TotalCount += addedRefCount;

            if (dirIndex == names.Length)
            {
                node.Count += addedRefCount;
                return;
            }

            TNode currNode = null;
            foreach (TreeNode n in node.Children)
            {
                TNode childNode = (TNode)n;
                if (string.Compare(childNode.Name, names[dirIndex], true) == 0)
                {
                    currNode = childNode;
                    break;
                }
            }
            if (currNode == null)
            {   // node does not exist -add new node
                // A supplied instance only stands for the last segment. Intermediate segments must
                // already exist.
                if (addNode != null && dirIndex < names.Length - 1)
                {   //it actually means node path does not exist! - take back the counts raised on the way
                    for (TreeNode walked = node; walked != null; walked = walked.Parent)
                    {
                        walked.TotalCount -= addedRefCount;
                    }
                    return;
                }
                currNode = addNode != null ? addNode : new TNode();
                // For names ["a","b","c"] at dirIndex 1, FullPath becomes "a/b".
                currNode.FullPath = string.Join(TreeNode.PathSeparator.ToString(), names, 0, dirIndex + 1);
                currNode.DisplayName = currNode.FullPath.Replace("/", "\\") + currNode.Name;
                // The init action runs only for nodes created here, not for supplied instances. It
                // receives the zero-based segment index, while Level is set one higher.
                if (addNode == null && nodeInitAction != null)
                {
                    currNode.Level = dirIndex + 1;
                    nodeInitAction(currNode, dirIndex);
                }
                currNode.PropertyChanged += OnNodePropertyChanged;

                if (_sorted)
                {
                    int pos = 0;
                    bool bInserted = false;
                    foreach (var item in node.Children)
                    {
                        // Inserts before the first sibling whose name is equal or greater,
                        // ignoring case, which keeps children in ascending order.
                        if (string.Compare(item.Name, currNode.Name, true) >= 0)
                        {
                            node.Children.Insert(pos, currNode);
                            bInserted = true;
                            break;
                        }
                        pos++;
                    }
                    if (!bInserted)
                    {
                        node.Children.Add(currNode);
                    }
                }
                else if (insertRelativeNode != null)
                {
                    int pos = 0;
                    foreach (var item in node.Children)
                    {
                        // Matches by reference, not by name. If the relative node is not a child,
                        // the new node is added at the end.
                        if (item == insertRelativeNode)
                        {
                            if (insertBefore)
                            {
                                node.Children.Insert(pos, currNode);
                            }
                            else
                            {
                                // When the relative node is the last child, appending gives the
                                // same result as inserting after it.
                                if (pos >= node.Children.Count - 1)
                                {
                                    node.Children.Add(currNode);
                                }
                                else
                                {
                                    node.Children.Insert(pos + 1, currNode);
                                }
                            }
                            break;
                        }
                        pos++;
                    }
                    if (!node.Children.Contains(currNode))
                    {
                        node.Children.Add(currNode);
                    }
                }
                else
                {   // add new node at the end
                    node.Children.Add(currNode);
                }
            }
            AddRefPathToTreeRec(names, dirIndex + 1, currNode, addNode, insertRelativeNode, insertBefore, nodeInitAction, addedRefCount);
        }

        /// <summary>
        /// Walks the matching path first, so counts drop bottom-up, and only on a path that exists;
        /// every matching sibling, not just the first, is followed. Returns whether the path was
        /// found.
        /// </summary>
        private bool UnrefRemovePathFromTreeRec(string[] names, int dirIndex, TNode node)
        {
            bool found = dirIndex == names.Length;
            if (dirIndex < names.Length)
            {
                foreach (TreeNode c in node.Children)
                {
                    var n = (TNode)c;
                    if (string.Compare(n.Name, names[dirIndex], true) == 0)
                    {
                        found |= UnrefRemovePathFromTreeRec(names, dirIndex + 1, n);
                    }
                }
            }
            else
            {
                node.Count--;
            }
            if (!found)
            {
                return false;
            }
            node.TotalCount--;

            // Children are collected first and removed afterwards, because removing inside the
            // foreach would invalidate the enumeration. Emptied leaves are detached except the
            // node whose DisplayName is the translated "effectfavorites" string.
            var emptiedChildren = new List<TNode>();
            foreach (TreeNode c in node.Children)
            {
                var n = (TNode)c;
                if (n.TotalCount == 0 && n.Children.Count == 0 && n.DisplayName != StringTranslator.GetString("effectfavorites"))
                {
                    emptiedChildren.Add(n);
                    // unregister node
                    n.PropertyChanged -= OnNodePropertyChanged;
                }
            }
            foreach (var child in emptiedChildren)
            {
                node.Children.Remove(child);
            }
            return true;
        }

        // bubble property changed event up to root
        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// The pinned subtree is attached as-is, without counts or FullPath updates. Only its event
        /// hooks are added, recursively.
        /// </summary>
        public void AddPinSubTrees(TreeNode pinSubTree)
        {
            RootNode.Children.Add(pinSubTree);
            SetTreePropertyChanged(pinSubTree);
        }

        private void SetTreePropertyChanged(TreeNode tree)
        {
            if (tree == null)
            {
                return;
            }
            tree.PropertyChanged += OnNodePropertyChanged;
            foreach (TreeNode child in tree.Children)
            {
                SetTreePropertyChanged(child);
            }
        }
    }
}
