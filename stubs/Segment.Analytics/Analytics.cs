// Stand-in for the Segment analytics library, which is not served: only the members that GG.Services
// (015 Analytics/AnalyticsService.cs) calls. Each tracked event runs through the enrichment plugins
// and is kept; when flushAt events are kept, every flushInterval seconds, and on Flush, the kept
// events are handed to the configured storage provider. Nothing is sent over the network.
using Segment.Analytics.Utilities;
using Segment.Serialization;

namespace Segment.Analytics
{
    public class Configuration
    {
        public Configuration(string writeKey, int flushAt = 20, int flushInterval = 30, string apiHost = null, InMemoryStorageProvider storageProvider = null)
        {
            WriteKey = writeKey;
            FlushAt = flushAt;
            FlushInterval = flushInterval;
            ApiHost = apiHost;
            StorageProvider = storageProvider ?? new InMemoryStorageProvider();
        }

        public string WriteKey { get; }

        /// <summary>Number of kept events that triggers a flush.</summary>
        public int FlushAt { get; }

        /// <summary>Seconds between timed flushes.</summary>
        public int FlushInterval { get; }

        public string ApiHost { get; }

        public InMemoryStorageProvider StorageProvider { get; }
    }

    public class Analytics
    {
        private readonly Configuration _configuration;
        private readonly List<Plugin> _plugins = new();
        private readonly List<RawEvent> _kept = new();
        private readonly Timer _flushTimer;

        public Analytics(Configuration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            var interval = TimeSpan.FromSeconds(Math.Max(1, configuration.FlushInterval));
            _flushTimer = new Timer(_ => Flush(), null, interval, interval);
        }

        public void Add(Plugin plugin)
        {
            lock (_plugins)
            {
                _plugins.Add(plugin);
            }
        }

        public void Track(string name, JsonObject properties = null)
        {
            RawEvent trackEvent = new TrackEvent(name, properties);
            lock (_plugins)
            {
                foreach (var plugin in _plugins.Where(p => p.Type == PluginType.Enrichment))
                {
                    trackEvent = plugin.Execute(trackEvent);
                    if (trackEvent == null)
                    {
                        return;
                    }
                }
            }

            bool full;
            lock (_kept)
            {
                _kept.Add(trackEvent);
                full = _kept.Count >= _configuration.FlushAt;
            }

            if (full)
            {
                Flush();
            }
        }

        /// <summary>Hands every kept event to the storage provider.</summary>
        public void Flush()
        {
            RawEvent[] events;
            lock (_kept)
            {
                events = _kept.ToArray();
                _kept.Clear();
            }

            if (events.Length > 0)
            {
                _configuration.StorageProvider.Store(events);
            }
        }
    }

    public enum PluginType
    {
        /// <summary>Runs on each event before it is kept and may change it.</summary>
        Enrichment,
    }

    public abstract class Plugin
    {
        public abstract PluginType Type { get; }

        /// <summary>Returns the event to keep, or null to drop it.</summary>
        public virtual RawEvent Execute(RawEvent incomingEvent) => incomingEvent;
    }

    public class RawEvent
    {
        public string AnonymousId { get; set; }
    }

    public class TrackEvent : RawEvent
    {
        public TrackEvent(string @event, JsonObject properties)
        {
            Event = @event;
            Properties = properties;
        }

        public string Event { get; }

        public JsonObject Properties { get; set; }
    }
}

namespace Segment.Analytics.Utilities
{
    /// <summary>Keeps the flushed events in memory, for the life of the process.</summary>
    public class InMemoryStorageProvider
    {
        private readonly List<RawEvent> _events = new();

        public IReadOnlyList<RawEvent> Events
        {
            get
            {
                lock (_events)
                {
                    return _events.ToArray();
                }
            }
        }

        public void Store(IEnumerable<RawEvent> events)
        {
            lock (_events)
            {
                _events.AddRange(events);
            }
        }
    }
}

namespace Segment.Serialization
{
    /// <summary>Properties of an event: names and string values.</summary>
    public class JsonObject
    {
        private readonly Dictionary<string, string> _values = new();

        public string this[string key]
        {
            get => _values.GetValueOrDefault(key);
            set => _values[key] = value;
        }
    }
}
