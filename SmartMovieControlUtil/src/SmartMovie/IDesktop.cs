/* 
 * This interface is definition of the desk-top shells you use to
 * manage the media data
*/
namespace SmartMovie
{
    /// <summary>
    /// Desktop shell for managing media data.
    /// </summary>
    public interface IDesktop: IPublicInterface
    {
        void Start();
        void EditModel(IModel model);
        void GenerateDocument();
        void GenerateFaceGroupDocument(bool isSetFaceIDs);
        /// <summary>
        /// Blocks until SetWindowShown is called, so callers can wait for the window to appear.
        /// </summary>
        void WaitForWindowShown();
        void SetWindowShown();
        event CloseEventHandler CloseEvent;
    }
}
