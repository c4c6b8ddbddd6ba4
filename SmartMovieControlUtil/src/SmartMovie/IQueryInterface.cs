/*
 * Asks an object for another type with As, or tests it with Is.
 */
namespace SmartMovie
{
    public interface IQueryInterface
    {
        T As<T>();
        bool Is<T>();
    }
}
