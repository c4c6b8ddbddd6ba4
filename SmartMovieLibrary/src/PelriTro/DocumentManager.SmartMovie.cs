using System;
using System.Collections.Generic;
using SmartMovie;
using SmartMovie.Command;

namespace PelriTro
{
    unsafe public partial class DocumentManager
    {
        /// <summary>
        /// A new one-track sequence document that the modify-settings command makes the movie of
        /// the records in, by the mode settings.
        /// </summary>
        public virtual uint NewSmartMovieSequenceDocument(string tempName, Dictionary<int, List<DbFileRecord>> dbFileRecordList, IModeSetting settings, VideoFormat videoFormat, AudioFormat audioFormat)
        {
            uint docId = NewSequenceDocument(1, videoFormat, audioFormat, tempName);
            ISequenceModifyMovieSettings command = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceModifyMovieSettings>();
            command.ModeSettings = settings;
            command.Records = dbFileRecordList;
            if (command.SetSequence(GetDocument(docId).RootObjectId) && command.CanDo())
            {
                command.Do();
            }
            return docId;
        }

        /// <summary>
        /// The clips of a smart movie of the records by the mode settings: the selection steps of
        /// Module1 (only records with faces in the current folder when faces are chosen, no
        /// near-duplicate videos, date order, one a day when asked), then a clip of each record
        /// once, in group and date order. A clip runs the whole video and a picture two seconds;
        /// in the custom mode each runs CustomIntervalSecond (a video no longer than itself).
        /// CreateFilesProgress reports each clip, and a listener's cancel ends the list with the
        /// clips made so far.
        /// </summary>
        internal static List<CreateResource> SmartMovieClips(Dictionary<int, List<DbFileRecord>> dbFileRecordList, IModeSetting settings)
        {
            Dictionary<int, List<CreateResource>> resources = Module1.FilterResource_DbFileRecordToResource(dbFileRecordList);
            // A record gone from the library, or a video of unknown length, cannot be placed.
            foreach (List<CreateResource> group in resources.Values)
            {
                group.RemoveAll(resource => resource.Record == null || (resource.Record.AssetType != DbAssetManager.PictureAsset && !resource.Record.Duration.IsAssigned));
            }
            if (settings.IsSelectedFaces)
            {
                resources = Module1.FilterResource_RemovePhotosWithOutFace(resources, settings.CurrentFolder);
                resources = Module1.FilterResource_RemoveVideosWithOutFace(resources, settings.CurrentFolder);
            }
            resources = Module1.FilterResource_SimilarityDetection_VIDEO(resources);
            resources = Module1.FilterResource_SortByDateTaken(resources);
            if (settings.IsSelectOneFilePerDay)
            {
                resources = Module1.FilterResource_SelectOneADay(resources, settings.CurrentFolder);
            }

            List<CreateResource> clips = new List<CreateResource>();
            HashSet<Guid> added = new HashSet<Guid>();
            foreach (KeyValuePair<int, List<CreateResource>> group in resources)
            {
                foreach (CreateResource resource in group.Value)
                {
                    if (added.Add(resource.Record.Guid))
                    {
                        clips.Add(ClipOf(resource, settings));
                    }
                }
            }
            // The engine refuses a clip of no length.
            clips.RemoveAll(clip => !(clip.MarkOut > clip.MarkIn));
            int count = clips.Count;
            for (int i = 0; i < clips.Count; i++)
            {
                if (!Module1.NotifyCreateProgress(null, i + 1, count))
                {
                    clips.RemoveRange(i + 1, clips.Count - i - 1);
                }
            }
            return clips;
        }

        private static CreateResource ClipOf(CreateResource resource, IModeSetting settings)
        {
            bool picture = resource.Record.AssetType == DbAssetManager.PictureAsset;
            double length = picture ? 2.0 : (double)resource.Record.Duration;
            if (settings.CreateMode == CreateModeEnum.MODE_CUSTOM)
            {
                length = picture ? settings.CustomIntervalSecond : Math.Min(length, settings.CustomIntervalSecond);
            }
            resource.MarkIn = 0.0;
            resource.MarkOut = length;
            resource.Speed = 1.0;
            return resource;
        }
    }
}
