// Stand-in for Vlc.DotNet.Core: the media player that wraps the native libVLC library. libVLC is a
// renderer/device host these machines lack, so this player keeps its state (playing, muted,
// length) and raises EndReached when stopped, but decodes and shows nothing.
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
        VlcLibDirectory = vlcLibDirectory;
        Options = options;
    }

    public DirectoryInfo VlcLibDirectory { get; }
    public string[] Options { get; }
    public AudioManagement Audio { get; } = new();
    private bool _isPlaying;

    public bool IsPlaying() => _isPlaying;
    public string Mrl { get; private set; }

    /// <summary>Length of the current media in ms; -1 while no media is open.</summary>
    public long Length => Mrl == null ? -1 : 0;

    public event EventHandler<VlcMediaPlayerEndReachedEventArgs> EndReached;

    public void Play() => _isPlaying = Mrl != null;

    public void Play(string mrl, params string[] options)
    {
        Mrl = mrl;
        _isPlaying = true;
    }

    public void Play(Uri uri, params string[] options) => Play(uri.ToString(), options);

    public void Pause() => _isPlaying = false;

    public void Stop()
    {
        var wasPlaying = _isPlaying;
        _isPlaying = false;
        if (wasPlaying)
            EndReached?.Invoke(this, new VlcMediaPlayerEndReachedEventArgs());
    }

    public bool TakeSnapshot(int number, string path, uint width, uint height) => false;

    public void Dispose() => _isPlaying = false;
}
