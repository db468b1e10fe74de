/*
 * Models one designer screen. Its general settings (title, enabled flag, reload mode, duration,
 * schedule, activation script, transition and conditional formatting) sit in change-tracked fields
 * written through SetProperty; background, groups and controls are inherited. Validate checks the
 * reload timing, image opacity and title before calling the base checks. The usage and rename
 * methods search the conditional formatting text and the background image. When ObjectContext
 * holds a screen-to-controls map, they also record the matching screen in lists kept in that
 * shared context. ToXml writes a Screen element whose View holds an ObdenixGrid XAML tree with the
 * package styles, group visualizers and every control.
 */
using Obdenix.Common.DataReload;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Localization;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows.Media;

namespace Obdenix.Designer.DataModels;

[LocalizedDisplayName("ScreenInfo_Screen")]
[PbControlEditor(typeof(ScreenInfoEditor))]
public class ScreenInfo : RootInfo
{
    private string _title;
    private bool _isEnabled;
    private int _duration;
    /// <summary>
    /// Stays null on a new screen until the ConditionalFormatting setter runs, after which it is
    /// never null; this is why the usage and rename methods test it for null.
    /// </summary>
    private string _conditionalFormatting;
    private ActivationScriptInfo _activationScript;
    private ScreenInfoTransitionTypes _transition;
    private PackageExplorerItemInfo _packageExplorerItemInfo;
    private ScreenReloadState _screenReloadState;
    /// <summary>
    /// Serialized only when ScreenReloadState is RepeatAt; for the other reload states the value is
    /// kept but not written.
    /// </summary>
    private string _scheduleDataJson;

    [Display(Name = "ScreenInfo_Skip", GroupName = "_General_General", Order = 2, ResourceType = typeof(Resources))]
    [ConditionalFormattingProperty(null, null)]
    public bool SkipScreen { get; set; }

    [Display(Name = "ScreenInfo_ScreenName", GroupName = "_General_General", Order = 0, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("Gen")]
    public string Title
    {
        get { return _title; }
        set
        {
            SetProperty(value, ref _title);
        }
    }

    [Display(Name = "_General_IsEnabled", GroupName = "_General_General", Order = 1, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("Gen")]
    public bool IsEnabled
    {
        get { return _isEnabled; }
        set
        {
            SetProperty(value, ref _isEnabled);
        }
    }

    [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(typeof(ControlInfoEnumItemsSource<ScreenReloadState>))]
    public ScreenReloadState ScreenReloadState
    {
        get => _screenReloadState;
        // No Display attribute here, so the enum values are offered through
        // ControlInfoEnumItemsSource instead.
        set => SetProperty(value, ref _screenReloadState);
    }

    public string ScheduleDataJson
    {
        get => _scheduleDataJson;
        set => SetProperty(value, ref _scheduleDataJson);
    }

    [Display(Name = "ScreenInfo_ScreenDuration_inSeconds_", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("Gen")]
    [System.ComponentModel.Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
    public int Duration
    {
        get { return _duration; }
        set
        {
            SetProperty(value, ref _duration);
        }
    }

    /// <summary>
    /// Gets the component instance the group (or one of the groups it lies in) belongs to, or null
    /// when the group is no part of a component.
    /// </summary>
    public ComponentInstanceInfo GetComponentInstanceForGroup(int groupId) => Obdenix.Designer.Helpers.ComponentHelper.GetComponentInstanceForGroup(this, groupId);

    [Display(Name = "ScreenInfo_ActivationScript", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("Gen")]
    [System.ComponentModel.Editor(typeof(ActivationScriptPropertyEditor), typeof(ActivationScriptPropertyEditor))]
    public ActivationScriptInfo ActivationScript
    {
        get { return _activationScript; }
        set
        {
            // Unlike the other setters, this one passes raiseHasChanged: true, so replacing the
            // script also signals a change through that flag.
            SetProperty(value, ref _activationScript, raiseHasChanged: true);
        }
    }

    [Display(Name = "ScreenInfo_Transition", GroupName = "_General_Appearance", Order = 61, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("App")]
    [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(typeof(ControlInfoEnumItemsSource<ScreenInfoTransitionTypes>))]
    public ScreenInfoTransitionTypes Transition
    {
        get { return _transition; }
        set
        {
            SetProperty(value, ref _transition);
        }
    }

    [Display(Name = "_General_ConditionalFormatting", GroupName = "_General_Appearance", Order = 63, ResourceType = typeof(Resources))]
    [System.ComponentModel.Category("App")]
    [System.ComponentModel.Editor(typeof(ConditionalFormattingPropertyEditor), typeof(ConditionalFormattingPropertyEditor))]
    public string ConditionalFormatting
    {
        get { return _conditionalFormatting; }
        set
        {
            // Null is stored as an empty string, so the field is never null once this setter has
            // run.
            SetProperty(value ?? string.Empty, ref _conditionalFormatting);
        }
    }
    public bool ControlsUpdatedForNewZIndex { get; set; }
    public PackageExplorerItemInfo PackageExplorerItemInfo
    {
        get => _packageExplorerItemInfo;
        set => SetProperty(value, ref _packageExplorerItemInfo);
    }

    /// <summary>
    /// Sets the defaults for a new screen: enabled, reloaded on designer load, zero duration, no
    /// transition and the theme's screen background.
    /// </summary>
    public ScreenInfo()
    {
        this.IsEnabled = true;
        this.ScreenReloadState = ScreenReloadState.OnDesignerLoad;
        this.Duration = 0;
        this.Transition = ScreenInfoTransitionTypes.None;
        this.Background = PackageThemeService.Screen.Background;
        this.PackageExplorerItemInfo = new PackageExplorerItemInfo();
        // Runs after the defaults are assigned so that a newly built screen starts as unchanged
        // rather than edited.
        this.SetUnchanged();
    }

    protected override object CloneOverride()
    {
        // Returns an empty screen; CloneProperties then copies the values onto it.
        return new ScreenInfo();
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<ScreenInfo>(c =>
        {
            c.Title = Title;
            c.IsEnabled = IsEnabled;
            c.ScreenReloadState = ScreenReloadState;
            c.ScheduleDataJson = ScheduleDataJson;
            c.Duration = Duration;
            // The ActivationScript value is assigned as is, while PackageExplorerItemInfo gets its
            // own Clone below.
            c.ActivationScript = ActivationScript;
            c.Transition = Transition;
            c.ConditionalFormatting = ConditionalFormatting;
            c.ControlsUpdatedForNewZIndex = ControlsUpdatedForNewZIndex;
            c.PackageExplorerItemInfo = PackageExplorerItemInfo?.Clone() as PackageExplorerItemInfo;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        // Registers this screen in ObjectContext before the checks and base.Validate run.
        ObjectContext.Set(this);

        // The duration rules apply only when the reload state is RepeatEvery. For example, -1
        // triggers only this error, and 2 triggers only the 3-second error below.
        if (Duration < 0 && ScreenReloadState == ScreenReloadState.RepeatEvery)
            messages.AddError(ResourcesHelper.GetValue("ScreenInfo_ScreenDurationMustNotBeANegativeValue_"));

        if (Duration >= 0 && Duration < 3 && ScreenReloadState == ScreenReloadState.RepeatEvery)
            messages.AddError(ResourcesHelper.GetValue("ScreenInfo_ScreenDurationMustBeAtLeast3SecondsLong_"));

        // Opacity must lie in the closed range 0 to 1; 0 and 1 themselves pass.
        if (BackgroundImageOpacity < 0 || BackgroundImageOpacity > 1)
            messages.AddError(ResourcesHelper.GetValue("ScreenInfo_ScreenBackgroundImageOpacityMustBeBetween0And1_"));

        // Only null or empty fails here; a title made only of spaces passes, but ToXml then leaves
        // out the Title attribute.
        if (string.IsNullOrEmpty(Title))
            messages.AddError(ResourcesHelper.GetValue("ScreenInfo_PleaseAddATitleToAllScreens_"));

        base.Validate(messages);
    }

    public override bool IsDataElementUsed(DataElementInfo element)
    {
        if (element == null)
            return false;

        bool isControlsActive = ObjectContext.Get<bool>(ObjectContextID.ControlsActive, false);

        bool screenValid = this != null;

        // Without a map in context, the first match can return true at once; with a map, the
        // method goes on so the screen can be recorded.
        var screenToControlsMap = ObjectContext.Get<Dictionary<ScreenInfo, List<ControlInfo>>>(ObjectContextID.ScreenToControlsMap, null);

        bool used = false;

        if (ConditionalFormatting != null)
        {
            if (BindingHelper.ContainsElementNameInConditionalFormatting(element?.Name, ConditionalFormatting))
            {
                if (!screenValid || screenToControlsMap == null)
                    return true;

                var formattedScreens = ObjectContext.Get<List<ScreenInfo>>(ObjectContextID.ScreensCF, null);
                // A screen is added to the ScreensCF list only while the collection has set
                // ControlsActive and such a list exists in context.
                if (formattedScreens != null && isControlsActive)
                    formattedScreens.Add(this);

                used = true;
            }
        }

        // base is evaluated first, so its checks always run even when the formatting text already
        // matched.
        return base.IsDataElementUsed(element) || used;
    }

    public override void UpdateDataElementReferences(string oldName, string newName)
    {
        string replacedText;

        // ConditionalFormatting is assigned only when the Try call reports a replacement, which
        // avoids a needless property change.
        if (ConditionalFormatting != null &&
            BindingHelper.TryUpdateElementNameInConditionalFormatting(oldName, newName, ConditionalFormatting, out replacedText))
            ConditionalFormatting = replacedText;

        base.UpdateDataElementReferences(oldName, newName);
    }

    public override System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
    {
        // Gives the names of the properties listed for a screen in the property grid; Title and
        // SkipScreen are not in the list.
        return new List<string>
        {
            nameof(IsEnabled),
            nameof(ScreenReloadState),
            nameof(Duration),
            nameof(ActivationScript),
            nameof(Background),
            nameof(BackgroundImageResource),
            nameof(BackgroundImageOpacity),
            nameof(BackgroundImageStretch),
            nameof(ConditionalFormatting),
            nameof(Transition)
        };
    }

    public override bool IsResourceElementUsed(ResourceInfo resource)
    {
        if (resource == null)
            return false;

        bool used = false;

        bool isControlsActive = ObjectContext.Get<bool>(ObjectContextID.ControlsActive, false);

        bool screenValid = this != null;

        var screenToControlsMap = ObjectContext.Get<Dictionary<ScreenInfo, List<ControlInfo>>>(ObjectContextID.ScreenToControlsMap, null);

        // Only image resources are checked; any other resource type falls straight through to the
        // base check.
        if (resource.Type == ResourceInfoTypes.Image)
        {
            // IDs are compared without regard to case, so "Img1" matches "img1".
            if (BackgroundImageResource != null && BackgroundImageResource.ID.Equals(resource.ID, StringComparison.OrdinalIgnoreCase))
            {
                if (!screenValid || screenToControlsMap == null)
                    return true;

                // A match on the background image records the screen in the ScreenBackgrounds list
                // when that list exists and ControlsActive is set.
                var screens = ObjectContext.Get<List<ScreenInfo>>(ObjectContextID.ScreenBackgrounds, null);
                if (screens != null && isControlsActive)
                    screens.Add(this);

                used = true; ;
            }

            // A resource named inside the conditional formatting counts as used, but the screen is
            // not added to any list for it.
            if (ConditionalFormatting != null && BindingHelper.ContainsResourceInConditionalFormatting(resource, this))
            {
                if (!screenValid || screenToControlsMap == null)
                    return true;

                used = true; 
            }
        }

        return base.IsResourceElementUsed(resource) || used;
    }

    /// <summary>
    /// The order of output is: screen attributes, an optional Groups list, then a View holding a
    /// ObdenixGrid with background, formatting, style resources, group visualizers and controls.
    /// The three final WriteEndElement calls close the grid, View and Screen.
    /// </summary>
    public override void ToXml(System.Xml.XmlTextWriter writer)
    {
        // Registers this screen in ObjectContext before any nested ToXml or ToXaml call runs.
        ObjectContext.Set(this);

        writer.WriteStartElement("Screen");

        if (!Title.IsNullOrWhiteSpace())
            writer.WriteAttributeString("Title", Title);

        if (!IsEnabled)
            writer.WriteAttributeString("IsEnabled", "False");

        // Seconds are written in TimeSpan form, for example 90 becomes "00:01:30" and 0 becomes
        // "00:00:00".
        writer.WriteAttributeString("Duration", TimeSpan.FromSeconds(this.Duration).ToString());
        writer.WriteAttributeString("ScreenReloadState", this.ScreenReloadState.ToString());

        if (ScreenReloadState == ScreenReloadState.RepeatAt)
            writer.WriteAttributeString("ScheduleDataJson", ScheduleDataJson);

        if (this.ActivationScript != null)
            writer.WriteAttributeString("ActivationScript", this.ActivationScript.Script ?? string.Empty);

        writer.WriteAttributeString("Transition", this.Transition.ToString());

        if (Groups != null && Groups.Count > 0)
        {
            writer.WriteStartElement("Groups");
            foreach (var group in Groups.GetAll())
            {
                writer.WriteStartElement("Group");
                writer.WriteAttributeString("Name", group.Name);
                writer.WriteAttributeString("ID", group.ID.ToString());
                int[] subgroupIDs = group.GetDescendantGroupIDs();
                if (subgroupIDs != null && subgroupIDs.Length > 0)
                {
                    // Lists all descendant group IDs joined with commas, for example {3, 7}
                    // becomes "3,7"; the attribute is left out when there are none.
                    writer.WriteAttributeString("Subgroups", string.Join(",", subgroupIDs));
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        writer.WriteStartElement("View");
        writer.WriteStartElement("controls:ObdenixGrid", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
        writer.WriteAttributeString("xmlns:x", "http://schemas.microsoft.com/winfx/2006/xaml");
        writer.WriteAttributeString("xmlns:controls", "using:Obdenix.Runtime.Controls");

        var binder = new ScriptBinder();

        writer.WriteAttributeString("BackgroundImageStretch", this.BackgroundImageStretch.ToString());

        // A background color is written only when there is no image resource or its path is blank;
        // a blank Background string writes neither color attribute.
        if (this.BackgroundImageResource == null || this.BackgroundImageResource.Path.IsNullOrWhiteSpace())
        {
            if (!this.Background.IsNullOrWhiteSpace())
            {
                if (ColorHelper.StringToGradientBrush(this.Background, true) is LinearGradientBrush)
                {
                    // When the string parses to a linear gradient, Background gets plain white and
                    // the gradient text goes to GradientBackground.
                    writer.WriteAttributeString("Background", "#ffffff");
                    writer.WriteAttributeString("GradientBackground", this.Background);
                }
                else
                {
                    writer.WriteAttributeString("Background", this.Background);
                    writer.WriteAttributeString("GradientBackground", string.Empty);
                }
            }
        }
        else
        {
            // The invariant culture keeps the decimal point fixed, so 0.5 is written as "0.5"
            // under any locale.
            writer.WriteAttributeString("BackgroundImageOpacity", this.BackgroundImageOpacity.ToString(CultureInfo.InvariantCulture));
            // A path defined as a script is bound to BackgroundImageSource through the binder;
            // otherwise the resource writes its own output.
            if (binder.IsScriptDefined(this.BackgroundImageResource.Path))
                binder.BindToProperty("BackgroundImageSource", this.BackgroundImageResource.Path);
            else
                this.BackgroundImageResource.ToXml(writer);
        }

        // Writes the bindings gathered by the binder. This and the conditional formatting
        // attribute must come before the Resources child, because XmlTextWriter accepts no
        // attributes after element content has started.
        writer.WriteAttributeString(binder);

        WriteConditionalFormattingAttribute(writer);

        writer.WriteStartElement("controls:ObdenixGrid.Resources");
        // The styles come from the PackageInfo held in ObjectContext, and each screen copies all
        // of them into its grid resources.
        foreach (var style in ObjectContext.Get<PackageInfo>().Styles)
        {
            style.ToXaml(writer);
        }
        writer.WriteEndElement();

        if (Groups != null && Groups.Count > 0)
        {
            foreach (var group in Groups.GetAll())
            {
                // Groups without conditional formatting get no visualizer; the IsVisible attribute
                // is written only for hidden groups.
                if (!group.ConditionalFormatting.IsNotNullOrEmpty())
                    continue;

                writer.WriteStartElement("controls:GroupVisualizer");
                writer.WriteAttributeString("GroupID", group.ID.ToString());

                if (!group.Visibility)
                    writer.WriteAttributeString("IsVisible", "False");

                writer.WriteAttributeString("controls:ObdenixXaml.ConditionalFormatting", group.ConditionalFormatting);
                writer.WriteEndElement();
            }
        }

        foreach (var control in Controls)
        {
            control.ToXaml(writer);
        }

        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the attached ConditionalFormatting attribute only when the text is non-empty; it is
    /// called after the grid's other attributes.
    /// </summary>
    protected void WriteConditionalFormattingAttribute(System.Xml.XmlTextWriter writer)
    {
        if (!ConditionalFormatting.IsNullOrEmpty())
            writer.WriteAttributeString("controls:ObdenixXaml.ConditionalFormatting", ConditionalFormatting);
    }
}
