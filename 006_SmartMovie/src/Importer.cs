namespace SmartMovie
{
    class Importer
    {
        /// <summary>
        /// Null files are ignored. The import starts before the progress window opens. The main
        /// window stays disabled until something re-enables it, such as the import error dialog.
        /// </summary>
        public void ImporterFiles(string[] files, uint tagID)
        {
            if (files == null)
            {
                return;
            }
            IImportManager importerManager = PublicInterface.Get<IImportManager>();
            importerManager.ImportFiles(files, tagID);

            ProgressBarControl progressBarControl = new ProgressBarControl();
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
