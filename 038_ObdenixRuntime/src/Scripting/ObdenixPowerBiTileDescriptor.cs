using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Binds ObdenixPowerBiTile controls to ObdenixPowerBiTileUserData under the given name.
    /// </summary>
    internal class ObdenixPowerBiTileDescriptor : ComplexControlDescriptor<ObdenixPowerBiTile, ObdenixPowerBiTileUserData>
    {
        public ObdenixPowerBiTileDescriptor(string name)
            : base(name)
        {
        }
    }
}
