/*
 * Forwards the preview's Mark In, Mark Out and Pick Photo clicks to the PreviewModel that
 * PreviewView sets as DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
    /// <summary>
    /// Interaction logic for PreviewControl.xaml; its DataContext is the PreviewModel.
    /// </summary>
    public partial class PreviewControl : UserControl
    {
        public PreviewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null until a PreviewModel is the DataContext; the click handlers call it without a
        /// check, so they need one set first.
        /// </summary>
        private PreviewModel Model
        {
            get { return DataContext as PreviewModel; }
        }

        private void MarkIn_Click(object sender, RoutedEventArgs e)
        {
            Model.DoMarkIn();
        }

        private void MarkOut_Click(object sender, RoutedEventArgs e)
        {
            Model.DoMarkOut();
        }

        private void PickPhoto_Click(object sender, RoutedEventArgs e)
        {
            Model.DoPickPhoto();
        }
    }
}
