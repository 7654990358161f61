/*
 * Picks a NAudio reader by file extension and wraps it in the shared SampleReader type, so wav and
 * ogg files look alike to callers.
 */
using System;
using System.IO;

using QuaraTix.Interop.Services.NAudio.SampleReader;

namespace QuaraTix.Interop.Services.NAudio.Factories;

public class SampleReaderFactory : ISampleReaderFactory
{
    public ISampleReader GetReader(string filePath)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            throw new ArgumentNullException(nameof(filePath));
        }

        // GetExtension keeps the leading dot and the switch compares case-sensitively, so
        // "song.WAV" or a path with no extension reaches the throwing arm.
        string ext = Path.GetExtension(filePath);

        return ext switch
        {
            ".wav" => new SampleReader.SampleReader(new global::NAudio.Wave.AudioFileReader(filePath)),
            ".ogg" => new SampleReader.SampleReader(new global::NAudio.Vorbis.VorbisWaveReader(filePath)),
            _ => throw new ArgumentException("Cannot create a file reader for this file type", nameof(filePath)),
        };
    }
}
