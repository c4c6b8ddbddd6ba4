/*
 * Navigation panel whose tab control shows its content either pinned or in a popup. While
 * unpinned, hovering a tab selects it, and a dispatcher timer that runs while the popup is open
 * puts the previous tab back once the mouse has left both the tab control and the popup content.
 * The pin state is read from the settings store on first load and written back whenever it changes
 * or the model raises SaveLibrarySettings. The panel also hosts the folder tree and creates new
 * folder tags.
 */
namespace SmartMovie {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System;
    using System.Windows.Threading;
    using System.ComponentModel;

    public partial class LibraryNavigationPanel : UserControl, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propName) {
            if (PropertyChanged != null) {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        private UIElement _folderControl;
        private bool _isLoaded;
        private bool _isPinnedPanel;
        private DispatcherTimer _isMouseInPopupContentTimer;
        private bool _isPopUpOpened;
        private bool _isInTreeTab;
        /// <summary>
        /// Tab index to restore when the mouse leaves; -1 means nothing is saved.
        /// </summary>
        private int _lastSelectedIndex = -1;

        public LibraryNavigationPanel() {
            this.InitializeComponent();

            _isMouseInPopupContentTimer = new DispatcherTimer();
            // TimeSpan(long) counts 100-nanosecond ticks, so this interval is 500 ticks, 0.05 ms.
            _isMouseInPopupContentTimer.Interval = new TimeSpan(500);
            _isMouseInPopupContentTimer.Tick += OnMouseInPopupContentTick;
            _isMouseInPopupContentTimer.IsEnabled = false;

            // Passing true makes this handler run even when the event was already marked handled.
            treeTab.AddHandler(MouseEnterEvent, new MouseEventHandler(OnTreeTabMouseEnter), true);
        }

        private void control_Loaded(object sender, RoutedEventArgs e) {
            // Loaded can fire again when the control is re-added to the visual tree; the flag
            // keeps the setting from being read twice.
            if(_isLoaded) {
                return;
            }
            _isLoaded = true;
            var setting = PublicInterface.Get<ISettings>();
            if (setting != null) {
                // Defaults to unpinned when nothing is stored; the setter acts and writes back
                // only if the value differs.
                IsPinnedPanel = setting.ReadSettingBool("Library", "LibraryPanelPin", false);
            }
        }

        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "SaveLibrarySettings") {
                var setting = PublicInterface.Get<ISettings>();
                if (setting != null) {
                    setting.WriteSettingBool("Library", "LibraryPanelPin", IsPinnedPanel);
                }
            }
        }

        #region Event handler
        private void OnTreeTabMouseEnter(object sender, MouseEventArgs e) {
            // Hovering is ignored while the window is inactive.
            if (!IsWindowActive()) {
                return;
            }
            if (!_isInTreeTab) {
                // Saved only on the first entry, so a run of hovers restores the tab chosen before
                // it began.
                _lastSelectedIndex = this.treeTab.SelectedIndex;
            }
            _isInTreeTab = true;
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (!_isPinnedPanel) {
                IsPopUpOpened = !IsPopUpOpened;
            }
        }

        private void OnMouseInPopupContentTick(object sender, EventArgs e) {
            // Both rectangles start at their element's own origin and each mouse position is taken
            // relative to that element, so Contains tests whether the pointer is over it.
            var size = new Rect(this.treeTab.RenderSize);
            var position = Mouse.GetPosition(this.treeTab);
            if(size.Contains(position)) {
                return;
            }
            if(IsPopUpOpened) {
                // The template must contain a Grid named popupContent, as the result is used
                // without a null check.
                var popup = treeTab.Template.FindName("popupContent", treeTab) as Grid;
                var popupSize = new Rect(popup.RenderSize);
                var popupPos = Mouse.GetPosition(popup);
                if(popupSize.Contains(popupPos)) {
                    return;
                }
            }
            // When pinned, the current tab stays; otherwise the saved tab comes back. Tracking is
            // reset either way.
            if(!_isPinnedPanel && _lastSelectedIndex != -1) {
                this.treeTab.SelectedIndex = _lastSelectedIndex;
            }
            _isInTreeTab = false;
            _lastSelectedIndex = -1;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            IsPinnedPanel = !IsPinnedPanel;
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e) {
            NewFolderWindow newFolderWindow = new NewFolderWindow();
            string folderName = newFolderWindow.ShowWindow();
            // A null or empty name creates nothing.
            if(!string.IsNullOrEmpty(folderName)) {
                IAssetDb db = PublicInterface.Get<IAssetDb>();
                int tagId = db.CreateTag(folderName, TagType.Folder);
                var libraryView = this.DataContext as LibraryView;
                if (libraryView != null && libraryView.LibraryModel != null) {
                    libraryView.LibraryModel.FolderModel.RefreshTags();
                    // Tags are reloaded before the new tag is selected, so the model already holds
                    // it when selection is applied.
                    libraryView.LibraryModel.FolderModel.RefreshTagSelected((UInt32)tagId);
                }
                if(!_isPinnedPanel && !IsPopUpOpened) {
                    IsPopUpOpened = true;
                }
            }
        }
        #endregion
        #region Private functions
        private bool IsWindowActive() {
            var window = Window.GetWindow(this);
            // A control not hosted in a window counts as inactive.
            return window == null ? false : window.IsActive;
        }
        #endregion

        #region Public property
        public bool IsPinnedPanel {
            get {
                return _isPinnedPanel;
            }
            set {
                if(_isPinnedPanel != value) {
                    _isPinnedPanel = value;
                    if(_isPinnedPanel) {
                        // Pinning closes the popup, which also stops the timer.
                        IsPopUpOpened = false;
                    }
                    NotifyPropertyChanged("IsPinnedPanel");
                    var setting = PublicInterface.Get<ISettings>();
                    if (setting != null) {
                        // Each change is saved at once, in addition to the save on
                        // SaveLibrarySettings.
                        setting.WriteSettingBool("Library", "LibraryPanelPin", IsPinnedPanel);
                    }
                }
            }
        }

        public UIElement FolderControl {
            private get { return _folderControl; }
            set {
                _folderControl = value;
                // Every assignment adds another wrapper item and earlier ones are not removed, so
                // this should be set once.
                AddSubTreeViewItem(this.FolderTreeView, "folder", value, new TreeViewItem());
            }
        }

        public bool IsPopUpOpened {
            get {
                return _isPopUpOpened;
            }
            set {
                if(_isPopUpOpened != value) {
                    _isPopUpOpened = value;
                    NotifyPropertyChanged("IsPopUpOpened");
                    if (_isPopUpOpened) {
                        // The timer runs only while the popup is open.
                        _isMouseInPopupContentTimer.IsEnabled = true;
                    }
                    else {
                        _isMouseInPopupContentTimer.IsEnabled = false;
                    }
                }
            }
        }
        #endregion

        #region Tree sub
        private void AddSubTreeViewItem(ItemsControl panel, string treeName, UIElement content, TreeViewItem subItem) {
            subItem.Name = "tviwrapper_" + treeName;
            subItem.Focusable = false;
            subItem.Header = content;
            panel.Items.Add(subItem);
        }

        private void HandleTabItemMouseEnter(object sender, MouseEventArgs e) {
            if (!IsWindowActive()) {
                return;
            }
            if (!_isPinnedPanel) {
                if (!_isInTreeTab) {
                    _lastSelectedIndex = this.treeTab.SelectedIndex;
                }
                var tabItem = sender as TabItem;
                if(tabItem != null) {
                    // Clearing to -1 first forces a selection change even when the hovered tab is
                    // already selected. TabIndex is used as the position, so each tab's TabIndex
                    // must equal its place in the tab control.
                    this.treeTab.SelectedIndex = -1;
                    this.treeTab.SelectedIndex = tabItem.TabIndex;
                }
            }
            _isInTreeTab = true;
        }

        private void HandleTabItemMouseUp(object sender, MouseEventArgs e) {
            // A click makes the current tab the one to restore, so it stays after the mouse
            // leaves.
            this._lastSelectedIndex = this.treeTab.SelectedIndex;
            UpdateLibraryFilterFromTabSelection();
        }

        private void UpdateLibraryFilterFromTabSelection() {
            TabItem tabItem = this.treeTab.SelectedItem as TabItem;
            
        }

        private void popup_Opened(object sender, EventArgs e) {
            var popup = sender as System.Windows.Controls.Primitives.Popup;
            popup.InvalidateVisual();
            var contentPresenter = VisualTree.FindChild<LibraryNavigationContentPresenter>(popup.Child);
            if(contentPresenter != null) {
                // Clearing first makes the presenter take the selected content again even when it
                // is the same object.
                contentPresenter.Content = null;
                contentPresenter.Content = this.treeTab.SelectedContent;
            }
        }
        #endregion

        private void FolderTreeView_MouseDown(object sender, MouseButtonEventArgs e) {
            // Queued at Normal priority, the focus change runs after the current mouse-down
            // handling has returned.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                this.treeTab.Focus();
            }));
        }
    }

}
