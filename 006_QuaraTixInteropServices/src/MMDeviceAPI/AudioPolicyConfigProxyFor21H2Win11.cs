using System;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Interop.Services.WindowsAPI;
using AudioDeviceRole = QuaraTix.Models.AudioSettings.DeviceDefaultRoles;
using AudioDeviceDataFlow = QuaraTix.Models.AudioSettings.DeviceDataFlow;

namespace QuaraTix.Interop.Services.MMDeviceAPI
{
	/// <inheritdoc/>
	internal class AudioPolicyConfigProxyFor21H2Win11 : IAudioPolicyConfigProxy
	{
		/// <summary>
		/// Held for the life of the proxy. This class has no Uninit, so releasing it is left to the
		/// runtime.
		/// </summary>
		private readonly IAudioPolicyConfigVariantFor21H2Win11 _comObject;

		/// <summary>
		/// Initialises an instance of <see cref="AudioPolicyConfigProxyFor21H2Win11"/>.
		/// Obtains a native <see cref="IAudioPolicyConfigVariantFor21H2Win11"/> instance needed to configure
		/// default audio devices.<br/>
		/// <br/>
		/// This constructor will fail if Windows 11 21H2 or later was not active when the application started.
		/// </summary>
		internal AudioPolicyConfigProxyFor21H2Win11()
		{
			// The IID comes from the interface's Guid attribute. It must match the variant this OS
			// build exposes, or activation and the cast fail.
			var iid = typeof(IAudioPolicyConfigVariantFor21H2Win11).GUID;

			// Use Combase's RoGetActivationFactory and cast the returned object to the required interface.
			Combase.RoGetActivationFactory("Windows.Media.Internal.AudioPolicyConfig", ref iid, out var factoryPtr);
			// The activation factory object itself is the required interface, so no separate
			// instance is activated.
			_comObject = (IAudioPolicyConfigVariantFor21H2Win11)factoryPtr;
		}

		/// <inheritdoc/>
		/// <param name="deviceId">Default endpoint ID as a null-terminated array of wide characters.</param>
		public void GetPersistedDefaultAudioEndpoint(uint processId, AudioDeviceDataFlow flow, AudioDeviceRole role, out string deviceId) =>
			_comObject.GetPersistedDefaultAudioEndpoint(processId, flow, role, out deviceId);

		/// <inheritdoc/>
		/// <param name="deviceId">Thin wrapper over Win32's 'WCHAR *'.</param>
		public void SetPersistedDefaultAudioEndpoint(uint processId, AudioDeviceDataFlow flow, AudioDeviceRole role, IntPtr deviceId) =>
			_comObject.SetPersistedDefaultAudioEndpoint(processId, flow, role, deviceId);
	}
}
