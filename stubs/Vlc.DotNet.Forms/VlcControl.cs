// Stand-in for Vlc.DotNet.Forms: the WinForms control that shows libVLC's video. A plain control
// with no rendering of its own; the player (stand-in of Vlc.DotNet.Core) is made at EndInit from
// VlcLibDirectory and VlcMediaplayerOptions.
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Vlc.DotNet.Core;

namespace Vlc.DotNet.Forms;

public class VlcControl : Control, ISupportInitialize
{
    public DirectoryInfo VlcLibDirectory { get; set; }
    public string[] VlcMediaplayerOptions { get; set; }
    public VlcMediaPlayer VlcMediaPlayer { get; private set; }

    public AudioManagement Audio => VlcMediaPlayer?.Audio;
    public bool IsPlaying => VlcMediaPlayer?.IsPlaying() ?? false;
    public long Length => VlcMediaPlayer?.Length ?? -1;

    public event EventHandler<VlcMediaPlayerEndReachedEventArgs> EndReached;

    public void BeginInit()
    {
    }

    public void EndInit()
    {
        VlcMediaPlayer = new VlcMediaPlayer(VlcLibDirectory, VlcMediaplayerOptions ?? []);
        VlcMediaPlayer.EndReached += (s, e) => EndReached?.Invoke(this, e);
    }

    public void Play() => VlcMediaPlayer?.Play();
    public void Play(string mrl, params string[] options) => VlcMediaPlayer?.Play(mrl, options);
    public void Play(Uri uri, params string[] options) => VlcMediaPlayer?.Play(uri, options);
    public void Pause() => VlcMediaPlayer?.Pause();
    public void Stop() => VlcMediaPlayer?.Stop();
    public bool TakeSnapshot(string path, uint width, uint height) => VlcMediaPlayer?.TakeSnapshot(0, path, width, height) ?? false;
}
