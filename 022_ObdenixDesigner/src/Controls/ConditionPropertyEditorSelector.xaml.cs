/*
 * Swaps in the editor control for the property chosen in a then block. When SelectedProperty
 * changes, the ThenBlockItem in DataContext gets a default value where needed, an IConditionEditor
 * is picked from the property's declared editor type or else from its CLR type, and the control it
 * resolves is placed in ControlEditorHolder. The chosen editor is kept on the property as
 * EditorInstance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for ConditionPropertyEditorSelector.xaml
/// </summary>
public partial class ConditionPropertyEditorSelector : UserControl
{
    public ConditionPropertyEditorSelector()
    {
        this.InitializeComponent();
    }

    public FrameworkElement CurrentContent { get; set; }

    public static readonly DependencyProperty SelectedPropertyProperty =
        DependencyProperty.Register(
            nameof(SelectedProperty),
            typeof(ThenBlockItemProperty),
            typeof(ConditionPropertyEditorSelector),
            new PropertyMetadata(null, OnSelectedPropertyChanged)
        );

    /// <summary>
    /// The change handler uses this directly, so a ThenBlockItem must be the DataContext before
    /// SelectedProperty is set.
    /// </summary>
    private ThenBlockItem ThenBlockItem => DataContext as ThenBlockItem;

    public ThenBlockItemProperty SelectedProperty
    {
        get => (ThenBlockItemProperty)GetValue(SelectedPropertyProperty);
        set => SetValue(SelectedPropertyProperty, value);
    }

    private static void OnSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionPropertyEditorSelector)?.OnSelectedPropertyChanged(
            e.OldValue as ThenBlockItemProperty,
            e.NewValue as ThenBlockItemProperty
        );
    }

    private void OnSelectedPropertyChanged(
        ThenBlockItemProperty oldRuleProperty,
        ThenBlockItemProperty newRuleProperty
    )
    {
        // A value already stored is kept when the first property is assigned, as when an existing
        // rule is shown; a later switch, or an empty value, resets it to the new property's
        // default.
        if (oldRuleProperty != null || ThenBlockItem.Value == null)
        {
            ThenBlockItem.Value = newRuleProperty.DefaultValue;
        }

        FrameworkElement editorControl = null;
        IConditionEditor editor = null;

        if (newRuleProperty.Editor != null)
        {
            // Editor holds a type created through its parameterless constructor; it must implement
            // IConditionEditor or the cast throws.
            editor = (IConditionEditor)Activator.CreateInstance(newRuleProperty.Editor);
            editorControl = editor.ResolveEditor(ThenBlockItem);
        }
        else
        {
            // Animation gets no editor here, so the holder is emptied.
            if (newRuleProperty.PropertyName != "Animation")
            {
                switch (Type.GetTypeCode(newRuleProperty.PropertyType))
                {
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                        editor = new ConditionNonNegativeIntegerUpDownEditor();
                        editorControl = editor.ResolveEditor(ThenBlockItem);
                        break;
                    case TypeCode.Double:
                        editor = new ConditionNonNegativeDoubleUpDownEditor();
                        editorControl = editor.ResolveEditor(ThenBlockItem);
                        break;
                }

                // String and Boolean type codes are not among the switch cases, so at most one
                // branch picks an editor; other types, such as Single or Decimal, leave both null
                // and empty the holder.
                if (newRuleProperty.PropertyType == typeof(string))
                {
                    editor = new ConditionStringEditor();
                    editorControl = editor.ResolveEditor(ThenBlockItem);
                }
                else if (newRuleProperty.PropertyType == typeof(bool))
                {
                    editor = new ConditionBooleanEditor();
                    editorControl = editor.ResolveEditor(ThenBlockItem);
                }
            }
        }

        newRuleProperty.EditorInstance = editor;
        ControlEditorHolder.Content = editorControl;
    }
}
