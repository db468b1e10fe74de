/*
 * Turns a list of signals into one '|'-separated string and back. Each signal writes its own text.
 * Parse splits on '|' and then on '$' into a color, a default signal type and an optional rule
 * text, which it hands to ObdenixSignalRuleCollection.Parse.
 */
using Obdenix.Common.Logging;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Media;

namespace Obdenix.Runtime.Controls;

public class ObdenixSignalCollection : ObservableCollection<ObdenixSignal>
{
    #region class serialization

    public string ToStringRepresentation()
    {
        StringBuilder sb = new StringBuilder();
        foreach (ObdenixSignal s in this)
        {
            sb.Append(s.ToStringRepresentation()).Append("|");
        }

        // TrimEnd drops the separator left after the last signal, so an empty collection gives an
        // empty string.
        return sb.ToString().TrimEnd('|');
    }

    public static ObdenixSignalCollection Parse(string text)
    {
        var signals = new ObdenixSignalCollection();

        if (text.IsNotNullOrWhiteSpace())
        {
            var fragments = text.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var sp in fragments)
            {
                var sps = sp.Split(new[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
                // Two parts means color and type only, and three parts adds the rule text. Empty
                // entries are removed, so "Red$$On" counts as two parts. Any other count is logged
                // and skipped.
                if (sps.Length != 2 && sps.Length != 3)
                {
                    Log.Warning($"Signal '{sp}' is not valid.");
                    continue;
                }

                try
                {
                    ObdenixSignal signal = new ObdenixSignal();
                    signal.Color = (Color)ColorConverter.ConvertFromString(sps[0]);
                    signal.DefaultType = (ObdenixSignalTypes)Enum.Parse(typeof(ObdenixSignalTypes), sps[1]);
                    if (sps.Length == 3)
                    {
                        signal.Rules = ObdenixSignalRuleCollection.Parse(sps[2]);
                    }

                    signals.Add(signal);
                }
                catch (Exception ex)
                {
                    // An unknown color or type name throws here, and only that signal is dropped
                    // while the loop goes on.
                    Log.Error(ex);
                }
            }
        }

        return signals;
    }

    #endregion
}
