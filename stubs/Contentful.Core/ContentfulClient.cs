// Stand-in for the Contentful SDK's delivery client (the SDK is not served, and the content service
// is not reached from here): it answers entry queries from the content file "contentful.json" that
// ships beside this assembly, read again on every query.
//
// The file (JSON; // comments allowed) holds "defaultLocale", "entries" and "assets". An entry has
// a "contentType" and "fields" per locale ({ "en-US": { "title": ... }, "fr": { ... } }); an asset
// has an "id" and the same "fields". A field of a locale that lacks it takes the default locale's
// value. A field value { "asset": "<id>" } links an asset: queries with Include(1) or more get the
// asset's fields in its place, others get null.
using Contentful.Core.Models;
using Contentful.Core.Search;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Contentful.Core
{
    public class ContentfulClient
    {
        private const string ContentFileName = "contentful.json";
        private readonly string _contentPath;

        /// <summary>
        /// The keys, space, preview flag and base URL choose a space of the remote service; the
        /// stand-in has one local space, so it keeps none of them.
        /// </summary>
        public ContentfulClient(HttpClient httpClient, string deliveryApiKey, string previewApiKey, string spaceId, bool usePreviewApi, string baseUrl)
        {
            _contentPath = Path.Combine(Path.GetDirectoryName(typeof(ContentfulClient).Assembly.Location) ?? AppContext.BaseDirectory, ContentFileName);
        }

        /// <summary>
        /// Entries of the query's content type whose fields, in the query's locale, equal the
        /// query's values, deserialized into T.
        /// </summary>
        public async Task<ContentfulCollection<T>> GetEntries<T>(QueryBuilder<T> queryBuilder, CancellationToken cancellationToken = default)
        {
            var content = JObject.Parse(await File.ReadAllTextAsync(_contentPath, cancellationToken).ConfigureAwait(false));
            var defaultLocale = (string)content["defaultLocale"];
            var locale = queryBuilder.Locale ?? defaultLocale;
            var assets = (content["assets"] ?? new JArray()).ToDictionary(a => (string)a["id"]);

            var items = new List<T>();
            foreach (var entry in content["entries"] ?? new JArray())
            {
                if (queryBuilder.ContentType != null && (string)entry["contentType"] != queryBuilder.ContentType)
                {
                    continue;
                }

                var fields = LocalizedFields(entry, locale, defaultLocale);
                if (queryBuilder.FieldValues.All(f => fields[f.Key] is JToken value && TextOf(value) == f.Value))
                {
                    items.Add(ResolveLinks(fields, assets, locale, defaultLocale, queryBuilder.IncludeLevels).ToObject<T>());
                }
            }

            return new ContentfulCollection<T>(items);
        }

        private static JObject LocalizedFields(JToken item, string locale, string defaultLocale)
        {
            var fields = (JObject)(item["fields"]?[defaultLocale]?.DeepClone() ?? new JObject());
            if (locale != defaultLocale && item["fields"]?[locale] is JObject localized)
            {
                fields.Merge(localized);
            }

            return fields;
        }

        private static JToken ResolveLinks(JToken token, Dictionary<string, JToken> assets, string locale, string defaultLocale, int levels)
        {
            if (token is JObject { Count: 1 } link && link["asset"] is JValue { Type: JTokenType.String } assetId)
            {
                return levels > 0 && assets.TryGetValue((string)assetId, out var asset)
                    ? ResolveLinks(LocalizedFields(asset, locale, defaultLocale), assets, locale, defaultLocale, levels - 1)
                    : JValue.CreateNull();
            }

            if (token is JContainer container)
            {
                foreach (var child in container.Children().ToList())
                {
                    var value = child is JProperty property ? property.Value : child;
                    var resolved = ResolveLinks(value, assets, locale, defaultLocale, levels);
                    if (!ReferenceEquals(resolved, value))
                    {
                        value.Replace(resolved);
                    }
                }
            }

            return token;
        }

        /// <summary>
        /// A value as the query string writes it: strings as they are, others as JSON (true, 3).
        /// </summary>
        private static string TextOf(JToken value) =>
            value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
    }
}
