using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime;

/// <summary>
/// Special string element for running on the obdenix. It allows value manipulation from REST calls
/// </summary>
public class ObdenixStringElement : StringElement, IDisposable, IObdenixApiWriteableScalarElement
{
    /// <summary>
    /// Text variable changed from outside with Set and Append, serialized through _asyncLock.
    /// </summary>
    private readonly SemaphoreSlim _asyncLock = new(1, 1);

    public async Task ExecuteInstructionSetAsync(ObdenixDataInstructionSet instructionSet, CancellationToken cancellationToken)
    {
        await _asyncLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            foreach (var scalarInstruction in instructionSet.ScalarInstructions)
            {
                if (scalarInstruction.DataSourceName.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Despite the name, this holds the data converted to a string.
                    var dataAsDouble = Convert.ToString(scalarInstruction.Data, CultureInfo.InvariantCulture);

                    switch (scalarInstruction.OpCode)
                    {
                        case ObdenixDataScalarInstructionType.Set:
                            SetInternal(dataAsDouble);
                            break;
                        case ObdenixDataScalarInstructionType.Append:
                            AppendInternal(dataAsDouble);
                            break;
                        default:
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

    internal async Task AppendAsync(string s)
    {
        await _asyncLock.WaitAsync().ConfigureAwait(false);

        try
        {
            AppendInternal(s);
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    /// <summary>
    /// A null Value concatenates as empty. For example, null + "ab" gives "ab". Append skips the
    /// constraint checks.
    /// </summary>
    private void AppendInternal(string s)
    {
        SetValue((string)Value + s);
    }

    internal async Task SetAsync(string value)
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
    /// This method checks whether a value conforms to the constraints of this ObdenixStringElement instance.
    /// </summary>
    /// <param name="value">The value to validate.</param>
    /// <param name="constraint">Additional constraint, for example from the variable hub</param>
    /// <returns>True if the value is within the constraints or no constraints are defined; otherwise, false.</returns>
    public override bool ValidateConstrains(object value, object? constraint = null )
    {
        try
        {
            //Overwrite with hub constraints
            var constraintFromHub = constraint as VariableConstraintHub;
            // Variables shared through the hub skip validation until a hub constraint is supplied.
            if (ShareWithObdenixHubMqtt && constraintFromHub is null)
            {
               return true; //We don't care since we don't get constraints from the hub yet and have no design constraints
            }
            // A direct cast, so a value that is not a string throws here and the method returns
            // false.
            string valueToCheck = (string)value;
            if (valueToCheck == null)
            {
               valueToCheck = ""; 
            }
            //1 We won't get both since the hub decides which one gets used and UI in HUB will be updated depending on what is used
            string? regexPattern = null;// Only Regex matching or IEnumerable not both
            IEnumerable<string>? allowedValues = null;
            bool isAllowedValueValidationDefined = false; // if there are any constraints

            // A hub regex takes priority over a hub value list, and either one takes priority over
            // design constraints.
            if (constraintFromHub?.RegexConstraint != null && 
                !string.IsNullOrEmpty(constraintFromHub.RegexConstraint.Pattern)) //if the value is null, it won't be allowed by any regex since null != ""
            {
                regexPattern = constraintFromHub.RegexConstraint.Pattern;
                isAllowedValueValidationDefined = true;
            }
            else if(constraintFromHub?.StringConstraints?.Count > 0) 
            {
                allowedValues = constraintFromHub.StringConstraints.Select(x => x.Value); 
                isAllowedValueValidationDefined  = true;
            }
            else if(Constraint?.Type == ConstraintType.StringConstraint) //Worked as "some constraints assigned"
            {
                StringConstraintRegex regexConstraint = Constraint!.Value as StringConstraintRegex;
                if (regexConstraint != null && !string.IsNullOrEmpty(regexConstraint.Regex)) //Can be regex or collection of strings
                {
                    regexPattern = regexConstraint.Regex;
                    isAllowedValueValidationDefined = true;
                }
                else
                {
                    var col = Constraint!.Value as ElementConstraintCollection;
                    if (col != null && col.Count > 0)
                    {
                        allowedValues = col.Select(x => x.Value);
                        isAllowedValueValidationDefined = true;
                    }
                    else if (Constraint!.Value != null && regexConstraint == null && col == null)
                    {
                        Log.Error("Validation failed for '" + Name + "': " +
                                  $"Unexpected constraint value type for StringConstraint."
                                  );
                        return false;
                    }
                    
                }
                
            }
            else if (Constraint != null)
            {
                Log.Error("Validation failed for '" + Name + "': " +
                          $"Constraint type is not valid for strings."
                          );
                return false;
            }
            
            //2 check if need to validate
            if(isAllowedValueValidationDefined == false) return true; // no constraints assigned match everything
           
            //Check the value using a regex
            if (!string.IsNullOrEmpty(regexPattern))
            {
                // Regex.IsMatch finds a match anywhere in the text unless the pattern has anchors,
                // so "a" matches "cat".
                if (!Regex.IsMatch(valueToCheck, regexPattern)) //Regex matches
                {
                    Log.Error($"Validation failed for '{Name}': " +
                              $"Value '{value}' does not match the required regex pattern '{regexPattern}'.");
                    return false;
                }

            }
            else if (allowedValues != null) //Check if in collection
            {
                if(!allowedValues.Contains(valueToCheck))
                {
                    string allowedValuesString = string.Join(", ", allowedValues
                        .OrderBy(x => string.IsNullOrEmpty(x) ? 1 : 0)
                        .ThenBy(x => x)
                        .Select(x => $"'{x}'")
                    );
                    string errorText = string.IsNullOrEmpty(valueToCheck) ? "Empty value is not allowed. " : 
                        $"Value '{value}' is not allowed. ";
                    Log.Error($"Validation failed for '{Name}': " + 
                              errorText + 
                              $"Allowed values are: {allowedValuesString}.");
                    return false;
                }
            }

            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Validation failed for '" + Name + "'" );

            return false;
        }
    }

    /// <summary>
    /// Applies only the design constraint. An empty regex or an empty value collection allows any
    /// value.
    /// </summary>
    private void SetInternal(string value)
    {
        if (Constraint == null)
        {
            SetValue(value);
            return;
        }

        if (Constraint.Type == ConstraintType.StringConstraint)
        {
            // Sting should match an value from contraints because of element constraints
            StringConstraintRegex constraintRegex = Constraint.Value as StringConstraintRegex;            
            if (constraintRegex != null)
            {
                // Regex.IsMatch throws ArgumentNullException when value is null and a regex is
                // set.
                if (string.IsNullOrEmpty(constraintRegex.Regex) || Regex.IsMatch(value, constraintRegex.Regex)) //Regex matches
                {
                    SetValue(value);
                    return;
                }

                throw new ArgumentOutOfRangeException("The value '" + value + "' does not match the regex constraint.");
            }

            // A direct cast throws InvalidCastException if the constraint value is any other type.
            // A null constraint value allows everything.
            var constraint = (ElementConstraintCollection)Constraint.Value;
            if(constraint == null)
            {
                SetValue(value); // Can stay null, since we have no constraints
                return;
            }
            // Compares strings with ordinal, case-sensitive equality.
            if (constraint.Count < 1 || constraint.Any(x => x.Value == value))
            {
                SetValue(value);
                return;
            }

            throw new ArgumentOutOfRangeException("You can only set values specified in the constraints.");
        }

        throw new InvalidOperationException("This constraint type is not valid for strings.");
    }

    public override DataElement Copy()
    {
        var copy = new ObdenixStringElement
        {
            Name = Name,
            Value = Value
        };
        return copy;
    }

    public static new ObdenixStringElement FromXml(XElement element)
    {
        return FromXml<ObdenixStringElement>(new ObdenixStringElement(),element, "ObdenixString");
    }

    
    
    private bool _disposed = false;

    public void Dispose()
    {
        Dispose(true);

        // Suppress finalizer, because all resources are already freed by hand. 
        GC.SuppressFinalize(this);
    }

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
