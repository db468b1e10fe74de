/*
 * Holds the package's screens in order. It validates them as a set (at least one screen enabled,
 * unique titles, no MoveOver transition on the first screen) and passes usage, style and XML calls
 * on to each screen. The data-element and resource checks set per-screen control lists in
 * ObjectContext before asking each screen, so that screens can be gathered into the caller's
 * screen-to-controls map.
 */
using System.Xml;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels;

public class ScreenInfoCollection : InfoObjectCollection<ScreenInfo>
{
    public ScreenInfo this[string title]
    {
        // Looks up a screen by its Title through GetByStringSelector.
        get { return GetByStringSelector(title, s => s.Title); }
    }

    protected override object CloneOverride()
    {
        // Each screen is cloned, so the new collection shares no ScreenInfo instances with this
        // one.
        var result = new ScreenInfoCollection();
        foreach (var item in this)
        {
            result.Add(item.Clone() as ScreenInfo);
        }
        return result;
    }

    public override void Validate(ValidationResultCollection messages)
    {
        // All returns true on an empty sequence, so this error is also raised when the collection
        // holds no screens.
        if (this.Items.All(s => s.IsEnabled == false))
            messages.AddError(ResourcesHelper.GetValue("ScreenInfoCollection_AtLeastOneScreenHasToBeEnabled_"));

        // Skip(1) yields every extra copy of a title, so a title used three times produces two
        // errors; null titles are grouped together too.
        if (this.Items.GroupBy(s => s.Title).SelectMany(grp => grp.Skip(1)).Any())
        {
            // then there are screens defined with same title
            foreach (var s in this.Items.GroupBy(s => s.Title).SelectMany(grp => grp.Skip(1)).Select(s => s.Title))
                messages.AddError(ResourcesHelper.GetValue("ScreenInfoCollection_TheStitle_0_IsAssignedMultipleTimes_", s));
        }

        if (this.Items.Count > 0)
        {
            // Only the first screen is checked. The test is a prefix match on the enum name, so
            // every MoveOver value triggers the warning.
            if (Items[0].Transition.ToString().StartsWith("MoveOver"))
            {
                messages.AddWarning(ResourcesHelper.GetValue("ScreenInfoCollection_TheFirstScreenMustNotDefineAMoveOverEffect_ItWillBeReplacedB"));
            }
        }

        base.Validate(messages);
    }

    public bool IsDataElementUsed(DataElementInfo element)
    {
        bool used = false;

        var screenToControlsMap = ObjectContext.Get<Dictionary<ScreenInfo, List<ControlInfo>>>(ObjectContextID.ScreenToControlsMap, null);
        foreach (var screen in this)
        {
            // A fresh list is placed under ObjectContextID.Controls for each screen, and
            // ControlsActive is set before the screen is queried.
            var currentControls = new List<ControlInfo>();
            ObjectContext.Set(ObjectContextID.Controls, currentControls);
            ObjectContext.Set(ObjectContextID.ControlsActive, true);

            if (screen.IsDataElementUsed(element))
            {
                used = true;
                if (screenToControlsMap == null)
                    break; // We don't need to set screenToControlsMap, so we can stop

                // Dictionary.Add throws if the screen is already a key in the map.
                screenToControlsMap.Add(screen, currentControls);
            }
        }

        return used;
    }

    public bool IsResourceElementUsed(ResourceInfo resource)
    {
        bool used = false;

        var screenToControlsMap = ObjectContext.Get<Dictionary<ScreenInfo, List<ControlInfo>>>(ObjectContextID.ScreenToControlsMap, null);
        foreach (var screen in this)
        {
            var currentControls = new List<ControlInfo>();
            ObjectContext.Set(ObjectContextID.Controls, currentControls);
            ObjectContext.Set(ObjectContextID.ControlsActive, true);

            // Same per-screen context setup and map filling as IsDataElementUsed, but for a
            // resource.
            if (screen.IsResourceElementUsed(resource))
            {
                used = true;
                if (screenToControlsMap == null)
                    break; // We don't need to set screenToControlsMap, so we can stop

                screenToControlsMap.Add(screen, currentControls);
            }
        }

        return used;
    }

    public bool IsStyleElementUsed(StyleInfo style)
    {
        foreach (var screen in this)
        {
            // Stops at the first screen that uses the style.
            if (screen.IsStyleElementUsed(style))
                return true;
        }

        return false;
    }

    public void UpdateStyleReferences(string oldName, string newName)
    {
        foreach (var screen in this)
        {
            screen.UpdateStyleReferences(oldName, newName);
        }
    }

    public void ToXml(XmlTextWriter writer)
    {
        // Screens are written one after another in collection order, without a wrapping element.
        if (this.Count > 0)
        {
            foreach (var screenInfo in this)
            {
                screenInfo.ToXml(writer);
            }
        }
    }
}
