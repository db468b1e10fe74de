using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// Script view of a drop-down list: only the enabled flag and the selected value are exposed.
/// </summary>
internal class ComboBoxMock : FrameworkElementMock
{
    [MockDisplay("Loc _General_IsEnabled")]
    public bool IsEnabled { get; set; }

    [MockDisplay("Loc ComboBoxMock_SelectedValue")]
    public string SelectedValue { get; set; } = string.Empty;
}
