using System;
using System.Globalization;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// A FieldNumber is a FieldTextInput with minimum and maximum values as well as a given precision.
    /// </summary>
    [TypeName("field_number")]
    public class FieldNumber : FieldTextInput
    {
        /// <summary>Gets the minimum value for the Number.</summary>
        public double Minimum { get; protected set; } = double.MinValue;
        /// <summary>Gets the maximum value for the Number.</summary>
        public double Maximum { get; protected set; } = double.MaxValue;
        /// <summary>Gets the precision for values.</summary>
        public double Precision { get; protected set; }

        /// <summary>
        /// Creates a new FieldNumber instance.
        /// </summary>
        /// <param name="value">The initial value. Must be a valid double.</param>
        public FieldNumber(string value)
            : this(value, null, null, null, null) { }
        /// <summary>
        /// Creates a new FieldNumber instance.
        /// </summary>
        /// <param name="value">The initial value. Must be a valid double.</param>
        /// <param name="validator">A validation function.</param>
        public FieldNumber(string value, Validator validator)
            : this(value, null, null, null, validator) { }
        /// <summary>
        /// Creates a new FieldNumber instance.
        /// </summary>
        /// <param name="value">Thie initial value. Must be a valid double.</param>
        /// <param name="minimum">The minimum allowed value.</param>
        /// <param name="maximum">The maximum allowed value.</param>
        /// <param name="precision">The precision, snaps value to the nearest multiple of this.</param>
        public FieldNumber(string value, double? minimum, double? maximum, double? precision)
            : this(value, minimum, maximum, precision, null) { }
        /// <summary>
        /// Creates a new FieldNumber instance.
        /// </summary>
        /// <param name="value">Thie initial value. Must be a valid double.</param>
        /// <param name="minimum">The minimum allowed value.</param>
        /// <param name="maximum">The maximum allowed value.</param>
        /// <param name="precision">The precision, snaps value to the nearest multiple of this.</param>
        /// <param name="validator">A validation function.</param>
        public FieldNumber(string value, double? minimum, double? maximum, double? precision, Validator validator)
            : base(value, validator)
        {
            // Numbers are trimmed, unlike the plain text input this derives from, which keeps
            // spaces.
            PreserveSpaces = false;
            // This runs after base construction, so the initial value is validated a second time
            // here, now against the real limits.
            SetConstraints(minimum, maximum, precision);
        }

        /// <summary>
        /// Update the constraints on a FieldNumber programmatically.
        /// </summary>
        /// <param name="minimum">The minimum allowed value.</param>
        /// <param name="maximum">The maximum allowed value.</param>
        /// <param name="precision">The precision, snaps value to the nearest multiple of this.</param>
        public void SetConstraints(double? minimum, double? maximum, double? precision)
        {
            // Null, or a value IsInvalid rejects, widens the bound to the full double range
            // instead of failing.
            Minimum = (minimum == null || ((double)minimum).IsInvalid()) ? double.MinValue : (double)minimum;
            Maximum = (maximum == null || ((double)maximum).IsInvalid()) ? double.MaxValue : (double)maximum;
            // The check runs only after both bounds are resolved, so an open bound
            // (double.MinValue or MaxValue) can never trigger it.
            if (Minimum > Maximum)
                throw new BlockException("Minimum is greater than Maximum.");

            // A zero precision means no snapping at all.
            Precision = (precision == null || ((double)precision).IsInvalid()) ? 0 : (double)precision;
            // Re-applying the current value clamps and snaps it to the new limits, e.g. 7 becomes
            // 5 when Maximum is set to 5.
            SetValue(GetValue(), false); // Revalidate
        }

        /// <summary>
        /// Validates and sets the type of the field value.
        /// Adjusts the value appropriately if min/max/precision constraints are not met.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <returns>The valid double.</returns>
        protected override object ValidateType(object newValue)
        {
            // Starts as NaN so that any type that is neither a double nor a string falls through
            // to the invalid result.
            double v = double.NaN;
            if (newValue is double) // Most common case
                v = (double)newValue;
            else if (newValue is string s
                  && !double.TryParse(s,
                      NumberStyles.Any,
                      CultureInfo.InvariantCulture,
                      out v))
                v = double.NaN; // default if parse failed (simplifies code)

            // Null signals a failed validation to the base class, which leads to
            // HandleInvalidValue and a reset to the default.
            if (v.IsInvalid())
                return null;
            // Clamping happens before snapping, so the snapped result can land just outside the
            // range, e.g. range 0..10 with precision 3 turns 10 into 9, but 11 clamps to 10 and
            // then also becomes 9.
            v = Math.Min(Math.Max(v, Minimum), Maximum);

            // Snapping example: 7.4 with precision 0.5 gives Round(14.8)=15, times 0.5 gives 7.5.
            if (Precision != 0)
                v = (Math.Round(v / Precision) * Precision);

            // Dividing by a tiny precision can overflow to infinity, so the result is checked
            // again here.
            if (v.IsInvalid())
                return null;

            return v;
        }

        /// <summary>
        /// Converts the field value to the text shown in the control.
        /// Doubles are formatted with the invariant culture.
        /// </summary>
        /// <param name="newValue">The new value (derived from <see cref="ValidateType(object)">ValidateType()</see>).</param>
        protected override string ConvertValueToString(object newValue)
        {
            // The invariant culture keeps the decimal point as '.', so the text can be parsed back
            // the same way ValidateType parses it.
            if (newValue is double)
                return ((double)newValue).ToString(CultureInfo.InvariantCulture);

            return base.ConvertValueToString(newValue);
        }
    }
}
