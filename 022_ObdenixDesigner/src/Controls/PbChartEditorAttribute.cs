/*
 * Names the editor type that PbChartEditor creates for a chart info type; without an argument,
 * Editor stays null.
 */
using System;

namespace Obdenix.Designer.Controls;

public class PbChartEditorAttribute : Attribute
{
    public Type Editor { get; }

    public PbChartEditorAttribute()
    {
    }

    public PbChartEditorAttribute(Type editor)
    {
        Editor = editor.GetOrThrowIfNull(nameof(editor));
    }
}
