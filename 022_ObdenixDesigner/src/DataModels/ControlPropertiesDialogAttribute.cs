/*
 * Attribute that names an editor type and, optionally, a data type string and an IgnoreDatasources
 * switch; the properties are read-only and can only be set through the constructors.
 */
using Obdenix.ExtensionKit;
using System;

namespace Obdenix.Designer.DataModels
{
    public class ControlPropertiesDialogAttribute : Attribute
    {
        public Type EditorType { get; }

        public string DataType { get; }

        public bool IgnoreDatasources { get; }

        public ControlPropertiesDialogAttribute()
        {
        }

        public ControlPropertiesDialogAttribute(Type editorType)
        {
            // Every constructor taking an editor type chains here, so the type goes through
            // GetOrThrowIfNull once; the parameterless form leaves EditorType and DataType null
            // and IgnoreDatasources false.
            EditorType = editorType.GetOrThrowIfNull(nameof(editorType));
        }

        public ControlPropertiesDialogAttribute(Type editorType, string dataType) :
            this(editorType)
        {
            DataType = dataType;
        }

        public ControlPropertiesDialogAttribute(Type editorType, bool ignoreDatasources) :
            this(editorType)
        {
            IgnoreDatasources = ignoreDatasources;
        }

        public ControlPropertiesDialogAttribute(Type editorType, string dataType, bool ignoreDatasources) :
            this(editorType)
        {
            DataType = dataType;
            IgnoreDatasources = ignoreDatasources;
        }
    }
}
