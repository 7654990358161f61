/*
 * Records the chat-capture microphone through an IRecorder and caps each recording with a
 * 60-second timer. StartRecord picks the active VAD capture device that has the ChatCapture role,
 * points the recorder at it, then starts recording along with the cutoff timer and a stopwatch.
 * StopRecord disables the timer, stops the recorder, notifies the websocket client and reports the
 * stopwatch time to analytics. If the timer fires first, OnTimeElapsed ends the recording through
 * the same path. Dispose releases both the timer and the recorder.
 */
using System;
using System.Timers;
using System.Diagnostics;
using Newtonsoft.Json;
using QuaraTix.IoC.Attributes;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.AudioSamples.Providers;
using QuaraTix.Services.AudioSamples.Vlc;
using QuaraTix.Services.GGWebSocket.Sockets.Server;

namespace QuaraTix.Services.AudioSamples.Recorders
{
    public class MicRecorder : IMicRecorder, IDisposable
    {
        const string SonarEventRecordingStopped = "SONAR_EVENT_RECORDING_STOPPED";
        /// <summary>
        /// 60 * 1000 ms is 60 seconds: the timer interval, and so the longest a recording lasts
        /// before it is stopped automatically.
        /// </summary>
        const double RecordingMaxDurationMs = 60 * 1000;
        readonly IWebSocketConnectionManager _webSocketConnectionManager;
        readonly IAnalyticsService _analyticsService;
        readonly ILogger _logger;
        readonly IAudioDevicesInformationService _audioDevicesInformationService;
        readonly System.Timers.Timer _timer;
        readonly System.Diagnostics.Stopwatch _stopwatch;
        /// <summary>
        /// Nullable only so that Dispose can clear it; both constructors assign it.
        /// </summary>
        IRecorder? _recorder;
        bool _disposed;

        /// <summary>
        /// Marked as the constructor for dependency injection. It builds the real libVLC-based
        /// recorder, which writes to the provider's capture path.
        /// </summary>
        [PreferredDIConstructor]
        public MicRecorder(IAudioSampleProvider audioSamples,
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
            // A System.Timers.Timer repeats by default, but StopRecord disables it, so each
            // recording gets only one cutoff.
            _timer = new System.Timers.Timer { Interval = RecordingMaxDurationMs };
            _timer.Elapsed += OnTimeElapsed;
            _stopwatch = new Stopwatch();
            _recorder = new Recorder(libvlc, audioSamples.CaptureFullPath);
        }

        /// <summary>
        /// Takes a ready-made IRecorder in place of building one from libVLC, and otherwise sets up
        /// the same timer and stopwatch.
        /// </summary>
        public MicRecorder(IRecorder testRecorder,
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
            _timer = new System.Timers.Timer { Interval = RecordingMaxDurationMs };
            _timer.Elapsed += OnTimeElapsed;
            _stopwatch = new Stopwatch();
        }

        public bool IsRecording => _recorder!.IsRecording();

        public bool StartRecord()
        {
            using (_logger.TimeAnalysis())
            {
                // When a recording is already running, nothing is restarted and the method just
                // reports true.
                if (!IsRecording)
                {
                    // Takes the first active capture device flagged as VAD. If none is found,
                    // nothing is recorded.
                    var inputDevice = _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Capture, state: State.Active, onlySteelSeriesVad: true).Find(x => x.Role == DeviceRole.ChatCapture);
                    if (inputDevice is null)
                    {
                        return false;
                    }

                    // The device is set before Start, and the timer and stopwatch start only after
                    // Start returns, so the 60-second count begins once the recorder is running.
                    _recorder!.SetInputDevice(inputDevice);
                    _recorder.Start();
                    _timer.Enabled = true;
                    _stopwatch.Start();
                }
                // Returns the recorder's own state, so a Start that did not take effect yields
                // false.
                return IsRecording;
            }
        }

        public void StopRecord()
        {
            using (_logger.TimeAnalysis())
            {
                // Does nothing when idle, so a repeated call sends no second event and no second
                // analytics record.
                if (IsRecording)
                {
                    _timer.Enabled = false;
                    _recorder?.Stop();
                    SendRecordingStoppedEventToClient();
                    // Elapsed is read before Reset, and Reset makes the next recording's time
                    // start from zero.
                    _stopwatch.Stop();
                    TrackRecordDuration(_stopwatch.Elapsed);
                    _stopwatch.Reset();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call has an effect. Disposing the timer stops further cutoff callbacks,
        /// and clearing the recorder drops the reference to it.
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

        private void SendRecordingStoppedEventToClient()
        {
            var webSocketEvent = new WebSocketEvent()
            {
                Event = SonarEventRecordingStopped
            };
            try
            {
                string jsonString = JsonConvert.SerializeObject(webSocketEvent);
                _webSocketConnectionManager.SendMessage(jsonString);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was an error trying to send recording time elasped notification event to the frontend");
            }
        }

        /// <summary>
        /// Analytics failures are logged at debug level and swallowed, so StopRecord finishes.
        /// </summary>
        private void TrackRecordDuration(TimeSpan playedDuration)
        {
            try
            {
                var analyticsEvent = AnalyticsEvent.CreateMicMonitoringRecordDurationEvent(playedDuration);
                _analyticsService.Track(analyticsEvent);
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, $"There was an error trying to send record duration analytics event");
                return;
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread when the 60-second cap is reached. It ends the recording
        /// through StopRecord and notifies the client.
        /// </summary>
        private void OnTimeElapsed(Object sender, ElapsedEventArgs e)
        {
            StopRecord();
            SendRecordingStoppedEventToClient();
        }
    }
}
