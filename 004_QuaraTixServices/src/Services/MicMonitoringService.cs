/*
 * Records the microphone from the active capture device that has the Communications role, and caps
 * each recording at 60 seconds. StartRecord hands that device to the recorder, starts it, and
 * starts a timer set to RecordingMaxDurationMs together with a stopwatch. StopRecord, or the
 * timer's Elapsed handler, stops the recorder, notifies the front end over the web socket
 * connection, and reports the stopwatch's elapsed time to analytics before resetting it. The
 * recorder is built from libvlc and the capture path in the DI constructor, or is passed in
 * directly by the other constructor, and Dispose releases both the timer and the recorder.
 */
using System;
using System.Timers;
using Newtonsoft.Json;
using QuaraTix.IoC.Attributes;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Analytics;
using QuaraTix.Logging;
using QuaraTix.Services.AudioSamples;
using QuaraTix.Services.AudioSamplePlayer.VLC;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.MicRecorder.Recorder;
using QuaraTix.Services.Sockets.Models;
using QuaraTix.Services.Sockets.Server;

namespace QuaraTix.Services.Services
{
    public class MicMonitoringService : IMicMonitoringService, IDisposable
    {
        private const string SonarEventRecordingStopped = "SONAR_EVENT_RECORDING_STOPPED";
        /// <summary>
        /// 60000 ms is one minute; it becomes the timer interval, so a recording stops on its own
        /// after a minute.
        /// </summary>
        private const double RecordingMaxDurationMs = 60000.0;

        private readonly IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly IAnalyticsService _analyticsService;
        private readonly ILogger _logger;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;

        private readonly Timer _timer;
        private readonly System.Diagnostics.Stopwatch _stopwatch;

        /// <summary>
        /// Not readonly because Dispose sets it to null; IsRecording and StartRecord use it
        /// directly, so they expect a recorder that has not been disposed.
        /// </summary>
        private IRecorder _recorder;
        private bool _disposed;

        [PreferredDIConstructor]
        public MicMonitoringService(
            IAudioSampleProvider audioSamples,
            IAudioDevicesInformationService audioDevicesInformationService,
            IWebSocketConnectionManager webSocketConnectionManager,
            IAnalyticsService analyticsService,
            ILogger logger,
            IVlcLib libvlc)
        {
            ArgumentNullException.ThrowIfNull(audioSamples);
            ArgumentNullException.ThrowIfNull(libvlc);
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // System.Timers.Timer repeats by default, so Elapsed would keep firing each minute
            // while the timer is enabled; StopRecord disables it.
            _timer = new Timer()
            {
                Interval = RecordingMaxDurationMs
            };
            _timer.Elapsed += OnTimeElapsed;
            _stopwatch = new System.Diagnostics.Stopwatch();
            _recorder = new Recorder(libvlc, audioSamples.CaptureFullPath);
        }

        /// <summary>
        /// Takes a ready recorder instead of building one from an audio sample path and libvlc.
        /// </summary>
        public MicMonitoringService(
            IRecorder testRecorder,
            IAudioDevicesInformationService audioDevicesInformationService,
            IWebSocketConnectionManager webSocketConnectionManager,
            IAnalyticsService analyticsService,
            ILogger logger)
        {
            _recorder = testRecorder;
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _timer = new Timer()
            {
                Interval = RecordingMaxDurationMs
            };
            _timer.Elapsed += OnTimeElapsed;
            _stopwatch = new System.Diagnostics.Stopwatch();
        }

        /// <summary>
        /// Managed members are released only when called from Dispose(), and the flag makes later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _timer?.Dispose();
                    _recorder?.Dispose();
                    _recorder = null;
                }

                _disposed = true;
            }
        }

        public bool IsRecording => _recorder.IsRecording();

        public bool StartRecord()
        {
            using (_logger.TimeAnalysis())
            {
                // When a recording is already running, nothing is restarted and the current state
                // is returned.
                if (!IsRecording)
                {
                    // Find returns null when no active capture device has the Communications role,
                    // and then nothing is recorded.
                    var captureDevice = _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Capture, State.Active).Find(x => x.Role == DeviceRole.Communications);
                    if (captureDevice == null)
                    {
                        return false;
                    }

                    _recorder.SetInputDevice(captureDevice);
                    _recorder.Start();
                    // Enabling the timer starts the countdown, so Elapsed fires
                    // RecordingMaxDurationMs after this point.
                    _timer.Enabled = true;
                    _stopwatch.Start();
                }

                // Returns the recorder's own state, so a recorder that did not start yields false.
                return IsRecording;
            }
        }

        public void StopRecord()
        {
            using (_logger.TimeAnalysis())
            {
                if (IsRecording)
                {
                    // Disabling the timer first ends the one-minute countdown for this recording.
                    _timer.Enabled = false;
                    _recorder?.Stop();
                    SendRecordingStoppedEventToClient();
                    _stopwatch.Stop();
                    TrackRecordDuration(_stopwatch.Elapsed);
                    // Reset clears the elapsed time so that the next recording is measured from
                    // zero.
                    _stopwatch.Reset();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void SendRecordingStoppedEventToClient()
        {
            var recordingTimeElapsedEvent = new WebSocketEvent
            {
                Event = SonarEventRecordingStopped
            };
            try
            {
                var recordingTimeElapsedMessage = JsonConvert.SerializeObject(recordingTimeElapsedEvent);
                _webSocketConnectionManager.SendMessage(recordingTimeElapsedMessage);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "There was an error trying to send recording time elasped notification event to the frontend");
            }
        }

        private void TrackRecordDuration(TimeSpan playedDuration)
        {
            try
            {
                _analyticsService.Track(AnalyticsEvent.CreateMicMonitoringRecordDurationEvent(playedDuration));
            }
            catch (Exception exception)
            {
                // Analytics failures are logged only at debug level and never prevent the
                // recording from ending.
                _logger.Debug(exception, "There was an error trying to send record duration analytics event");
            }
        }

        /// <summary>
        /// With no synchronizing object set, the timer raises Elapsed on a thread-pool thread, not
        /// on the thread that started the recording.
        /// </summary>
        private void OnTimeElapsed(object sender, ElapsedEventArgs e)
        {
            StopRecord();

            SendRecordingStoppedEventToClient();
        }
    }
}
