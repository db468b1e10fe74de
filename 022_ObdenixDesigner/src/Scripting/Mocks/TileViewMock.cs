/*
 * Tile view mock that has only the FrameworkElementMock members.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    class TileViewMock : FrameworkElementMock
    {
    }
}
