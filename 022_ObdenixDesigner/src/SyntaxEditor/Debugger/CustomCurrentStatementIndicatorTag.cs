/*
 * Subclasses the library's current-statement indicator tag and adds no behavior of its own.
 */
namespace Obdenix.Designer.SyntaxEditor.Debugger;

using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Tagging;
using System.Windows;

public class CustomCurrentStatementIndicatorTag : CurrentStatementIndicatorTag
{
}
