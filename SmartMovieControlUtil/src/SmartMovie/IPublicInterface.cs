/*
 * Base for shared services, each exposing a Description string.
 */
namespace SmartMovie
{
    public interface IPublicInterface
    {
        string Description { get; }
    }
}
