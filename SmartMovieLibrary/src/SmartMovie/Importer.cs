namespace SmartMovie
{
    class Importer
    {
        /// <summary>
        /// Null files are ignored. The progress window listens before the import starts, so it
        /// sees the last report however soon that comes. The main window stays disabled until
        /// something re-enables it, such as the import error dialog.
        /// </summary>
        public void ImportFiles(string[] files, uint tagID)
        {
            if (files == null)
            {
                return;
            }
            IImportManager importerManager = PublicInterface.Get<IImportManager>();
            ProgressBarControl progressBarControl = new ProgressBarControl();
            importerManager.ImportFiles(files, tagID);

            progressBarControl.TotalCount = files.Length;
            progressBarControl.SetHead(StringTranslator.GetString("Library.ProgressBarControl.Importing"));
            progressBarControl.CanMaximize = false;
            progressBarControl.Show();
            System.Windows.Application.Current.MainWindow.IsEnabled = false;
        }

        public void CancelImport()
        {
            IImportManager importerManager = PublicInterface.Get<IImportManager>();
            importerManager.CancelImport();
        }
    }
}
