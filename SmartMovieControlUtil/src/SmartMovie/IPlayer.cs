/*
 * Plays a document or a file, looped or over a range, with pause, seek, close and release. Status
 * and the current sample each have their own changed event. Setters choose the source, a size
 * limit, the volume and extra content.
 */
namespace SmartMovie
{
    public interface IPlayer
    {
        bool Play(bool loopPlay, bool needSeekToStart);
        bool Play(MTime startPos, MTime endPos);
        bool Pause();
        bool Seek(MTime pos);
        bool Close();
        bool Release();
        PlayerStatus Status { get; }

        void SetDocument(uint docID);
        void SetFile(string filePath);
        void SetMaxWidthHeight(double width, double height);
        bool SetAudioVolume(double volume);
        bool SetAdditionContent(PlayerAdditionContentParameter pacp);
        ISample GetCurSample();

        event System.EventHandler<System.EventArgs> StatusChanged;
        event System.EventHandler<System.EventArgs> CurSampleChanged;
    }

    /// <summary>
    /// Creates a player for a uint document id or for a file path.
    /// </summary>
    public interface IPlayerController : IPublicInterface
    {
        IPlayer CreatePlayer(uint docID);
        IPlayer CreatePlayer(string filePath);
    }
}
