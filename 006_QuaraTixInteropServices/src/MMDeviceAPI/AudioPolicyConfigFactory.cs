using System;
using QuaraTix.IoC.Attributes;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Interop.Services.WindowsAPI;

namespace QuaraTix.Interop.Services.MMDeviceAPI
{
	/// <summary>
	/// Factory for retrieving the <see cref="IAudioPolicyConfigProxy"/> that will
	/// best adhere to the target OS.
	/// </summary>
	public class AudioPolicyConfigFactory : IAudioPolicyConfigFactory
	{
		/// <summary>
		/// A build version for Windows 11 21H2 and above. Newer builds have a different activation factory.
		/// </summary>
		private const uint WindowBuildVersion21h2 = 21390;


		/// <summary>
		/// These are delegates rather than instances, so an unsupported variant is never
		/// constructed.
		/// </summary>
		private readonly Func<IAudioPolicyConfigProxy> _create21H2;
		private readonly Func<IAudioPolicyConfigProxy> _createDownlevel;


		/// <summary>
		/// Constructs an instance of <see cref="AudioPolicyConfigFactory" />.
		/// </summary>
		public AudioPolicyConfigFactory() : this(
			() => new AudioPolicyConfigProxyFor21H2Win11(),
			() => new AudioPolicyConfigProxyForDownlevel())
		{ }

		/// <summary>
		/// Test only constructor. Allows unit tests to mock away the internal instances that create instances.
		/// </summary>
		[TestOnlyConstructor("Parameter provided by unit tests")]
		internal AudioPolicyConfigFactory(Func<IAudioPolicyConfigProxy> create21H2, Func<IAudioPolicyConfigProxy> createDownlevel)
		{
			_create21H2 = create21H2;
			_createDownlevel = createDownlevel;
		}

		/// <inheritdoc/>
		public IAudioPolicyConfigProxy GetAudioPolicyConfig(RtlOsVersionInfoEx versionInfo)
		{
			try
			{
				// Builds at or above 21390 use the 21H2 proxy. For example, build 22000 takes the
				// 21H2 path and 19045 takes the downlevel one.
				return versionInfo.DwBuildNumber >= WindowBuildVersion21h2 
					? _create21H2() 
					: _createDownlevel();
			}
			catch
			{
				// Any failure, including a null delegate, yields null rather than an exception, so
				// callers must check for null.
				return null;
			}
		}
	}
}
