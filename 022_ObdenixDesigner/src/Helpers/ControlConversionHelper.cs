/*
 * Turns a canvas control into a related control type by replacing its model with a new one built
 * from a per-type table. Convert looks up the table entry for the model's exact runtime type and
 * checks that the current designer allows it. Inside one undo scope it removes the old control and
 * inserts the new one at the same surface index and group position. CreateConverted builds the
 * replacement in a fixed order: a default model from the target's visual, then identity fields,
 * then same-named properties found by reflection, then the entry's semantic map, whose values win
 * because it runs last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Central catalogue of compatible canvas-control conversions.
    ///
    /// Behavior is catalogue-driven by source model type: exact source model, target
    /// type, target AssociatedVisual, shared properties and optional semantic map. Semantic maps
    /// translate meaning only (gauge cap, toggle colors).
    /// New conversions are appended here without UI special cases.
    /// </summary>
    internal static class ControlConversionHelper
    {
        // Linear gauge bar corner radius used when the circular gauge has a rounded cap.
        private const double LinearGaugeRoundedRadius = 8.0d;

        /// <summary>
        /// Properties handled by CopyIdentity and therefore skipped when copying same-named properties.
        /// Width and Height are only copied when the ConversionInfo keeps the size.
        /// </summary>
        private static readonly HashSet<string> IdentityProperties = new HashSet<string>()
        {
            nameof(ControlInfo.ID),
            nameof(ControlInfo.Name),
            nameof(ControlInfo.Visibility),
            nameof(ControlInfo.Fixed),
            nameof(ControlInfo.Layer),
            nameof(ControlInfo.Margin),
            nameof(ControlInfo.Background),
            nameof(ControlInfo.Events),
            nameof(ControlInfo.Animation),
            nameof(ControlInfo.AnimationLoopType),
            nameof(ControlInfo.Title),
            nameof(ControlInfo.Subtitle),
            nameof(ControlInfo.ShadowDepth),
            nameof(ControlInfo.GroupNumber),
            nameof(ControlInfo.Padding),
            nameof(ControlInfo.ConditionalFormatting),
            nameof(ControlInfo.PackageExplorerItemInfo),
            nameof(ControlInfo.SourceControlId),
            nameof(ControlInfo.Width),
            nameof(ControlInfo.Height),
        };

        /// <summary>
        /// Keyed by exact model type, so a subclass of a listed type gets no conversion. Each of
        /// the three pairs converts both ways. Only the gauge pair resets size to the target's
        /// defaults, only the check box pair drops conditional formatting, and only the list pair
        /// is limited to the screen designer.
        /// </summary>
        private static readonly Dictionary<Type, ConversionInfo> Conversions = new Dictionary<Type, ConversionInfo>()
        {
            [typeof(SfLinearGaugeInfo)] = new ConversionInfo(
                typeof(SfCircularGaugeInfo),
                "_General_ConvertToCircularGauge",
                "pb_control_circular_gauge",
                keepSize: false,
                preserveConditionalFormatting: true,
                availableInTemplateEditor: true,
                semanticMap: MapLinearGaugeToCircularGauge),
            [typeof(SfCircularGaugeInfo)] = new ConversionInfo(
                typeof(SfLinearGaugeInfo),
                "_General_ConvertToLinearGauge",
                "pb_control_linear_gauge",
                keepSize: false,
                preserveConditionalFormatting: true,
                availableInTemplateEditor: true,
                semanticMap: MapCircularGaugeToLinearGauge),
            [typeof(ListView2Info)] = new ConversionInfo(
                typeof(TileView2Info),
                "_General_ConvertToStyledTile",
                "pb_control_tile_view",
                keepSize: true,
                preserveConditionalFormatting: true,
                availableInTemplateEditor: false,
                semanticMap: MapListToTile),
            [typeof(TileView2Info)] = new ConversionInfo(
                typeof(ListView2Info),
                "_General_ConvertToStyledList",
                "pb_control_list_view",
                keepSize: true,
                preserveConditionalFormatting: true,
                availableInTemplateEditor: false,
                semanticMap: MapTileToList),
            [typeof(CheckBoxInfo)] = new ConversionInfo(
                typeof(ToggleSwitchInfo),
                "_General_ConvertToToggleSwitch",
                "pb_control_toggle_switch",
                keepSize: true,
                preserveConditionalFormatting: false,
                availableInTemplateEditor: true,
                semanticMap: MapCheckBoxToToggle),
            [typeof(ToggleSwitchInfo)] = new ConversionInfo(
                typeof(CheckBoxInfo),
                "_General_ConvertToCheckBox",
                "pb_control_check_box",
                keepSize: true,
                preserveConditionalFormatting: false,
                availableInTemplateEditor: true,
                semanticMap: MapToggleToCheckBox),
        };

        /// <summary>
        /// Immutable description of one conversion. The label and icon are resource keys, and the
        /// resolved label also names the undo action.
        /// </summary>
        internal sealed class ConversionInfo
        {
            public ConversionInfo(
                Type targetType,
                string labelResourceKey,
                string iconResourceKey,
                bool keepSize,
                bool preserveConditionalFormatting,
                bool availableInTemplateEditor,
                Action<ControlInfo, ControlInfo> semanticMap)
            {
                TargetType = targetType;
                LabelResourceKey = labelResourceKey;
                IconResourceKey = iconResourceKey;
                KeepSize = keepSize;
                PreserveConditionalFormatting = preserveConditionalFormatting;
                AvailableInTemplateEditor = availableInTemplateEditor;
                SemanticMap = semanticMap;
            }

            public Type TargetType { get; }
            public string LabelResourceKey { get; }
            public string IconResourceKey { get; }
            public bool KeepSize { get; }
            public bool PreserveConditionalFormatting { get; }
            public bool AvailableInTemplateEditor { get; }
            public Action<ControlInfo, ControlInfo> SemanticMap { get; }
        }

        /// <summary>
        /// Returns false, with a null conversion, when the model is null or its type has no entry.
        /// </summary>
        public static bool TryGetConversion(ControlInfo model, out ConversionInfo conversion)
        {
            conversion = null;
            return model != null && Conversions.TryGetValue(model.GetType(), out conversion);
        }

        public static void Convert(ControlInfo model, Controls.Designer designer)
        {
            if (!TryGetConversion(model, out ConversionInfo conversion))
                return;
            if (designer == null || designer.Model == null)
                return;
            // Designers other than ScreenDesigner run only conversions marked
            // AvailableInTemplateEditor, so list and tile conversions stop here.
            if (!(designer is Controls.ScreenDesigner) && !conversion.AvailableInTemplateEditor)
                return;

            RootInfo root = designer.Model;

            // Position is captured before removal, because removing the control would shift the
            // indices that the insert must reuse.
            int originalIndex = root.CalculateControlIndexForSurface(model);
            int originalGroup = model.GroupNumber;
            int originalGroupIndex = root.CalculateGroupIndexForControl(model);

            // Falls back to screen 0 when no main window is available.
            int screenIndex = MainWindow.Current?.ViewModel.CurrentScreenIndex ?? 0;
            // Built before the undo scope opens, so an exception while creating the model is
            // thrown before anything is removed.
            ControlInfo converted = CreateConverted(model, conversion);

            string actionName = ResourcesHelper.GetValue(conversion.LabelResourceKey);
            // Remove and add share one composite undo action, so a single undo restores the
            // original control.
            using (App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, actionName))
            {
                designer.RemoveControl(model);
                designer.AddControlAtIndex(converted, originalIndex, originalGroup, originalGroupIndex, addUndoAction: true);
            }
        }

        /// <summary>
        /// Each step can overwrite the one before. For example, converting a check box yields a
        /// ToggleSwitchInfo whose defaults are replaced first by the source identity, then by
        /// matching properties, then by IsOn and the brushes from MapCheckBoxToToggle.
        /// </summary>
        internal static ControlInfo CreateConverted(ControlInfo source, ConversionInfo conversion)
        {
            ControlInfo target = CreateDefaultModel(conversion.TargetType);
            CopyIdentity(source, target, conversion.KeepSize, conversion.PreserveConditionalFormatting);
            CopySameNamedProperties(source, target);
            conversion.SemanticMap?.Invoke(source, target);
            return target;
        }

        private static ControlInfo CreateDefaultModel(Type infoType)
        {
            // inherit: true lets the attribute come from a base class of the target model type.
            AssociatedVisualAttribute attribute = infoType
                .GetCustomAttributes(inherit: true)
                .OfType<AssociatedVisualAttribute>()
                .FirstOrDefault();
            if (attribute == null)
                throw new InvalidOperationException(infoType.Name + " has no AssociatedVisualAttribute.");

            // FlattenHierarchy also finds a public static CreateModel declared on a base of the
            // visual type. The result is cast to ControlInfo, so any other return type throws.
            System.Reflection.MethodInfo create = attribute.VisualElementType.GetMethod(
                "CreateModel",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);
            if (create == null)
                throw new InvalidOperationException(attribute.VisualElementType.Name + " has no static CreateModel().");
            return (ControlInfo)create.Invoke(null, null);
        }

        /// <summary>
        /// Carries over identity, placement, appearance and event fields so the replacement takes
        /// the old control's role. Width and Height follow only when keepSize is set; otherwise the
        /// target keeps its CreateModel defaults.
        /// </summary>
        private static void CopyIdentity(ControlInfo source, ControlInfo target, bool keepSize, bool preserveConditionalFormatting)
        {
            target.ID = source.ID;
            target.Name = source.Name;
            target.Visibility = source.Visibility;
            target.Fixed = source.Fixed;
            target.Layer = source.Layer;
            target.Margin = source.Margin;
            target.Background = source.Background;
            // Events and the package explorer item are cloned so the new control does not share
            // those objects with the removed one. A clone of another type becomes null through the
            // as cast.
            target.Events = source.Events?.Clone() as EventScriptInfoCollection<ControlEventScriptInfo>;
            target.Animation = source.Animation;
            target.AnimationLoopType = source.AnimationLoopType;
            target.Title = source.Title;
            target.Subtitle = source.Subtitle;
            target.ShadowDepth = source.ShadowDepth;
            target.GroupNumber = source.GroupNumber;
            target.Padding = source.Padding;

            target.PackageExplorerItemInfo = source.PackageExplorerItemInfo?.Clone() as Obdenix.Designer.DataModels.PackageExplorerItemInfo;
            target.SourceControlId = source.SourceControlId;

            if (keepSize)
            {
                target.Width = source.Width;
                target.Height = source.Height;
            }

            // When not preserved, the target keeps the conditional formatting of its default
            // model; when preserved, the source value is assigned directly.
            if (preserveConditionalFormatting)
                target.ConditionalFormatting = source.ConditionalFormatting;
        }

        /// <summary>
        /// Copies every public readable and writable property of the target that is declared below
        /// ControlInfo and matches a readable public source property by name with an assignable type.
        /// Identity properties are skipped so nothing is copied twice.
        /// </summary>
        private static void CopySameNamedProperties(ControlInfo source, ControlInfo target)
        {
            // Properties are read from the target's runtime type and values are assigned as they
            // are, so reference-type values end up shared by source and target.
            Type sourceType = source.GetType();
            foreach (var property in target.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                    continue;
                // IsAssignableFrom(typeof(ControlInfo)) is true for ControlInfo and its bases, so
                // only properties declared on subclasses of ControlInfo pass.
                if (property.DeclaringType is null || property.DeclaringType.IsAssignableFrom(typeof(ControlInfo)))
                    continue;
                // Catches identity names that a subclass declares again.
                if (IdentityProperties.Contains(property.Name))
                    continue;

                var sourceProperty = sourceType.GetProperty(property.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                if (sourceProperty == null || !sourceProperty.CanRead)
                    continue;
                // No conversion is attempted: a double source and an int target with the same name
                // are skipped, and the target keeps its default.
                if (!property.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                    continue;

                property.SetValue(target, sourceProperty.GetValue(source));
            }
        }

        /// <summary>
        /// Only a rounded cap is mapped, to an 8-unit bar radius. A square cap leaves whatever
        /// radius came from the defaults or the copied properties.
        /// </summary>
        private static void MapCircularGaugeToLinearGauge(ControlInfo source, ControlInfo target)
        {
            var circular = (SfCircularGaugeInfo)source;
            var linear = (SfLinearGaugeInfo)target;
            if (circular.RoundedCap)
                linear.BarBorderCornerRadius = LinearGaugeRoundedRadius;
        }

        /// <summary>
        /// Any positive radius means a rounded cap: 8 gives true and 0 gives false. A rounded
        /// circular gauge therefore survives a round trip through the linear one.
        /// </summary>
        private static void MapLinearGaugeToCircularGauge(ControlInfo source, ControlInfo target)
        {
            var linear = (SfLinearGaugeInfo)source;
            var circular = (SfCircularGaugeInfo)target;
            circular.RoundedCap = linear.BarBorderCornerRadius > 0;
        }

        /// <summary>
        /// Maps the checked state, the primary and secondary colours to the on and off backgrounds,
        /// and only the top-left corner radius. CornerRadius(6,2,2,2) gives Radius 6, and the other
        /// corners are lost.
        /// </summary>
        private static void MapCheckBoxToToggle(ControlInfo source, ControlInfo target)
        {
            var checkBox = (CheckBoxInfo)source;
            var toggle = (ToggleSwitchInfo)target;
            toggle.IsOn = checkBox.IsChecked;
            toggle.OnBackgroundBrush = checkBox.PrimaryColor;
            toggle.OffBackgroundBrush = checkBox.SecondaryColor;
            toggle.Radius = checkBox.CornerRadius.TopLeft;
            // Both directions set IsNewControl on the new model.
            toggle.IsNewControl = true;
        }

        private static void MapToggleToCheckBox(ControlInfo source, ControlInfo target)
        {
            var toggle = (ToggleSwitchInfo)source;
            var checkBox = (CheckBoxInfo)target;
            checkBox.IsChecked = toggle.IsOn;
            checkBox.PrimaryColor = toggle.OnBackgroundBrush;
            checkBox.SecondaryColor = toggle.OffBackgroundBrush;
            // The single radius is applied to all four corners, so Radius 6 becomes
            // CornerRadius(6).
            checkBox.CornerRadius = new System.Windows.CornerRadius(toggle.Radius);
            checkBox.IsNewControl = true;
        }

        /// <summary>
        /// One gap feeds both axes: CellGap 4 gives ColumnGap 4 and RowGap 4.
        /// </summary>
        private static void MapListToTile(ControlInfo source, ControlInfo target)
        {
            var list = (ListView2Info)source;
            var tile = (TileView2Info)target;
            tile.ColumnGap = list.CellGap;
            tile.RowGap = list.CellGap;
        }

        private static void MapTileToList(ControlInfo source, ControlInfo target)
        {
            var tile = (TileView2Info)source;
            var list = (ListView2Info)target;
            // The larger gap wins: ColumnGap 4 and RowGap 10 give CellGap 10, so converting back
            // gives 10 on both axes.
            list.CellGap = Math.Max(tile.ColumnGap, tile.RowGap);
        }
    }
}
