/*
 * Defines a model in a tree: Initialize with MVCInfo, Shutdown with a ShuttingDown event, a parent
 * and nested children with add and remove notices, and finds that climb to the root or a parent,
 * or search the nested models by Type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartMovie
{
    public interface IModel : INotifyPropertyChanged
    {
        void Initialize(MVCInfo info);
        bool IsInitialized { get; }
        bool Shutdown();

        event ModelShuttingDownEventHandler ShuttingDown;

        #region INests

        /// <summary>
        /// The nested-model delegates take only the IModel, so a handler learns which child changed
        /// but not which parent raised the event.
        /// </summary>
        IModel ParentModel { get; set; }
        MVCInfo MVCInfo { get; }
        IList<IModel> NestedModels { get; }
        bool HasNestedModels { get; }
        void AddNestedModel(IModel model);
        void RemoveNestedModel(IModel model);
        void NotifyNestedModelAdded(IModel model);
        void NotifyNestedModelRemoved(IModel model);

        event NestedModelAddedEventHandler NestedModelAdded;
        event NestedModelRemovedEventHandler NestedModelRemoved;

        #endregion

        #region Find

        IModel FindRootModel();
        IModel FindParentModel(Type toSearchFor, bool bRecurse);
        IModel FindParentModel(Type toSearchFor);
        IModel FindModel(Type toSearchFor, bool bRecurse);
        IModel FindModel(Type toSearchFor, bool bRecurse, int index);

        #endregion
    }
}
