using System;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Interop.Services.WindowsAPI;
using AudioDeviceRole = QuaraTix.Models.AudioSettings.DeviceDefaultRoles;
using AudioDeviceDataFlow = QuaraTix.Models.AudioSettings.DeviceDataFlow;

namespace QuaraTix.Interop.Services.MMDeviceAPI
{
	/// <inheritdoc/>
	internal class AudioPolicyConfigProxyForDownlevel : IAudioPolicyConfigProxy
	{
		private readonly IAudioPolicyConfigVariantForDownlevel _comObject;

		/// <summary>
		/// Initialises an instance of <see cref="AudioPolicyConfigProxyForDownlevel"/>.
		/// Obtains a native <see cref="IAudioPolicyConfigVariantForDownlevel"/> instance needed to configure
		/// default audio devices.<br/>
		/// <br/>
		/// This constructor will fail if Windows 10 19.xx to 21H2 was not active when the application started.
		/// </summary>
		internal AudioPolicyConfigProxyForDownlevel()
		{
			// This uses the same activatable class name as the 21H2 proxy; only the requested IID
			// differs. The factory's build-number check is what selects this variant.
			var iid = typeof(IAudioPolicyConfigVariantForDownlevel).GUID;

			// Use Combase's RoGetActivationFactory and cast the returned object to the required interface.
			Combase.RoGetActivationFactory("Windows.Media.Internal.AudioPolicyConfig", ref iid, out var factoryPtr);
			// The cast queries the factory for the downlevel interface. On a build exposing only
			// the newer variant, it throws and the factory returns null.
			_comObject = (IAudioPolicyConfigVariantForDownlevel)factoryPtr;
		}

		/// <inheritdoc/>
		/// <param name="deviceId">Default endpoint ID as a null-terminated array of wide characters.</param>
		public void GetPersistedDefaultAudioEndpoint(uint processId, AudioDeviceDataFlow flow, AudioDeviceRole role, out string deviceId) =>
			_comObject.GetPersistedDefaultAudioEndpoint(processId, flow, role, out deviceId);

		/// <inheritdoc/>
		public void SetPersistedDefaultAudioEndpoint(uint processId, AudioDeviceDataFlow flow, AudioDeviceRole role, IntPtr deviceId) =>
			_comObject.SetPersistedDefaultAudioEndpoint(processId, flow, role, deviceId);
	}
}
