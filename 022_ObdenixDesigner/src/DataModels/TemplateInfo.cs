/*
 * Models the template root of a designer page and writes it out as a XAML Grid. Typed properties
 * hold the template's size, visibility, corner radius, conditional formatting and background
 * image, and the property grid and editors use their attributes. CloneOverride and CloneProperties
 * work as a pair: the first makes a blank instance and the second copies values onto it before the
 * base class copies the shared settings. ToXaml writes the Grid's attributes in a fixed order and
 * then asks each child control to write itself inside the element, so every attribute must be
 * written before the loop over Controls.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows;
using System.Xml;

namespace Obdenix.Designer.DataModels;

[DisplayName("Template")]
[PbControlEditor(typeof(TemplateInfoEditor))]
internal class TemplateInfo : RootInfo
{
    /// <summary>
    /// Backing fields for the public properties; each setter routes its change through the base
    /// SetProperty.
    /// </summary>
    private double _width;
    private double _height;
    private string _conditionalFormatting;
    private bool _visibility;
    private double _backgroundImageOpacity;
    private ResourceInfo _backgroundImageResource;
    private CornerRadius _cornerRadius;

    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    [Display(Name = "_General_Width", GroupName = "_General_Layout", Order = 0, ResourceType = typeof(Resources))]
    [Category("Lay")]
    public double Width
    {
        get
        {
            return _width;
        }
        set
        {
            // The fourth argument admits any non-negative width and also NaN, which ToXaml treats
            // like zero (no attribute); a negative value such as -5 fails the check, and the last
            // argument builds the ArgumentOutOfRangeException for that case.
            SetProperty(value, ref _width, nameof(Width), value >= 0.0 || double.IsNaN(value), () => new ArgumentOutOfRangeException("value"));
        }
    }

    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    [Display(Name = "_General_Height", GroupName = "_General_Layout", Order = 1, ResourceType = typeof(Resources))]
    [Category("Lay")]
    public double Height
    {
        get
        {
            return _height;
        }
        set
        {
            // Same check as Width: 0, 120.5 and NaN pass, and anything below zero fails.
            SetProperty(value, ref _height, nameof(Height), value >= 0.0 || double.IsNaN(value), () => new ArgumentOutOfRangeException("value"));
        }
    }

    [Display(Name = "_General_CornerRadius", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
    [Category("App")]
    [ConditionalFormattingProperty(typeof(ConditionCornerRadiusEditor), null)]
    public CornerRadius CornerRadius
    {
        get
        {
            return _cornerRadius;
        }
        set
        {
            SetProperty(value, ref _cornerRadius, nameof(CornerRadius));
        }
    }

    [Display(Name = "RootInfo_BackgroundImageOpacity", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
    [Category("App")]
    public double BackgroundImageOpacity
    {
        get
        {
            return _backgroundImageOpacity;
        }
        set
        {
            SetProperty(value, ref _backgroundImageOpacity, nameof(BackgroundImageOpacity));
        }
    }

    [Display(Name = "RootInfo_BackgroundImage", GroupName = "_General_Appearance", Order = 16, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(ResourcePropertyEditor), typeof(ResourcePropertyEditor))]
    public ResourceInfo BackgroundImageResource
    {
        get
        {
            return _backgroundImageResource;
        }
        set
        {
            SetProperty(value, ref _backgroundImageResource, nameof(BackgroundImageResource), true);
        }
    }

    [Display(Name = "_General_ConditionalFormatting", GroupName = "_General_Appearance", Order = 3, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(ConditionalFormattingPropertyEditor), typeof(ConditionalFormattingPropertyEditor))]
    public string ConditionalFormatting
    {
        get
        {
            return _conditionalFormatting;
        }
        set
        {
            // Null is stored as an empty string, so WriteConditionalFormattingAttribute sees ""
            // and writes no attribute.
            SetProperty(value ?? string.Empty, ref _conditionalFormatting, nameof(ConditionalFormatting));
        }
    }

    [Display(Name = "_General_IsVisible", GroupName = "_General_Layout", Order = 2, ResourceType = typeof(Resources))]
    [Category("Lay")]
    [ConditionalFormattingProperty(null, null)]
    [ShowInGrid(false)]
    [Editor(typeof(GroupVisibilityPropertyEditor), typeof(GroupVisibilityPropertyEditor))]
    [EditorParameter("IsVisibilityLocked")]
    public bool Visibility
    {
        get
        {
            return _visibility;
        }
        set
        {
            SetProperty(value, ref _visibility, nameof(Visibility));
        }
    }

    /// <summary>
    /// SetUnchanged runs after the default background and visibility are assigned, so whatever
    /// state it resets covers those two assignments.
    /// </summary>
    public TemplateInfo()
    {
        Background = "White";
        Visibility = true;
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        // Returns a blank TemplateInfo carrying only the constructor's defaults; CloneProperties
        // then overwrites them with this instance's values.
        return new TemplateInfo();
    }

    /// <summary>
    /// The clone copies size, formatting, visibility and corner radius before the base class copies
    /// the shared settings. Background image and opacity are also in this list.
    /// </summary>
    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<TemplateInfo>(delegate (TemplateInfo c)
        {
            c.Width = Width;
            c.Height = Height;
            c.ConditionalFormatting = ConditionalFormatting;
            c.Visibility = Visibility;
            c.CornerRadius = CornerRadius;
            c.BackgroundImageResource = BackgroundImageResource;
            c.BackgroundImageOpacity = BackgroundImageOpacity;
        }));
    }

    public override IList GetPropertiesForGrid(bool isDragging = false)
    {
        // Builds a new list and does not call the base, so the grid offers only these three
        // property names for a template.
        return new List<string> { "Width", "Height", "Background" };
    }

    public bool IsResourceElementUsed(ResourceInfo resource)
    {
        // Only image resources are matched, and the paths are compared without regard to case, so
        // a template whose image path is "Logo.PNG" counts as using a resource at "logo.png"; a
        // missing or empty image path falls through to the base check.
        if (resource.Type == ResourceInfoTypes.Image && BackgroundImageResource != null && !BackgroundImageResource.Path.IsNullOrEmpty() && BackgroundImageResource.Path.Equals(resource.Path, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        return base.IsResourceElementUsed(resource);
    }

    public override void ToXml(XmlTextWriter writer)
    {
    }

    /// <summary>
    /// ignoreSize drops Width and Height entirely, and addDataContextBindingForContentControl adds
    /// a DataContext binding for hosting inside a ContentControl.
    /// </summary>
    public virtual void ToXaml(XmlTextWriter writer, bool ignoreSize, bool addDataContextBindingForContentControl = false)
    {
        writer.WriteStartElement("Grid");
        if (!ignoreSize)
        {
            // Zero or NaN gives no attribute, so the grid sizes to its content. The number is
            // written with the invariant culture's formatting.
            if (Width > 0.0)
            {
                writer.WriteAttributeString("Width", Width.ToString(CultureInfo.InvariantCulture));
            }
            if (Height > 0.0)
            {
                writer.WriteAttributeString("Height", Height.ToString(CultureInfo.InvariantCulture));
            }
        }
        // One binder gathers any script-driven property bindings for this element; it is handed to
        // the writer only after the background branch has had its chance to register one.
        ScriptBinder scriptBinder = new ScriptBinder();
        // A null resource or a blank or whitespace-only path means no image, so the plain
        // Background colour is written instead; with an image set, Background is not written at
        // all.
        if (BackgroundImageResource == null || BackgroundImageResource.Path.IsNullOrWhiteSpace())
        {
            if (!Background.IsNullOrWhiteSpace())
            {
                writer.WriteAttributeString("Background", Background);
            }
        }
        else
        {
            // Invariant formatting keeps the decimal point fixed, so an opacity of 0.5 is written
            // as "0.5" whatever the current culture.
            writer.WriteAttributeString("BackgroundImageOpacity", BackgroundImageOpacity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("BackgroundImageStretch", BackgroundImageStretch.ToString());
            if (BackgroundImageResource != null)
            {
                // A path that names a script is bound through the binder instead of written as a
                // literal attribute, so no BackgroundImageSource attribute appears in that case.
                if (scriptBinder.IsScriptDefined(BackgroundImageResource.Path))
                {
                    scriptBinder.BindToProperty("BackgroundImageSource", BackgroundImageResource.Path);
                }
                else if (BackgroundImageResource is FileResourceInfo)
                {
                    // The file path is resolved against the Resources base URI, so a relative path
                    // such as img/logo.png becomes a URI with the path /img/logo.png under that
                    // host.
                    writer.WriteAttributeString("BackgroundImageSource", new Uri(new Uri("ts-pbmxdata://Resources"), BackgroundImageResource.Path).ToString());
                }
                else if (BackgroundImageResource is UrlResourceInfo)
                {
                    writer.WriteAttributeString("BackgroundImageSource", BackgroundImageResource.Path);
                }
                else if (BackgroundImageResource is CloudResourceInfo cloudResourceInfo)
                {
                    // Cloud resources carry two attributes: the source type and the resource
                    // identifier.
                    writer.WriteAttributeString("FileSource", cloudResourceInfo.GetFileSourceType().ToString());
                    writer.WriteAttributeString("BackgroundImageSource", cloudResourceInfo.CloudResourceIndentifier);
                }
                else
                {
                    // Any other resource subtype stops the output with an exception while the Grid
                    // element is still open.
                    throw new NotSupportedException("Resource of type '" + (BackgroundImageResource?.GetType().Name ?? "UNDEF") + "' is not supported");
                }
            }
        }
        if (!Visibility)
        {
            // Hidden templates are written as Collapsed; a visible template writes no Visibility
            // attribute.
            writer.WriteAttributeString("Visibility", System.Windows.Visibility.Collapsed.ToString());
        }
        // The default CornerRadius has all four radii at zero, so only a non-zero radius produces
        // the attached property.
        if (CornerRadius != default(CornerRadius))
        {
            writer.WriteAttributeString("controls:ObdenixXaml.CornerRadius", CornerRadius.ToString());
        }
        writer.WriteAttributeString(scriptBinder);
        if (addDataContextBindingForContentControl)
        {
            // Points the grid's DataContext at the DataContext of its nearest ContentControl
            // ancestor.
            writer.WriteAttributeString("DataContext", "{Binding RelativeSource={RelativeSource Mode=FindAncestor, AncestorType=ContentControl}, Path=DataContext}");
        }
        // Must precede the child loop: an XmlWriter cannot take attributes once child content has
        // started, so moving this below the loop would throw.
        WriteConditionalFormattingAttribute(writer);
        foreach (ControlInfo control in base.Controls)
        {
            control.ToXaml(writer);
        }
        writer.WriteEndElement();
    }

    protected void WriteConditionalFormattingAttribute(XmlTextWriter writer)
    {
        // Null or empty formatting writes nothing; anything else is written as the attached
        // ConditionalFormatting property.
        if (!ConditionalFormatting.IsNullOrEmpty())
        {
            writer.WriteAttributeString("controls:ObdenixXaml.ConditionalFormatting", ConditionalFormatting);
        }
    }
}
