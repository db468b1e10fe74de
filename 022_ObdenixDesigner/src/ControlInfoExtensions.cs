/*
 * Helpers for designer control models (ControlInfo), used by both the screen designer and the
 * template editor. Binding rewriting points bound strings on a model at a new element name and row
 * index, either for a fixed set of control types or for every editor-marked string property found
 * by reflection. Other methods use attributes on the model type to build its visual designer
 * control or its scripting mocks, and compare two models through their serialized JSON.
 * GetContextMenu builds the right-click menu, routing its commands to the MainWindow or
 * EditTemplateDialog view model depending on the kind of designer. The rest compute display
 * labels, icons and nested child controls for lists and trees.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Localization;

namespace Obdenix.Designer;

/// <summary>
/// Holds no fields. GetContextMenu reads global state through MainWindow.Current,
/// EditTemplateDialog.Current and ClipboardHelper, so its result depends on which windows are open
/// and what is on the clipboard.
/// </summary>
internal static class ControlInfoExtensions
{
    /// <summary>
    /// Points the bound properties of a text block, gauge or signal block at row index of
    /// newElementName and keeps the column path of the existing binding. Values that do not parse
    /// as a DesignerBinding are left untouched, as are all other control types.
    /// </summary>
    public static void UpdateControlBindingForTemplate(this ControlInfo model, string newElementName, int index)
    {
        // A null or whitespace element name leaves the model unchanged.
        if (newElementName.IsNotNullOrWhiteSpace())
        {
            // A binding is rewritten when its element name differs, or when it carries an explicit
            // index (Index above -1) that differs from the target. A binding with the matching
            // name and Index -1 is kept as is.
            if (model is TextBlockInfo textBlockInfo && DesignerBinding.TryParse(textBlockInfo.Text, out DesignerBinding textBlockInfoBinding)
                && (textBlockInfoBinding.ElementNameWithParameters != newElementName || (textBlockInfoBinding.Index > -1 && textBlockInfoBinding.Index != index)))
            {
                // The text is rebuilt from scratch. With newElementName "Rows" and index 2 it
                // becomes "{Rows[2]" followed by the column accessor formatted from the old
                // binding path, then "}".
                textBlockInfo.Text = "{" + newElementName + "[" + index + "]" + DesignerBinding.FormatColumnAccessor(textBlockInfoBinding.Path) + "}";
            }
            else if (model is GaugeInfo gauge)
            {
                // Minimum, Maximum and Value are checked independently, so a gauge can end up with
                // only some of them retargeted while literal values stay unchanged.
                if (DesignerBinding.TryParse(gauge.Minimum, out DesignerBinding minimumBinding))
                {
                    if (minimumBinding.ElementNameWithParameters != newElementName || (minimumBinding.Index > -1 && minimumBinding.Index != index))
                    {
                        gauge.Minimum = "{" + newElementName + "[" + index + "]" + DesignerBinding.FormatColumnAccessor(minimumBinding.Path) + "}";
                    }
                }
                if (DesignerBinding.TryParse(gauge.Maximum, out DesignerBinding maximumBinding))
                {
                    if (maximumBinding.ElementNameWithParameters != newElementName || (maximumBinding.Index > -1 && maximumBinding.Index != index))
                    {
                        gauge.Maximum = "{" + newElementName + "[" + index + "]" + DesignerBinding.FormatColumnAccessor(maximumBinding.Path) + "}";
                    }
                }
                if (DesignerBinding.TryParse(gauge.Value, out DesignerBinding valueBinding)
                    && (valueBinding.ElementNameWithParameters != newElementName || (valueBinding.Index > -1 && valueBinding.Index != index)))
                {
                    gauge.Value = "{" + newElementName + "[" + index + "]" + DesignerBinding.FormatColumnAccessor(valueBinding.Path) + "}";
                }
            }
            else if (model is SignalBlockInfo signalBlockInfo && DesignerBinding.TryParse(signalBlockInfo.Value, out DesignerBinding signalBlockInfoBinding)
                && (signalBlockInfoBinding.ElementNameWithParameters != newElementName || (signalBlockInfoBinding.Index > -1 && signalBlockInfoBinding.Index != index)))
            {
                // Uses the same rebuild format as the text block case: the new element name, the
                // bracketed index and the old column path.
                signalBlockInfo.Value = "{" + newElementName + "[" + index + "]" + DesignerBinding.FormatColumnAccessor(signalBlockInfoBinding.Path) + "}";
            }
        }
    }

    /// <summary>
    /// Generic form of UpdateControlBindingForTemplate. Rather than a fixed list of control types,
    /// it scans every public property of the model's runtime type with reflection, so it covers any
    /// control placed in a tile template.
    /// </summary>
    public static void UpdateControlBindingForTileTemplate(this ControlInfo model, string newElementName, int index)
    {
        if (newElementName.IsNotNullOrWhiteSpace())
        {
            // GetProperties returns the public instance and static properties of the concrete
            // type, including inherited ones.
            foreach (var property in model.GetType().GetProperties())
            {
                // Only string properties that carry an EditorAttribute are considered. Those are
                // the ones expected to hold bindable text, and other properties are ignored even
                // if they contain a binding-like string.
                if (property.GetCustomAttributes(typeof(EditorAttribute), false).Length > 0 && property.PropertyType == typeof(string))
                {
                    // A null property value passes null to TryParse, which is expected to report
                    // no binding, so the property stays unchanged.
                    string value = property.GetValue(model)?.ToString();
                    // This uses the same retarget rule as the fixed-type method: a different
                    // element name, or an explicit index that differs from the target.
                    if (DesignerBinding.TryParse(value, out DesignerBinding valueBinding)
                        && (valueBinding.ElementNameWithParameters != newElementName || (valueBinding.Index > -1 && valueBinding.Index != index)))
                    {
                        value = "{" + newElementName + "[" + index + "]" + DesignerBinding.FormatColumnAccessor(valueBinding.Path) + "}";
                        // Writes through reflection, so every qualifying property needs a public
                        // setter or SetValue throws.
                        property.SetValue(model, value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the visual designer control for a model. The model type's AssociatedVisualAttribute
    /// names the visual type, which is instantiated through a constructor that takes the model as
    /// its single argument.
    /// </summary>
    public static DesignerControl CreateControlFromModel(this ControlInfo model)
    {
        // Looks at the attributes of the runtime type, inherited ones included, and the first
        // AssociatedVisualAttribute found wins.
        AssociatedVisualAttribute attribute = model.GetOrThrowIfNull(nameof(model)).GetType().GetCustomAttributes(true).OfType<AssociatedVisualAttribute>().FirstOrDefault();
        // Rejects a missing attribute, a missing type, or a type that does not derive from
        // DesignerControl, all with the same localized message, before any instance is created.
        if (attribute == null || attribute.VisualElementType == null || !attribute.VisualElementType.InheritsOrImplements(typeof(DesignerControl)))
            throw new InvalidOperationException(ResourcesHelper.GetValue("ControlInfoExtensions_VisualElementTypeIsNotDefinedCorrectly_"));
        // Activator.CreateInstance throws MissingMethodException if the visual type has no
        // constructor that accepts the model. The pattern check guards against a result that is
        // not a DesignerControl.
        if (Activator.CreateInstance(attribute.VisualElementType, new object[] { model }) is not DesignerControl control)
            throw new InvalidOperationException(ResourcesHelper.GetValue("ControlInfoExtensions_BaseClassOfVisualElementIsNotOfType_0_").ReplaceWith(typeof(DesignerControl)));
        return control;
    }

    /// <summary>
    /// Decides whether two models are equivalent by comparing their serialized JSON at the top
    /// level. A property present on only one side is still treated as equal when its value is null
    /// or an empty string. For example, {"Name": ""} and {} compare as the same, while {"Name":
    /// "A"} and {} do not.
    /// </summary>
    public static bool CheckIfControlsAreTheSame(ControlInfo control1, ControlInfo control2)
    {
        // Serialization goes through the designer's JsonHelper, so only what that serializer
        // writes takes part in the comparison.
        string tile1Json = Helpers.JsonHelper.SerializeModel(control1);
        string tile2Json = Helpers.JsonHelper.SerializeModel(control2);

        JObject jsonObject1 = JObject.Parse(tile1Json);
        JObject jsonObject2 = JObject.Parse(tile2Json);

        // Handle the case where a token is null
        if (jsonObject1 == null && jsonObject2 == null)
            return true; // Both are null, considered the same

        if (jsonObject1 == null || jsonObject2 == null)
            return false; // One is null and the other is not

        // Check if both tokens are objects (JSON objects) for a deeper comparison
        if (jsonObject1.Type == JTokenType.Object && jsonObject2.Type == JTokenType.Object)
        {
            JObject obj1 = (JObject)jsonObject1;
            JObject obj2 = (JObject)jsonObject2;

            // First pass: every property of the first object must either exist in the second with
            // a deep-equal value, or be null or empty.
            foreach (JProperty property1 in obj1.Properties())
            {
                if (!obj2.TryGetValue(property1.Name, out JToken property2))
                {
                    // A property missing in obj2 counts as equal if it is null or empty in obj1
                    if (IsNullOrEmpty(property1.Value))
                    {
                        continue;
                    }
                    return false; // Missing property in obj2 and not equivalent to null
                }

                // Nested objects and arrays are compared strictly with DeepEquals, so the
                // missing-means-empty leniency applies only to top-level properties.
                if (!JToken.DeepEquals(property1.Value, property2))
                    return false; // Properties are not equal
            }

            // Check if there are additional properties in jsonObject2 that aren't in jsonObject1
            // These should be considered unequal unless they are considered null or empty in obj1
            foreach (JProperty property2 in obj2.Properties())
            {
                // Second pass: only properties absent from the first object need checking here,
                // because shared properties were already compared in the first loop.
                if (!obj1.TryGetValue(property2.Name, out JToken property1))
                {
                    if (!IsNullOrEmpty(property2.Value))
                    {
                        return false; // There's an extra property in obj2 that's not in obj1
                    }
                }
            }

            return true; // All properties match
        }

        // If not, perform a deep comparison of the two tokens
        return JToken.DeepEquals(jsonObject1, jsonObject2); // Comparison logic for non-object tokens
    }

    // Helper method to determine if a token is considered null or empty
    private static bool IsNullOrEmpty(JToken token)
    {
        // Only JSON null and the empty string count as empty. Whitespace strings, empty arrays and
        // empty objects count as real values.
        return token.Type == JTokenType.Null || (token.Type == JTokenType.String && string.IsNullOrEmpty((string)token));
    }

    /// <summary>
    /// Creates the scripting mock objects for a model, keyed by name. The main mock is stored under
    /// "?", and a text block adds a second entry "?_BackgroundBorder" holding a BorderMock. A null
    /// model yields an empty sequence.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, object>> CreateMockObjects(this ControlInfo value)
    {
        Dictionary<string, object> allMocks = new Dictionary<string, object>();
        if (value != null)
        {
            AssociatedMockAttribute? mockAttribute = value.GetType().GetCustomAttributes(true).OfType<AssociatedMockAttribute>().FirstOrDefault();
            // A model type without an AssociatedMockAttribute raises a MessageException naming the
            // model type, with the inner exception message suppressed.
            if (mockAttribute == null)
                throw new MessageException(ResourcesHelper.GetValue("ControlInfoExtensions_NoDescriptionObjectAssociatedWithControlModelOfType_0_ForScr"), value?.GetType().Name ?? "n/a") { ShowInnerExceptionMessage = false };
            // The mock type must live in exactly the same namespace as FrameworkElementMock. A
            // type in a sub-namespace fails this string comparison.
            if (mockAttribute.MockType == null || !mockAttribute.MockType.Namespace.Equals(typeof(FrameworkElementMock).Namespace))
                throw new MessageException(ResourcesHelper.GetValue("ControlInfoExtensions_AssociatedDescriptionObjectForControlModelOfType_0_IsNotCorr"), value?.GetType().Name ?? "n/a") { ShowInnerExceptionMessage = false };
            // A public parameterless constructor is required because the mock is created with
            // Activator.CreateInstance and no arguments.
            if (mockAttribute.MockType.GetConstructor(Type.EmptyTypes) == null)
                throw new MessageException(ResourcesHelper.GetValue("ControlInfoExtensions_AssociatedDescriptionObjectForControlModelOfType_0_MustDefin"), value?.GetType().Name ?? "n/a") { ShowInnerExceptionMessage = false };
            // Dictionary.Add would throw on a duplicate key, but the dictionary is new and each
            // key is added at most once.
            allMocks.Add("?", Activator.CreateInstance(mockAttribute.MockType));

            if (value is TextBlockInfo)
                allMocks.Add("?_BackgroundBorder", new BorderMock());
        }
        // The concrete Dictionary is returned as a sequence of key/value pairs, and callers only
        // enumerate it.
        return allMocks;
    }

    public static FontStyle ToFontStyle(this ControlInfoFontStyles value)
    {
        // Only Italic maps to italic; every other enum value becomes Normal.
        return value == ControlInfoFontStyles.Italic ? FontStyles.Italic : FontStyles.Normal;
    }

    public static FontWeight ToFontWeight(this ControlInfoFontWeights value)
    {
        // Black, Bold, Light and Medium map directly, and every other value, Normal included,
        // falls back to FontWeights.Normal.
        return value switch
        {
            ControlInfoFontWeights.Black => FontWeights.Black,
            ControlInfoFontWeights.Bold => FontWeights.Bold,
            ControlInfoFontWeights.Light => FontWeights.Light,
            ControlInfoFontWeights.Medium => FontWeights.Medium,
            _ => FontWeights.Normal
        };
    }

    /// <summary>
    /// Builds the right-click menu for a control. Commands go to the MainWindow view model for a
    /// ScreenDesigner and mostly to the EditTemplateDialog view model otherwise. Every item targets
    /// the designer and, except where noted, receives the model as its parameter. For any designer
    /// other than ScreenDesigner, EditTemplateDialog.Current must be set, because several items
    /// dereference it.
    /// </summary>
    public static ContextMenu GetContextMenu(this ControlInfo model, Controls.Designer designer)
    {
        #region - PRECONDITIONS -
        // With no designer there is nothing to route commands to, so null is returned and no menu
        // is shown.
        if (designer == null) return null;

        _ = designer is ScreenDesigner ? MainWindow.Current : EditTemplateDialog.Current as Window;
        #endregion

        // In the template editor, a grouped control (GroupNumber above 0) gets the group menu
        // instead, but only when the selection is exactly one group with no loose controls.
        if (designer is TemplateDesigner && EditTemplateDialog.Current != null && model.GroupNumber > 0)
        {
            // The true argument and the out list split the current selection into whole groups and
            // single controls, and both counts decide which menu is built.
            var groups = designer.GetSelectedGroupsAndSingleControls(true, out var otherControls);

            if (groups.Length == 1 && otherControls.Length == 0)
            {
                return EditTemplateDialog.Current.CreateControlGroupContextMenu(groups[0], model, false);
            }
        }



        // From here on the regular per-control menu is built. Items are added in display order,
        // with separators between logical sections.
        ContextMenu contextMenu = new ContextMenu();

        // Opening the menu selects only this control in the main window, so commands act on the
        // clicked control rather than on an earlier multi-selection.
        contextMenu.Opened += (s, e) =>
        {
            MainWindow.Current.SelectControlOnly(model);
        };

        MenuItem item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_Copy");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_Copy");
        item.Icon = "pb_icon_copy";
        // The template editor uses the routed ApplicationCommands.Copy. With CommandTarget set to
        // the designer, the command is handled by the designer's own command bindings.
        item.Command = designer is ScreenDesigner ? MainWindow.Current.ViewModel.CopyControlCommand : ApplicationCommands.Copy;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        item.InputGestureText = "Ctrl+C";
        contextMenu.Items.Add(item);

        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_Delete");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_Delete");
        item.Icon = "pb_icon_bin";
        item.Command = designer is ScreenDesigner ? MainWindow.Current.ViewModel.DeleteControlCommand : EditTemplateDialog.Current.ViewModel.DeleteControlCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        item.InputGestureText = "DEL";
        contextMenu.Items.Add(item);

        contextMenu.Items.Add(new Separator());

        // Only one of Hide or Show appears, chosen by the current Visibility. Both invoke the same
        // toggle command.
        if (model.Visibility)
        {
            item = new MenuItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_Hide");
            AutomationProperties.SetAutomationId(item, "ContextMenu_Control_Hide");
            item.Icon = "pb_icon_hide";
            item.Command = designer is ScreenDesigner ? MainWindow.Current.ViewModel.ShowOrHideControlCommand : EditTemplateDialog.Current.ViewModel.ShowHideControlCommand;
            item.CommandTarget = designer;
            item.CommandParameter = model;
            contextMenu.Items.Add(item);
        }
        else
        {
            item = new MenuItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_Show");
            AutomationProperties.SetAutomationId(item, "ContextMenu_Control_Show");
            item.Icon = "pb_icon_view";
            item.Command = designer is ScreenDesigner ? MainWindow.Current.ViewModel.ShowOrHideControlCommand : EditTemplateDialog.Current.ViewModel.ShowHideControlCommand;
            item.CommandTarget = designer;
            item.CommandParameter = model;
            contextMenu.Items.Add(item);
        }

        // Likewise, Lock or Unlock is chosen by Fixed, and both run the same lock command.
        if (model.Fixed)
        {
            item = new MenuItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_Unlock");
            AutomationProperties.SetAutomationId(item, "ContextMenu_Control_Unlock");
            item.Icon = "pb_icon_unlock";
            item.Command = designer is ScreenDesigner ? MainWindow.Current.ViewModel.LockControlCommand : EditTemplateDialog.Current.ViewModel.LockUnlockControlCommand;
            item.CommandTarget = designer;
            item.CommandParameter = model;
            contextMenu.Items.Add(item);
        }
        else
        {
            item = new MenuItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_Lock");
            AutomationProperties.SetAutomationId(item, "ContextMenu_Control_Lock");
            item.Icon = "pb_icon_lock";
            item.Command = designer is ScreenDesigner ? MainWindow.Current.ViewModel.LockControlCommand : EditTemplateDialog.Current.ViewModel.LockUnlockControlCommand;
            item.CommandTarget = designer;
            item.CommandParameter = model;
            contextMenu.Items.Add(item);
        }

        // Group and Ungroup exist only in the template editor, and only while its dialog is open,
        // because their commands live on that dialog's view model.
        if (designer is TemplateDesigner && EditTemplateDialog.Current != null)
        {
            contextMenu.Items.Add(new Separator());

            item = new MenuItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_Group");
            AutomationProperties.SetAutomationId(item, "ContextMenu_Control_Group");
            item.Icon = "pb_icon_group";
            item.Command = EditTemplateDialog.Current.ViewModel.GroupSelectionCommand;
            item.CommandTarget = designer;
            item.CommandParameter = model;
            item.InputGestureText = "Ctrl+G";
            contextMenu.Items.Add(item);

            item = new MenuItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_Ungroup");
            AutomationProperties.SetAutomationId(item, "ContextMenu_Control_Ungroup");
            item.Icon = "pb_icon_ungroup";
            item.Command = EditTemplateDialog.Current.ViewModel.UngroupSelectionCommand;
            item.CommandTarget = designer;
            item.CommandParameter = model;
            item.InputGestureText = "Ctrl+Shift+G";
            contextMenu.Items.Add(item);
        }

        contextMenu.Items.Add(new Separator());

        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_BringToFront");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_BringToFront");
        item.Icon = "pb_icon_to_front";
        // Each of the four layer-order items picks the main-window or the template-dialog command
        // depending on the designer kind.
        item.Command = designer is ScreenDesigner ? MainWindow.Current.ViewModel.BringControlToFrontCommand : EditTemplateDialog.Current.ViewModel.BringControlToFrontCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        item.InputGestureText = "Alt+Shift+F";
        contextMenu.Items.Add(item);

        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_BringForward");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_BringForward");
        item.Icon = "pb_icon_layer_forwards";
        item.Command = designer is ScreenDesigner ? MainWindow.Current.ViewModel.BringControlForwardCommand : EditTemplateDialog.Current.ViewModel.BringControlForwardCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        item.InputGestureText = "Alt+Ctrl+F";
        contextMenu.Items.Add(item);

        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_SendBackward");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_SendBackward");
        item.Icon = "pb_icon_layer_backwards";
        item.Command = designer is ScreenDesigner ? MainWindow.Current.ViewModel.SendControlBackwardCommand : EditTemplateDialog.Current.ViewModel.SendControlBackwardCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model.Name;
        item.InputGestureText = "Alt+Ctrl+B";
        contextMenu.Items.Add(item);

        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_SendToBack");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_SendToBack");
        item.Icon = "pb_icon_to_back";
        item.Command = designer is ScreenDesigner ? MainWindow.Current.ViewModel.SendControlToBackCommand : EditTemplateDialog.Current.ViewModel.SendControlToBackCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        item.InputGestureText = "Alt+Shift+B";
        contextMenu.Items.Add(item);

        contextMenu.Items.Add(new Separator());
        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_CopyStyle");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_CopyStyle");
        item.Icon = "pb_icon_copy";
        // The style items always use the MainWindow view model commands, in the screen designer
        // and the template editor alike.
        item.Command = MainWindow.Current.ViewModel.CopyStyleCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        item.InputGestureText = "Ctrl+Shift+C";
        contextMenu.Items.Add(item);

        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_PasteStyle");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_PasteStyle");
        item.Icon = "pb_icon_paste";
        item.Command = MainWindow.Current.ViewModel.PasteStyleCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        item.InputGestureText = "Ctrl+Shift+V";
        // Paste Style is enabled only when the clipboard holds a style whose model has exactly the
        // same runtime type as this control. Derived or base types do not qualify.
        item.IsEnabled = ClipboardHelper.TryGetStyle(out _, out object styleModel, null) && model.GetType() == styleModel.GetType();
        contextMenu.Items.Add(item);

        // A snapshot of the selected models is taken once and used both for the enable check and
        // as the command parameter.
        ControlInfo[] controlInfos = designer.SelectedControlModels.ToArray();
        if (ClipboardHelper.CanPasteStyleToAll(controlInfos))
        {
            item = new MenuItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_PasteStyleToSelection");
            AutomationProperties.SetAutomationId(item, "ContextMenu_Control_PasteStyleToSelection");
            item.Icon = "pb_icon_paste";
            item.Command = MainWindow.Current.ViewModel.PasteStyleCommand;
            item.CommandTarget = designer;
            // Unlike the single paste item, this one passes the whole array of selected models, so
            // the command handler must accept an array as well as a single model.
            item.CommandParameter = controlInfos;
            contextMenu.Items.Add(item);
        }

        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_SaveAsDefaultStyle");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_SaveAsDefaultStyle");
        item.Icon = "pb_icon_save";
        item.Command = MainWindow.Current.ViewModel.SaveAsDefaultStyleCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        contextMenu.Items.Add(item);

        // The Convert item appears only when a conversion is registered for this model. Its label
        // and icon come from that conversion's resource keys.
        if (ControlConversionHelper.TryGetConversion(model, out ControlConversionHelper.ConversionInfo conversionInfo))
        {
            // In the template editor the conversion must additionally be flagged
            // AvailableInTemplateEditor.
            if (designer is ScreenDesigner || (designer is TemplateDesigner && conversionInfo.AvailableInTemplateEditor))
            {
                contextMenu.Items.Add(new Separator());

                item = new MenuItem();
                LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), conversionInfo.LabelResourceKey);
                AutomationProperties.SetAutomationId(item, "ContextMenu_Control_Convert");
                item.Icon = conversionInfo.IconResourceKey;
                item.Command = MainWindow.Current.ViewModel.ConvertControlCommand;
                item.CommandTarget = designer;
                // The parameter is a tuple of model and designer, so the handler knows which
                // designer owns the control it replaces.
                item.CommandParameter = (model, designer);
                contextMenu.Items.Add(item);
            }
        }

        contextMenu.Items.Add(new Separator());

        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "DesignerControl_OpenConditionalFormattingDialog");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_EditConditionalFormatting");
        item.Icon = "pb_icon_cf";
        item.Command = MainWindow.Current.ViewModel.OpenConditionalFormattingCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        item.InputGestureText = "Shift+Ctrl+F";
        contextMenu.Items.Add(item);

        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_CopyConditionalFormatting");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_CopyConditionalFormatting");
        item.Icon = "pb_icon_copy";
        item.Command = MainWindow.Current.ViewModel.CopyConditionalFormattingCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        item.InputGestureText = "Ctrl+Alt+C";
        // Copy conditional formatting is enabled only when the model's formatting string is not
        // null or empty.
        item.IsEnabled = !string.IsNullOrEmpty(model.ConditionalFormatting);
        contextMenu.Items.Add(item);

        item = new MenuItem();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "DesignerControl_PasteConditionalFormatting");
        AutomationProperties.SetAutomationId(item, "ContextMenu_Control_PasteConditionalFormatting");
        item.Icon = "pb_icon_paste";
        item.Command = MainWindow.Current.ViewModel.PasteConditionalFormattingCommand;
        item.CommandTarget = designer;
        item.CommandParameter = model;
        item.InputGestureText = "Ctrl+Alt+V";
        // Paste is enabled only when the clipboard currently holds conditional formatting. The
        // check runs once, when the menu is built.
        item.IsEnabled = ClipboardHelper.TryGetConditionalFormatting(out _);
        contextMenu.Items.Add(item);




        // Copy and paste of templates are offered only for the three controls that own an item
        // template.
        if (model is TileInfo or ListView2Info or TileView2Info)
        {
            contextMenu.Items.Add(new Separator());

            item = new MenuItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "_General_CopyTemplate");
            AutomationProperties.SetAutomationId(item, "ContextMenu_Control_CopyTemplate");
            item.Icon = "pb_icon_copy";
            item.Command = MainWindow.Current.ViewModel.CopyTileTemplateCommand;
            item.CommandTarget = designer;
            item.CommandParameter = model;
            contextMenu.Items.Add(item);

            item = new MenuItem();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(item, MenuItem.HeaderProperty), "DesignerControl_PasteTemplate");
            AutomationProperties.SetAutomationId(item, "ContextMenu_Control_PasteTemplate");
            item.Icon = "pb_icon_paste";
            item.Command = MainWindow.Current.ViewModel.PasteTileTemplateCommand;
            item.CommandTarget = designer;
            item.CommandParameter = model;
            contextMenu.Items.Add(item);
        }

        // One script item is added per event of the control, after a separator, and none when the
        // control has no events.
        if (model.Events.Count > 0)
        {
            contextMenu.Items.Add(new Separator());

            foreach (var @event in model.Events)
            {
                item = new MenuItem();
                // The event name is sanitized for the automation id, so names with spaces or
                // punctuation still yield a usable id.
                AutomationProperties.SetAutomationId(item, "ContextMenu_Control_Event_" + SanitizeAutomationIdPart(@event.Name));
                item.Icon = "pb_icon_script";
                // The header is the raw event name, not a localized resource key like the other
                // items.
                item.Header = @event.Name;
                item.Command = MainWindow.Current.ViewModel.EditControlEventScriptCommand;
                item.CommandTarget = designer;
                item.CommandParameter = new EditControlEventScriptEventArgs(@event, model);
                // The "EVENT" tag marks these items so they can be told apart from the fixed
                // entries.
                item.Tag = "EVENT";
                contextMenu.Items.Add(item);
            }
        }

        return contextMenu;
    }

    /// <summary>
    /// Replaces every character other than an ASCII letter, digit or underscore with an underscore.
    /// For example, "On Click!" becomes "On_Click_". A null or whitespace name becomes "Unknown".
    /// </summary>
    private static string SanitizeAutomationIdPart(string name)
    {
        return string.IsNullOrWhiteSpace(name) ? "Unknown" : Regex.Replace(name, "[^a-zA-Z0-9_]", "_");
    }

    /// <summary>
    /// Builds a label for the control. nameInBrackets appends a detail suffix from
    /// GetDisplayNameInBracket. Otherwise the result has the form "Name (TypeLabel)".
    /// </summary>
    public static string GetDisplayName(this ControlInfo value, bool nameInBrackets = true, bool textBlockHandling = false, bool ellipsisHandling = true)
    {
        // The type label comes from a DisplayNameAttribute if one is present. Otherwise the word
        // "Info" is removed from the class name, so "TextBlockInfo" becomes "TextBlock".
        string displayName = (value.GetType().GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().FirstOrDefault())?.DisplayName
                             ?? value.GetOrThrowIfNull(nameof(value)).GetType().Name.Replace("Info", string.Empty);

        if (nameInBrackets)
        {
            if (ellipsisHandling)
            {
                // The suffix is " (Name)" for a named control, a bracketed value like "[Hello]", a
                // simplified binding name, or empty.
                string ellipsis = GetDisplayNameInBracket(value);

                if (ellipsis.IsNotNullOrEmpty())
                {
                    displayName += $" {ellipsis}";
                    // Only a bracketed value is limited to 25 characters. Names and binding
                    // suffixes are kept at full length.
                    if (ellipsis.StartsWith("[") && ellipsis.EndsWith("]"))
                    {
                        // The cut keeps 21 characters and appends "...]", so the closing bracket
                        // survives. See CheckTextLength for the arithmetic.
                        displayName = CheckTextLength(displayName, 25);
                    }
                }

            }
            else
                displayName += GetDisplayNameInBracket(value);

            return displayName;
        }
        else
        {
            // An unnamed control gives a leading space, as in " (TextBlock)".
            string name = string.Empty;
            if (value.Name.IsNotNullOrWhiteSpace()) name = value.Name;
            return name + " (" + displayName + ")";
        }
    }

    /// <summary>
    /// Shortens text to exactly maxLength characters by ending it with "...]". For maxLength 25, a
    /// 30-character string keeps its first 21 characters plus the 4-character suffix. maxLength
    /// must be at least 4 for the Substring call.
    /// </summary>
    public static string CheckTextLength(string text, int maxLength)
    {
        if (text.Length > maxLength)
        {
            // The suffix assumes the text is a bracketed value, because it restores the closing
            // bracket.
            text = text.Substring(0, maxLength - 4) + "...]";
        }
        return text;
    }

    /// <summary>
    /// Returns the detail shown after a control's type label. A control's Name wins. Otherwise a
    /// type-specific value is used, such as its text, resource file name, bound source or checked
    /// state.
    /// </summary>
    public static string GetDisplayNameInBracket(this ControlInfo value)
    {
        // The named form has a leading space and round brackets, unlike the square-bracketed
        // values below.
        if (!value.Name.IsNullOrWhiteSpace()) return $" ({value.Name})";

        string displayName = "";
        // The switch compares ControlTypeName with class names. A model whose ControlTypeName is
        // not one of these names leaves displayName empty, and the method returns "".
        switch (value.ControlTypeName)
        {
            // Display *Text
            case nameof(TextBlockInfo): displayName = ((TextBlockInfo)value).Text; break;
            case nameof(ButtonInfo): displayName = ((ButtonInfo)value).Text; break;
            case nameof(TextBoxInfo): displayName = ((TextBoxInfo)value).Text; break;

            // Display *Source
            case nameof(ImageInfo): displayName = ((ImageInfo)value).Resource?.FileName; break;
            case nameof(VideoInfo): displayName = ((VideoInfo)value).Resource?.FileName; break;
            case nameof(WebViewInfo): displayName = ((WebViewInfo)value).Source; break;
            case nameof(DrawingAreaInfo): DrawingAreaInfo url = (DrawingAreaInfo)value; break;
            case nameof(PDFViewerInfo): displayName = ((PDFViewerInfo)value).Resource?.FileName; break;
            case nameof(ExcelViewerInfo): displayName = ((ExcelViewerInfo)value).Resource?.FileName; break;
            case nameof(IconViewInfo): displayName = ((IconViewInfo)value).IconName; break;
            case nameof(RichTextInfo): displayName = ((RichTextInfo)value).Resource?.FileName; break;
            case nameof(QRCodeInfo): displayName = ((QRCodeInfo)value).Value; break;
            case nameof(TileInfo):
                TileInfo tileInfo = (TileInfo)value;
                // A tile bound as "{Orders}" with SourceIndex 3 shows "{Orders[3]}". A source that
                // is not wrapped in braces shows nothing.
                if (tileInfo.Source.IsNullOrEmpty() != true && tileInfo.Source.StartsWith("{") && tileInfo.Source.EndsWith("}"))
                    displayName = "{" + tileInfo.Source.Substring(1, tileInfo.Source.Length - 2) + "[" + tileInfo.SourceIndex + "]}";
                break;
            case nameof(ListView2Info): displayName = ControlInfoHelper.GetBoundSourceName(((ListView2Info)value).Source); break;
            case nameof(TileView2Info): displayName = ControlInfoHelper.GetBoundSourceName(((TileView2Info)value).Source); break;

            // Display *Value
            case nameof(SignalBlockInfo): displayName = ((SignalBlockInfo)value).Value; break;
            case nameof(SliderInfo): displayName = ((SliderInfo)value).Value; break;
            case nameof(ToggleSwitchInfo):
                ToggleSwitchInfo toggleSwitchInfo = (ToggleSwitchInfo)value;
                // The literal strings "True" and "False" become "checked" and "unchecked". Any
                // other value, such as a binding expression, is shown as written. The same rule
                // applies to check boxes and radio buttons.
                displayName = toggleSwitchInfo.IsOn == "True" ? "checked" :
                                toggleSwitchInfo.IsOn == "False" ? "unchecked" : toggleSwitchInfo.IsOn;
                break;
            case nameof(CheckBoxInfo):
                CheckBoxInfo checkBoxInfo = (CheckBoxInfo)value;
                displayName = checkBoxInfo.IsChecked == "True" ? "checked" :
                                checkBoxInfo.IsChecked == "False" ? "unchecked" : checkBoxInfo.IsChecked;
                break;
            case nameof(RadioButtonInfo):
                RadioButtonInfo radioButtonInfo = (RadioButtonInfo)value;
                displayName = radioButtonInfo.IsChecked == "True" ? "checked" :
                                radioButtonInfo.IsChecked == "False" ? "unchecked" : radioButtonInfo.IsChecked;
                break;

            // Display Gauge*Value
            case nameof(SfLinearGaugeInfo): displayName = ((SfLinearGaugeInfo)value).Value; break;
            case nameof(SfCircularGaugeInfo): displayName = ((SfCircularGaugeInfo)value).Value; break;

            // Chart
            case nameof(SfChartInfo): displayName = ((SfChartInfo)value).Series.FirstOrDefault()?.DisplayName; break;

            // Timeline
            case nameof(TimelineGridInfo): displayName = ((TimelineGridInfo)value).Source; break;

            case nameof(TableGridInfo): displayName = ControlInfoHelper.GetBoundSourceName(((TableGridInfo)value).Source); break;
            case nameof(ComboBoxInfo): displayName = ((ComboBoxInfo)value).Source; break;
            case nameof(TextTickerInfo): displayName = ((TextTickerInfo)value).Text; break;

            case nameof(SfDatePickerInfo):
                var datePickerInfo = (SfDatePickerInfo)value;
                // The stored value must match InputFormat exactly, using the invariant culture. If
                // parsing fails, the label stays empty rather than showing the raw string.
                if (DateTime.TryParseExact(
                        datePickerInfo.Value,
                        datePickerInfo.InputFormat,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out var dateTime))
                {
                    displayName = FormatDateTimeSafe(dateTime, datePickerInfo.OutputFormat);
                }
                break;

            case nameof(SfTimePickerInfo):
                var timePickerInfo = (SfTimePickerInfo)value;
                if (DateTime.TryParseExact(
                        timePickerInfo.Value,
                        timePickerInfo.InputFormat,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out var timeDateTime))
                {
                    displayName = FormatDateTimeSafe(timeDateTime, timePickerInfo.OutputFormat);
                }
                break;
        }

        // Values wrapped in braces are treated as bindings and simplified by QueryHelper. Anything
        // else is put in square brackets, and an empty value yields "".
        if (displayName.IsNullOrEmpty()) return "";
        else if (displayName.StartsWith("{") && displayName.EndsWith("}"))
            return QueryHelper.SimplifyQueryListName(displayName);
        else
            return "[" + displayName + "]";
    }

    /// <summary>
    /// Formats a date for display without throwing. A null or empty format, or an invalid one,
    /// yields "". Formatting uses the current culture.
    /// </summary>
    private static string FormatDateTimeSafe(DateTime date, string format)
    {
        // Without this check an empty format would fall through to DateTime's default full format.
        if (string.IsNullOrEmpty(format))
            return string.Empty;

        // Single-character specifiers must be prefixed with '%'
        string effectiveFormat = format.Length == 1 ? "%" + format : format;

        // The "%" prefix turns a one-letter format into a custom specifier, so "d" with the prefix
        // yields the day number (for example "5") instead of the short date pattern.
        try
        {
            return date.ToString(effectiveFormat);
        }
        catch (FormatException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// A null model yields null. Otherwise the icon is looked up from the model's runtime type.
    /// </summary>
    public static string GetDisplayIcon(this ControlInfo value)
    {
        return value?.GetType().GetDisplayIcon();
    }

    /// <summary>
    /// Must name the same four types that GetSubControls walks, so that callers checking this first
    /// never miss or gain children.
    /// </summary>
    public static bool HasSubControls(this ControlInfo model)
    {
        return model is LiveTileBoxInfo or TileInfo or ListView2Info or TileView2Info;
    }

    /// <summary>
    /// Lazily yields the child controls: all controls of every tile for a live tile box, or the
    /// template controls for the three template-owning controls. Any other model yields nothing.
    /// With onlyNamedControls set, children without a non-whitespace Name are skipped.
    /// </summary>
    public static IEnumerable<ControlInfo> GetSubControls(this ControlInfo model, bool onlyNamedControls = false)
    {
        // Because this is an iterator, the collections are read while the caller enumerates.
        // Changing them during enumeration throws.
        if (model is LiveTileBoxInfo liveTileBox)
        {
            foreach (var liveTile in liveTileBox.Tiles)
            {
                foreach (var control in liveTile.Controls)
                {
                    // A live tile box flattens its tiles in order, so the children of the first
                    // tile come before those of the second.
                    if (!onlyNamedControls || control.Name.IsNotNullOrWhiteSpace())
                        yield return control;
                }
            }
        }
        else if (model is TileInfo tileInfo)
        {
            foreach (var control in tileInfo.Template.Controls)
            {
                if (!onlyNamedControls || control.Name.IsNotNullOrWhiteSpace())
                    yield return control;
            }
        }
        else if (model is ListView2Info listView2Info)
        {
            foreach (var control in listView2Info.Template.Controls)
            {
                if (!onlyNamedControls || control.Name.IsNotNullOrWhiteSpace())
                    yield return control;
            }
        }
        else if (model is TileView2Info tileView2Info)
        {
            foreach (var control in tileView2Info.Template.Controls)
            {
                if (!onlyNamedControls || control.Name.IsNotNullOrWhiteSpace())
                    yield return control;
            }
        }
    }
}
