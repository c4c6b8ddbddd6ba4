/*
 * Keeps a typed list of selected items, plus a current item that can be marked active, an active
 * item and an optional range anchor. Every method that edits the list, except
 * SetSelectedItemsNoNotify, raises SelectionChanged and marks a change as started.
 * RaiseSelectionChangeEnded then raises SelectionChangeEnded once for that burst and resets the
 * mark. The current and active items report their changes through property notifications, not
 * through the selection events. The anchor flag is dropped whenever the anchor is removed or the
 * list is cleared or replaced.
 */
using System;
using System.Collections.Generic;

namespace SmartMovie
{
    // A simple type safe selection model implementation. Does not support hierarchies.
    public class SelectionModel<T> : Model
    {
        public event EventHandler SelectionChanged;
        public event EventHandler SelectionChangeEnded;
        public event EventHandler SingleItemReselected;

        private BraverenObservableCollection<T> _selectedItems = new BraverenObservableCollection<T>();
        public BraverenObservableCollection<T> SelectedItems => _selectedItems;

        private T _currentItem;
        private T _activeItem;
        private T _anchorItem;

        private bool _hasCurrentItem;
        private bool _isCurrentItemActive;
        /// <summary>
        /// Set by each SelectionChanged and cleared only by RaiseSelectionChangeEnded or
        /// ResetSelectionChangeStarted, so several edits in a row end in a single
        /// SelectionChangeEnded.
        /// </summary>
        private bool _selectionChangeStarted;
        private bool _hasAnchorItem;

        public bool HasCurrentItem
        {
            get => _hasCurrentItem;

            set
            {
                if (_hasCurrentItem != value)
                {
                    _hasCurrentItem = value;
                    bool wasActive = _isCurrentItemActive;
                    // Clearing HasCurrentItem also makes the current item inactive but keeps the
                    // stored value; setting it back to true does not reactivate it.
                    if (!value)
                    {
                        _isCurrentItemActive = false;
                    }
                    OnPropertyChanged(nameof(HasCurrentItem));
                    if (wasActive != _isCurrentItemActive)
                    {
                        OnPropertyChanged(nameof(IsCurrentItemActive));
                    }
                }
            }
        }

        public T CurrentItem
        {
            get => _currentItem;

            set
            {
                // Assigning a new current item always leaves it inactive and does not touch
                // ActiveItem, so ActiveItem can differ from CurrentItem until
                // SetCurrentItemActivate is called.
                if (!_hasCurrentItem || !Equals(_currentItem, value))
                {
                    _currentItem = value;
                    _hasCurrentItem = true;
                    bool wasActive = _isCurrentItemActive;
                    _isCurrentItemActive = false;
                    OnPropertyChanged(nameof(CurrentItem));
                    if (wasActive)
                    {
                        OnPropertyChanged(nameof(IsCurrentItemActive));
                    }
                }
            }
        }

        public T ActiveItem => _activeItem;

        public T RangeAnchorItem
        {
            get { return _anchorItem; }
            // Marks the anchor as present even if the item is not selected; HasRangeAnchorItem
            // still reports false while the selection is empty.
            set
            {
                _anchorItem = value;
                _hasAnchorItem = true;
            }
        }

        public bool HasRangeAnchorItem => SelectedItems.Count > 0 && _hasAnchorItem;

        public ActivationChangeInfo LastActivationChangeInfo { get; private set; }

        public void ClearSelectedItems()
        {
            // Clearing an already empty selection raises no event.
            if (SelectedItems.Count > 0)
            {
                SelectedItems.Clear();
                _hasAnchorItem = false;
                OnSelectionChanged();
            }
        }

        public void AddItem(T item)
        {
            SelectedItems.Add(item);
            OnSelectionChanged();
        }

        public void AddItems(IEnumerable<T> items)
        {
            SelectedItems.AddRange(items);
            OnSelectionChanged();
        }

        public void RemoveItem(T item)
        {
            // SelectionChanged is raised even when the item was not in the list.
            SelectedItems.Remove(item);

            if (_hasAnchorItem && item.Equals(_anchorItem))
            {
                _hasAnchorItem = false;
            }

            OnSelectionChanged();
        }

        // Don't pay for an enumeration
        public void RemoveItems(int startIndex, int count)
        {
            // Example: with the anchor at position 3, RemoveItems(2, 2) removes positions 2 and 3
            // and clears the anchor flag, while RemoveItems(4, 2) keeps it.
            int anchorIndex = SelectedItems.IndexOf(_anchorItem);
            if (_hasAnchorItem && anchorIndex >= startIndex && anchorIndex < startIndex + count)
            {
                _hasAnchorItem = false;
            }

            SelectedItems.RemoveRange(startIndex, count);

            OnSelectionChanged();
        }

        public void SetSelectedItem(T item)
        {
            // Clears without notifying, so replacing the selection raises one SelectionChanged
            // from AddItem instead of two.
            SelectedItems.Clear();
            _hasAnchorItem = false;
            AddItem(item);
        }

        public void SetSelectedItems(IEnumerable<T> items)
        {
            SetSelectedItemsNoNotify(items);
            OnSelectionChanged();
        }

        /// <summary>
        /// Replaces the selection and drops the anchor without raising SelectionChanged or marking
        /// a change as started.
        /// </summary>
        public void SetSelectedItemsNoNotify(IEnumerable<T> items)
        {
            SelectedItems.Clear();
            SelectedItems.AddRange(items);
            _hasAnchorItem = false;
        }

        public void SetCurrentItemActivate(T item)
        {
            SetCurrentItemActivate(item, ActivationChangeInfo.None);
        }

        /// <summary>
        /// Example: with A current and inactive and B active, calling with C makes C both current
        /// and active and raises CurrentItem, IsCurrentItemActive and ActiveItem changes. Calling
        /// again with C only records info and raises nothing.
        /// </summary>
        public void SetCurrentItemActivate(T item, ActivationChangeInfo info)
        {
            LastActivationChangeInfo = info;

            bool currentItemChanged = false;
            bool activeItemChanged = false;
            if (!_hasCurrentItem || !Equals(_currentItem, item))
            {
                _currentItem = item;
                _hasCurrentItem = true;
                currentItemChanged = true;
            }

            if (!_isCurrentItemActive)
            {
                _isCurrentItemActive = true;
                activeItemChanged = true;
            }

            // Compares against the possibly just updated current item, so the active item follows
            // the current one whenever they differ.
            if (_activeItem == null || !_activeItem.Equals(_currentItem))
            {
                _activeItem = _currentItem;
                activeItemChanged = true;
            }

            if (currentItemChanged)
            {
                OnPropertyChanged(nameof(CurrentItem));
            }

            if (activeItemChanged)
            {
                OnPropertyChanged(nameof(IsCurrentItemActive));
                OnPropertyChanged(nameof(ActiveItem));
            }
        }

        public bool IsCurrentItemActive => _isCurrentItemActive;

        public bool IsSelected(T elem)
        {
            return _selectedItems.Contains(elem);
        }

        void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, new EventArgs());
            _selectionChangeStarted = true;
        }

        /// <summary>
        /// Raises the end event unconditionally and leaves the started mark as it is.
        /// </summary>
        public void TriggerSelectionChangeEnded()
        {
            SelectionChangeEnded?.Invoke(this, new EventArgs());
        }

        internal void RaiseSelectionChangeEnded()
        {
            if (_selectionChangeStarted)
            {
                TriggerSelectionChangeEnded();
                ResetSelectionChangeStarted();
            }
        }

        internal void RaiseSingleItemReselected()
        {
            SingleItemReselected?.Invoke(this, new EventArgs());
        }

        internal void ResetSelectionChangeStarted()
        {
            _selectionChangeStarted = false;
        }
    }
}
