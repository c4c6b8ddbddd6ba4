/*
 * Reports whether startup input exists and, as read-only properties, a folder name, assets, output
 * file, width and height, frame rate, aspect ratio, logging and unlimit flags and a performance
 * test log.
 */
namespace SmartMovie
{
    public interface IStartInfo : IPublicInterface
    {
        bool HasStartInfo { get; }
        string FolderName { get; }
        string[] Assets { get; }
        string OutFile { get; }
        double Width { get; }
        double Height { get; }
        double FrameRate { get; }
        double AspectRatio { get; }
        bool EnableLog { get; }
        bool UnLimit { get; }
        PerformanceTestLog Log { get; }
    }
}
