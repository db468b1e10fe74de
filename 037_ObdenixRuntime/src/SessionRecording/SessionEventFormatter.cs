using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Obdenix.Runtime.SessionRecording
{
    /// <summary>
    /// Turns recorded <see cref="SessionEvent"/>s into descriptive text fields.
    /// </summary>
    public static class SessionEventFormatter
    {
        public static string CategoryName(SessionEventCategory category)
        {
            // Splits two-word categories into readable names; every other category keeps its enum
            // name.
            return category switch
            {
                SessionEventCategory.DataSource => "Data source",
                SessionEventCategory.ConditionalFormatting => "Conditional formatting",
                _ => category.ToString()
            };
        }

        public static string Time(SessionEvent e)
        {
            // Invariant culture keeps the separators the same on every machine, e.g.
            // "14:03:07.250".
            return e.Timestamp.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public static string Sequence(SessionEvent e)
        {
            // Shows the causing event after an arrow, e.g. "#42 ← #17"; root events show only
            // "#42".
            return e.CauseSequence == null ? $"#{e.Sequence}" : $"#{e.Sequence} ← #{e.CauseSequence}";
        }

        /// <summary>A single summary sentence for one timeline row.</summary>
        public static string Title(SessionEvent e)
        {
            var category = CategoryName(e.Category);
            return category + " · " + e.Name;
        }

        /// <summary>
        /// Secondary descriptive line(s) of a timeline row: screen, component,
        /// data source, trigger, duration, row count.
        /// </summary>
        public static string Context(SessionEvent e)
        {
            var parts = new List<string>();

            if (!string.IsNullOrEmpty(e.Screen))
            {
                parts.Add("Screen '" + e.Screen + "'");
            }

            if (!string.IsNullOrEmpty(e.Component))
            {
                parts.Add(string.IsNullOrEmpty(e.ComponentType) ? e.Component : e.Component + " (" + e.ComponentType + ")");
            }
            else if (!string.IsNullOrEmpty(e.ComponentType))
            {
                parts.Add(e.ComponentType);
            }

            if (!string.IsNullOrEmpty(e.DataSource))
            {
                parts.Add("Data '" + e.DataSource + "'");
            }

            if (!string.IsNullOrEmpty(e.Trigger))
            {
                parts.Add("Trigger: " + e.Trigger);
            }

            if (e.DurationMs != null)
            {
                // Keeps one decimal at most and drops a trailing zero: 12.34 becomes "12.3", 5.0
                // becomes "5".
                parts.Add(e.DurationMs.Value.ToString("0.#", CultureInfo.InvariantCulture) + " ms");
            }

            if (e.RowCount != null)
            {
                parts.Add(e.RowCount + " rows");
            }

            // Null instead of an empty string, so no blank indented line is written.
            return parts.Count == 0 ? null : string.Join(" · ", parts);
        }

        /// <summary>
        /// The information an event carries beyond its name and context, e.g. a
        /// resolved query, a column mapping, a navigation target or the values
        /// of a state change.
        /// </summary>
        public static string Details(SessionEvent e)
        {
            var parts = new List<string>();

            if (!string.IsNullOrEmpty(e.Details))
            {
                parts.Add(e.Details);
            }

            if (e.Before != null || e.After != null)
            {
                // An After of null prints as empty, e.g. "old → ".
                parts.Add(e.Before != null ? e.Before + " → " + e.After : "→ " + e.After);
            }

            return parts.Count == 0 ? null : string.Join("\n", parts);
        }

        /// <summary>
        /// Appends one timeline row: the row summary, its indented context and
        /// details, an error with its indented stack trace, and any follow-up
        /// note lines.
        /// </summary>
        public static void AppendTimelineEntry(StringBuilder builder, SessionEvent e, string note = null)
        {
            // Matches the width of the row prefix: 12-character time, 2 spaces, 12 for the
            // sequence and 11 for the status.
            var indent = new string(' ', 37);

            builder
                .Append(Time(e)).Append("  ")
                .Append(Sequence(e).PadRight(12))
                .Append(e.Status.ToString().PadRight(11))
                .AppendLine(Title(e));

            AppendLines(builder, Context(e), indent);
            AppendLines(builder, Details(e), indent);
            AppendLines(builder, e.Error, indent, "ERROR: ");
            AppendLines(builder, e.StackTrace, indent);
            AppendLines(builder, note, indent);
        }

        private static void AppendLines(StringBuilder builder, string text, string indent, string prefix = null)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Every line of multi-line text gets the indent, and a trailing "\r" is removed so
            // CRLF text does not leave stray returns.
            foreach (var line in text.Split('\n'))
            {
                builder.Append(indent).Append(prefix).AppendLine(line.TrimEnd('\r'));
                // The prefix appears only on the first line; later lines get spaces of the same
                // length so they align under it.
                prefix = prefix == null ? null : new string(' ', prefix.Length);
            }
        }
    }
}
