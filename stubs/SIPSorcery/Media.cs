// Stand-in for the SIPSorcery.Media namespace: the VoIP media session and the audio encoder. No
// RTP is sent here: the session keeps its hold state and the format chosen for
// extra audio, and reading a stream of extra audio consumes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Media
{
    public interface IMediaSession : IDisposable { }

    /// <summary>The audio encoder; no audio is encoded here.</summary>
    public class AudioEncoder : IAudioEncoder
    {
        public AudioEncoder(bool includeLinearFormats = false, bool includeOpus = false, bool includeOpusStereo = false)
        {
        }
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
        }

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
