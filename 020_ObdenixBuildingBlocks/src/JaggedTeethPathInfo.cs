/*
 * An immutable width, height and path string for a jagged edge; the renderer continues down row
 * height minus teeth height after appending such a path.
 */
#nullable enable

using System.IO;

namespace Obdenix.BuildingBlocks
{
    public class JaggedTeethPathInfo
    {
        public double Width { get; }
        public double Height { get; }
        public string Path { get; }

        public JaggedTeethPathInfo(double width, double height, string path)
        {
            Width = width;
            Height = height;
            Path = path;
        }
    }
}
