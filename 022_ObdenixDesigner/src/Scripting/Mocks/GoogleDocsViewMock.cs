/*
 * Mock of a Google Docs view control that adds nothing to FrameworkElementMock.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks;

internal class GoogleDocsViewMock : FrameworkElementMock
{
}
