/*
 * Describes a numeric range of allowed values, Min to Max in steps of TickSize, which
 * GetConstraintValues expands into a list of strings. The three script properties hold alternative
 * expressions, and IsScripted reports whether any of them contains code. FromXml reads only the
 * numeric Min, Max and TickSize attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class NumberConstraint : ConstraintValue
    {
        public Double Min { get; set; }

        public Double Max { get; set; }

        public Double TickSize { get; set; }
        
        public string MinScript { get; set; }

        public string MaxScript { get; set; }

        public string TickSizeScript { get; set; }

        public bool IsScripted =>
            ScriptHelper.ContainsCode(MinScript) ||
            ScriptHelper.ContainsCode(MaxScript) ||
            ScriptHelper.ContainsCode(TickSizeScript);

        public NumberConstraint(double min, double max, double tickSize)
        {
            this.Min = min;
            this.Max = max;
            this.TickSize = tickSize;
        }

        public NumberConstraint(double min, double max, double tickSize, string minScript, string maxScript,
            string tickSizeScript) : 
            this(min, max, tickSize)
        {
            this.MinScript = minScript;
            this.MaxScript = maxScript;
            this.TickSizeScript = tickSizeScript;
        }

        public List<string> GetConstraintValues()
        {
            var constraintValues = new List<string>();
            // Returns an empty list when the step points away from Max or is zero. For example,
            // Min 5, Max 1 and TickSize 1 would never reach Max.
            if (Min < Max && TickSize <= 0 || Min > Max && TickSize >= 0 || Min == Max && TickSize <= 0)
            {
                return constraintValues;
            }

            // Stepping in decimal avoids binary rounding drift, so the last value lands exactly on
            // Max. For example, Min 0, Max 1 and TickSize 0.25 give "0", "0.25", "0.5", "0.75" and
            // "1". When Min equals Max with a positive step, the result is one value.
            for (decimal i = (decimal)Min; i <= (decimal)Max; i += (decimal)TickSize)
            {
                constraintValues.Add(((double)i).ToString());
            }

            return constraintValues;
        }

        public new static NumberConstraint FromXml(XElement element)
        {
            element.TryGetAttributeValueIfNotEmptyOrWhiteSpace("Min", out var minString);
            element.TryGetAttributeValueIfNotEmptyOrWhiteSpace("Max", out var maxString);
            element.TryGetAttributeValueIfNotEmptyOrWhiteSpace("TickSize", out var tickSizeString);

            // Script properties are not read here and stay null, so IsScripted is false for a
            // constraint built from XML.
            return new NumberConstraint(
                Convert.ToDouble(minString, CultureInfo.InvariantCulture), 
                Convert.ToDouble(maxString, CultureInfo.InvariantCulture), 
                Convert.ToDouble(tickSizeString, CultureInfo.InvariantCulture));
        }
    }
}
