/*
 * A bindable view model for one library record that forwards its selection and check changes to a
 * shared LibraryModel. Each setter raises PropertyChanged only when the value actually changes.
 * IsSelected updates the model's preview ID list. IsChecked also drives selection, check box
 * visibility, count refresh and possibly a database reload on the model. OnlySetCheckedState and
 * the constructor set the check state without those model calls.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace SmartMovie
{
    public class LibraryItem : INotifyPropertyChanged, IItemsPanelItem
    {
        public event PropertyChangedEventHandler PropertyChanged = null;
        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        ///<summary>
        /// 资料库记录ID
        ///</summary>
        private uint _recordID = uint.MaxValue;
        /// <summary>
        /// Defaults to uint.MaxValue until a record is assigned; this is the ID that IsSelected and
        /// IsChecked pass to the model.
        /// </summary>
        public uint RecordID
        {
            get { return _recordID; }
            set
            {
                if (_recordID != value)
                {
                    _recordID = value;
                    NotifyPropertyChanged("RecordID");
                }
            }
        }

        ///<summary>
        /// 是否被选中
        ///</summary>
        private bool _isSelected=false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                    // Both additions and removals are reported, using the record ID as it stands
                    // now; an item without a model only updates its binding.
                    if (Model != null)
                    {
                        Model.AddPreviewRecordIDList(_recordID, _isSelected);
                    }
                }
            }
        }

        private bool _isChecked=false;
        ///<summary>
        /// 标签是否被选中
        ///</summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    NotifyPropertyChanged("IsChecked");
                    if (Model != null)
                    {
                        // 已经选中后点击
                        if (_isSelected)
                        {
                            // Toggling the check on an item that is already selected applies the
                            // new checked state to every selected item through the model.
                            Model.CheckedAllSelecteditems(_isChecked);
                        }
                        else
                        {
                            // Otherwise the selection is reset to this item alone: it is cleared
                            // first, then setting IsSelected adds this ID to the preview list
                            // through the setter above.
                            Model.ClearSelected();
                            IsSelected = true;
                        }
                        // Runs after either branch, so visibility and counts reflect the updated
                        // selection.
                        Model.SetCheckBoxVis(_recordID);
                        Model.RefreshSelectedCountStringAndLibPreviewItem();
                        // The two flags are set before TryRefreshDbItems so that call can read
                        // them.
                        if (Model.IsSelectedButtonState)
                        {
                            Model.IsRetainSelectState = true;
                            Model.RefreshSelectStateWithFaceID = true;
                            Model.TryRefreshDbItems();
                        }
                    }
                }
            }
        }

        // 复选框是否显示
        private bool _isCheckBoxVis = false;
        public bool IsCheckBoxVis
        {
            get
            {
                return _isCheckBoxVis;
            }
            set
            {
                if (_isCheckBoxVis != value)
                {
                    _isCheckBoxVis = value;
                    NotifyPropertyChanged("IsCheckBoxVis");
                }
            }
        }

        // 收藏图标是否响应点击
        private bool _isFavoriteIconHitTestVisible = true;
        public bool IsFavoriteIconHitTestVisible
        {
            get
            {
                return _isFavoriteIconHitTestVisible;
            }
            set
            {
                if (_isFavoriteIconHitTestVisible != value)
                {
                    _isFavoriteIconHitTestVisible = value;
                    NotifyPropertyChanged("IsFavoriteIconHitTestVisible");
                }
            }
        }
        public void SetSelectedItemFavoriteIconState(bool state)
        {
            // Delegates entirely to the shared model.
            Model.SetSelectedItemFavoriteIconState(state);
        }

        /// <summary>
        /// Sets the field and notifies bindings without the model calls made by the IsChecked
        /// setter; the notification fires even when the value is unchanged.
        /// </summary>
        public void OnlySetCheckedState(bool isChecked)
        {
            _isChecked = isChecked;
            NotifyPropertyChanged("IsChecked");
        }

        private bool _canDrag = false;
        /// <summary>
        /// Unlike the other properties, a change here raises no PropertyChanged.
        /// </summary>
        public bool CanDrag
        {
            get
            {
                return _canDrag;
            }
            set
            {
                if (_canDrag != value)
                {
                    _canDrag = value;
                }
            }
        }
        public LibraryModel Model { get; set; }

        /// <summary>
        /// Returns null while no model is attached, so bound controls receive no command.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                if (Model == null)
                {
                    return null;
                }
                //自定义扩展的Command调用内部自定义的command发出命令
                return Model.DeleteCommand;
            }
        }
        public ICommand DeleteAllCommand
        {
            get
            {
                if (Model == null)
                {
                    return null;
                }
                //自定义扩展的Command调用内部自定义的command发出命令
                return Model.DeleteAllCommand;
            }
        }
        /// <summary>
        /// Raises PropertyChanged with a name that matches no property here, for listeners that
        /// react to that name.
        /// </summary>
        public void RefreshControlState()
        {
            NotifyPropertyChanged("RefreshControlState");
        }

        public LibraryItem()
        {
        }

        /// <summary>
        /// RecordID and Model are set first; OnlySetCheckedState then restores the stored check
        /// state without triggering selection or refresh calls on the model.
        /// </summary>
        public LibraryItem(uint recordID, LibraryModel model, bool isChecked)
        {
            this.RecordID = recordID;
            this.Model = model;
            OnlySetCheckedState(isChecked);
        }
    }
}
