/*
 * Declares fetching in-app toast content, which may come back null.
 */
using QuaraTix.Models.Contentful;
using System.Threading.Tasks;

namespace QuaraTix.Services.Contentful;

public interface IContentfulService
{
    Task<InAppToastMessage?> GetInAppToastContent();
}
