/*
 * Declares reading and replacing stored image data that is held as a JSON string.
 */
namespace QuaraTix.Services.Contentful.Repository;

public interface IContentfulRepository
{
    string GetStoredImageData();

    void UpdateImageData(string imageDataJson);
}
