// Stand-in for Vlc.DotNet.Core: the media player that wraps the native libVLC library. libVLC is a
// renderer/device host these machines lack, so this player keeps the media it was given and its
// mute setting, but nothing plays: IsPlaying stays false, no snapshot is taken and the end of the
// media is never reached.
namespace Vlc.DotNet.Core;

public sealed class VlcMediaPlayerEndReachedEventArgs : EventArgs
{
}

public sealed class AudioManagement
{
    public bool IsMute { get; set; }
}

public sealed class VlcMediaPlayer : IDisposable
{
    public VlcMediaPlayer(DirectoryInfo vlcLibDirectory, string[] options)
    {
    }

    public AudioManagement Audio { get; } = new();

    /// <summary>Without libVLC nothing plays.</summary>
    public bool IsPlaying() => false;

    private string _mrl;

    /// <summary>Length of the current media in ms; -1 while no media is open.</summary>
    public long Length => _mrl == null ? -1 : 0;

    /// <summary>Nothing plays, so the end of the media is never reached.</summary>
    public event EventHandler<VlcMediaPlayerEndReachedEventArgs> EndReached
    {
        add { }
        remove { }
    }

    public void Play()
    {
    }

    public void Play(string mrl, params string[] options) => _mrl = mrl;

    public void Play(Uri uri, params string[] options) => Play(uri.ToString(), options);

    public void Pause()
    {
    }

    public void Stop()
    {
    }

    public bool TakeSnapshot(int number, string path, uint width, uint height) => false;

    public void Dispose()
    {
    }
}
