// Stands in for the native engine's document model behind part 007: a document holds one
// sequence of tracks of clips in memory (media guid and path, record-in, mark-in, duration,
// selection). Tracks keep their clips end to end from 0, so every edit lays the clips out again.
// An edit runs between BeginEdit and EndEdit: EndEdit compares each object with its state before
// the edit, and either commits (the version moves and the changes go to the notification manager
// through NotificationManager.DocStateNotify) or puts every object back as it was (a simulation
// or a refused edit; a simulation reports RTSimulateStart, RTSimulating and RTSimulateEnd).
// Nothing is decoded or rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SmartMovie;
using vfcore;

internal abstract class EngineObject
{
    internal EngineDocument Document;
    internal EngineObject Parent;
    internal uint Uid;
    /// <summary>Moves on with every committed edit that changes the object.</summary>
    internal uint Version;
    internal Dictionary<string, string> Metadata = new Dictionary<string, string>();

    protected EngineObject(EngineDocument document, EngineObject parent)
    {
        Document = document;
        Parent = parent;
        Uid = document.NewUid();
    }

    internal abstract string Name { get; }

    internal virtual ObjectType Type => ObjectType.NGObject;

    internal virtual IEnumerable<EngineObject> Children => Enumerable.Empty<EngineObject>();

    /// <summary>The ids from the sequence (the root, empty path) down to this object.</summary>
    internal uint[] Path => Parent == null ? new uint[0] : Parent.Path.Concat(new[] { Uid }).ToArray();

    internal string UniqueName => Document.Id + ":" + string.Join("/", Path);

    internal abstract object[] SaveState();

    internal abstract void RestoreState(object[] state);

    internal IEnumerable<EngineObject> WithDescendants()
    {
        return new[] { this }.Concat(Children.SelectMany(child => child.WithDescendants()));
    }
}

/// <summary>The changes of one document notification: the root the notification manager gets.</summary>
internal class EngineChangeSet
{
    internal readonly List<KeyValuePair<EngineObject, eObjectChangeType>> Changes;

    internal EngineChangeSet(List<KeyValuePair<EngineObject, eObjectChangeType>> changes)
    {
        Changes = changes;
    }
}

internal class EngineDocument
{
    private static int _lastId;
    private uint _lastUid;
    private uint _lastRegistration;
    private readonly List<uint> _registrations = new List<uint>();
    private Dictionary<EngineObject, object[]> _before;
    private bool _simulate;

    internal readonly uint Id = (uint)Interlocked.Increment(ref _lastId);
    internal uint Version;
    internal string Name;
    internal readonly EngineSequence Sequence;

    internal EngineDocument(string name, uint trackCount, VideoFormat videoFormat, AudioFormat audioFormat)
    {
        Name = name;
        Sequence = new EngineSequence(this, videoFormat ?? VideoFormatPresets.Presets[0].VideoFormat, audioFormat);
        for (uint i = 0; i < trackCount; i++)
        {
            Sequence.Tracks.Add(new EngineTrack(Sequence, "Track " + (i + 1)));
        }
    }

    internal uint NewUid() => ++_lastUid;

    internal EngineObject Find(IList<uint> path)
    {
        EngineObject found = Sequence;
        foreach (uint uid in path)
        {
            found = found?.Children.FirstOrDefault(child => child.Uid == uid);
        }
        return found;
    }

    /// <summary>Starts an edit; the document stays locked for this thread until EndEdit.</summary>
    internal void BeginEdit(bool simulate)
    {
        Monitor.Enter(this);
        _simulate = simulate;
        _before = Sequence.WithDescendants().ToDictionary(o => o, o => o.SaveState());
        if (simulate)
        {
            Notify(DocumentChangeType.RTSimulateStart, new List<KeyValuePair<EngineObject, eObjectChangeType>>());
        }
    }

    /// <summary>Commits the edit when keep is set and it was no simulation, else undoes it; returns the version.</summary>
    internal uint EndEdit(bool keep)
    {
        try
        {
            List<KeyValuePair<EngineObject, eObjectChangeType>> changes = Changes();
            if (_simulate)
            {
                Notify(DocumentChangeType.RTSimulating, changes);
                Restore();
                Notify(DocumentChangeType.RTSimulateEnd, changes);
            }
            else if (!keep)
            {
                Restore();
            }
            else if (changes.Count > 0)
            {
                Version++;
                changes.ForEach(change => change.Key.Version++);
                Notify(DocumentChangeType.Undefined, changes);
            }
            return Version;
        }
        finally
        {
            _before = null;
            Monitor.Exit(this);
        }
    }

    private void Restore()
    {
        foreach (KeyValuePair<EngineObject, object[]> state in _before)
        {
            state.Key.RestoreState(state.Value);
        }
    }

    /// <summary>Added, deleted and modified objects; the sequence depends on all of them.</summary>
    private List<KeyValuePair<EngineObject, eObjectChangeType>> Changes()
    {
        List<EngineObject> now = Sequence.WithDescendants().ToList();
        List<KeyValuePair<EngineObject, eObjectChangeType>> changes = new List<KeyValuePair<EngineObject, eObjectChangeType>>();
        foreach (EngineObject o in now)
        {
            object[] state;
            if (!_before.TryGetValue(o, out state))
            {
                changes.Add(new KeyValuePair<EngineObject, eObjectChangeType>(o, eObjectChangeType.ObjectChange_Added));
            }
            else if (!state.Zip(o.SaveState(), Same).All(same => same))
            {
                changes.Add(new KeyValuePair<EngineObject, eObjectChangeType>(o, eObjectChangeType.ObjectChange_Modified));
            }
        }
        foreach (EngineObject o in _before.Keys.Except(now))
        {
            changes.Add(new KeyValuePair<EngineObject, eObjectChangeType>(o, eObjectChangeType.ObjectChange_Deleted));
        }
        if (changes.Count > 0 && !changes.Any(change => change.Key == Sequence))
        {
            changes.Insert(0, new KeyValuePair<EngineObject, eObjectChangeType>(Sequence, eObjectChangeType.ObjectChange_DependentModified));
        }
        return changes;
    }

    private static bool Same(object a, object b)
    {
        IEnumerable list = a as IEnumerable;
        return list != null && !(a is string) ? list.Cast<object>().SequenceEqual(((IEnumerable)b).Cast<object>()) : Equals(a, b);
    }

    internal uint Advise()
    {
        lock (_registrations)
        {
            _registrations.Add(++_lastRegistration);
            return _lastRegistration;
        }
    }

    internal void Unadvise(uint registration)
    {
        lock (_registrations)
        {
            _registrations.Remove(registration);
        }
    }

    private unsafe void Notify(DocumentChangeType reason, List<KeyValuePair<EngineObject, eObjectChangeType>> changes)
    {
        lock (_registrations)
        {
            if (_registrations.Count == 0)
            {
                return;
            }
        }
        CPNGObject root = default(CPNGObject);
        Module1.Set(&root, new EngineChangeSet(changes));
        NotificationManager.DocStateNotify(Id, Version, (uint)reason, &root, null);
        Module1.Release(&root);
    }

    /// <summary>Writes the document as text lines: header, format, then each track and its clips.</summary>
    internal bool Save(string filePath, bool vsp)
    {
        lock (this)
        {
            VideoFormat format = Sequence.Format;
            List<string> lines = new List<string> { (vsp ? "VSP " : "HRD ") + Name, string.Format("video {0}x{1} {2} {3}", format.PixelX, format.PixelY, format.PixelAspect, (double)format.FrameLength) };
            foreach (EngineTrack track in Sequence.Tracks)
            {
                lines.Add("track " + track.Name);
                lines.AddRange(track.Clips.Select(c => string.Format("clip {0} {1} {2} {3} {4}", c.MediaRef, c.RecIn, c.MarkIn, c.Duration, c.Path)));
            }
            try
            {
                File.WriteAllLines(filePath, lines);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
            Notify(DocumentChangeType.Save, new List<KeyValuePair<EngineObject, eObjectChangeType>>());
            return true;
        }
    }

    /// <summary>
    /// A new document holding, track by track, the parts of this one inside the ranges; the
    /// sequence's settings and the kinds of its tracks stay.
    /// </summary>
    internal EngineDocument Cut(string name, IEnumerable<CutClipPos> ranges)
    {
        lock (this)
        {
            EngineDocument cut = new EngineDocument(name, (uint)Sequence.Tracks.Count, Sequence.Format, Sequence.Audio);
            cut.Sequence.Metadata = new Dictionary<string, string>(Sequence.Metadata);
            for (int t = 0; t < Sequence.Tracks.Count; t++)
            {
                cut.Sequence.Tracks[t].TrackType = Sequence.Tracks[t].TrackType;
                foreach (CutClipPos range in ranges)
                {
                    foreach (EngineClip clip in Sequence.Tracks[t].Clips)
                    {
                        double from = Math.Max(range.MarkInPos, clip.RecIn);
                        double to = Math.Min(range.MarkOutPos, clip.RecIn + clip.Duration);
                        if (to > from)
                        {
                            cut.Sequence.Tracks[t].Clips.Add(new EngineClip(cut.Sequence.Tracks[t], clip, clip.MarkIn + from - clip.RecIn, to - from));
                        }
                    }
                }
                cut.Sequence.Tracks[t].Layout();
            }
            return cut;
        }
    }
}

/// <summary>The sequence interface: tracks, format, duration and the edits.</summary>
internal class EngineSequence : EngineObject
{
    internal List<EngineTrack> Tracks = new List<EngineTrack>();
    internal VideoFormat Format;
    internal readonly AudioFormat Audio;

    internal EngineSequence(EngineDocument document, VideoFormat format, AudioFormat audio)
        : base(document, null)
    {
        Format = format;
        Audio = audio;
    }

    internal override string Name => Document.Name;

    internal override ObjectType Type => ObjectType.Sequence;

    internal override IEnumerable<EngineObject> Children => Tracks;

    internal override object[] SaveState() => new object[] { new List<EngineTrack>(Tracks), Format, new Dictionary<string, string>(Metadata) };

    internal override void RestoreState(object[] state)
    {
        Tracks = new List<EngineTrack>((List<EngineTrack>)state[0]);
        Format = (VideoFormat)state[1];
        Metadata = new Dictionary<string, string>((Dictionary<string, string>)state[2]);
    }

    internal uint Track_GetNTracks() => (uint)Tracks.Count;

    internal uint Track_GetEntryId(uint trackIndex) => trackIndex < Tracks.Count ? Tracks[(int)trackIndex].Uid : 0;

    internal bool IsTrackCollapse(uint trackIndex) => trackIndex < Tracks.Count && Tracks[(int)trackIndex].Collapsed;

    internal double GetDuration()
    {
        lock (Document)
        {
            return Tracks.Select(track => track.End).DefaultIfEmpty(0).Max();
        }
    }

    internal VideoFormat GetVideoFormat() => Clone(Format);

    /// <summary>
    /// The clips of the track that overlap the span, as the half-open index range the timeline
    /// reads; with none, both indexes are where a clip at the start would go.
    /// </summary>
    internal bool GetRange(uint trackIndex, double start, double end, out uint startClip, out uint endClip)
    {
        lock (Document)
        {
            List<EngineClip> clips = trackIndex < Tracks.Count ? Tracks[(int)trackIndex].Clips : new List<EngineClip>();
            int first = clips.FindIndex(clip => clip.RecIn + clip.Duration > start);
            startClip = (uint)(first < 0 ? clips.Count : first);
            endClip = (uint)Math.Max(startClip, clips.FindLastIndex(clip => clip.RecIn < end) + 1);
            return endClip > startClip;
        }
    }

    /// <summary>Inserts at the first clip boundary at or after the position (a new track when asked).</summary>
    internal bool Insert(uint trackIndex, bool newTrack, string newTrackName, double position, List<EngineClip> clips)
    {
        if (newTrack)
        {
            Tracks.Add(new EngineTrack(this, newTrackName));
            trackIndex = (uint)Tracks.Count - 1;
        }
        if (trackIndex >= Tracks.Count || clips.Count == 0 || clips.Any(clip => !(clip.Duration > 0)))
        {
            return false;
        }
        EngineTrack track = Tracks[(int)trackIndex];
        track.Clips.InsertRange(track.Clips.Count(clip => clip.RecIn < position), clips);
        track.Layout();
        return true;
    }

    internal bool Delete(uint trackIndex, List<uint> clipIndexes)
    {
        EngineTrack track = trackIndex < Tracks.Count ? Tracks[(int)trackIndex] : null;
        if (track == null || clipIndexes.Count == 0 || clipIndexes.Any(i => i >= track.Clips.Count))
        {
            return false;
        }
        foreach (EngineClip clip in clipIndexes.Select(i => track.Clips[(int)i]).ToList())
        {
            track.Clips.Remove(clip);
        }
        track.Layout();
        return true;
    }

    /// <summary>Moves the clip's in or out edge by the shift, inside its media.</summary>
    internal bool Trim(uint trackIndex, uint clipIndex, double shift, bool clipIn)
    {
        EngineTrack track = trackIndex < Tracks.Count ? Tracks[(int)trackIndex] : null;
        EngineClip clip = track != null && clipIndex < track.Clips.Count ? track.Clips[(int)clipIndex] : null;
        double markIn = clip == null ? double.NaN : clipIn ? clip.MarkIn + shift : clip.MarkIn;
        double duration = clip == null ? double.NaN : clipIn ? clip.Duration - shift : clip.Duration + shift;
        if (!(markIn >= 0 && duration > 0 && markIn + duration <= clip.MediaLength))
        {
            return false;
        }
        clip.MarkIn = markIn;
        clip.Duration = duration;
        eTrimType type = (clipIn ? markIn == 0 : markIn + duration == clip.MediaLength) ? eTrimType.TrimType_RecLimit : eTrimType.TrimType_Rec;
        track.TrimSelection = new object[] { clipIndex, clipIn ? type : eTrimType.TrimType_None, clipIndex, clipIn ? eTrimType.TrimType_None : type };
        track.Layout();
        return true;
    }

    /// <summary>Selects exactly the given clips of the track.</summary>
    internal bool Select(uint trackIndex, List<uint> clipIndexes)
    {
        if (trackIndex >= Tracks.Count || clipIndexes.Any(i => i >= Tracks[(int)trackIndex].Clips.Count))
        {
            return false;
        }
        foreach (EngineTrack track in Tracks)
        {
            for (int i = 0; i < track.Clips.Count; i++)
            {
                track.Clips[i].Selected = track == Tracks[(int)trackIndex] && clipIndexes.Contains((uint)i);
            }
        }
        return true;
    }

    internal void ClearSelection()
    {
        Tracks.SelectMany(track => track.Clips).ToList().ForEach(clip => clip.Selected = false);
    }

    /// <summary>Takes the selected clips out and puts them, in order, at the position on the track.</summary>
    internal bool MoveSelected(uint trackIndex, double position)
    {
        List<EngineClip> moving = Tracks.SelectMany(track => track.Clips).Where(clip => clip.Selected).ToList();
        if (trackIndex >= Tracks.Count || moving.Count == 0)
        {
            return false;
        }
        EngineTrack target = Tracks[(int)trackIndex];
        int index = target.Clips.Count(clip => !clip.Selected && clip.RecIn < position);
        Tracks.ForEach(track => track.Clips.RemoveAll(clip => clip.Selected));
        target.Clips.InsertRange(index, moving);
        Tracks.ForEach(track => track.Layout());
        return true;
    }

    /// <summary>
    /// Gives the frame the aspect in a form VideoFormatPresets reads back as that aspect: 4:3 as
    /// the SD frame with SD pixels (720x480 at a fractional NTSC rate, else 720x576), 16:9 and
    /// 9:16 with square pixels on the short side (in whole ninths for 9:16, which is read exactly).
    /// </summary>
    internal void SetAspect(AspectType aspect)
    {
        VideoFormat format = Clone(Format);
        if (aspect == AspectType.Standard)
        {
            double rate = 1.0 / (double)format.FrameLength;
            bool ntsc = Math.Abs(rate - Math.Round(rate)) > 0.01;
            format.PixelX = 720;
            format.PixelY = ntsc ? 480 : 576;
            format.PixelAspect = ntsc ? VideoFormatPresets.PR_NTSC : VideoFormatPresets.PR_PAL;
        }
        else
        {
            int side = Math.Min(format.PixelX ?? 1080, format.PixelY ?? 1080);
            format.PixelX = aspect == AspectType.NineToSixteen ? side / 9 * 9 : side * 16 / 9;
            format.PixelY = aspect == AspectType.NineToSixteen ? side / 9 * 16 : side;
            format.PixelAspect = 1.0;
        }
        Format = format;
    }

    private static VideoFormat Clone(VideoFormat format)
    {
        return (VideoFormat)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(format, null);
    }
}

/// <summary>The track interface: its clips end to end, and the trim selection of the last trim.</summary>
internal class EngineTrack : EngineObject
{
    private readonly string _name;
    internal List<EngineClip> Clips = new List<EngineClip>();
    internal bool Collapsed;
    internal TrackType TrackType = TrackType.TrackType_Normal;
    /// <summary>In clip, in trim type, out clip, out trim type.</summary>
    internal object[] TrimSelection = { 0u, eTrimType.TrimType_None, 0u, eTrimType.TrimType_None };

    internal EngineTrack(EngineSequence sequence, string name)
        : base(sequence.Document, sequence)
    {
        _name = name;
    }

    internal override string Name => _name;

    internal override IEnumerable<EngineObject> Children => Clips;

    internal double End => Clips.Count == 0 ? 0 : Clips[Clips.Count - 1].RecIn + Clips[Clips.Count - 1].Duration;

    /// <summary>The entries are in the state too: a clip's change changes the track's entries.</summary>
    internal override object[] SaveState() => new object[] { new List<EngineClip>(Clips), Collapsed, TrimSelection, Clips.Select(clip => Tuple.Create(clip.RecIn, clip.MarkIn, clip.Duration, clip.Selected)).ToList() };

    internal override void RestoreState(object[] state)
    {
        Clips = new List<EngineClip>((List<EngineClip>)state[0]);
        Collapsed = (bool)state[1];
        TrimSelection = (object[])state[2];
    }

    internal void Layout()
    {
        double recIn = 0;
        foreach (EngineClip clip in Clips)
        {
            clip.Parent = this;
            clip.RecIn = recIn;
            recIn += clip.Duration;
        }
    }

    internal uint GetNItems() => (uint)Clips.Count;

    internal bool GetEntry(uint index, out mtime recIn, out mtime markIn, out mtime duration, out bool selected, out uint clipId)
    {
        EngineClip clip;
        lock (Document)
        {
            clip = index < Clips.Count ? Clips[(int)index] : null;
        }
        recIn = new mtime(clip?.RecIn ?? double.NaN);
        markIn = new mtime(clip?.MarkIn ?? double.NaN);
        duration = new mtime(clip?.Duration ?? double.NaN);
        selected = clip != null && clip.Selected;
        clipId = clip?.Uid ?? 0;
        return clip != null;
    }

    internal bool Trim_GetSelection(out uint clipIn, out eTrimType typeIn, out uint clipOut, out eTrimType typeOut)
    {
        clipIn = (uint)TrimSelection[0];
        typeIn = (eTrimType)TrimSelection[1];
        clipOut = (uint)TrimSelection[2];
        typeOut = (eTrimType)TrimSelection[3];
        return typeIn != eTrimType.TrimType_None || typeOut != eTrimType.TrimType_None;
    }
}

/// <summary>The raw clip and external media interfaces: a part of a media placed on a track.</summary>
internal class EngineClip : EngineObject
{
    internal readonly Guid MediaRef;
    internal readonly string Path;
    internal readonly eSourceCategory Categories;
    /// <summary>The length of the media, infinite for a still or an unknown media.</summary>
    internal readonly double MediaLength;
    internal double RecIn;
    internal double MarkIn;
    internal double Duration;
    internal bool Selected;

    /// <summary>A clip for the parent it goes into; Layout makes its track the parent.</summary>
    internal EngineClip(EngineObject parent, Guid mediaRef, string path, eSourceCategory categories, double mediaLength, double markIn, double duration)
        : base(parent.Document, parent)
    {
        MediaRef = mediaRef;
        Path = path;
        Categories = categories;
        MediaLength = mediaLength;
        MarkIn = markIn;
        Duration = duration;
    }

    internal EngineClip(EngineTrack track, EngineClip source, double markIn, double duration)
        : this(track, source.MediaRef, source.Path, source.Categories, source.MediaLength, markIn, duration)
    {
    }

    internal override string Name => Path == null ? MediaRef.ToString() : System.IO.Path.GetFileName(Path);

    internal override ObjectType Type => Categories == eSourceCategory.SourceCategory_Video && double.IsPositiveInfinity(MediaLength) ? ObjectType.Still
        : Categories == eSourceCategory.SourceCategory_Audio ? ObjectType.Audio_Clip : ObjectType.AV_Clip;

    internal override object[] SaveState() => new object[] { Parent, RecIn, MarkIn, Duration, Selected };

    internal override void RestoreState(object[] state)
    {
        Parent = (EngineObject)state[0];
        RecIn = (double)state[1];
        MarkIn = (double)state[2];
        Duration = (double)state[3];
        Selected = (bool)state[4];
    }
}
