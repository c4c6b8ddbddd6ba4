/*
 * Describes changes to a list of elements: each entry has an element id, old and new index, a
 * change type, nested child-list changes and old-to-new id substitutions.
 */
namespace SmartMovie
{
    public enum ListElementChangeType
    {
        None,
        Added,
        Removed,
        Moved,
        Modified,
        MovedModified,
        /// <summary>
        /// The whole list was replaced.
        /// </summary>
        Reset,
    }

    public struct UInt32Vector
    {
        public uint OldElementId;
        public uint NewElementId;
    }

    public struct ListElementChangeInfo
    {
        public uint ElementId;
        public uint OldIndex;
        public uint NewIndex;
        public ListElementChangeType ChangeType;
        /// <summary>
        /// Entries can nest to any depth, since each child entry is this same struct.
        /// </summary>
        public ListElementChangeInfo[] ChildListChanges;
        public UInt32Vector[] ElementIdSubstitutions;
    }
}
