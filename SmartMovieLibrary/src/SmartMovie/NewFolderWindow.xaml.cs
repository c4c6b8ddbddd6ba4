/*
 * Dialog that asks the user for a new folder name and returns it from ShowWindow, which blocks on
 * ShowDialog until the window closes. The OK button and the Return key both go through
 * FinishInputFolderName, which checks the text with CheckName.CheckFolderNameValidate. Only an Ok
 * result stores the name and closes the window, so cancelling leaves FolderName null. A
 * NameAlreadyExists result keeps the window open and shows a message. The OK button is enabled
 * only while the text box is non-empty.
 */
using SmartMovie;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartMovie
{
    /// <summary>
    /// Interaction logic for NewFolderWindow.xaml
    /// </summary>
    public partial class NewFolderWindow : CustomWindowBase, INotifyPropertyChanged
    {
        string _folderName;
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public NewFolderWindow() : base()
        {
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Owner = Application.Current.MainWindow;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            FinishInputFolderName();
        }

        /// <summary>
        /// Returns null when the user closed the window without a name passing validation.
        /// </summary>
        public string ShowWindow()
        {
            this.ShowDialog();
            return this.FolderName;
        }

        public string FolderName
        {
            get => _folderName;
        }

        private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while the XAML is still loading, before the OKButton field has
            // been set.
            if (this.OKButton is null)
                return;

            if (!String.IsNullOrEmpty(InputTextBox.Text))
            {
                this.OKButton.IsEnabled = true;
            }
            else if (this.OKButton.IsEnabled)
            {
                this.OKButton.IsEnabled = false;
            }

            // IsTextEmpty is computed and has no setter, so bindings only re-read it when this
            // notification is raised.
            OnPropertyChanged("IsTextEmpty");
        }

        public bool IsTextEmpty { get => string.IsNullOrEmpty(InputTextBox.Text); }

        private void CustomWindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            InputTextBox.Focus();
        }

        private void _this_KeyDown(object sender, KeyEventArgs e)
        {
            // An empty box is ignored here, the same way the disabled OK button blocks empty
            // input.
            if(e.Key == Key.Return)
            { 
                if(!string.IsNullOrEmpty(InputTextBox.Text))
                {
                    FinishInputFolderName();
                }
            }
        }

        void FinishInputFolderName()
        {
            var result =  CheckName.CheckFolderNameValidate(InputTextBox.Text);
            if (result == TagValidationResult.Ok)
            {
                this.msgBorder.Visibility = Visibility.Collapsed;

                // This is the only place _folderName is assigned, so the name is set only after
                // validation succeeds.
                _folderName = InputTextBox.Text;
                this.Close();
            }
            else if (result == TagValidationResult.NameAlreadyExists)
            {
                this.msgBorder.Visibility = Visibility.Visible;
                // The message text comes from an application resource, so it can be changed in
                // resources without editing code.
                this.msg.Text = Application.Current.FindResource("NewFolderWindow.AlreadyExists") as string;
            }
        }
    }
}
