/*
 * Event data naming how an object changed, which object it was and the children involved.
 */
using System;
using System.Collections.Generic;

using SmartMovie;
using vfcore;

namespace SmartMovie
{
    public class RTObjectWrapperEventArgs : EventArgs
    {
        public RTObjectWrapperEventArgs(eObjectChangeType changeType, IRTObjectWrapper parent, List<IRTObjectWrapper> list)
        {
            // The caller's list is copied, so later changes to it do not show here; a null list
            // makes AddRange throw.
            _list = new List<IRTObjectWrapper>();
            _list.AddRange(list);
            _parent = parent;
            _changeType = changeType;
        }

        public RTObjectWrapperEventArgs(eObjectChangeType changeType, IRTObjectWrapper parent)
        {
            // Without a list the children are empty, never null.
            _list = new List<IRTObjectWrapper>();
            _parent = parent;
            _changeType = changeType;
        }

        public IRTObjectWrapper ChangedObject
        {
            get { return _parent; }
        }

        public IList<IRTObjectWrapper> ChangedChilds
        {
            // Each call wraps the internal list in a new read-only view, so callers cannot add or
            // remove children.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<IRTObjectWrapper>(_list); }
        }

        public eObjectChangeType ChangeType
        {
            get { return _changeType; }
        }

        List<IRTObjectWrapper> _list = null;
        IRTObjectWrapper _parent = null;
        eObjectChangeType _changeType;
    }
}
