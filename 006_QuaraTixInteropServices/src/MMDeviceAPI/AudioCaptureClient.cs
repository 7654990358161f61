namespace QuaraTix.Interop.Services.MMDeviceAPI
{
	using System;
	using System.Runtime.InteropServices;
	using Interfaces.MMDeviceAPI;
	using QuaraTix.Interop.Services.WindowsAPI;
	using Models;
	using Interfaces.MMDeviceAPI.WindowsInterfaces;

	/// <summary>
	/// Contains methods and properties that are used by an application to read input data from a capture endpoint buffer.
	/// </summary>
	internal class AudioCaptureClient : IAudioCaptureClient
	{
		private IAudioCaptureClientCom _audioCaptureClient;

		public AudioCaptureClient(object captureClient)
		{
			// A null argument casts to null and throws ArgumentNullException, but a non-null
			// object that lacks this COM interface throws InvalidCastException from the cast
			// itself.
			_audioCaptureClient = (IAudioCaptureClientCom)captureClient ?? throw new ArgumentNullException(nameof(captureClient));
		}

		/// <inheritdoc/>
		/// <exception cref="COMException">Thrown if the underlying COM call failed</exception>
		public IntPtr GetBuffer(out uint numFramesToRead, out AudioClientBufferFlags bufferFlags)
		{
			// The returned pointer is only valid until ReleaseBuffer. The two trailing position
			// outputs are discarded.
			CheckHR.ThrowIfFailed(
				_audioCaptureClient.GetBuffer(out IntPtr dataPointer, out numFramesToRead, out bufferFlags, out ulong _, out ulong _)
			);

			return dataPointer;
		}

		/// <inheritdoc/>
		/// <exception cref="COMException">Thrown if the underlying COM call failed</exception>
		public int GetNextPacketSize()
		{
			// Zero means no packet is waiting to be read.
			CheckHR.ThrowIfFailed(_audioCaptureClient.GetNextPacketSize(out uint packetSize));
			return (int)packetSize;
		}

		/// <inheritdoc/>
		/// <exception cref="COMException">Thrown if the underlying COM call failed</exception>
		public void ReleaseBuffer(uint numFramesRead)
		{
			// Pass either zero or the full frame count that GetBuffer returned.
			CheckHR.ThrowIfFailed(_audioCaptureClient.ReleaseBuffer(numFramesRead));
		}

		/// <inheritdoc/>
		public void Uninit()
		{
			if (null != _audioCaptureClient)
			{
				// This drops every reference held by the runtime wrapper. Nulling the field makes
				// a second Uninit a no-op, and any other call after it throws
				// NullReferenceException.
				Marshal.FinalReleaseComObject(_audioCaptureClient);
				_audioCaptureClient = null;
			}
		}
	}
}
