// Stand-in for the Contentful SDK's query builder (the SDK is not served): it collects the parts of
// an entries query that QuaraTix sets (content type, field equality, locale, include depth), which
// the stand-in ContentfulClient then answers from the local content file.
using System.Linq.Expressions;

namespace Contentful.Core.Search
{
    public class QueryBuilder<T>
    {
        internal string ContentType { get; private set; }
        internal string Locale { get; private set; }
        internal int IncludeLevels { get; private set; }
        internal List<KeyValuePair<string, string>> FieldValues { get; } = new List<KeyValuePair<string, string>>();

        public static QueryBuilder<T> New => new QueryBuilder<T>();

        public QueryBuilder<T> ContentTypeIs(string contentTypeId)
        {
            ContentType = contentTypeId;
            return this;
        }

        /// <summary>
        /// The field id is the selected property's name in camel case (x => x.IsLive gives "isLive").
        /// </summary>
        public QueryBuilder<T> FieldEquals(Expression<Func<T, object>> selector, string value)
        {
            // A value-typed property is boxed to object, which wraps it in a Convert node.
            var body = selector.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : selector.Body;
            if (body is not MemberExpression member)
            {
                throw new ArgumentException("The selector must name a field of the entry, such as x => x.Title", nameof(selector));
            }

            var name = member.Member.Name;
            FieldValues.Add(new KeyValuePair<string, string>(char.ToLowerInvariant(name[0]) + name.Substring(1), value));
            return this;
        }

        public QueryBuilder<T> LocaleIs(string locale)
        {
            Locale = locale;
            return this;
        }

        /// <summary>
        /// How many levels of links (such as an entry's image asset) are replaced by what they link to.
        /// </summary>
        public QueryBuilder<T> Include(int levels)
        {
            IncludeLevels = levels;
            return this;
        }
    }
}
