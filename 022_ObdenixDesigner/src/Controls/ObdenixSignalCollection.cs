/*
 * Turns a list of signals into one text string and back. ToStringRepresentation joins each
 * signal's own text with '|'. Parse splits the string on '|', then splits each signal on '$' into
 * a color, a default type and an optional rule list. Malformed entries are logged and skipped, so
 * the result holds only the signals that parsed.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Media;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

internal class ObdenixSignalCollection : ObservableCollection<ObdenixSignal>
{
    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        foreach (var signal in this)
        {
            sb.Append(signal.ToStringRepresentation()).Append("|");
        }
        // TrimEnd removes the separator after the last signal, so an empty collection gives an
        // empty string.
        return sb.ToString().TrimEnd('|');
    }

    public static ObdenixSignalCollection Parse(string text)
    {
        var result = new ObdenixSignalCollection();

        if (text.IsNotNullOrWhiteSpace())
        {
            // RemoveEmptyEntries drops blank segments, so "a||b" still yields two signals.
            var signals = text.Split(['|'], StringSplitOptions.RemoveEmptyEntries);
            foreach (var signal in signals)
            {
                var items = signal.Split(['$'], StringSplitOptions.RemoveEmptyEntries);
                // Empty fields are also removed by the '$' split, so a signal text with an empty
                // middle field counts as two parts, not three.
                if (items.Length is not 2 and not 3)
                {
                    LogHelper.Warning($"Signal '{signal}' is not valid.");
                    continue;
                }

                try
                {
                    // ColorConverter takes names or hex text such as "#FF0000", and Enum.Parse
                    // throws on an unknown type name; either throw lands in the catch below and
                    // only this signal is lost.
                    var newSignal = new ObdenixSignal
                    {
                        Color = (Color)ColorConverter.ConvertFromString(items[0]),
                        DefaultType = (ObdenixSignalTypes)(Enum.Parse(typeof(ObdenixSignalTypes), items[1]))
                    };

                    if (items.Length == 3)
                    {
                        // The optional third field carries the rules in
                        // ObdenixSignalRuleCollection's '~' and ';' format.
                        newSignal.Rules = ObdenixSignalRuleCollection.Parse(items[2]);
                    }

                    result.Add(newSignal);
                }
                catch (Exception ex)
                {
                    // The error is logged and the loop goes on with the next signal.
                    LogHelper.Error(ex);
                }
            }
        }

        return result;
    }
}
