/*
 * Chooses fallback devices for a device role from the fallback list manager, relative to the
 * device that the redirection service currently targets for that role. Candidates are active, not
 * excluded and, when onlyOnline is set, online; GetAvailableActiveDevices rotates them so the ones
 * after the current target come first, wrapping around. The next device is the first of that order
 * and the previous device the last, and GetExtendedFallbackDevices marks both in the full list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;
using QuaraTix.Services.Fallback.ListManager;
using QuaraTix.Services.Redirections;

namespace QuaraTix.Services.Fallback.DeviceProvider
{
    public class FallbackDeviceProvider : IFallbackDeviceProvider
    {
        private readonly IFallbackListManager _fallbackListManager;
        private readonly IClassicRedirectionService _redirectionService;

        public FallbackDeviceProvider(IFallbackListManager fallbackListManager, IClassicRedirectionService redirectionService)
        {
            _fallbackListManager = fallbackListManager ?? throw new ArgumentNullException(nameof(fallbackListManager));
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        }

        public IEnumerable<ExtendedFallbackDeviceData> GetExtendedFallbackDevices(DeviceRole role, bool onlyOnline)
        {
            // Throws ArgumentException for a role outside FallbackDeviceRoles, as the next and
            // previous queries also do; GetCurrentRedirectionDeviceId does not check.
            ValidateRole(role);

            // The full list keeps excluded, inactive and offline devices, and each entry starts
            // with its extra flags false.
            var list = _fallbackListManager
                .GetFallbackDevices(role)
                .Select(fallbackDevice => new ExtendedFallbackDeviceData(fallbackDevice, false, false))
                .ToList();
            var previousDevice = GetPreviousAvailableFallbackDevice(role, onlyOnline);
            if (previousDevice != null)
            {
                list.Find(d => d.Id == previousDevice.Id).IsPrevious = true;
            }

            var nextDevice = GetNextAvailableFallbackDevice(role, onlyOnline);
            if (nextDevice != null)
            {
                // With a single candidate, next and previous are the same device, so one entry
                // gets both flags.
                list.Find(d => d.Id == nextDevice.Id).IsNext = true;
            }

            return list;
        }

        public FallbackDeviceData GetNextAvailableFallbackDevice(DeviceRole role, bool onlyOnline)
        {
            ValidateRole(role);

            var activeDevices = GetAvailableActiveDevices(role, onlyOnline);
            var nextFallbackDevice = activeDevices.FirstOrDefault();

            return nextFallbackDevice;
        }

        public FallbackDeviceData GetPreviousAvailableFallbackDevice(DeviceRole role, bool onlyOnline)
        {
            ValidateRole(role);

            var activeDevices = GetAvailableActiveDevices(role, onlyOnline);
            var previousFallbackDevice = activeDevices.LastOrDefault();

            return previousFallbackDevice;
        }

        /// <summary>
        /// Example with candidates A, B, C, D and current target B at index 1: the first range is
        /// C, D, then A is appended, giving C, D, A, so next is C and previous is A. The current
        /// target itself is left out.
        /// </summary>
        private List<FallbackDeviceData> GetAvailableActiveDevices(DeviceRole role, bool onlyOnline)
        {
            var availableActiveDevices = new List<FallbackDeviceData>();
            var activeNotExcludedDevice = GetActiveNotExcludedFallbackDevices(role, onlyOnline).ToList();
            if (activeNotExcludedDevice.Count == 0)
            {
                return availableActiveDevices;
            }

            var currentTargetDeviceId = _redirectionService.GetDeviceId(role.ToRedirectionId());
            var currentTargetDevice = activeNotExcludedDevice.Find(x => x.Id == currentTargetDeviceId);

            // With no current target among the candidates, or with only one candidate, the list
            // comes back in its original order, so a lone candidate is returned even if it is the
            // current target.
            if (currentTargetDevice == null || activeNotExcludedDevice.Count == 1)
            {
                return activeNotExcludedDevice;
            }

            var currentTargetDeviceIndex = activeNotExcludedDevice.IndexOf(currentTargetDevice);
            availableActiveDevices = activeNotExcludedDevice.GetRange(
                currentTargetDeviceIndex + 1,
                activeNotExcludedDevice.Count - (currentTargetDeviceIndex + 1));
            availableActiveDevices.AddRange(activeNotExcludedDevice.GetRange(0, currentTargetDeviceIndex));

            return availableActiveDevices;
        }

        private IEnumerable<FallbackDeviceData> GetActiveNotExcludedFallbackDevices(DeviceRole role, bool onlyOnline)
        {
            return _fallbackListManager.GetFallbackDevices(role)
                .Where(device => !device.IsExcluded && device.IsActive && (!onlyOnline || IsOnline(device)));
        }

        private static bool IsOnline(FallbackDeviceData deviceData)
        {
            // A device flagged as supporting the wireless link must also report that link
            // connected; any other active device counts as online.
            return deviceData.IsActive &&
                   (!deviceData.IsSteelseriesWirelessSupported ||
                    deviceData.IsSteelseriesWirelessConnected);
        }

        private void ValidateRole(DeviceRole role)
        {
            if (!_fallbackListManager.FallbackDeviceRoles.Contains(role))
            {
                throw new ArgumentException($"{role} is not a valid fallback role");
            }
        }

        public string GetCurrentRedirectionDeviceId(DeviceRole role)
        {
            // Returns the stored redirection device id without validating the role.
            return _redirectionService.GetDeviceId(role.ToRedirectionId());
        }
    }
}
