/*
 * Holds one double value that instruction sets and internal async helpers change, each taking the
 * same single-slot semaphore before calling a private *Internal method. Set goes through
 * SetInternal, which enforces the design-time NumberConstraint and throws when the value is out of
 * range or off the tick grid. Add, Subtract, Multiply, Divide and Power compute from the current
 * Value and call SetValue directly. ValidateConstrains answers the same range and tick question
 * without throwing, preferring limits from a VariableConstraintHub. Copy and FromXml create new
 * instances, and Dispose releases the semaphore.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime;

/// <summary>
/// Special number element for running on the obdenix. It allows value manipulation from REST calls
/// </summary>
public class ObdenixNumberElement : NumberElement, IDisposable, IObdenixApiWriteableScalarElement
{
    /// <summary>
    /// Shared by ExecuteInstructionSetAsync and every *Async helper, so one read-modify-write of
    /// Value never interleaves with another.
    /// </summary>
    private readonly SemaphoreSlim _asyncLock = new(1, 1);

    public async Task ExecuteInstructionSetAsync(ObdenixDataInstructionSet instructionSet, CancellationToken cancellationToken)
    {
        await _asyncLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            foreach (var scalarInstruction in instructionSet.ScalarInstructions)
            {
                // Only instructions whose DataSourceName matches this Name, ignoring case, are
                // applied; the rest of the set is skipped.
                if (scalarInstruction.DataSourceName.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The data is converted with the invariant culture before the opcode is
                    // checked, so "2.5" gives 2.5 on any machine. Data that cannot be converted
                    // throws; instructions earlier in the set stay applied and later ones do not
                    // run.
                    var dataAsDouble = Convert.ToDouble(scalarInstruction.Data, CultureInfo.InvariantCulture);

                    switch (scalarInstruction.OpCode)
                    {
                        case ObdenixDataScalarInstructionType.Set:
                            SetInternal(dataAsDouble);
                            break;
                        case ObdenixDataScalarInstructionType.Add:
                            AddInternal(dataAsDouble);
                            break;
                        case ObdenixDataScalarInstructionType.Subtract:
                            // Subtraction reuses AddInternal with the operand negated: Value 10
                            // and data 3 give 10 + (-3) = 7.
                            AddInternal(dataAsDouble * -1d);
                            break;
                        case ObdenixDataScalarInstructionType.Multiply:
                            MultiplyInternal(dataAsDouble);
                            break;
                        case ObdenixDataScalarInstructionType.Divide:
                            DivideInternal(dataAsDouble);
                            break;
                        case ObdenixDataScalarInstructionType.Power:
                            PowerInternal(dataAsDouble);
                            break;
                        default:
                            // An unknown opcode throws, and the instructions already applied from
                            // this set remain.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    internal async Task AddAsync(double value)
    {
        // These helpers take no cancellation token and wait until the lock is free.
        await _asyncLock.WaitAsync().ConfigureAwait(false);

        try
        {
            AddInternal(value);
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    private void AddInternal(double value)
    {
        // The cast unboxes Value, so it must currently hold a boxed double; any other boxed type
        // throws InvalidCastException.
        SetValue((double)Value + value);
    }

    internal async Task MultiplyAsync(double value)
    {
        await _asyncLock.WaitAsync().ConfigureAwait(false);

        try
        {
            MultiplyInternal(value);
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    private void MultiplyInternal(double value)
    {
        SetValue((double)Value * value);
    }

    internal async Task DivideAsync(double value)
    {
        await _asyncLock.WaitAsync().ConfigureAwait(false);

        try
        {
            DivideInternal(value);
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    private void DivideInternal(double value)
    {
        // Double division does not throw: 5 / 0 gives positive infinity and 0 / 0 gives NaN, and
        // that result is passed to SetValue.
        SetValue((double)Value / value);
    }

    internal async Task PowerAsync(double value)
    {
        await _asyncLock.WaitAsync().ConfigureAwait(false);

        try
        {
            PowerInternal(value);
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    private void PowerInternal(double value)
    {
        // Value 2 with operand 3 gives 8; a negative base with a fractional exponent gives NaN.
        SetValue(Math.Pow((double)Value, value));
    }

    /// <summary>
    /// The only helper that goes through SetInternal's constraint check.
    /// </summary>
    internal async Task SetAsync(double value)
    {
        await _asyncLock.WaitAsync().ConfigureAwait(false);

        try
        {
            SetInternal(value);
        }
        finally
        {
            _asyncLock.Release();
        }
    }
    


    /// <summary>
    /// Validates if a given value is within the minimum and maximum constraints defined by this.Constraint.
    /// </summary>
    /// <param name="value">The value to validate.</param>
    /// <param name="constraint">Additional constraint, for example from the variable hub</param>
    /// <returns>True if the value is within the constraints or no constraints are defined; otherwise, false.</returns>
    public override bool ValidateConstrains(object value, object? constraint = null)
    {
        try
        {
            var constraintFromHub = constraint as VariableConstraintHub;
            // With hub sharing on but no hub constraint passed, every value passes before the
            // design constraint or the null check is looked at.
            if (ShareWithObdenixHubMqtt && constraintFromHub is null)
            {
                return true; //We don't care since we don't get constraints from the hub yet and have no design constraints
            }
                //Overwrite with hub constraints
            if (value == null) //null allowed
            {
                return true;
            }


            // Checks to avoid nullpointer
            double min;
            double max;
            double ticksSize;
            // Hub limits are used only if all three strings parse, with the invariant culture. If
            // one fails to parse, the design-time constraint is used instead.
            if (constraintFromHub?.NumberConstraint != null &&
                double.TryParse(constraintFromHub.NumberConstraint.MinValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var valMinHub) &&
                double.TryParse(constraintFromHub.NumberConstraint.MaxValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var valMaxHub) &&
                double.TryParse(constraintFromHub.NumberConstraint.TickSize, NumberStyles.Float, CultureInfo.InvariantCulture, out var valTikHub))
            {
                // Use values  from HUB
                min = valMinHub;
                max = valMaxHub;
                ticksSize = valTikHub;
            }
            else if (Constraint?.Type == ConstraintType.NumberConstraint)
            {
                // If Constraint.Value is not a NumberConstraint, the cast throws and the catch
                // below turns that into false.
                var numberConstraint = (NumberConstraint)Constraint.Value;
                min = numberConstraint.Min;
                max = numberConstraint.Max;
                ticksSize = numberConstraint.TickSize;
            }
            else
            {
                // A constraint of another type fails, and no constraint at all accepts any value.
                if (Constraint != null)
                {
                    Log.Error("Validation failed for '" + Name + "': " +
                              $"Constraint type is not valid for numbers.");
                    return false;
                }

                return true;
            }

            // The value must be a boxed double; a boxed int throws here and is reported as false.
            double checkValue = (double)value;

            // Both bounds are inclusive: with Min 0 and Max 10, both 0 and 10 pass. NaN fails both
            // comparisons and is logged as out of range.
            if (min <= checkValue && max >= checkValue)
            {
                if (ticksSize != 0) //TickSize and value should match, allways start with min value og the constraints. This method also filters 0/0 = NAN
                {
                    // The quotient is rounded to 9 decimals, as in ObdenixListElement, so a value on
                    // the grid such as 0.3 with TickSize 0.1 is not rejected by floating-point error.
                    var fitTs = (checkValue - min) / (double)ticksSize;
                    if (IsInteger(Math.Round(fitTs, 9)))
                    {
                        return true;
                    }

                    Log.Error($"Validation failed for '{Name}': " +
                              $"Value '{checkValue}' does not align with TickSize {ticksSize}. " +
                              $"Allowed values must differ from Min ({min}) in multiples of TickSize.");
                    return false;
                }

                return true;
            }

            Log.Error($"Validation failed for '{Name}': " +
                      $"Value '{checkValue}' is outside the allowed range. " +
                      $"Min = {min}, Max = {max}, TickSize = {ticksSize}.");
            return false;

        }
        catch (Exception e)
        {
            Log.Error(e, "Validation failed for '" + Name + "'");

            return false;
        }
    }

    /// <summary>
    /// Uses only the design-time Constraint, never hub limits, and throws instead of logging. With
    /// Min 0, Max 10 and TickSize 2.5, the value 7.5 is 3 ticks and is set, 7 is 2.8 ticks and
    /// throws, and 11 throws as out of range.
    /// </summary>
    private void SetInternal(double value)
    {
        if (Constraint == null)
        {
            SetValue(value);
            return;
        }

        if (Constraint.Type == ConstraintType.NumberConstraint)
        {
            var constraint = (NumberConstraint)Constraint.Value;
            if (constraint.Min <= value && constraint.Max >= value)
            {
                if (constraint.TickSize == 0)
                {
                    SetValue(value);
                    return;
                }
                //TickSize and value should match, allways start with min value from the constraints
                var fitTickSize = (value - constraint.Min) / (double)constraint.TickSize;
                if (IsInteger(Math.Round(fitTickSize, 9)))
                {
                    SetValue(value);
                    return;
                }

                throw new ArgumentOutOfRangeException("You can only set values specified in the constraints.");
            }

            throw new ArgumentOutOfRangeException("You can only set values specified in the constraints.");
        }

        // Any constraint type other than NumberConstraint makes every Set fail, whatever the
        // value.
        throw new InvalidOperationException("This constraint type is not valid for numbers.");
    }
    /// <summary>
    /// Whole numbers and infinities give true; NaN gives false because NaN never equals itself.
    /// </summary>
    private bool IsInteger(double num)
    {
        return Math.Ceiling(num) == Math.Floor(num);
    }
   

    public override DataElement Copy()
    {
        // Only Name and Value are carried over; other settings such as Constraint stay at the new
        // instance's defaults.
        var copy = new ObdenixNumberElement
        {
            Name = Name,
            Value = Value
        };
        return copy;
    }

    public static new ObdenixNumberElement FromXml(XElement element)
    {
        // Loads a new instance through the generic FromXml overload, using the element name
        // "ObdenixNumber"; the new modifier hides the base class's static FromXml.
        return FromXml<ObdenixNumberElement>(new ObdenixNumberElement(),element, "ObdenixNumber");
    }

    
    
    private bool _disposed = false;

    public void Dispose()
    {
        Dispose(true);

        // Suppress finalizer, because all resources are already freed by hand. 
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeated calls do nothing; the semaphore is disposed only when called from Dispose.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if(_disposed) return;

        if (disposing)
        {
            _asyncLock.Dispose();
        }

        _disposed = true;
    }
}
