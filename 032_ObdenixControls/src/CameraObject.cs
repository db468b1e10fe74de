using System.Collections.Generic;

namespace Obdenix.Controls
{
    /// <summary>
    /// A video capture device as PBMediaElement lists it: its name (shown in the camera selector and
    /// handed to VLC's DirectShow input) and the frame sizes and rates it supports.
    /// </summary>
    public class CameraObject
    {
        public string Name { get; set; }

        public List<CameraVideoSettings> AllowedVideoSettings { get; } = [];
    }

    /// <summary>One capture mode of a camera: a frame size at its maximum frame rate.</summary>
    public class CameraVideoSettings
    {
        public System.Drawing.Size VideoSize { get; set; }

        public int FrameRate { get; set; }
    }
}
