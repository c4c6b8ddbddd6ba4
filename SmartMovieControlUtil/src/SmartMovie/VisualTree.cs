using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartMovie
{
    public class VisualTree
    {
        public static T FindAssignableParent<T>(DependencyObject node, bool includeNode) where T : DependencyObject
        {
            // The cast gives null if nothing is found.
            return FindAssignableParent(node, typeof(T), includeNode) as T;
        }
        /// <summary>
        /// With includeNode set, node is tested first. Otherwise only its ancestors are.
        /// </summary>
        public static DependencyObject FindAssignableParent(DependencyObject node, Type type, bool includeNode)
        {
            // Including node in search
            if (node != null
                && includeNode == true
                && type.IsAssignableFrom(node.GetType()))
            {
                return node;
            }

            // ignoring node
            return FindAssignableParent(node, type);
        }

        public static T FindAssignableParent<T>(DependencyObject node) where T : DependencyObject
        {
            return FindAssignableParent(node, typeof(T)) as T;
        }

        /// <summary>
        /// Like FindParent but uses IsAssignableFrom, so a derived element satisfies a base type.
        /// Starts at the parent, never at node itself, and returns null when the root is passed.
        /// </summary>
        public static DependencyObject FindAssignableParent(DependencyObject node, Type type)
        {
            if (node == null)
            {
                return null;
            }
            while (true)
            {
                node = VisualTreeHelper.GetParent(node);

                if (node == null || type.IsAssignableFrom(node.GetType()))
                {
                    break;
                }
            }
            return node;
        }

        public static T FindParent<T>(DependencyObject node, bool includeNode) where T : DependencyObject
        {
            return FindParent(node, typeof(T), includeNode) as T;
        }
        /// <summary>
        /// With includeNode set, node is tested by exact type before walking its ancestors.
        /// </summary>
        public static DependencyObject FindParent(DependencyObject node, Type type, bool includeNode)
        {
            // Including node in search
            if (node != null
                && includeNode == true
                && type == node.GetType())
            {
                return node;
            }

            // ignoring node
            return FindParent(node, type);
        }
        public static T FindParent<T>(DependencyObject node) where T : DependencyObject
        {
            return FindParent(node, typeof(T)) as T;
        }

        /// <summary>
        /// Exact-type match, and the start node is never tested. The loop runs only while the
        /// current node is a Visual or Visual3D. VisualTreeHelper.GetParent throws for other
        /// DependencyObjects, so the walk ends with null once it reaches one.
        /// </summary>
        public static DependencyObject FindParent(DependencyObject node, Type type)
        {
            // Only walk up while the node is part of the visual tree.
            while (node != null && (node is Visual || node is System.Windows.Media.Media3D.Visual3D))
            {
                node = VisualTreeHelper.GetParent(node);

                if (node != null && type == node.GetType())
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the topmost element that has the same parent
        /// </summary>
        /// <param name="Curr"></param>
        /// <returns></returns>
        public static FrameworkElement FindTopElement(FrameworkElement Curr)
        {
            FrameworkElement Prev = Curr;
            do
            {
                Prev = Curr;
                Curr = VisualTreeHelper.GetParent(Prev) as FrameworkElement;
            }
            while (Curr != null);
            return Prev;
        }

        /// <summary>
        /// Curr itself is tested first. The walk stops at the first parent that is not a
        /// FrameworkElement, so a named ancestor above such a parent is not found.
        /// </summary>
        public static FrameworkElement FindParentName(FrameworkElement Curr, string Name)
        {
            FrameworkElement FrameworkElement = Curr;
            do
            {
                // walk up the tree until you find the matching element
                if (FrameworkElement.Name == Name) return FrameworkElement;
                FrameworkElement = VisualTreeHelper.GetParent(FrameworkElement) as FrameworkElement;
            }
            while (FrameworkElement != null);
            return null;
        }

        public static T FindAssignableChild<T>(DependencyObject node, bool includeNode) where T : DependencyObject
        {
            return FindAssignableChild(node, typeof(T), includeNode) as T;
        }

        /// <summary>
        /// With includeNode false the root is skipped and only its descendants are searched.
        /// </summary>
        public static DependencyObject FindAssignableChild(DependencyObject node, Type type, bool includeNode)
        {
            // Including node in search
            if (includeNode == true
                && type.IsAssignableFrom(node.GetType()))
            {
                return node;
            }

            // ignoring node
            return FindAssignableChildRec(node, type);
        }
        public static T FindAssignableChild<T>(DependencyObject node) where T : DependencyObject
        {
            return FindAssignableChild(node, typeof(T)) as T;
        }

        /// <summary>
        /// Node itself is tested, then its descendants depth-first in child index order. The first
        /// match in that order wins, even if a shallower match exists in a later branch.
        /// </summary>
        public static DependencyObject FindAssignableChild(DependencyObject node, Type type)
        {
            // Node is of an assignable type.
            if (type.IsAssignableFrom(node.GetType()))
            {
                return node;
            }

            return FindAssignableChildRec(node, type);
        }

        /// <summary>
        /// Skips node and searches each child subtree in turn. It delegates to FindAssignableChild,
        /// which tests every child itself before descending.
        /// </summary>
        private static DependencyObject FindAssignableChildRec(DependencyObject node, Type type)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
            {
                var child = VisualTreeHelper.GetChild(node, i);
                DependencyObject FoundNode = FindAssignableChild(child, type);
                if (FoundNode != null)
                {
                    return FoundNode;
                }
            }

            return null;
        }

        public static T FindChild<T>(DependencyObject node, bool includeNode) where T : DependencyObject
        {
            return FindChild(node, typeof(T), includeNode) as T;
        }

        /// <summary>
        /// With includeNode false the root is skipped and only its descendants are searched, in
        /// the same order as the overload that tests node itself.
        /// </summary>
        public static DependencyObject FindChild(DependencyObject node, Type type, bool includeNode)
        {
            // Including node in search
            if (includeNode == true
                && type == node.GetType())
            {
                return node;
            }

            // ignoring node
            return FindChildElementByCriteria(node, d => d != node && type == d.GetType());
        }

        /// <summary>
        /// Name search from node. As with the type search, includeNode false skips node itself.
        /// </summary>
        public static FrameworkElement FindChild(FrameworkElement node, string name, bool includeNode)
        {
            if (includeNode == true
                && name == node.Name)
            {
                return node;
            }

            return FindChildElementByCriteria(node, d => d != node && d is FrameworkElement && name == ((FrameworkElement)d).Name) as FrameworkElement;
        }

        public static T FindChild<T>(DependencyObject node) where T : DependencyObject
        {
            return FindChild(node, typeof(T)) as T;
        }

        /// <summary>
        /// Pre-order, depth-first search by exact type, with node itself included. A null node
        /// yields null, so a null child simply ends that branch.
        /// </summary>
        public static DependencyObject FindChild(DependencyObject node, Type type)
        {
            if (node == null)
            {
                return null;
            }

            // Node is the same type.
            if (type == node.GetType())
            {
                return node;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
            {
                var child = VisualTreeHelper.GetChild(node, i);
                DependencyObject FoundNode = FindChild(child, type);
                if (FoundNode != null)
                {
                    return FoundNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search for a FrameworkElement whose Name equals name, node included.
        /// Non-FrameworkElement nodes are not matched but their children are still searched.
        /// </summary>
        public static FrameworkElement FindChild(DependencyObject node, string name)
        {
            if (node == null)
            {
                return null;
            }

            FrameworkElement FrameworkElement = node as FrameworkElement;

            // Node has the searched name.
            if (FrameworkElement != null &&
                name == FrameworkElement.Name)
            {
                return FrameworkElement;
            }
            else
            {
                int ChildCount = VisualTreeHelper.GetChildrenCount(node);
                for (int i = 0; i < ChildCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(node, i);
                    if (child != null)
                    {
                        FrameworkElement FoundNode = VisualTree.FindChild(child, name);

                        if (FoundNode != null)
                        {
                            return FoundNode;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a parent that VisualTreeHelper alone would miss. The order matters. A
        /// ContentElement tries ContentOperations first, then its logical Parent, and never reaches
        /// VisualTreeHelper. A FrameworkElement prefers its logical Parent and falls back to the
        /// visual parent only when that is null.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Edit:
            // Fixing a bug that's present in .Net 4 (and below ???), where
            // VisualTreeHelper.GetParent returns null for 
            // ContentElements (which are loaded e.g. in a NavigationWindow).
            // There exists a helper function to find a ContentElement's parent:
            var contentElement = obj as ContentElement;
            DependencyObject parentObj;
            if (contentElement != null)
            {
                parentObj = ContentOperations.GetParent(contentElement);
                if (parentObj != null)
                {
                    return parentObj;
                }
                var fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            // Also try searching for parent in framework elements (such as TextBox, etc):
            var fe = obj as FrameworkElement;
            if (fe != null)
            {
                parentObj = fe.Parent;
                if (parentObj != null)
                {
                    return parentObj;
                }
            }

            // If it's not a ContentElement, rely on VisualTreeHelper:
            return VisualTreeHelper.GetParent(obj);
        }


        /// <summary>
        /// Walks up from obj itself and returns the first element that is a T, subclasses included.
        /// It uses the GetParent helper above, so content elements and logically parented elements
        /// keep the walk going.
        /// </summary>
        public static T FindAncestorOrSelf<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                var target = obj as T;
                if (target != null)
                {
                    return target;
                }

                // Edit:
                // Fixing a bug that's present in .Net 4 (and below ???), where
                // VisualTreeHelper.GetParent returns null for 
                // ContentElements (which are loaded e.g. in a NavigationWindow).
                // There exists a helper function to find a ContentElement's parent:
                obj = GetParent(obj);
            }
            return null;
        }

        public static DependencyObject FindAncestorOrSelf(DependencyObject obj, Type type)
        {
            while (obj != null)
            {
                // Exact type comparison, unlike the generic overload, so derived types are not
                // matched.
                if (obj.GetType() == type)
                {
                    return obj;
                }

                // Edit:
                // Fixing a bug that's present in .Net 4 (and below ???), where
                // VisualTreeHelper.GetParent returns null for 
                // ContentElements (which are loaded e.g. in a NavigationWindow).
                // There exists a helper function to find a ContentElement's parent:
                obj = GetParent(obj);
            }
            return null;
        }

        /// <summary>
        /// The match test runs before the stop test. An element that is both a T and a Tstop is
        /// therefore returned, not treated as a barrier. A plain Tstop ends the search with null,
        /// and it is never returned itself.
        /// </summary>
        public static T FindAncestorOrSelf<T, Tstop>(DependencyObject obj)
            where T : DependencyObject
            where Tstop : DependencyObject
        {
            while (obj != null)
            {
                var target = obj as T;
                if (target != null)
                {
                    return target;
                }
                if (obj as Tstop != null)
                {
                    return null;
                }
                // Edit:
                // Fixing a bug that's present in .Net 4 (and below ???), where
                // VisualTreeHelper.GetParent returns null for 
                // ContentElements (which are loaded e.g. in a NavigationWindow).
                // There exists a helper function to find a ContentElement's parent:
                obj = GetParent(obj);
            }
            return null;
        }

        /// <summary>
        /// Same as the generic stop version but with exact type equality, so subclasses of either
        /// type do not count. Example: a type of Control never matches a Button.
        /// </summary>
        public static DependencyObject FindAncestorOrSelf(DependencyObject obj, Type type, Type stopType)
        {
            while (obj != null)
            {
                var currentType = obj.GetType();
                if (currentType == type)
                {
                    return obj;
                }
                if (currentType == stopType)
                {
                    return null;
                }
                // Edit:
                // Fixing a bug that's present in .Net 4 (and below ???), where
                // VisualTreeHelper.GetParent returns null for 
                // ContentElements (which are loaded e.g. in a NavigationWindow).
                // There exists a helper function to find a ContentElement's parent:
                obj = GetParent(obj);
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest element, starting with depObj itself, for which criteria holds. It
        /// climbs with the GetParent helper, and criteria is called once per visited element.
        /// </summary>
        public static DependencyObject FindParentElementByCriteria(DependencyObject depObj, Predicate<DependencyObject> criteria)
        {
            while (depObj != null)
            {
                if (criteria(depObj) == true)
                {
                    return depObj;
                }

                // Edit:
                // Fixing a bug that's present in .Net 4 (and below ???), where
                // VisualTreeHelper.GetParent returns null for 
                // ContentElements (which are loaded e.g. in a NavigationWindow).
                // There exists a helper function to find a ContentElement's parent:
                depObj = GetParent(depObj);
            }
            return null;
        }

        /// <summary>
        /// Pre-order, depth-first search, d included. The first element in child index order that
        /// satisfies criteria is returned.
        /// </summary>
        public static DependencyObject FindChildElementByCriteria(DependencyObject d, Predicate<DependencyObject> criteria)
        {
            if (d == null)
                return null;

            // The element was found
            if (criteria(d) == true)
            {
                return d;
            }

            // Iterate each child in the visual tree
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(d, i);

                if (child != null)
                {
                    child = FindChildElementByCriteria(child, criteria);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }

            return null;
        }
    }
}
