using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Binds ObdenixTile controls to ObdenixTileUserData under the given name.
    /// </summary>
    internal class ObdenixTileDescriptor : ComplexControlDescriptor<ObdenixTile, ObdenixTileUserData>
    {
        public ObdenixTileDescriptor(string name)
            : base(name)
        {
        }
    }
}
