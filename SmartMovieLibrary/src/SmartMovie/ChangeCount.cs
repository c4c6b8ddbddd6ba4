namespace SmartMovie
{
    /// <summary>
    /// The version of one object: it moves on with every committed change of the object.
    /// </summary>
    public struct ChangeCount
    {
        public ChangeCount(uint value)
        {
            Value = value;
        }

        public uint Value { get; }
    }
}
