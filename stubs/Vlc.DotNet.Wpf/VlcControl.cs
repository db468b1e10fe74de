// Stand-in for Vlc.DotNet.Wpf: the WPF control that shows libVLC's video. A plain control with no
// rendering of its own; its source provider creates the stand-in player of Vlc.DotNet.Core.
using System.IO;
using System.Windows.Controls;
using Vlc.DotNet.Core;

namespace Vlc.DotNet.Wpf;

public sealed class VlcVideoSourceProvider : IDisposable
{
    public VlcMediaPlayer MediaPlayer { get; private set; }

    public void CreatePlayer(DirectoryInfo vlcLibDirectory, params string[] options)
    {
        MediaPlayer = new VlcMediaPlayer(vlcLibDirectory, options);
    }

    public void Dispose() => MediaPlayer?.Dispose();
}

public class VlcControl : UserControl, IDisposable
{
    public VlcVideoSourceProvider SourceProvider { get; } = new();

    public void Dispose() => SourceProvider.Dispose();
}
