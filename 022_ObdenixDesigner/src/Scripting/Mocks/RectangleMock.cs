/*
 * Rectangle mock that takes all of its shape members from ShapeMock.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    class RectangleMock : ShapeMock
    {

    }

}
