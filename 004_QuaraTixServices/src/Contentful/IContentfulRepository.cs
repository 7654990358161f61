/*
 * Declares storage of image data, read back and replaced as one JSON string.
 */
namespace QuaraTix.Services.Contentful
{
    public interface IContentfulRepository
    {
        string GetStoredImageData();
        void UpdateImageData(string imageDataJson);
    }
}
