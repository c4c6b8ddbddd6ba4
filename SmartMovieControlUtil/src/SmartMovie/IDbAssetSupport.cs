/*
 * Exposes arrays of supported image and video formats, plus format and description strings used
 * for importing media.
 */
namespace SmartMovie
{
    public interface IDbAssetSupport: IPublicInterface
    {
        string[] SupportImageFormats { get; }
        string[] SupportVideoFormats { get; }
        string GetImportMediaFormatString();
        string GetImportImageFormatString();
        string GetImportImageFormatDescriptString();
        string GetImportVideoFormatString();
        string GetImportVideoFormatDescriptString();
    }
}
