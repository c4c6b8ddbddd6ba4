/*
 * Code-behind for a user control that, when the right mouse button is pressed over a tag check
 * box, remembers that box and turns it back on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartMovie
{
    public partial class LibraryFolder : UserControl
    {
        public LibraryFolder()
        {
            InitializeComponent();
        }

        private TagSelectCheckBox _currentTagBox = null;
        private void OnTagBoxPreviewRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 鼠标右键点击标签控件时启用该控件
            _currentTagBox = sender as TagSelectCheckBox;
            // Any other sender leaves the field null and nothing changes.
            if (_currentTagBox == null)
            {
                return;
            }
            _currentTagBox.IsEnabled = true;
        }
    }
}
