/*
 * Reads and updates keyboard shortcuts through the GG client's /keyboardShortcuts endpoint,
 * keeping only shortcuts that pass the Shortcuts filter. GetShortcuts blocks on a GET and returns
 * an empty array on a failed status. The assignment methods POST one shortcut at a time as JSON.
 * AssignRenderShortcutsAsync gives one trigger to every render-role shortcut of a type.
 * LinkRenderDeviceChangeShortcutsAsync copies the source role's next- and previous-device triggers
 * to the other render roles. Both return a fresh read afterwards. The GG client is resolved once
 * in the constructor, so a later re-registration of that name is not seen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.KeyboardShortcuts;
using QuaraTix.Services.Constants;
using QuaraTix.Services.HttpClients.Client;
using QuaraTix.Services.HttpClients.Repository;
using Shortcuts = QuaraTix.Services.Constants.Shortcuts;
using Type = QuaraTix.Models.KeyboardShortcuts.Type;

namespace QuaraTix.Services.KeyboardShortcuts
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
            // A null from Resolve becomes an InvalidOperationException, so the service can only be
            // built after the GG client is registered.
            _httpClient = httpClientRepository.Resolve(Services.Constants.HttpClients.GGClient) ??
                          throw new InvalidOperationException($"Http client \"{Services.Constants.HttpClients.GGClient}\" is unavailable");
        }

        public void AssignShortcut(KeyboardShortcut shortcut)
        {
            using var analysis = _logger.TimeAnalysis();
            ArgumentNullException.ThrowIfNull(shortcut);

            // Checks run on the caller's thread, so bad input throws to the caller while the POST
            // itself runs unobserved.
            if (shortcut.TriggerData == null)
            {
                throw new ArgumentException("trigger data to assign for the shortcut cannot be null");
            }

            if (!Shortcuts.IsSonarShortcut(shortcut.Id))
            {
                throw new ArgumentException("shortcut to assign must be a sonar shortcut");
            }

            // The caller gets no result. A non-success status or an exception is only logged, with
            // the shortcut formatted through its ToString.
            _ = Task.Run(async () =>
            {
                try
                {
                    if (!await AssignShortcutAsync(shortcut).ConfigureAwait(true))
                    {
                        _logger.Error(string.Format(CultureInfo.InvariantCulture, ClientPostErrorTemplate, shortcut));
                    }
                }
                catch (Exception exc)
                {
                    _logger.Error(exc, string.Format(CultureInfo.InvariantCulture, ClientPostErrorTemplate, shortcut));
                }
            });
        }

        public async Task<IEnumerable<KeyboardShortcut>> AssignRenderShortcutsAsync(Type type, string triggerData)
        {
            // Every match gets the same trigger and is posted in turn. The POST results are not
            // checked here; the returned list is read again, so it shows what the server kept.
            var renderShortcutsToAssign = GetShortcuts()
                .ToList()
                .Where(s => IsRenderShortcut(s.Id) && Shortcuts.GetShortcutType(s.Id) == type)
                .ToList();

            foreach (var shortcut in renderShortcutsToAssign)
            {
                shortcut.TriggerData = triggerData;
                await AssignShortcutAsync(shortcut).ConfigureAwait(false);
            }

            return GetShortcuts();
        }

        private async Task<bool> AssignShortcutAsync(KeyboardShortcut shortcut)
        {
            string shortcutPayload = JsonConvert.SerializeObject(shortcut);

            using var stringBody = new StringContent(shortcutPayload, Encoding.UTF8, "application/json");

            var response = await _httpClient.PostAsync(new Uri(GgKeyboardShortcutsUri, UriKind.Relative), stringBody)
                                            .ConfigureAwait(true);

            // Only the success flag is returned; the response body is not read.
            return response.IsSuccessStatusCode;
        }

        public IEnumerable<KeyboardShortcut> GetShortcuts()
        {
            using var _ = _logger.TimeAnalysis();
            // Result blocks the caller until the GET completes, and a transport failure surfaces
            // as an AggregateException.
            using var response = _httpClient.GetAsync(new Uri(GgKeyboardShortcutsUri, UriKind.Relative)).Result;
            if (response.IsSuccessStatusCode)
            {
                string body = response.Content.ReadAsStringAsync().Result;
                return JsonConvert.DeserializeObject<KeyboardShortcutsList>(body).KeyboardShortcuts
                    .Where(shortcut => Shortcuts.IsSonarShortcut(shortcut.Id))
                    .ToList();
            }

            _logger.Warning($"Failed to get GG keyboardShortcuts: {response.StatusCode}: {response.ReasonPhrase}");
            return Array.Empty<KeyboardShortcut>();
        }

        public async Task<IEnumerable<KeyboardShortcut>> LinkRenderDeviceChangeShortcutsAsync(DeviceRole sourceRole)
        {
            // A non-render source role has no render shortcut to copy, so nothing is linked.
            if (!VadsRole.RenderRoles.Contains(sourceRole))
            {
                return GetShortcuts();
            }

            var allSonarShortcuts = GetShortcuts().ToList();

            // Both lookups use the same snapshot. Single throws InvalidOperationException unless
            // exactly one shortcut of that type has the source role.
            var (changeDeviceShortcut, changeDeviceShortcuts) = GetRenderShortcutsData(sourceRole, Type.NextDevice,
                allSonarShortcuts);
            var (sourcePreviousDevice, renderPreviousDeviceShortcuts) =
                GetRenderShortcutsData(sourceRole, Type.PreviousDevice, allSonarShortcuts);

            // The next-device and previous-device sets differ by type, so the two passes change
            // separate shortcut objects.
            await AssignShortcuts(changeDeviceShortcut, changeDeviceShortcuts).ConfigureAwait(false);
            await AssignShortcuts(sourcePreviousDevice, renderPreviousDeviceShortcuts).ConfigureAwait(false);

            return GetShortcuts();
        }

        private static (KeyboardShortcut Source, IEnumerable<KeyboardShortcut> Shortcuts) GetRenderShortcutsData(
            DeviceRole sourceRole,
            Type type,
            IEnumerable<KeyboardShortcut> allSonarShortcuts)
        {
            var shortcuts = allSonarShortcuts
                .Where(s => IsRenderShortcut(s.Id) && Shortcuts.GetShortcutType(s.Id) == type)
                .ToList();

            var source = shortcuts.Single(s => Shortcuts.GetShortcutRole(s.Id) == sourceRole);

            return (source, shortcuts);
        }

        private async Task AssignShortcuts(KeyboardShortcut source, IEnumerable<KeyboardShortcut> shortcuts)
        {
            // Only shortcuts whose trigger differs are posted. For example, with source trigger
            // "Ctrl+F1" and others "Ctrl+F1" and "Ctrl+F2", only the "Ctrl+F2" shortcut is sent.
            var shortcutsToLink = shortcuts.Where(s => s.Id != source.Id && s.TriggerData != source.TriggerData)
                .ToList();
            foreach (var shortcut in shortcutsToLink)
            {
                shortcut.TriggerData = source.TriggerData;
                await AssignShortcutAsync(shortcut).ConfigureAwait(false);
            }
        }

        private static bool IsRenderShortcut(int shortcutId)
        {
            // A shortcut counts as render when the role derived from its id is one of
            // VadsRole.RenderRoles.
            return VadsRole.RenderRoles.Contains(Shortcuts.GetShortcutRole(shortcutId));
        }
    }
}
