/*
 * Records audio from a chosen input device. Start asks the factory for a wave-in source built from
 * the path and that device, then starts it and marks recording as on. With the path constructor,
 * SetInputDevice must be called before Start. Stop disposes the source so that a later Start
 * builds a new one.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.NAudioWrapper;
using QuaraTix.Services.Interfaces.MicRecorder;
using System;
using NAudio.Wave;

namespace QuaraTix.Services.MicRecorder
{
    public class Recorder : IRecorder, IDisposable
    {
        private readonly IWaveInFactory _factory;
        private readonly string _fullPath;
        private bool _isRecording;
        private bool _disposed;
        private IWaveIn _recorder;
        private IMMDevice _device;

        public Recorder(IWaveInFactory factory, string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath));
            }

            _fullPath = fullPath;
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// Injects a ready source and device, so Start does nothing until Stop has cleared that
        /// source.
        /// </summary>
        public Recorder(IWaveIn testWaveIn, IMMDevice device)
        {
            _recorder = testWaveIn;
            _device = device;
        }

        public bool IsRecording()
        {
            return _isRecording;
        }

        public void Start()
        {
            // A source is only built when none is held, so calling Start again while recording has
            // no effect.
            if (_recorder == null)
            {
                if(_device == null)
                {
                    throw new MemberAccessException("cannot start with a null device");
                }

                _recorder = _factory.GetWaveIn(_fullPath, _device);
                _recorder.StartRecording();
                _isRecording = true;
            }
        }        

        public void Stop()
        {
            if (_recorder != null)
            {
                _recorder.StopRecording();
                _recorder.Dispose();
                // Clearing the reference lets the next Start request a fresh source from the
                // factory.
                _recorder = null;
                _isRecording = false;
            }
        }

        public void SetInputDevice(IMMDevice device)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _device = device;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag means repeated calls dispose the held source at most once. When
        /// disposing is false, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _recorder?.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
