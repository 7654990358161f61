// Stand-in for the Contentful SDK's result collection (the SDK is not served): the entries that
// matched a query, in the order of the content file.
using System.Collections;

namespace Contentful.Core.Models
{
    public class ContentfulCollection<T> : IEnumerable<T>
    {
        private readonly List<T> _items;

        internal ContentfulCollection(List<T> items)
        {
            _items = items;
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
