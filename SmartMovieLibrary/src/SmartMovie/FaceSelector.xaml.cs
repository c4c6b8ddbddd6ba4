/*
 * Horizontal strip of face groups with a sensitivity slider that drives face clustering for the
 * current library folder. Two values are stored per folder in ISettings, keyed by folder ID:
 * ClusterThreshold and SensitivitySliderValue. They are read back whenever the control loads, its
 * DataContext changes or the LibraryView reports a Model or FolderID change. Moving the slider
 * maps its value linearly to the threshold, writes both values back and raises _isClusterChanged.
 * When the slider drag ends or the mouse button is released, one recalculation is requested from
 * the import manager. The control also selects a group on click, turns mouse-wheel movement into
 * horizontal scrolling, scrolls faster and faster while a drag hovers near either edge, and
 * toggles select-all on the selected group.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartMovie
{
    /// <summary>
    /// FaceSelector.xaml 的交互逻辑
    /// </summary>
    public partial class FaceSelector : UserControl, INotifyPropertyChanged
    {
        #region Property Event
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Registered with OnGroupsChanged as its change callback, which has an empty body.
        /// </summary>
        public static readonly DependencyProperty GroupsProperty
            = DependencyProperty.Register("Groups", typeof(List<LibraryGroup>),
                typeof(FaceSelector), new PropertyMetadata(OnGroupsChanged));

        public List<LibraryGroup> Groups
        {
            get { return (List<LibraryGroup>)GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        /// <summary>
        /// Defaults to 1 when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty ExpandStateProperty
            = DependencyProperty.Register("ExpandState", typeof(int), typeof(FaceSelector), new PropertyMetadata(1));

        public int ExpandState
        {
            get { return (int)GetValue(ExpandStateProperty); }
            set { SetValue(ExpandStateProperty, value); }
        }

        public static void OnGroupsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion        

        #region Private
        /// <summary>
        /// Set by the ClusterThreshold setter, then read and cleared by CheckIsNeedRecalc.
        /// </summary>
        bool _isClusterChanged = false;

        /// <summary>
        /// Auto-scroll distance in pixels per DragOver event; it grows by 1 up to _maxStep while
        /// the pointer stays in an edge zone.
        /// </summary>
        private double _step = 1;
        private double _maxStep = 20;

        /// <summary>
        /// Writes the backing fields directly rather than the properties, so loading does not write
        /// the values back to settings, raise _isClusterChanged or recompute the threshold from the
        /// slider. The values 1.1 and 0.4 are passed to ReadSettingDouble as the defaults.
        /// </summary>
        private void RefreshClusterThreshold()
        {
            if (this.DataContext is LibraryView)
            {
                var viewModel = this.DataContext as LibraryView;
                if (viewModel != null && viewModel.LibraryModel != null)
                {
                    var settings = PublicInterface.Get<ISettings>();
                    this._clusterThreshold = (float)settings.ReadSettingDouble(
                        "ClusterThreshold",
                        viewModel.LibraryModel.FolderID.ToString(),
                        1.1);
                    // Notified by hand because the field was set directly.
                    OnPropertyChanged("ClusterThreshold");

                    this._sensitivitySliderValue = (float)settings.ReadSettingDouble(
                        "SensitivitySliderValue",
                        viewModel.LibraryModel.FolderID.ToString(),
                        0.4);
                    OnPropertyChanged("SensitivitySliderValue");
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshClusterThreshold();

            var viewModel = this.DataContext as LibraryView;
            if (viewModel != null)
            {
                // Removing before adding keeps the handler attached once even if Loaded fires
                // again.
                viewModel.PropertyChanged -= LibraryView_PropertyChanged;
                viewModel.PropertyChanged += LibraryView_PropertyChanged;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // if DataContext changed many times, we only need last change period register message
            var vm = e.OldValue as LibraryView;
            // Detaching from the old view model stops its property changes from refreshing this
            // control after it has moved on.
            if (vm != null)
            {
                vm.PropertyChanged -= LibraryView_PropertyChanged;
            }

            vm = e.NewValue as LibraryView;
            if (vm != null)
            {
                // Same remove-then-add guard as in OnLoaded, since Loaded may already have
                // attached to this view model.
                vm.PropertyChanged -= LibraryView_PropertyChanged;
                vm.PropertyChanged += LibraryView_PropertyChanged;
            }

            RefreshClusterThreshold();
        }

        private void LibraryView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Model and FolderID changes trigger a refresh of the per-folder values; other
            // property names are ignored.
            if (e.PropertyName == "Model")
            {
                RefreshClusterThreshold();
                return;
            }
            if (e.PropertyName == "FolderID")
            {
                RefreshClusterThreshold();
            }
        }

        private void faceSelectorPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(faceSelectorPanel);
            // int.MaxValue is the same starting value as _selectedGroupFaceID; whatever
            // SelectGroup leaves in faceID through ref becomes the selection.
            int faceID = int.MaxValue;
            faceSelectorPanel.SelectGroup(position, ref faceID);
            this.SelectedGroupFaceID = faceID;
        }

        private void scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scroll = (ScrollViewer)sender;
            if (scroll != null)
            {
                // A positive Delta, which is wheel up, lowers the offset and scrolls left; for
                // example, Delta 120 at offset 300 gives 180. Handled keeps the ScrollViewer from
                // also applying its own wheel scrolling.
                var newOffset = scroll.HorizontalOffset - e.Delta;
                faceSelectorScroll.ScrollToHorizontalOffset(newOffset);
                e.Handled = true;
            }
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            faceSelectorPanel.SelectedGroup.IsSelectAll = !faceSelectorPanel.SelectedGroup.IsSelectAll;
        }

        private void Slider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // DragCompleted fires only for thumb drags, so the mouse-up handler below covers the
            // other slider interactions.
            CheckIsNeedRecalc();
        }

        private void Slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CheckIsNeedRecalc();
        }

        // Do the recalc when the ClusterSetting changed
        private void CheckIsNeedRecalc()
        {
            IImportManager importManager = PublicInterface.Get<IImportManager>();
            // The flag is cleared either way, so however many times the value changed during one
            // drag, one release requests at most one recalculation.
            if (this._isClusterChanged)
            {
                importManager.NeedRecalc();
            }
            this._isClusterChanged = false;
        }

        private void Border_DragOver(object sender, DragEventArgs e)
        {
            var curPos = e.GetPosition(bgBorder);
            // NaN marks "no scroll" for the check at the end.
            double scrollOffset = double.NaN;
            // Each side has a 40-pixel edge zone. Each DragOver inside a zone moves by _step and
            // then raises it, so scrolling speeds up by 1, 2, 3 and so on up to 20 pixels, clamped
            // to between 0 and ScrollableWidth. Leaving the zones resets the step to 1.
            if (bgBorder.ActualWidth - curPos.X < 40)
            {
                scrollOffset = System.Math.Min(faceSelectorScroll.ScrollableWidth, faceSelectorScroll.HorizontalOffset + _step);
                _step = _step < _maxStep ? _step + 1 : _step;
            }
            else if (curPos.X < 40)
            {
                scrollOffset = System.Math.Max(0, faceSelectorScroll.HorizontalOffset - _step);
                _step = _step < _maxStep ? _step + 1 : _step;
            }
            else
            {
                _step = 1;
            }

            if (!double.IsNaN(scrollOffset))
            {
                faceSelectorScroll.ScrollToHorizontalOffset(scrollOffset);
            }
        }
        #endregion

        #region Public Interfaces
        public FaceSelector()
        {
            InitializeComponent();
        }
        
        private void SetClusterThreshold(float sliderValue)
        {
            // Linear mapping: a slider value of 0 gives 0.7, 0.4 gives 0.98 and 1 gives 1.4.
            ClusterThreshold = sliderValue* 0.7f + 0.7f;
        }

        private float _clusterThreshold = 1.0f;
        public float ClusterThreshold
        {
            get { return _clusterThreshold; }
            set
            {
                // The float equality check means a slider change that yields the same threshold
                // writes nothing and leaves _isClusterChanged unset.
                if (_clusterThreshold != value)
                {
                    _clusterThreshold = value;
                    OnPropertyChanged("ClusterThreshold");

                    var setting = PublicInterface.Get<ISettings>();
                    var viewModel = this.DataContext as LibraryView;
                    if (viewModel != null && viewModel.LibraryModel != null)
                    {
                        setting.WriteSettingDouble("ClusterThreshold", viewModel.LibraryModel.FolderID.ToString(), _clusterThreshold);
                    }
                    // The flag is set even when no LibraryView or model is present and nothing was
                    // written.
                    this._isClusterChanged = true;
                }
            }
        }

        private float _sensitivitySliderValue = 0.4f;
        public float SensitivitySliderValue
        {
            get { return _sensitivitySliderValue; }
            set
            {
                if (_sensitivitySliderValue != value)
                {
                    _sensitivitySliderValue = value;
                    OnPropertyChanged("SensitivitySliderValue");

                    // The slider value is stored and notified first; the threshold setter then
                    // saves its own value and raises the recalculation flag.
                    SetClusterThreshold(_sensitivitySliderValue);

                    var setting = PublicInterface.Get<ISettings>();
                    var viewModel = this.DataContext as LibraryView;
                    if (viewModel != null && viewModel.LibraryModel != null)
                    {
                        setting.WriteSettingDouble("SensitivitySliderValue", viewModel.LibraryModel.FolderID.ToString(), _sensitivitySliderValue);
                    }
                }
            }
        }

        private int _selectedGroupFaceID = int.MaxValue;
        public int SelectedGroupFaceID
        {
            get { return _selectedGroupFaceID; }
            set
            {
                if (_selectedGroupFaceID != value)
                {
                    _selectedGroupFaceID = value;
                    OnPropertyChanged("SelectedGroupFaceID");
                    // IsNewGroupTipVis is computed from the panel's selected group, so it is
                    // notified together with the selection.
                    OnPropertyChanged("IsNewGroupTipVis");
                }
            }
        }

        public bool IsNewGroupTipVis
        {
            get
            {
                // True only when the panel has a selected group whose DBItems collection exists
                // and is empty; a null anywhere along the chain gives false.
                return faceSelectorPanel != null &&
                    faceSelectorPanel.SelectedGroup != null &&
                    faceSelectorPanel.SelectedGroup.DBItems != null &&
                    faceSelectorPanel.SelectedGroup.DBItems.Count == 0;
            }
        }
        #endregion
    }
}
