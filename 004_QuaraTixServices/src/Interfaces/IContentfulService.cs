/*
 * Declares asynchronous retrieval of the in-app toast message content.
 */
using QuaraTix.Models.Contentful;
using System.Threading.Tasks;

namespace QuaraTix.Services.Interfaces
{
    public interface IContentfulService
    {
        Task<InAppToastMessage> GetInAppToastContent();
    }
}
