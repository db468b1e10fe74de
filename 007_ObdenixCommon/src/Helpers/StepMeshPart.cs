/*
 * Holds a mesh part's index, name and path, with null name or path stored as "", and derives a
 * group from the last path segment.
 */
using System;

namespace Obdenix.Common.Helpers
{
    public sealed class StepMeshPart
    {
        public StepMeshPart(int index, string name, string path)
        {
            Index = index;
            Name = name ?? string.Empty;
            Path = path ?? string.Empty;
        }

        public int Index { get; }
        public string Name { get; }
        public string Path { get; }

        /// <summary>
        /// Text after the last '/', for example "Asm/Body/Bolt" gives "Bolt"; a path without '/' is
        /// returned whole, and one ending in '/' gives "".
        /// </summary>
        public string Group
        {
            get
            {
                if (Path.Length == 0) return string.Empty;
                int slash = Path.LastIndexOf('/');
                if (slash >= 0) return Path.Substring(slash + 1);
                return Path;
            }
        }
    }
}
