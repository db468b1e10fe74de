using System.Windows;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Creates the value editor of a rule's THEN block; <see cref="ConditionEditor{T}"/> implements it.
/// </summary>
public interface IConditionEditor
{
    FrameworkElement ResolveEditor(ThenBlockItem thenBlockItem);

    /// <summary>The THEN block's value as the text the rule stores.</summary>
    string GetStringValueFromEditorValue(ThenBlockItem thenBlockItem);
}
