/*
 * Marks an info class with the editor type that PbControlEditor creates for a single selection,
 * and optionally the type for a same-type multiple selection.
 */
using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    public class PbControlEditorAttribute : Attribute
    {
        public Type Editor { get; }
        
        public Type? MultipleControlEditor { get; }

        /// <summary>
        /// Leaves Editor null, so PbControlEditor falls back to EmptyInfoEditor for classes marked
        /// this way.
        /// </summary>
        public PbControlEditorAttribute()
        {
        }

        public PbControlEditorAttribute(Type editor)
        {
            Editor = editor.GetOrThrowIfNull(nameof(editor));
        }

        public PbControlEditorAttribute(Type editor, Type multipleControlEditor)
        {
            Editor = editor.GetOrThrowIfNull(nameof(editor));
            MultipleControlEditor = multipleControlEditor.GetOrThrowIfNull(nameof(multipleControlEditor));
        }
    }
}
