/*
 * Shows an import-error dialog owned by the main window, with a caption, a message and an
 * observable list of error strings. Either button closes it and re-enables the main window, which
 * Importer.ImportFiles disables.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace SmartMovie
{
    public partial class ImportErrorDialog : CustomWindowBase
    {
        private ObservableCollection<string>  _stringList = new ObservableCollection<string>();
        public ObservableCollection<string> StringList { get { return _stringList; } }

        public ImportErrorDialog()
        {
            InitializeComponent();
            // The owner is taken from the application's main window at construction time.
            this.Owner = System.Windows.Application.Current.MainWindow;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Application.Current.MainWindow.IsEnabled = true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Application.Current.MainWindow.IsEnabled = true;
        }

        /// <summary>
        /// Appends to the existing list without clearing it, raising a collection change for each
        /// string added.
        /// </summary>
        public void SetErrorList(List<string> errorList)
        {
            for (int i = 0; i < errorList.Count; i++)
            {
                this._stringList.Add(errorList[i]);
            }
        }

        public void SetString(string caption, string message)
        {
            this.titleText.Text = caption;
            this.messageText.Text = message;
        }
    }
}
