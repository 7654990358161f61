/*
 * Maps each device role to the sample audio files it can play, built from shared File records.
 * Game, Media and Aux share one render list, ChatRender gets the two chat samples, and ChatCapture
 * gets only the recording, which is the one entry flagged dynamic.
 */
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Constants;

public class AudioSamples
{
    public const string RecordingFileRelativePath = "chatCapture/record.ogg";

    /// <summary>
    /// IsDynamic defaults to false, so only entries that pass true, here the recording, are marked
    /// dynamic.
    /// </summary>
    public record File(string Id, string RelativePath, bool IsDynamic = false);

    private static readonly File _chat = new("chat", "Chat.ogg");
    private static readonly File _chatNoisy = new("chatNoisy", "Chat_Noisy.ogg");
    private static readonly File _gaming = new("gaming", "Gaming.ogg");
    private static readonly File _movie = new("movie", "Movie.ogg");
    private static readonly File _music = new("music", "Music.ogg");
    private static readonly File _virtualSurround = new("virtualSurround", "VirtualSurround.ogg");
    /// <summary>
    /// Reuses RecordingFileRelativePath so this entry and any code reading the constant use one
    /// path.
    /// </summary>
    private static readonly File _record = new("record", RecordingFileRelativePath, IsDynamic: true);

    private static readonly IEnumerable<File> _renderFiles = new List<File> { _gaming, _virtualSurround, _movie, _music };
    private static readonly IEnumerable<File> _chatRenderFiles = new List<File> { _chat, _chatNoisy };
    private static readonly IEnumerable<File> _chatCaptureFiles = new List<File> { _record };

    /// <summary>
    /// Game, Media and Aux point at the same list instance. Looking up a role with no entry, such
    /// as DeviceRole.None, throws KeyNotFoundException.
    /// </summary>
    public static readonly IReadOnlyDictionary<DeviceRole, IEnumerable<File>> RoleFiles =
        new Dictionary<DeviceRole, IEnumerable<File>>
        {
            [DeviceRole.Game] = _renderFiles,
            [DeviceRole.ChatRender] = _chatRenderFiles,
            [DeviceRole.Media] = _renderFiles,
            [DeviceRole.Aux] = _renderFiles,
            [DeviceRole.ChatCapture] = _chatCaptureFiles,
        };
}
