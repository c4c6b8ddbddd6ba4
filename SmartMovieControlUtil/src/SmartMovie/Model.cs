/*
 * Maintains a tree of models, where each node keeps an ordered child list and one parent link.
 * Initialize passes the shared MVCInfo down to every child before marking the node ready. Shutdown
 * takes children down last to first, raises ShuttingDown, then detaches the node from its parent.
 * Added and removed notifications fire on the node and then climb through each ancestor. Search
 * helpers match by type assignability, either walking parent links or scanning direct children
 * before descending into each child in order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartMovie
{
	public abstract class Model : IModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Set by Initialize and never cleared here, so it stays true after Shutdown.
		/// </summary>
		private bool _IsInitialized;
		private IModel _ParentModel; 
		private MVCInfo _mvcInfo;

		public bool IsInitialized
		{
			get => _IsInitialized;
		}

		public virtual void Initialize(MVCInfo info)
		{
			_mvcInfo = info;

			foreach(IModel model in NestedModels)
			{
				model.Initialize(info);
			}

			_IsInitialized = true;
		}

		public virtual bool Shutdown()
		{
			// Each successful child Shutdown calls RemoveNestedModel on this node, which shrinks
			// the list and moves the loop on; a false result stops here and leaves this node and
			// its remaining children attached.
			while(NestedModels.Count > 0)
			{
				if (!NestedModels[NestedModels.Count-1].Shutdown())
					return false;
			}

			ModelShuttingDownEventArgs e = new ModelShuttingDownEventArgs();
			RaiseShuttingDownEvent(e);
			
			if(ParentModel != null)
			{
				ParentModel.RemoveNestedModel(this);
			}

			return true;
		}

		public virtual void NotifyNestedModelAdded(IModel model)
		{
			NestedModelAdded?.Invoke(model);

			ParentModel?.NotifyNestedModelAdded(model);
		}

		public virtual void NotifyNestedModelRemoved(IModel model)
		{
			NestedModelRemoved?.Invoke(model);

			ParentModel?.NotifyNestedModelRemoved(model);
		}

		public virtual void AddNestedModel(IModel model)
		{
			// Parent is set first because the setter throws when the model already has a different
			// parent, and a throw here leaves _Models unchanged.
			model.ParentModel = this; 

			_Models.Add(model);

			NotifyNestedModelAdded(model);
		}

		public virtual void RemoveNestedModel(IModel model)
		{
			// Unknown models are ignored, so removing twice raises no second notification.
			if(_Models.Contains(model))
			{
				model.ParentModel = null;

				_Models.Remove(model);

				NotifyNestedModelRemoved(model);
			}
		}

		#region Model Hierarchy

		public IList<IModel> NestedModels { get => _Models; }
		private IList<IModel> _Models = new List<IModel>();

		public bool HasNestedModels { get => _Models.Count > 0; } 

		/// <summary>
		/// Walk the Model tree backwards until you get to the root node
		/// </summary>
		public IModel FindRootModel()
		{
			IModel currentModel = this;

			while(currentModel.ParentModel != null)
			{
				currentModel = currentModel.ParentModel;
			}

			return currentModel;
		}

		public IModel FindParentModel(Type toSearchFor)
		{
			if (toSearchFor == null)
				return null;

			IModel currentModel = ParentModel;
			while (currentModel != null)
			{
				if (toSearchFor.IsAssignableFrom(currentModel.GetType()))
					return currentModel;

				currentModel = currentModel.ParentModel;
			}

			return null;
		}

		public IModel FindParentModel(Type toSearchFor, bool bRecurse)
		{
			if (toSearchFor == null || ParentModel == null)
				return null;

			IModel parentFoundModel = ParentModel;
			// The parent's children include this node and its siblings, so a match can be this
			// node itself.
			parentFoundModel = parentFoundModel.FindModel(toSearchFor, bRecurse);
			if (parentFoundModel != null)
				return parentFoundModel;

			if (!bRecurse)
				return null;

			return ParentModel.FindParentModel(toSearchFor, bRecurse);
		}

		public IModel FindModel(Type toSearchFor, bool bRecurse)
		{
			return FindModelFrom(this, toSearchFor, bRecurse, 0);
		}

		public IModel FindModel(Type toSearchFor, bool bRecurse, int index)
		{
			return FindModelFrom(this, toSearchFor, bRecurse, index);
		}

		public static IModel FindModelFrom(IModel startModel, Type toSearchFor, bool bRecurse, int index)
		{
			if (startModel == null || toSearchFor == null)
				return null;

			foreach (IModel model in startModel.NestedModels)
			{
				if (toSearchFor.IsAssignableFrom(model.GetType()))
				{
					// Index skips that many matches among direct children; with children A, B, C
					// where A and C match, index 1 returns C. Whatever index remains is passed
					// unchanged to each child's search.
					if (index > 0)
					{
						--index;
					}
					else
					{
						return model;
					}
				}
			}

			if (!bRecurse)
				return null;

			IModel foundModel;
			foreach (IModel model in startModel.NestedModels)
			{
				if (null != (foundModel = model.FindModel(toSearchFor, bRecurse, index)))
				{
					return foundModel;
				}
			}

			return null;
		}
		#endregion

		public IModel ParentModel 
		{ 
			get => _ParentModel;

			set
			{
				// Setting the same parent again or clearing to null is allowed; only a switch to a
				// different non-null parent throws.
				if (_ParentModel != null && value != null && _ParentModel != value)
					throw new Exception("Warning: Model has multiple Parents!");

				_ParentModel = value;	
				OnPropertyChanged(nameof(ParentModel));
			}
		}

		public MVCInfo MVCInfo => _mvcInfo;

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string PropName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropName));
		}
		#endregion

		#region IModel Events
		protected void RaiseShuttingDownEvent(ModelShuttingDownEventArgs e)
		{
			ShuttingDown?.Invoke(this, e);
		}

		public event ModelShuttingDownEventHandler ShuttingDown;

		public event NestedModelAddedEventHandler NestedModelAdded;

		public event NestedModelRemovedEventHandler NestedModelRemoved;
		#endregion
	}
}
