/*
 * Reports how a movie export ended and offers actions on the exported file. Setting ExportResult
 * calls SetResult: false turns the header red and shows the failure text, true shows the success
 * text. FilePath has to be set before the buttons are used. StateButton_Click does nothing unless
 * that file exists. Otherwise it plays the file, opens Explorer with the file selected through
 * shell32 item ID lists, or hands the file to an external editor found through its registry App
 * Paths entry. For the editor it either notifies a running instance or starts a new one.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SmartMovie
{
    /// <summary>
    /// Interaction logic for MovieExportResult.xaml
    /// </summary>
    public partial class MovieExportResult : CustomWindowBase, INotifyPropertyChanged
    {
        public MovieExportResult()
        {
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The main window becomes the owner, so CenterOwner centres this window over it.
            this.Owner = Application.Current.MainWindow;
        }

        #region property
        /// <summary>
        /// This matches the initial ExportResult of true, so a new window shows success without
        /// ever calling SetResult.
        /// </summary>
        private string _headText = StringTranslator.GetString("SmartMovieEditor.ExportSucceed");
        public string HeadText
        {
            get { return _headText; }
            set 
            {
                if (_headText != value)
                {
                    _headText = value;
                    OnpropertyChanged("HeadText");
                }
            }
        }


        private bool _exportResult = true;
        public bool ExportResult
        {
            get { return _exportResult; }
            set
            {
                if (_exportResult != value)
                {
                    _exportResult = value;

                    // SetResult runs first, so its HeadText notification comes before the
                    // ExportResult notification.
                    SetResult(value);

                    OnpropertyChanged("ExportResult");
                }
            }
        }

        private string _filePath = string.Empty;
        /// <summary>
        /// This property raises no notification. Every button reads it and checks that the file
        /// exists before acting.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }
        #endregion

        #region method

        private void SetResult(bool res)
        {
            if (res)
            {
                HeadText = StringTranslator.GetString("SmartMovieEditor.ExportSucceed");
            }
            else
            {
                // headText is the named XAML element, not the HeadText property. Only the failure
                // branch changes its colour.
                this.headText.Foreground = new SolidColorBrush(Colors.Red);
                HeadText = StringTranslator.GetString("SmartMovieEditor.ExportFailed");
            }
        }

        #region Event
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        #endregion

        #region interface INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnpropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Play,Folder,VideoWave

        /// <summary>
        /// Frees an item ID list that ILCreateFromPathW allocated.
        /// </summary>
        [DllImport("shell32.dll", ExactSpelling = true)]
        public static extern void ILFree(IntPtr pidlList);

        /// <summary>
        /// Builds an item ID list from a full path and returns IntPtr.Zero on failure.
        /// </summary>
        [DllImport("shell32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr ILCreateFromPathW(string pszPath);

        /// <summary>
        /// When called with zero children and a null array, it opens the item's parent folder and
        /// selects the item the list names.
        /// </summary>
        [DllImport("shell32.dll", ExactSpelling = true)]
        public static extern int SHOpenFolderAndSelectItems(
            IntPtr pidlList,
            uint cild,
            IntPtr children,
            uint dwFlags);

        /// <summary>
        /// The click handler passes the exported file path to this native function when the editor
        /// process is already running.
        /// </summary>
        [DllImport("SharedMemoryDLL.dll", CharSet = CharSet.Unicode)]
        public static extern bool NotificationMessage(
            [MarshalAs(UnmanagedType.LPTStr)]
            string msg); 

        /// <summary>
        /// The default value of an App Paths key holds the full path of the executable.
        /// </summary>
        private const string VideoWaveKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\VideoWave15.exe";

        private bool IsProcessExists(string ProcessName)
        {
            // Both names are upper-cased, making the comparison case-insensitive.
            // Process.ProcessName has no extension, so callers pass the name without one.
            ProcessName = ProcessName.ToUpper();
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process pro in processes)
            {
                if (pro.ProcessName.ToUpper().CompareTo(ProcessName) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void StateButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's XAML Name decides which action runs.
            StateButton button = sender as StateButton;
            if (button == null)
                return;

            // If the file is missing, nothing happens and the window stays open.
            if (!System.IO.File.Exists(FilePath))
                return;

            if (button.Name == "Play")
            {
                // Process.Start with a file path opens the file with its associated program.
                System.Diagnostics.Process.Start(FilePath);
            }
            else if (button.Name == "OpenInFolder")
            {
                IntPtr pidl = ILCreateFromPathW(FilePath);
                // If no item ID list could be built, a plain Explorer window opens instead.
                if (pidl == IntPtr.Zero)
                {
                    System.Diagnostics.Process.Start("explorer.exe");
                }
                else
                {
                    try
                    {
                        // ThrowExceptionForHR turns a failing HRESULT into an exception, and the
                        // catch falls back to plain Explorer. The finally block frees the list on
                        // both paths.
                        Marshal.ThrowExceptionForHR(SHOpenFolderAndSelectItems(pidl, 0, IntPtr.Zero, 0));
                    }
                    catch
                    {
                        System.Diagnostics.Process.Start("explorer.exe");
                    }
                    finally
                    {
                        ILFree(pidl);
                    }
                }
            }
            else if (button.Name == "OpenInVideoWave")
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VideoWaveKey);
                // A missing key means the editor is not registered, so the handler returns without
                // closing the window.
                if (key == null)
                    return;
                // Passing string.Empty reads the key's default value, which is the executable
                // path.
                string path = key.GetValue(string.Empty) as string; 
                key.Close();
                if(string.IsNullOrEmpty(path)||!System.IO.File.Exists(path))
                    return;

                string ProcessName = System.IO.Path.GetFileNameWithoutExtension(path);
                // If the process is already running, the file goes to that instance instead of
                // starting a second one.
                if (IsProcessExists(ProcessName))
                {
                    Console.WriteLine("IsProcessExists");
                    NotificationMessage(FilePath);
                }
                else
                {
                    Console.WriteLine(" no IsProcessExists");
                    // The path is wrapped in quotes so a path with spaces arrives as one argument.
                    System.Diagnostics.Process.Start(path, "\"" + FilePath + "\"");
                }
            }

            // This is reached after the file check for any button name, including names none of
            // the branches match.
            this.Close();
        }
        #endregion
    }
}
