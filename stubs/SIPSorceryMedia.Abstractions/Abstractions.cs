// Stand-in for SIPSorceryMedia.Abstractions (audio formats and media end points shared by the
// SIPSorcery VoIP stack and its platform audio packages). Only the members Obdenix.Runtime uses.
using System.Collections.Generic;

namespace SIPSorceryMedia.Abstractions
{
    public enum AudioSamplingRatesEnum
    {
        Rate8KHz = 8000,
        Rate16KHz = 16000
    }

    /// <summary>An audio codec as offered in SDP: its name and clock rate.</summary>
    public class AudioFormat
    {
        public AudioFormat(string formatName, int clockRate)
        {
            FormatName = formatName;
            ClockRate = clockRate;
        }

        public string FormatName { get; }
        public int ClockRate { get; }

        public override string ToString() => $"{FormatName}/{ClockRate}";
    }

    public interface IAudioEncoder
    {
    }

    public interface IAudioSource { }

    public interface IAudioSink { }

    /// <summary>The audio source and sink a media session sends from and plays to.</summary>
    public class MediaEndPoints
    {
        public IAudioSource AudioSource { get; set; }
        public IAudioSink AudioSink { get; set; }
    }
}
