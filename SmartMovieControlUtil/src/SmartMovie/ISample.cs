/*
 * A sample of a frame: width, height, frame number, a position flag and raw bytes.
 */
namespace SmartMovie
{
    public interface ISample
    {
        int Width { get; }
        int Height { get; }
        int Frame { get; }
        bool NeedSetPosition { get; }
        byte[] GetSampleData();
    }
}
