/*
 * Creates sequence, smart-movie sequence and cut documents, each returning a uint id that
 * GetDocument, both SaveDocument methods and CloseDocument take back. NewCutDocument takes another
 * document's id plus a list of cut positions. CreateFilesProgress reports progress while files are
 * made.
 */
using System.Collections.Generic;

namespace SmartMovie
{
    public interface IDocumentManager : IPublicInterface
    {
        IDocument GetDocument(uint documentId);
        uint NewSequenceDocument(uint trackCount, VideoFormat videoFormat, AudioFormat audioFormat, string tempName);
        uint NewSmartMovieSequenceDocument(string tempName, Dictionary<int, List<DbFileRecord>> dbFileRecordList, IModeSetting settings, VideoFormat videoFormat, AudioFormat audioFormat);
        uint NewCutDocument(string tempName, uint documentID, List<CutClipPos> cutClipPos);
        bool SaveDocument(uint documentId, string filePath, bool isTemporary);
        bool SaveDocument_VSP(uint documentId, string filePath);
        bool CloseDocument(uint documentId);

        event CreateProgressEventHandler CreateFilesProgress;
    }
}
