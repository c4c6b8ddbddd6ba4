namespace SmartMovie
{
    /// <summary>
    /// The range of values a group tree node stands for; carried with the node.
    /// </summary>
    public class GroupValueRange
    {
    }
}
