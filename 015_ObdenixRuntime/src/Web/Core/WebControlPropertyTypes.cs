/*
 * Converts property values into the double or bool a web control property expects, looking up
 * property names case-insensitively. Coerce first checks the value's shape. Non-string values
 * become invariant-culture strings unless the property is numeric or boolean. Empty strings pass
 * through unchanged. Other strings are parsed as numbers before booleans. The name "value" counts
 * as numeric only for the control types in _numericValueControls; every other name is looked up in
 * _numbers or _booleans.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Obdenix.Runtime.Web.Core;

internal static class WebControlPropertyTypes
{
    /// <summary>
    /// Property names whose text parses as double for any control type, so "Width" and "width" both
    /// match.
    /// </summary>
    private static readonly HashSet<string> _numbers = new(StringComparer.OrdinalIgnoreCase)
    {
        "animationspeed", "authtype", "backgroundimageopacity", "barwidth",
        "blockbordercornerradius", "blockborderthickness", "borderradius",
        "bordersize", "delay", "duration", "endhour", "fieldofview", "flipspeedstartvalue",
        "groupid", "height", "hscroll", "iconheight", "iconsize", "iconwidth",
        "imageopacity", "indicatorheight", "indicatoropacity", "interval", "itemheight",
        "itemwidth", "knoblevel", "length", "maximum", "maximumrowsorcolumns",
        "maxrows", "minimum", "minimumelementspacing", "needlesize", "page",
        "radius", "rate", "refreshinterval", "refreshtime", "reportpage",
        "rotationx", "rotationy", "rotationz", "scalebarlength",
        "scalewidth", "screenactivationanimationtime", "screendeactivationanimationtime",
        "shadowdepth", "signalborderpadding", "signalborderthickness", "sourceindex",
        "startgaugeangle", "starthour", "strokethickness", "sweepgaugeangle",
        "thickness", "tickfrequency", "vscroll", "width", "x1", "x2", "y1", "y2",
        "zindex", "zoom"
    };

    /// <summary>
    /// Property names whose text goes through bool.TryParse, which accepts "true" or "false" in any
    /// casing but not "1" or "yes".
    /// </summary>
    private static readonly HashSet<string> _booleans = new(StringComparer.OrdinalIgnoreCase)
    {
        "allowoverlapping", "cancontentscroll", "datavalidation", "fliprandomly",
        "fullpower", "ignoreeventtriggernexttime", "imagestretch", "interactive",
        "isactive", "isanimating", "ischecked", "isdropdownopen", "isgradient",
        "isinteractive", "islooping", "ismuted", "ison", "issnaptotickenabled",
        "istapenabled", "isvalid", "isvisible", "latchitemsize", "limitdisplayedtime",
        "limittimeline", "loop", "multiline", "mute", "roundedcap", "saveonbox",
        "scrollable", "showactivate", "showborder", "showcamerasettings",
        "showclear", "showcolors", "showcurrenttime", "showheader",
        "showhorizontallines", "showlabel", "showneedle", "showthickness",
        "showvalue", "showverticallines", "startautomatically",
        "strictitemorder", "usepdfviewer"
    };

    /// <summary>
    /// Control types for which the generic "value" property is numeric; the control type name is
    /// also compared case-insensitively.
    /// </summary>
    private static readonly HashSet<string> _numericValueControls = new(StringComparer.OrdinalIgnoreCase)
    {
        "ObdenixGauge", "ObdenixSfGauge", "ObdenixSlider"
    };

    /// <summary>
    /// Returns a double or bool when the property expects one and the text parses; otherwise
    /// returns the input unchanged. Example: ("ObdenixSlider", "Value", "2.5") gives 2.5, and
    /// ("ObdenixButton", "Value", "2.5") stays "2.5".
    /// </summary>
    public static object? Coerce(string? controlType, string propertyName, object? value)
    {
        if (value is not string stringValue)
        {
            // A non-string value for a numeric or boolean property comes back as is, so a double 3
            // for Width stays 3. For any other property it becomes its invariant-culture string,
            // so 2.5 turns into "2.5", never "2,5". Null stays null.
            return value is not null
                && !IsNumber(controlType, propertyName)
                && !_booleans.Contains(propertyName)
                ? Convert.ToString(value, CultureInfo.InvariantCulture)
                : value;
        }

        // stringValue cannot be null here, so this only catches the empty string, which is
        // returned without parsing.
        if (stringValue is not { Length: > 0 })
        {
            return value;
        }

        // NumberStyles.Float with the invariant culture accepts "1e3" and "-0.5" but not thousands
        // separators. So "1,000" for Width fails here, and since Width is not boolean the original
        // string comes back.
        if (IsNumber(controlType, propertyName) &&
            double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
        {
            return number;
        }

        // Reached after numeric parsing fails or is not applicable; unparsable text such as "yes"
        // for IsVisible is returned as the original string.
        return _booleans.Contains(propertyName) && bool.TryParse(stringValue, out var boolean)
            ? boolean
            : value;
    }

    private static bool IsNumber(string? controlType, string propertyName)
    {
        // "value" is decided by control type alone and never consults _numbers, so a null
        // controlType makes it non-numeric.
        if (propertyName.Equals("value", StringComparison.OrdinalIgnoreCase))
        {
            return controlType is not null && _numericValueControls.Contains(controlType);
        }
        return _numbers.Contains(propertyName);
    }
}
