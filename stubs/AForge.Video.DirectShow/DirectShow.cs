// Stand-in for AForge.Video.DirectShow: enumeration of DirectShow video capture devices. Capture
// devices are hardware these machines lack, so the device list is empty and a device reports no
// capabilities.
using System.Collections;
using System.Drawing;

namespace AForge.Video.DirectShow;

public static class FilterCategory
{
    public static readonly Guid VideoInputDevice = new("860BB310-5D01-11D0-BD3B-00A0C911CE86");
}

public class FilterInfo
{
    public FilterInfo(string monikerString)
    {
        MonikerString = monikerString;
        Name = monikerString;
    }

    public string Name { get; }
    public string MonikerString { get; }
}

public class FilterInfoCollection : CollectionBase
{
    public FilterInfoCollection(Guid category)
    {
        // No DirectShow here: no filters of any category.
    }
}

public class VideoCapabilities
{
    public Size FrameSize { get; init; }
    public int MaximumFrameRate { get; init; }
}

public class VideoCaptureDevice
{
    public VideoCaptureDevice(string deviceMoniker)
    {
    }

    public VideoCapabilities[] VideoCapabilities { get; } = [];
}
