/*
 * Reads and assigns keyboard shortcuts through a named HTTP client that gets and posts JSON at the
 * relative path /keyboardShortcuts. GetShortcuts fetches the list and keeps only the shortcuts for
 * which Shortcuts.IsSonarShortcut holds. The assign paths serialize one shortcut at a time and
 * POST it. AssignShortcut checks its input and then posts in the background without waiting,
 * logging any failure. The async methods set TriggerData on a chosen group of render shortcuts,
 * post each one in turn, and then fetch the whole list again, so the caller gets the state after
 * the changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.KeyboardShortcuts;
using QuaraTix.Services.Constants;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    public class KeyboardShortcutService : IKeyboardShortcutService
    {
        private const string GgKeyboardShortcutsUri = "/keyboardShortcuts";
        private const string ClientPostErrorTemplate = "Unable to assign shortcut {0}";

        private readonly ILogger _logger;
        private readonly IHttpClient _httpClient;

        public KeyboardShortcutService(ILogger logger, IHttpClientRepository httpClientRepository)
        {
            if (httpClientRepository == null)
            {
                throw new ArgumentNullException(nameof(httpClientRepository), "Can't be null");
            }

            _logger = logger ?? throw new ArgumentNullException(nameof(logger), "Can't be null");

            // The client is resolved once here, so every request uses the same client; if the
            // client is missing, construction fails instead of the first call.
            _httpClient = httpClientRepository.Resolve(Constants.HttpClients.GGClient) ?? throw new InvalidOperationException("Http client \"" + Constants.HttpClients.GGClient + "\" is unavailable");
        }

        public void AssignShortcut(KeyboardShortcut shortcut)
        {
            using (_logger.TimeAnalysis())
            {
                ArgumentNullException.ThrowIfNull(shortcut, nameof(shortcut));

                if (shortcut.TriggerData == null)
                {
                    throw new ArgumentException("trigger data to assign for the shortcut cannot be null");
                }

                if (!Shortcuts.IsSonarShortcut(shortcut.Id))
                {
                    throw new ArgumentException("shortcut to assign must be a sonar shortcut");
                }

                // The task is discarded, so AssignShortcut returns before the POST completes and
                // the caller never learns the outcome; a non-success status and an exception both
                // end up only in the log.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        var success = await AssignShortcutAsync(shortcut).ConfigureAwait(true);
                        if (!success)
                        {
                            _logger.Error(string.Format(CultureInfo.InvariantCulture, ClientPostErrorTemplate, shortcut));
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, string.Format(CultureInfo.InvariantCulture, ClientPostErrorTemplate, shortcut));
                    }
                });
            }
        }

        public async Task<IEnumerable<KeyboardShortcut>> AssignRenderShortcutsAsync(Models.KeyboardShortcuts.Type type, string triggerData)
        {
            // The filter keeps shortcuts whose role is a render role and whose type matches, for
            // example the Device shortcuts of every render role.
            var shortcuts = GetShortcuts().ToList().Where(s => IsRenderShortcut(s.Id) && Shortcuts.GetShortcutType(s.Id) == type).ToList();

            foreach (var shortcut in shortcuts)
            {
                // Every matching shortcut gets the same trigger data and is posted one after
                // another; each POST's success flag is ignored here.
                shortcut.TriggerData = triggerData;

                await AssignShortcutAsync(shortcut).ConfigureAwait(false);
            }

            // A fresh GET returns the server's state after the posts rather than the locally
            // changed objects.
            return GetShortcuts();
        }

        private async Task<bool> AssignShortcutAsync(KeyboardShortcut shortcut)
        {
            var shortcutJson = JsonConvert.SerializeObject(shortcut);
            using var stringBody = new StringContent(shortcutJson, System.Text.Encoding.UTF8, "application/json");

            var response = await _httpClient.PostAsync(new Uri(GgKeyboardShortcutsUri, UriKind.Relative), stringBody).ConfigureAwait(true);

            // Only the status code decides the result; the response body is not read.
            return response.IsSuccessStatusCode;
        }

        public IEnumerable<KeyboardShortcut> GetShortcuts()
        {
            using (_logger.TimeAnalysis())
            {
                // .Result blocks the calling thread until the GET completes, and the body below is
                // read the same way.
                using var response = _httpClient.GetAsync(new Uri(GgKeyboardShortcutsUri, UriKind.Relative)).Result;
                if (response.IsSuccessStatusCode)
                {
                    var keyboardShortcutList = JsonConvert.DeserializeObject<KeyboardShortcutsList>(response.Content.ReadAsStringAsync().Result);
                    // Shortcuts from the server that are not sonar shortcuts are dropped here, so
                    // every caller works only with sonar shortcuts.
                    return keyboardShortcutList.KeyboardShortcuts.Where(shortcut => Shortcuts.IsSonarShortcut(shortcut.Id)).ToList();
                }
                else
                {
                    _logger.Warning($"Failed to get GG keyboardShortcuts: {response.StatusCode}: {response.ReasonPhrase}");
                    // On failure the list is empty, so the link methods find no source shortcut
                    // and Single throws.
                    return Array.Empty<KeyboardShortcut>();
                }
            }
        }

        public async Task<IEnumerable<KeyboardShortcut>> LinkRenderDeviceChangeShortcutsAsync(DeviceRole sourceRole)
        {
            // A non-render source role has no render shortcut to copy, so nothing is linked.
            if (!VadsRole.RenderRoles.Contains(sourceRole))
            {
                return GetShortcuts();
            }

            // The list is fetched once and shared by both lookups, so both work from the same
            // snapshot.
            var shortcuts = GetShortcuts().ToList();
            // Device and PreviousDevice shortcuts are linked separately, each from its own source
            // shortcut for the source role.
            var (sourceDevice, renderShortcuts) = GetRenderShortcutsData(sourceRole, Models.KeyboardShortcuts.Type.Device, shortcuts);
            var (sourcePreviousDevice, renderPreviousDeviceShortcuts) = GetRenderShortcutsData(sourceRole, Models.KeyboardShortcuts.Type.PreviousDevice, shortcuts);

            await AssignShortcuts(sourceDevice, renderShortcuts).ConfigureAwait(false);
            await AssignShortcuts(sourcePreviousDevice, renderPreviousDeviceShortcuts).ConfigureAwait(false);

            return GetShortcuts();
        }

        private static (KeyboardShortcut source, IEnumerable<KeyboardShortcut>) GetRenderShortcutsData(DeviceRole sourceRole, Models.KeyboardShortcuts.Type type, IEnumerable<KeyboardShortcut> allSonarShortcuts)
        {
            var shortcuts = allSonarShortcuts.Where(s => IsRenderShortcut(s.Id) && Shortcuts.GetShortcutType(s.Id) == type).ToList();

            // Single throws unless exactly one shortcut of this type has the source role.
            return (shortcuts.Single(s => Shortcuts.GetShortcutRole(s.Id) == sourceRole), shortcuts);
        }

        private async Task AssignShortcuts(KeyboardShortcut source, IEnumerable<KeyboardShortcut> shortcuts)
        {
            // Skips the source itself and any shortcut that already has its trigger data, so only
            // changed shortcuts are posted; with three render shortcuts where one other already
            // matches the source, only one POST is sent.
            var shortcutsToUpdate = shortcuts.Where(s => s.Id != source.Id && s.TriggerData != source.TriggerData).ToList();

            foreach (var shortcut in shortcutsToUpdate)
            {
                shortcut.TriggerData = source.TriggerData;

                await AssignShortcutAsync(shortcut).ConfigureAwait(false);
            }
        }

        private static bool IsRenderShortcut(int shortcutId)
        {
            return VadsRole.RenderRoles.Contains(Shortcuts.GetShortcutRole(shortcutId));
        }
    }
}
