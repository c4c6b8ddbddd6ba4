/*
 * Reports an object's ObjectType and a Valid flag, alongside the As and Is queries.
 */
namespace SmartMovie
{
    public interface IObjectSnapshot : IQueryInterface
    {
        ObjectType ObjectType { get; }
        bool Valid { get; }
    }
}
