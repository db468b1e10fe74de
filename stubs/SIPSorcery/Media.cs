// Stand-in for the SIPSorcery.Media namespace: the VoIP media session and the audio encoder. No
// RTP is sent here: the session keeps its end points, hold state and the format chosen for
// extra audio, and reading a stream of extra audio consumes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Media
{
    public interface IMediaSession : IDisposable { }

    /// <summary>The G.711 codecs (PCMU, PCMA, 8 kHz) plus Opus when asked for.</summary>
    public class AudioEncoder : IAudioEncoder
    {
        public AudioEncoder(bool includeLinearFormats = false, bool includeOpus = false, bool includeOpusStereo = false)
        {
            SupportedFormats = new List<AudioFormat> { new("PCMU", 8000), new("PCMA", 8000) };
            if (includeOpus)
            {
                SupportedFormats.Add(new AudioFormat("OPUS", 48000));
            }
        }

        public List<AudioFormat> SupportedFormats { get; }
    }

    public class AudioExtrasSource
    {
        public AudioFormat AudioSourceFormat { get; private set; }

        public void SetAudioSourceFormat(AudioFormat format) => AudioSourceFormat = format;

        public async Task SendAudioFromStream(Stream audioStream, AudioSamplingRatesEnum streamSampleRate)
        {
            await audioStream.CopyToAsync(Stream.Null).ConfigureAwait(false);
        }
    }

    public class VoIPMediaSession : IMediaSession
    {
        public VoIPMediaSession(MediaEndPoints mediaEndPoint)
        {
            Media = mediaEndPoint;
        }

        public MediaEndPoints Media { get; }
        public bool AcceptRtpFromAny { get; set; }
        public bool IsOnHold { get; private set; }
        public AudioExtrasSource AudioExtrasSource { get; } = new();

        public event Action<List<AudioFormat>> OnAudioFormatsNegotiated;

        public Task PutOnHold()
        {
            IsOnHold = true;
            return Task.CompletedTask;
        }

        public void TakeOffHold() => IsOnHold = false;

        public void Dispose() { }
    }
}
