// Stand-in for SIPSorceryMedia.Windows (the Windows microphone and speaker end point of the
// SIPSorcery VoIP stack). The sound devices are hardware this machine lacks and are not rebuilt:
// the end point keeps its pause state; no audio is captured or played.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SIPSorceryMedia.Abstractions;

namespace SIPSorceryMedia.Windows
{
    public class WindowsAudioEndPoint : IAudioSource, IAudioSink
    {
        public WindowsAudioEndPoint(IAudioEncoder audioEncoder, int audioOutDeviceIndex = -1, int audioInDeviceIndex = -1,
            bool disableSource = false, bool disableSink = false, bool useHalfDuplexAudio = false, bool audio16BitPcm = false)
        {
        }

        public bool IsPaused { get; private set; }

        /// <summary>No sound device offers formats here, so there is nothing to restrict.</summary>
        public void RestrictFormats(Func<AudioFormat, bool> filter)
        {
        }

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
