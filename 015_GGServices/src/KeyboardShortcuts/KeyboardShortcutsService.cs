/*
 * Reads and assigns keyboard shortcuts by forwarding HTTP requests to the OLD_GG sub-app through
 * the client that IHttpClientRepository resolves for it. Each public call first checks that the
 * sub-app is running and that a client resolves, then blocks on the request and maps the JSON
 * reply. Request and response failures are logged and returned as an empty list or null rather
 * than thrown. Callers therefore can't tell an empty shortcut list from an unreachable sub-app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using GG.Models.InputLib;
using GG.Services.HttpClients;
using GG.Services.SubApps;
using SteelSeries.GG.Logging;

namespace GG.Services.KeyboardShortcuts;

public class KeyboardShortcutsService : IKeyboardShortcutsService
{
    /// <summary>
    /// Appended to every GetAll error log line.
    /// </summary>
    private const string GetAllKeyboardShortcutsLogMessage = "Get all keyboard shortcuts";

    private readonly IHttpClientRepository _httpClientRepository;
    private readonly ILogger _logger;
    private readonly ISubAppsService _subAppsService;

    public KeyboardShortcutsService(
        IHttpClientRepository httpClientRepository, 
        ILogger logger,
        ISubAppsService subAppsService)
    {
        _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _subAppsService = subAppsService ?? throw new ArgumentNullException(nameof(subAppsService));
    }

    /// <summary>
    /// Returns an empty list when the sub-app is down, the status is not a success, the body lacks
    /// a non-null list, or any exception occurs. The .Result calls block the calling thread until
    /// the response and its body are read.
    /// </summary>
    public IList<KeyboardShortcut> GetAll()
    {
        var requestUri = new Uri(Constants.OldGGEndpoints.KEYBOARD_SHORTCUTS_URI, UriKind.Relative);

        if (!TryResolveOldGGClient(out var ggClient))
        {
            var oldGgIsNullOrUnreachableMessage = "Old GG is not running or unreachable.";
            _logger.Error(oldGgIsNullOrUnreachableMessage);
            return new List<KeyboardShortcut>();
        }

        try
        {
            using var response = ggClient.GetAsync(requestUri).Result;
            var responseBody = response.Content.ReadAsStringAsync().Result;

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error($"Non-success status code {response.StatusCode} while forwarding keyboard shortcut GET request: {GetAllKeyboardShortcutsLogMessage}. Body: {responseBody}");
                return new List<KeyboardShortcut>();
            }

            // A body without keyboardShortcuts keeps the initializer's empty list and yields an
            // empty result; an explicit null there takes the error branch below.
            var deserializedResponse = JsonSerializer.Deserialize<KeyboardShortcutsResponse>(responseBody);
            if (deserializedResponse?.KeyboardShortcuts == null)
            {
                _logger.Error($"Failed to deserialize keyboard shortcut GET response into {nameof(KeyboardShortcutsResponse)}: {GetAllKeyboardShortcutsLogMessage}. Body: {responseBody}");
                return new List<KeyboardShortcut>();
            }

            // Only Id, DefaultTrigger and the normalized TriggerData are copied into the model.
            return deserializedResponse.KeyboardShortcuts
                .Select(k => new KeyboardShortcut
                {
                    Id = k.Id,
                    DefaultTrigger = k.DefaultTrigger,
                    TriggerData = NormalizeTriggerData(k.TriggerData)
                })
                .ToList();
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to retrieve keyboard shortcuts: {GetAllKeyboardShortcutsLogMessage}. Exception: {ex}");
            return new List<KeyboardShortcut>();
        }
    }

    /// <summary>
    /// Fetches the full list on every call and takes the first match; a failed fetch and a missing
    /// id both return null.
    /// </summary>
    public KeyboardShortcut GetById(int id)
    {
        var keyboardShortcuts = GetAll();
        var shortcut = keyboardShortcuts.FirstOrDefault(s => s.Id == id);
        if (shortcut == null)
        {
            _logger.Error($"Keyboard shortcut with ID {id} not found.");
            return null;
        }

        _logger.Debug($"Retrieved keyboard shortcut with ID {id}: {JsonSerializer.Serialize(shortcut)}");
        return shortcut;
    }

    /// <summary>
    /// Only Id and TriggerData are posted; DefaultTrigger is not sent. On success the same payload
    /// object is returned unchanged, not a value read back from the response.
    /// </summary>
    public KeyboardShortcut Assign(KeyboardShortcut payload)
    {
        if (payload == null)
        {
            _logger.Error("Keyboard shortcut payload is null.");
            return null;
        }

        _logger.Debug($"Assigning keyboard shortcut ID {payload.Id}: {JsonSerializer.Serialize(payload)}");

        var logMessage = $"Assign keyboard shortcut with ID {payload.Id}";
        var requestUri = new Uri(Constants.OldGGEndpoints.KEYBOARD_SHORTCUTS_URI, UriKind.Relative);

        if (!TryResolveOldGGClient(out var ggClient))
        {
            var oldGgIsNullOrUnreachableMessage = "Old GG is not running or unreachable.";
            _logger.Error(oldGgIsNullOrUnreachableMessage);
            return null;
        }

        // With no serializer options, the anonymous type's property names become the JSON keys,
        // giving {"Id":...,"TriggerData":...}.
        var serializedBody = JsonSerializer.Serialize(new { payload.Id, payload.TriggerData });
        using var content = new StringContent(serializedBody, Encoding.UTF8, "application/json");

        try
        {
            using var response = ggClient.PostAsync(requestUri, content).Result;
            var responseBody = response.Content.ReadAsStringAsync().Result;

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error($"Non-success status code {response.StatusCode} while forwarding keyboard shortcut POST request: {logMessage}. Body: {responseBody}");
                return null;
            }

            return payload;
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to assign keyboard shortcut: {logMessage}. Exception: {ex}");
            return null;
        }
    }

    /// <summary>
    /// Flattens trigger_data to a string. A missing value or JSON null gives "", and a JSON string
    /// gives its unescaped contents. Any other kind gives its raw JSON text: the object {"k":1}
    /// becomes the text {"k":1}, while the string "abc" becomes abc.
    /// </summary>
    private static string NormalizeTriggerData(JsonElement? triggerData)
    {
        if (!triggerData.HasValue)
        {
            return string.Empty;
        }

        var value = triggerData.Value;
        if (value.ValueKind == JsonValueKind.Null || value.ValueKind == JsonValueKind.Undefined)
        {
            return string.Empty;
        }

        if (value.ValueKind != JsonValueKind.String)
        {
            return value.GetRawText();
        }

        return value.GetString() ?? string.Empty;
    }

    /// <summary>
    /// Sets ggClient to null whenever it returns false, so callers must check the result before
    /// using it; a stopped sub-app is logged at Debug and a null client at Error.
    /// </summary>
    private bool TryResolveOldGGClient(out IGGHttpClient ggClient)
    {
        ggClient = null;

        if (!_subAppsService.IsSubAppRunning(Constants.SubApps.OLD_GG))
        {
            _logger.Debug("Old GG is not running, keyboard shortcut request forwarding aborted.");
            return false;
        }

        var resolvedClient = _httpClientRepository.Resolve(Constants.SubApps.OLD_GG);
        if (resolvedClient is null)
        {
            _logger.Error($"GG Http client is null when trying to send keyboard shortcut request.");
            return false;
        }

        ggClient = resolvedClient;
        return true;
    }

    /// <summary>
    /// JSON names must match exactly, since the default serializer options are case-sensitive.
    /// </summary>
    private sealed class KeyboardShortcutsResponse
    {
        [JsonPropertyName("keyboardShortcuts")]
        public List<RawKeyboardShortcut> KeyboardShortcuts { get; set; } = new();
    }

    private sealed class RawKeyboardShortcut
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("default_trigger")]
        public string DefaultTrigger { get; set; } = string.Empty;

        /// <summary>
        /// Kept as a raw JsonElement because the field may hold a string or other JSON, which
        /// NormalizeTriggerData resolves.
        /// </summary>
        [JsonPropertyName("trigger_data")]
        public JsonElement? TriggerData { get; set; }
    }
}
