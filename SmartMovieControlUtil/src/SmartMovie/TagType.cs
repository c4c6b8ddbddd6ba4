/*
 * Tag kinds with explicit values: None is 0 and Folder is 1.
 */
namespace SmartMovie
{
    public enum TagType
    {
        None = 0x0000,
        Folder = 0x0001,
    }
}
