/*
 * Reads sequence change notifications to decide whether a track is affected and to pull out clip
 * index moves for one track. Both searches walk each ObjectChangedInfo's custom change list for
 * SequenceChangeInfo entries and match list element changes against the track's entry id, fetched
 * from the sequence by track index. The track test also matches directly on the track's object id.
 * The move search reads only changes reported for the sequence object itself and collects child
 * list changes, which the track panel uses so existing children follow their moved clips. A null
 * change list counts as touching every track but yields no moves.
 */
using System.Collections.Generic;

namespace SmartMovie
{
    public static class RefreshDetection
    {
        /// <summary>
        /// Tells whether a change list concerns this track, either directly or through an edit on
        /// the track's list entry.
        /// </summary>
        public static bool IsTrackInChangedInfos(ISequence sequence, IList<ObjectChangedInfo> changeInfos, ITrackViewStructure trackStructure, bool listenToChildElements)
        {
            return IsTrackInChangedInfos(sequence, changeInfos, trackStructure.TrackIndex, listenToChildElements);
        }

        public static bool IsTrackInChangedInfos(ISequence sequence, IList<ObjectChangedInfo> changeInfos, uint trackIndex, bool listenToChildElements)
        {
            // Null change info means "unknown changes" and is treated as affecting every track.
            if (changeInfos == null)
            {
                return true;
            }
            // Entry id and object id are two different keys: the entry id names the track's slot
            // in the sequence's track list, the object id names the track object.
            uint trackEntryId = sequence.GetTrackEntryId(trackIndex);
            ID trackId = sequence.GetTrackId(trackIndex);

            foreach (ObjectChangedInfo objectChangeInfo in changeInfos)
            {
                // A change reported on the track object itself counts at once, whatever its
                // content.
                if (objectChangeInfo.ObjectId == trackId)
                {
                    return true;
                }
                if ((List<object>)objectChangeInfo.CustomChangeInfo != null)
                {
                    foreach (object customChangeInfo in (List<object>)objectChangeInfo.CustomChangeInfo)
                    {
                        SequenceChangeInfo sequenceChangeInfo = customChangeInfo as SequenceChangeInfo;
                        if (sequenceChangeInfo != null && sequenceChangeInfo.Changes != null)
                        {
                            foreach (ListElementChangeInfo changeInfo in sequenceChangeInfo.Changes)
                            {
                                // A pure property set is ignored unless it carries child list
                                // changes and the caller asked to follow child elements; && binds
                                // tighter than ||.
                                if (changeInfo.ChangeType != ListElementChangeType.Modified || changeInfo.ChildListChanges != null && listenToChildElements)
                                {
                                    // Checked for each qualifying change, so one matching entry
                                    // among many still returns true at the first match.
                                    if (trackEntryId == changeInfo.ElementId)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached only when no change named the track object or its entry.
            return false;
        }

        /// <summary>
        /// Lists (old index, new index) pairs of clips moved in this track; a null change list
        /// gives an empty list.
        /// </summary>
        public static List<KeyValuePair<uint, uint>> GetTrackClipIndexChanges(ISequence sequence, IList<ObjectChangedInfo> changeInfos, uint trackIndex)
        {
            List<KeyValuePair<uint, uint>> indices = new List<KeyValuePair<uint, uint>>();
            if (changeInfos == null)
            {
                return indices;
            }
            foreach (ObjectChangedInfo changeInfo in changeInfos)
            {
                // Only changes reported for the sequence object itself carry clip index moves.
                if ((List<object>)changeInfo.CustomChangeInfo != null && changeInfo.ObjectId == sequence.ObjectId)
                {
                    // Each sequence-level change appends its own moves, so the same clip can
                    // appear more than once; the panel keeps only the first pair per old index.
                    indices.AddRange(GetTrackClipIndexChanges(changeInfo, sequence.GetTrackEntryId(trackIndex)));
                }
            }
            return indices;
        }

        /// <summary>
        /// Expects the sequence-level change itself; the caller above has already checked that its
        /// CustomChangeInfo is not null.
        /// </summary>
        public static List<KeyValuePair<uint, uint>> GetTrackClipIndexChanges(ObjectChangedInfo sequenceChangeInfo, uint trackEntryId)
        {
            List<KeyValuePair<uint, uint>> indices = new List<KeyValuePair<uint, uint>>();
            if (sequenceChangeInfo == null)
            {
                return indices;
            }
            foreach (object customChangeInfo in (List<object>)sequenceChangeInfo.CustomChangeInfo)
            {
                SequenceChangeInfo sChangeInfo = customChangeInfo as SequenceChangeInfo;
                if (sChangeInfo != null && sChangeInfo.Changes != null)
                {
                    foreach (ListElementChangeInfo changeInfo in sChangeInfo.Changes)
                    {
                        // Unlike the track test, this has no child-element switch: a Modified
                        // entry always counts when it carries child list changes.
                        if (changeInfo.ChangeType != ListElementChangeType.Modified || changeInfo.ChildListChanges != null)
                        {
                            if (changeInfo.ElementId == trackEntryId)
                            {
                                // An Added or Removed track entry with no child list changes
                                // matches the id but adds no pairs.
                                if (changeInfo.ChildListChanges != null)
                                {
                                    foreach (var ch in changeInfo.ChildListChanges)
                                    {
                                        // Removes have no new index to map to.
                                        if (ch.ChangeType != ListElementChangeType.Removed)
                                        {
                                            // Example: a clip moved from index 2 to 4 gives the
                                            // pair (2, 4); key is the old index, value the new
                                            // one.
                                            indices.Add(new KeyValuePair<uint, uint>(ch.OldIndex, ch.NewIndex));

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return indices;
        }

    }
}
