/*
 * Linear gauge mock that takes its range, value and bar colors from SfGaugeMock.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    class SfLinearGaugeMock : SfGaugeMock
    {       
    }
}
