namespace QuaraTix.Interop.Services.MMDeviceAPI
{
	using System;
	using System.Runtime.InteropServices;
	using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
	using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI.WindowsInterfaces;
	using QuaraTix.Interop.Services.Models;
	using QuaraTix.Interop.Services.WindowsAPI;

	/// <summary>
	/// Contains methods and properties that are used by an application to write output data to a
	/// render endpoint buffer.
	/// </summary>
	internal class AudioRenderClient : IAudioRenderClient
	{
		private IAudioRenderClientCom _audioRenderClient;

		public AudioRenderClient(object renderClient)
		{
			// Casting performs the interface query. A null argument throws ArgumentNullException,
			// and an object of the wrong kind throws InvalidCastException.
			_audioRenderClient = (IAudioRenderClientCom)renderClient ?? throw new ArgumentNullException(nameof(renderClient));
		}

		/// <inheritdoc/>
		/// <exception cref="COMException">Thrown if the underlying COM call failed.</exception>
		public IntPtr GetBuffer(int numFramesRequested)
		{
			// The request must fit the free space in the endpoint buffer, or the failed HRESULT is
			// thrown. The pointer stays valid until ReleaseBuffer.
			CheckHR.ThrowIfFailed(_audioRenderClient.GetBuffer((uint)numFramesRequested, out IntPtr dataPointer));

			return dataPointer;
		}

		/// <inheritdoc/>
		/// <exception cref="COMException">Thrown if the underlying COM call failed.</exception>
		public void ReleaseBuffer(int numFramesWritten, AudioClientBufferFlags bufferFlags)
		{
			// The flags are passed as raw bits, so the enum values must match the native ones.
			CheckHR.ThrowIfFailed(_audioRenderClient.ReleaseBuffer((uint)numFramesWritten, (uint)bufferFlags));
		}

		/// <inheritdoc/>
		public void Uninit()
		{
			if (null != _audioRenderClient)
			{
				// Nulling after the final release makes repeated Uninit calls harmless.
				Marshal.FinalReleaseComObject(_audioRenderClient);
				_audioRenderClient = null;
			}
		}
	}
}
