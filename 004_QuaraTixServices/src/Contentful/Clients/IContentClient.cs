/*
 * Declares a generic, cancellable Contentful entry query built from a QueryBuilder. The resulting
 * collection may be null.
 */
using Contentful.Core.Models;
using Contentful.Core.Search;
using System.Threading;
using System.Threading.Tasks;

namespace QuaraTix.Services.Contentful.Clients;

public interface IContentClient
{
    Task<ContentfulCollection<T>?> GetEntries<T>(QueryBuilder<T> queryBuilder, CancellationToken cancellationToken = default);
}
