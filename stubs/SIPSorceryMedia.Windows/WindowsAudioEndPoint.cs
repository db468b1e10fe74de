// Stand-in for SIPSorceryMedia.Windows (the Windows microphone and speaker end point of the
// SIPSorcery VoIP stack). The sound devices are hardware this machine lacks and are not rebuilt:
// the end point keeps the codecs its encoder offers, filtered as the caller asks, and its pause
// state; no audio is captured or played.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SIPSorceryMedia.Abstractions;

namespace SIPSorceryMedia.Windows
{
    public class WindowsAudioEndPoint : IAudioSource, IAudioSink
    {
        private readonly IAudioEncoder _audioEncoder;
        private Func<AudioFormat, bool> _filter = _ => true;

        public WindowsAudioEndPoint(IAudioEncoder audioEncoder, int audioOutDeviceIndex = -1, int audioInDeviceIndex = -1,
            bool disableSource = false, bool disableSink = false, bool useHalfDuplexAudio = false, bool audio16BitPcm = false)
        {
            _audioEncoder = audioEncoder;
            AudioInDeviceIndex = audioInDeviceIndex;
            AudioOutDeviceIndex = audioOutDeviceIndex;
        }

        public int AudioInDeviceIndex { get; }
        public int AudioOutDeviceIndex { get; }
        public bool IsPaused { get; private set; }

        /// <summary>Keeps only the encoder's formats that the filter accepts.</summary>
        public void RestrictFormats(Func<AudioFormat, bool> filter) => _filter = filter ?? (_ => true);

        public List<AudioFormat> GetAudioSourceFormats() => _audioEncoder.SupportedFormats.FindAll(f => _filter(f));

        public MediaEndPoints ToMediaEndPoints() => new MediaEndPoints { AudioSource = this, AudioSink = this };

        public Task PauseAudio()
        {
            IsPaused = true;
            return Task.CompletedTask;
        }

        public Task ResumeAudio()
        {
            IsPaused = false;
            return Task.CompletedTask;
        }
    }
}
