/*
 * Sort keys, name or duration, and a direction, Order or ReverseOrder.
 */
namespace SmartMovie
{
    public enum SortByEnum
    {
        Name,
        Duration,
    }

    public enum SortDirection
    {
        Order,
        ReverseOrder
    }
}
