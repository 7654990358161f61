// Stand-in for the old GG program: the HTTP routes that its callers use, worked out from them (the QuaraTix
// engine's services in 004, GG's SubAppsService, KeyboardShortcutsService, OverlayNotificationService and
// AnalyticsService in 015, GG's second instance in 013, AimTrainer.Launcher in 022). What is posted is kept in
// memory, and reads answer from it. The only defaults are plain ones: locale en_US, a signed-out user, an
// enabled loadout feature with one active "Default" loadout, the eligible devices given at start, and empty lists. Beyond the callers' routes there is
// one: POST /events pushes one of GG's events to the websocket clients, for the engine's event handlers.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace OldGG;

public sealed class Routes(EventSocket events, string[] eligibleDevices)
{
    /// <summary>
    /// Answers keep quotes and other characters as they are, rather than as \u escapes.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private const string DefaultLocale = "en_US";
    private const string DefaultLoadoutId = "default";

    /// <summary>
    /// A snoozed alert stays hidden this long (the one alert the engine uses is a 30-day one).
    /// </summary>
    private static readonly TimeSpan AlertSnooze = TimeSpan.FromDays(30);

    private readonly object _lock = new();
    private readonly Dictionary<string, SubApp> _subApps = new();
    private readonly SortedDictionary<int, (JsonNode? TriggerData, string? DefaultTrigger)> _shortcuts = new();
    private readonly Dictionary<string, OverlayProduct> _overlays = new();
    private readonly List<JsonObject> _loadouts = [NewLoadout(DefaultLoadoutId, "Default")];
    private readonly Dictionary<string, JsonObject> _defaultConfigs = new();
    private readonly Dictionary<string, JsonNode?> _presets = new();
    private readonly Dictionary<string, DateTime> _alertsSnoozedUntil = new();
    private readonly HashSet<string> _features = new();
    private readonly List<JsonObject> _analytics = new();
    private readonly List<string[]> _clientStarts = new();

    private sealed record SubApp(JsonNode Metadata, JsonNode SecretMetadata)
    {
        public bool IsReady { get; set; }
    }

    private sealed class OverlayProduct(int id)
    {
        public int Id { get; } = id;
        public bool IsEnabled { get; set; } = true;
        public Dictionary<string, Overlay> Overlays { get; } = new();
    }

    private sealed class Overlay
    {
        public string Localization { get; set; }
        public int Type { get; set; }
        public bool DefaultEnabled { get; set; }
        public bool IsEnabled { get; set; }
        public int Duration { get; set; }
        public int DefaultPosition { get; set; }
        public int Position { get; set; }
        public string SoundFilename { get; set; }
    }

    public void Map(WebApplication app)
    {
        app.MapGet("/healthCheck", () => Json(new JsonObject { ["healthCheck"] = new JsonObject { ["status"] = true, ["db_read"] = true } }));

        // Sub-apps: {name, metadata, secretMetadata}; ready tells every websocket client.
        app.MapPost("/subApps/register", async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Str(Get(body, "name")) is not { Length: > 0 } name)
            {
                return Error(StatusCodes.Status400BadRequest, "name is required");
            }

            var subApp = new SubApp(Get(body, "metadata")?.DeepClone() ?? new JsonObject(), Get(body, "secretMetadata")?.DeepClone() ?? new JsonObject());
            lock (_lock)
            {
                _subApps[name] = subApp;
                return Json(SubAppJson(name, subApp));
            }
        });
        app.MapPost("/subApps/ready", async (HttpRequest request) =>
        {
            var name = Str(Get(await ReadObject(request), "name"));
            JsonNode metadata;
            lock (_lock)
            {
                if (name == null || !_subApps.TryGetValue(name, out var subApp))
                {
                    return Error(StatusCodes.Status404NotFound, $"unknown subApp {name}");
                }

                subApp.IsReady = true;
                metadata = subApp.Metadata.DeepClone();
            }

            await events.Broadcast("EVENT_SUB_APP_READY", new JsonObject { ["subAppName"] = name, ["metadata"] = metadata });
            return Results.Ok();
        });
        app.MapGet("/subApps", () =>
        {
            lock (_lock)
            {
                var subApps = new JsonObject();
                foreach (var (name, subApp) in _subApps)
                {
                    subApps[name] = SubAppJson(name, subApp);
                }

                return Json(new JsonObject { ["subApps"] = subApps });
            }
        });

        app.MapGet("/locale", () => Json(new JsonObject { ["locale"] = new JsonObject { ["iso"] = DefaultLocale } }));
        app.MapGet("/user", () => Json(new JsonObject { ["user"] = new JsonObject { ["loggedIn"] = false, ["loginSkipped"] = false } }));

        // Keyboard shortcuts: the engine posts {id, trigger_data, default_trigger}, GG {Id, TriggerData}.
        app.MapGet("/keyboardShortcuts", () =>
        {
            lock (_lock)
            {
                return Json(new JsonObject { ["keyboardShortcuts"] = new JsonArray(_shortcuts.Select(s => (JsonNode)ShortcutJson(s.Key, s.Value)).ToArray()) });
            }
        });
        app.MapPost("/keyboardShortcuts", async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Int(Get(body, "id")) is not { } id)
            {
                return Error(StatusCodes.Status400BadRequest, "id is required");
            }

            lock (_lock)
            {
                var defaultTrigger = Str(Get(body, "default_trigger", "defaultTrigger")) ?? (_shortcuts.TryGetValue(id, out var old) ? old.DefaultTrigger : null);
                _shortcuts[id] = (Get(body, "trigger_data", "triggerData")?.DeepClone(), defaultTrigger);
                return Json(ShortcutJson(id, _shortcuts[id]));
            }
        });

        // Overlays: products register theirs, then settings are read and changed per product or overlay.
        app.MapPost("/overlays", async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Str(Get(body, "productName")) is not { Length: > 0 } productName)
            {
                return Error(StatusCodes.Status400BadRequest, "productName is required");
            }

            var overlays = (Get(body, "overlays") as JsonArray ?? []).OfType<JsonObject>().ToList();
            if (overlays.Any(o => Str(Get(o, "name")) is not { Length: > 0 }))
            {
                return Error(StatusCodes.Status400BadRequest, "each overlay needs a name");
            }

            lock (_lock)
            {
                if (!_overlays.TryGetValue(productName, out var product))
                {
                    _overlays[productName] = product = new OverlayProduct(_overlays.Count + 1);
                }

                foreach (var definition in overlays)
                {
                    // A registered overlay keeps what the user set; a new one starts from its defaults.
                    var isNew = !product.Overlays.TryGetValue(Str(Get(definition, "name")), out var overlay);
                    overlay ??= new Overlay();
                    overlay.Localization = Str(Get(definition, "displayName")) ?? string.Empty;
                    overlay.Type = Int(Get(definition, "type")) ?? 0;
                    overlay.DefaultEnabled = Bool(Get(definition, "defaultEnabledValue")) ?? true;
                    overlay.Duration = Int(Get(definition, "duration")) ?? 0;
                    overlay.DefaultPosition = Int(Get(definition, "position")) ?? 0;
                    overlay.SoundFilename = Str(Get(definition, "sound_filename")) ?? string.Empty;
                    if (isNew)
                    {
                        overlay.IsEnabled = overlay.DefaultEnabled;
                        overlay.Position = overlay.DefaultPosition;
                        product.Overlays[Str(Get(definition, "name"))] = overlay;
                    }
                }

                return Json(ProductJson(product));
            }
        });
        app.MapGet("/overlays", () =>
        {
            lock (_lock)
            {
                var settings = new JsonObject();
                var productSettings = new JsonArray();
                foreach (var (name, product) in _overlays)
                {
                    settings[name] = OverlaysJson(product);
                    productSettings.Add(new JsonObject { ["Id"] = product.Id, ["Name"] = name, ["IsEnabled"] = product.IsEnabled });
                }

                return Json(new JsonObject { ["get_overlay_settings"] = new JsonObject { ["settings"] = settings, ["productsettings"] = productSettings } });
            }
        });
        app.MapGet("/overlays/{productName}", (string productName) =>
        {
            lock (_lock)
            {
                return _overlays.TryGetValue(productName, out var product) ? Json(ProductJson(product)) : UnknownOverlay(productName);
            }
        });
        app.MapPut("/overlays/{productName}", async (string productName, HttpRequest request) =>
        {
            var body = await ReadObject(request);
            lock (_lock)
            {
                if (!_overlays.TryGetValue(productName, out var product))
                {
                    return UnknownOverlay(productName);
                }

                if (Int(Get(body, "enabled")) is { } enabled)
                {
                    product.IsEnabled = enabled != 0;
                }

                foreach (var overlay in product.Overlays.Values)
                {
                    overlay.Position = Int(Get(body, "position")) ?? overlay.Position;
                }

                return Json(ProductJson(product));
            }
        });
        app.MapPut("/overlays/{productName}/{overlayName}", async (string productName, string overlayName, HttpRequest request) =>
        {
            var body = await ReadObject(request);
            lock (_lock)
            {
                if (!_overlays.TryGetValue(productName, out var product) || !product.Overlays.TryGetValue(overlayName, out var overlay))
                {
                    return UnknownOverlay($"{productName}/{overlayName}");
                }

                overlay.IsEnabled = Int(Get(body, "enabled")) is { } enabled ? enabled != 0 : overlay.IsEnabled;
                overlay.Position = Int(Get(body, "position")) ?? overlay.Position;
                return Json(OverlayJson(product, overlayName, overlay));
            }
        });
        app.MapPost("/overlays/{productName}/{overlayName}/show", (string productName, string overlayName, HttpRequest request) => Show(productName, overlayName, request));
        app.MapPost("/overlays/{productName}/{overlayName}/showFeedback", (string productName, string overlayName, HttpRequest request) => Show(productName, overlayName, request));

        app.MapPost("/analytics/track", async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Str(Get(body, "event")) is not { Length: > 0 } name)
            {
                return Error(StatusCodes.Status400BadRequest, "event is required");
            }

            lock (_lock)
            {
                _analytics.Add(new JsonObject { ["event"] = name, ["properties"] = Get(body, "properties")?.DeepClone() });
                Console.WriteLine($"OldGG analytics event {_analytics.Count}: {name}");
            }

            return Results.Ok();
        });

        // Loadouts: configs per loadout ({config_id, config_metadata, config_type}), the active one, defaults.
        app.MapGet("/v1/loadouts", () =>
        {
            lock (_lock)
            {
                return Json(new JsonObject { ["loadouts"] = new JsonArray(_loadouts.Select(l => l.DeepClone()).ToArray()) });
            }
        });
        app.MapGet("/v1/loadouts/active", () =>
        {
            lock (_lock)
            {
                return Json(new JsonObject { ["activeLoadout"] = ActiveLoadout().DeepClone() });
            }
        });
        app.MapGet("/v1/loadouts/status", () => Json(new JsonObject { ["status"] = new JsonObject { ["active"] = true, ["profiles_enabled"] = true } }));
        app.MapGet("/v1/loadouts/eligibleDevices", () => Json(new JsonObject
        {
            ["eligibleDevices"] = new JsonArray(eligibleDevices.Select(name => (JsonNode)new JsonObject { ["id"] = name, ["name"] = name }).ToArray())
        }));
        app.MapPost("/v1/loadouts/defaultConfig/add", async (HttpRequest request) =>
        {
            if (Config(await ReadObject(request)) is not { } config)
            {
                return Error(StatusCodes.Status400BadRequest, "config_type is required");
            }

            lock (_lock)
            {
                // The first default of a type stays; loadouts with no config of that type get it.
                var type = Str(config["config_type"]);
                _defaultConfigs.TryAdd(type, config);
                foreach (var loadout in _loadouts.Where(l => ConfigOfType(l, type) == null))
                {
                    loadout["configs"].AsArray().Add(_defaultConfigs[type].DeepClone());
                }

                return Json(new JsonObject { ["defaultConfig"] = _defaultConfigs[type].DeepClone() });
            }
        });
        app.MapPost("/v1/loadouts/defaultConfig/addOrUpdate", async (HttpRequest request) =>
        {
            if (Config(await ReadObject(request)) is not { } config)
            {
                return Error(StatusCodes.Status400BadRequest, "config_type is required");
            }

            lock (_lock)
            {
                // Sets the config of its type in the active loadout.
                var loadout = ActiveLoadout();
                var configs = loadout["configs"].AsArray();
                if (ConfigOfType(loadout, Str(config["config_type"])) is { } old)
                {
                    configs.Remove(old);
                }

                configs.Add(config);
                return Json(loadout.DeepClone());
            }
        });
        app.MapPut("/v1/loadouts/presets", async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Get(body, "presetList") is not JsonObject presetList)
            {
                return Error(StatusCodes.Status400BadRequest, "presetList is required");
            }

            lock (_lock)
            {
                _presets[Str(Get(body, "appName")) ?? string.Empty] = presetList.DeepClone();
            }

            return Results.Ok();
        });
        app.MapPut("/v1/loadouts/{loadoutId}/configs", async (string loadoutId, HttpRequest request) =>
        {
            if (Get(await ReadObject(request), "configs") is not JsonArray configs)
            {
                return Error(StatusCodes.Status400BadRequest, "configs is required");
            }

            lock (_lock)
            {
                if (_loadouts.FirstOrDefault(l => Str(l["id"]) == loadoutId) is not { } loadout)
                {
                    return Error(StatusCodes.Status404NotFound, $"unknown loadout {loadoutId}");
                }

                loadout["configs"] = new JsonArray(configs.OfType<JsonObject>().Select(Config).Where(c => c != null).ToArray());
                return Json(loadout.DeepClone());
            }
        });
        app.MapGet("/v1/scannedGames", () => Json(new JsonObject { ["scannedGames"] = new JsonArray() }));

        // Snoozable alerts: shown until snoozed, then hidden for the snooze period.
        app.MapGet("/v1/alerts/{alertKey}", (string alertKey) =>
        {
            lock (_lock)
            {
                return Json(AlertJson(alertKey));
            }
        });
        app.MapPut("/v1/alerts/{alertKey}", (string alertKey) =>
        {
            lock (_lock)
            {
                _alertsSnoozedUntil[alertKey] = DateTime.UtcNow + AlertSnooze;
                return Json(AlertJson(alertKey));
            }
        });

        // A link in the ss:// protocol that the code names for its shared data, carrying both fields URL-encoded.
        app.MapPost("/deepLink/generate", async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Str(Get(body, "urlEncodedSubAppName")) is not { Length: > 0 } subApp || Str(Get(body, "urlEncodedUriData")) is not { } uriData)
            {
                return Error(StatusCodes.Status400BadRequest, "urlEncodedSubAppName and urlEncodedUriData are required");
            }

            return Json(new JsonObject { ["deepLink"] = $"ss://{Uri.EscapeDataString(subApp)}/{Uri.EscapeDataString(uriData)}" });
        });

        // GG's second instance asks the running one to open its client, with the deep link if it had one.
        app.MapPost("/startClient", async (HttpRequest request) =>
        {
            var args = (Get(await ReadObject(request), "args") as JsonArray ?? []).Select(Str).Where(a => a != null).ToArray();
            lock (_lock)
            {
                _clientStarts.Add(args);
                Console.WriteLine($"OldGG client start {_clientStarts.Count}, args: [{string.Join(", ", args)}]");
            }

            return Results.Ok();
        });

        app.MapPut("/features/{featureName}", (string featureName) =>
        {
            lock (_lock)
            {
                _features.Add(featureName);
                return Json(new JsonObject { ["feature"] = featureName, ["enabled"] = true });
            }
        });

        app.MapPost("/shutdown", (HttpContext context, IHostApplicationLifetime lifetime) =>
        {
            context.Response.OnCompleted(() =>
            {
                lifetime.StopApplication();
                return Task.CompletedTask;
            });
            return Results.Ok();
        });

        // Pushes one of GG's events, {event, data}, to the authenticated websocket clients.
        app.MapPost("/events", async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Str(Get(body, "event")) is not { Length: > 0 } name)
            {
                return Error(StatusCodes.Status400BadRequest, "event is required");
            }

            return Json(new JsonObject { ["sent"] = await events.Broadcast(name, Get(body, "data")) });
        });
    }

    private async Task<IResult> Show(string productName, string overlayName, HttpRequest request)
    {
        var title = Str(Get(await ReadObject(request), "title"));
        lock (_lock)
        {
            if (!_overlays.TryGetValue(productName, out var product) || !product.Overlays.TryGetValue(overlayName, out var overlay))
            {
                return UnknownOverlay($"{productName}/{overlayName}");
            }

            // A disabled product or overlay is not shown.
            var shown = product.IsEnabled && overlay.IsEnabled;
            if (shown)
            {
                Console.WriteLine($"OldGG overlay {productName}/{overlayName} shown: {title}");
            }

            return Json(new JsonObject { ["shown"] = shown });
        }
    }

    /// <summary>
    /// No caller switches loadouts, so the default one stays active.
    /// </summary>
    private JsonObject ActiveLoadout() => _loadouts.First(l => Str(l["id"]) == DefaultLoadoutId);

    private JsonObject AlertJson(string alertKey) => new()
    {
        ["alert"] = new JsonObject { ["shouldShow"] = !_alertsSnoozedUntil.TryGetValue(alertKey, out var until) || DateTime.UtcNow >= until }
    };

    private static JsonObject NewLoadout(string id, string name) => new()
    {
        ["id"] = id,
        ["name"] = name,
        ["configs"] = new JsonArray(),
        ["bindings"] = new JsonArray()
    };

    private static JsonObject? ConfigOfType(JsonObject loadout, string type) =>
        loadout["configs"].AsArray().OfType<JsonObject>().FirstOrDefault(c => Str(c["config_type"]) == type);

    private static JsonObject? Config(JsonObject? body) => Str(Get(body, "config_type")) is { Length: > 0 } type
        ? new JsonObject
        {
            ["config_id"] = Str(Get(body, "config_id")),
            ["config_metadata"] = Str(Get(body, "config_metadata")),
            ["config_type"] = type
        }
        : null;

    private static JsonObject SubAppJson(string name, SubApp subApp) => new()
    {
        ["name"] = name,
        ["isReady"] = subApp.IsReady,
        ["metadata"] = subApp.Metadata.DeepClone(),
        ["secretMetadata"] = subApp.SecretMetadata.DeepClone()
    };

    private static JsonObject ShortcutJson(int id, (JsonNode? TriggerData, string? DefaultTrigger) shortcut)
    {
        var json = new JsonObject { ["id"] = id, ["trigger_data"] = shortcut.TriggerData?.DeepClone() };
        if (shortcut.DefaultTrigger != null)
        {
            json["default_trigger"] = shortcut.DefaultTrigger;
        }

        return json;
    }

    private static JsonObject ProductJson(OverlayProduct product) => new()
    {
        ["get_product_overlays_settings"] = new JsonObject { ["settings"] = OverlaysJson(product), ["subAppOverlaysEnabled"] = product.IsEnabled }
    };

    private static JsonArray OverlaysJson(OverlayProduct product) =>
        new(product.Overlays.Select(o => (JsonNode)OverlayJson(product, o.Key, o.Value)).ToArray());

    // GG reads these keys case-sensitively, as written here; the engine reads them in any case.
    private static JsonObject OverlayJson(OverlayProduct product, string name, Overlay overlay) => new()
    {
        ["ProductId"] = product.Id,
        ["Name"] = name,
        ["Localization"] = overlay.Localization,
        ["DefaultEnabled"] = overlay.DefaultEnabled,
        ["IsEnabled"] = overlay.IsEnabled,
        ["Type"] = overlay.Type,
        ["GGVersion"] = string.Empty,
        ["Duration"] = overlay.Duration,
        ["DefaultPosition"] = overlay.DefaultPosition,
        ["Position"] = overlay.Position,
        ["SoundFilename"] = overlay.SoundFilename
    };

    private static IResult UnknownOverlay(string name) => Error(StatusCodes.Status404NotFound, $"unknown overlay {name}");

    private static IResult Error(int statusCode, string error) =>
        Results.Text(new JsonObject { ["error"] = error }.ToJsonString(JsonOptions), "application/json", statusCode: statusCode);

    private static IResult Json(JsonNode json) => Results.Text(json.ToJsonString(JsonOptions), "application/json");

    /// <summary>
    /// The body as a JSON object; null when it is empty or not an object.
    /// </summary>
    private static async Task<JsonObject?> ReadObject(HttpRequest request)
    {
        try
        {
            return await JsonNode.ParseAsync(request.Body) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The first property with one of the names, in any case: the callers write the same keys in different cases.
    /// </summary>
    public static JsonNode? Get(JsonObject? json, params string[] names) =>
        json?.FirstOrDefault(p => names.Any(n => string.Equals(p.Key, n, StringComparison.OrdinalIgnoreCase))).Value;

    public static string? Str(JsonNode? node) => node is JsonValue value && value.TryGetValue(out string? text) ? text : null;

    private static int? Int(JsonNode? node) => node is JsonValue value && value.TryGetValue(out int number) ? number : null;

    private static bool? Bool(JsonNode? node) => node is JsonValue value && value.TryGetValue(out bool flag) ? flag : null;
}
