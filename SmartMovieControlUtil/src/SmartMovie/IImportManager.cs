/*
 * Imports media files under a tag index and imports music files, builds smart tags for record ids,
 * and can cancel the import or clear the tags. Callers can poll the idle, import and completion
 * flags, the remaining smart-tag count and the current file, or listen to the two progress events.
 */
namespace SmartMovie
{
    public interface IImportManager : IPublicInterface
    {
        bool IsLoaded { get; set; }
        uint CurSelectFolderID { get; set; }
        bool IsCalTotalAnalyzedFile { get; }
        bool CreateSmartTagComplete { get; }
        bool ImportIdle { get; }
        bool IsImport { get; }
        void ImportFiles(string[] files, uint uTagIndex);
        void ImportMusicFiles(string[] files);
        void CreateSmartTag(uint[] recordIds);
        void CancelImport();
        void ClearSmartTag();
        int GetRemainSmartTagCount();
        string GetCurSmartTagCreatingFile();
        void NeedRecalc();

        event ImportProgressEventHandler ImportProgress;
        event ImportSmartProgressEventHandler ImportSmartProgress;
    }
}
