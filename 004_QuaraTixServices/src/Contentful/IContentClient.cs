/*
 * Declares a cancellable generic query that runs a Contentful QueryBuilder and returns the
 * matching entries as a ContentfulCollection of the same type.
 */
using Contentful.Core.Models;
using Contentful.Core.Search;
using System.Threading;
using System.Threading.Tasks;

namespace QuaraTix.Services.Contentful
{
    public interface IContentClient
    {
        Task<ContentfulCollection<T>> GetEntries<T>(QueryBuilder<T> queryBuilder, CancellationToken cancellationToken = default);
    }
}
