/*
 * Keeps a named list of rows, each an ObjectElement with one property per column, and changes it
 * from instruction sets, internal async helpers and XML, and writes it to the database.
 * ExecuteInstructionSetAsync picks the instructions addressed to this element by name and sends
 * each one to a private handler. The handler checks the opcode and line number, builds or merges
 * the row data, and calls an *Internal method that edits Items. The async helpers call the
 * *Internal methods directly and skip those checks. A single-slot semaphore serializes both paths,
 * and ValidateConstrains checks one cell value against a string or number constraint, logging
 * failures instead of throwing.
 */
using Newtonsoft.Json;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class ObdenixListElement : ListElement, IDisposable
{
    /// <summary>
    /// Single-slot semaphore shared by ExecuteInstructionSetAsync and the internal *Async helpers,
    /// so only one of them edits Items at a time; Dispose releases it.
    /// </summary>
    private readonly SemaphoreSlim _asyncLock = new(1, 1);

    public async Task ExecuteInstructionSetAsync(ObdenixDataInstructionSet instructionSet, CancellationToken cancellationToken)
    {
        // If the wait is cancelled, WaitAsync throws before the try is entered, so the finally
        // never releases a slot that was not taken.
        await _asyncLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            foreach (var listInstruction in instructionSet.ListInstructions)
            {
                // Instructions for other data sources are skipped, so one set can address several
                // elements; the name match ignores case.
                if (listInstruction.DataSourceName.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The lock is held across the loop and each DispatcherHelper.Run call, and
                    // every edit to Items happens inside the delegate passed to it.
                    DispatcherHelper.Run(() =>
                    {
                        switch (listInstruction.OpCode)
                        {
                            case ObdenixDataListInstructionType.Append:
                                Append(listInstruction);
                                break;

                            case ObdenixDataListInstructionType.Remove:
                                Remove(listInstruction);
                                break;

                            case ObdenixDataListInstructionType.Insert:
                                Insert(listInstruction);
                                break;

                            case ObdenixDataListInstructionType.Update:
                                Update(listInstruction);
                                break;

                            case ObdenixDataListInstructionType.Set:
                                Set(listInstruction);
                                break;

                            case ObdenixDataListInstructionType.Clear:
                                Clear(listInstruction);
                                break;

                            default:
                                // An unknown opcode throws inside the delegate, after earlier
                                // matching instructions in the set have been handed to
                                // DispatcherHelper.Run.
                                throw new ArgumentOutOfRangeException();
                        }
                    });
                }
            }
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    /// <summary>
    /// Serializes every row as a dictionary from property Name to Value, giving a JSON array such
    /// as [{"A":1,"B":"x"},{"A":2,"B":"y"}] for two rows, and stores it under this element's Name
    /// for the current project.
    /// </summary>
    public override async void SaveToDatabase()
    {
        RuntimeApplication.Current.CheckAccess(RA.ProjectID, RA.DatabaseManager);

        var dataManager = RuntimeApplication.Current.DatabaseManager;
        // Cast<ObjectElement> throws if an item is not an ObjectElement, and ToDictionary throws
        // if one row has two properties with the same Name.
        var json = JsonConvert.SerializeObject(Items.Cast<ObjectElement>().Select(i => i.Properties.ToDictionary(e => e.Name, e => e.Value)).ToArray());
        // CanRead and CanWrite are mapped to the database accessibility stored with the value.
        var dbAccessability = dataManager.ParseAccessibility(CanRead, CanWrite);
        await dataManager.SaveVariableValueToDatabaseAsync(RuntimeApplication.Current.ProjectID, Name, json, dbAccessability, false).ConfigureAwait(false);
    }

    /// <summary>
    /// Adds an already built row under the lock, with no column mapping and no opcode check, unlike
    /// the instruction path through Append.
    /// </summary>
    [Obsolete]
    internal async Task AppendAsync(ObjectElement dataSet, CancellationToken cancellationToken)
    {
        await _asyncLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            AppendInternal(dataSet);
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    /// <summary>
    /// Builds the row from the instruction's data through FormDataObject, so keys that are not
    /// column names are dropped and missing columns get default values.
    /// </summary>
    private void Append(ObdenixDataListInstruction instruction)
    {
        Validate(instruction, ObdenixDataListInstructionType.Append);

        var dataSet = FormDataObject(instruction.Data);
        AppendInternal(dataSet);
    }

    /// <summary>
    /// Reached only from Append and AppendAsync, both of which run while _asyncLock is held.
    /// </summary>
    private void AppendInternal(ObjectElement dataSet)
    {
        Items.Add(dataSet);
    }

    /// <summary>
    /// Unlike Insert, this helper does no range check of its own before calling Items.Insert.
    /// </summary>
    internal async Task InsertAsync(int lineNumber, ObjectElement dataSet, CancellationToken cancellationToken)
    {
        await _asyncLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            InsertInternal(lineNumber, dataSet);
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    private void Insert(ObdenixDataListInstruction instruction)
    {
        Validate(instruction, ObdenixDataListInstructionType.Insert);

        // A LineNumber equal to Count is accepted and inserts at the end: with 3 rows, 3 is
        // allowed and 4 throws.
        if (instruction.LineNumber > Items.Count)
        {
            throw new InvalidOperationException();
        }

        var dataSet = FormDataObject(instruction.Data);
        InsertInternal(instruction.LineNumber, dataSet);
    }

    private void InsertInternal(int lineNumber, ObjectElement dataSet)
    {
        Items.Insert(lineNumber, dataSet);
    }

    [Obsolete]
    internal async Task RemoveAsync(int lineNumber, CancellationToken cancellationToken)
    {
        await _asyncLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            RemoveInternal(lineNumber);
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    /// <summary>
    /// Valid line numbers run from 0 to Count - 1; with 3 rows, 0 to 2 pass and 3 throws, and on an
    /// empty list 0 is rejected.
    /// </summary>
    private void Remove(ObdenixDataListInstruction instruction)
    {
        Validate(instruction, ObdenixDataListInstructionType.Remove);

        if (instruction.LineNumber > Items.Count - 1)
        {
            throw new InvalidOperationException();
        }

        RemoveInternal(instruction.LineNumber);
    }

    private void RemoveInternal(int lineNumber)
    {
        Items.RemoveAt(lineNumber);
    }

    /// <summary>
    /// Goes through UpdateInternal, so it merges the given keys into the existing row rather than
    /// replacing the row.
    /// </summary>
    [Obsolete]
    internal async Task SetAsync(int lineNumber, Dictionary<string, object> data, CancellationToken cancellationToken)
    {
        await _asyncLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            UpdateInternal(lineNumber, data);
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    /// <summary>
    /// Set and Update both end in UpdateInternal; Update also rejects negative line numbers and
    /// gives a message.
    /// </summary>
    private void Set(ObdenixDataListInstruction instruction)
    {
        Validate(instruction, ObdenixDataListInstructionType.Set);

        if (instruction.LineNumber > Items.Count - 1)
        {
            throw new InvalidOperationException();
        }

        UpdateInternal(instruction.LineNumber, instruction.Data);
    }

    private void Update(ObdenixDataListInstruction instruction)
    {
        Validate(instruction, ObdenixDataListInstructionType.Update);

        if (instruction.LineNumber < 0 || instruction.LineNumber > Items.Count - 1)
        {
            throw new InvalidOperationException("The specified line number is not within the accepted range for this list.");
        }

        UpdateInternal(instruction.LineNumber, instruction.Data);
    }

    /// <summary>
    /// Partial update: only columns whose name is a key in data change. With columns A and B and
    /// data {A: 5, C: 1}, A becomes 5, B keeps its value and C is ignored.
    /// </summary>
    private void UpdateInternal(int lineNumber, Dictionary<string, object> data)
    {
        var oldData = Items[lineNumber];
        // A null row is left alone, and in that case the conditional formatting rules are not
        // re-run either.
        if (oldData != null)
        {
            foreach (var column in Columns)
            {
                if (data.TryGetValue(column.Name, out var value))
                {
                    // The null-conditional call skips a column that has no matching property in
                    // this row.
                    oldData.Properties[column.Name]?.SetValue(value);
                }
            }

            RuntimeApplication.Current.CheckAccess(false, RA.ConditionalFormatting);
            // After the cells change, the conditional formatting rules tied to this data source
            // are re-applied by Name, if a handler is set.
            RuntimeApplication.Current.ApplyRulesByChangedDatasourceForConditionalFormattingAction?.Invoke(Name);
        }
    }

    /// <summary>
    /// Empties the list under the lock; unlike the other helpers it is not marked obsolete.
    /// </summary>
    internal async Task ClearAsync(CancellationToken cancellationToken)
    {
        await _asyncLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            ClearInternal();
        }
        finally
        {
            _asyncLock.Release();
        }
    }

    private void Clear(ObdenixDataListInstruction instruction)
    {
        Validate(instruction, ObdenixDataListInstructionType.Clear);

        ClearInternal();
    }

    private void ClearInternal()
    {
        Items.Clear();
    }

    /// <summary>
    /// Creates one property per column, in Columns order, so every row has the same shape whatever
    /// keys the caller sends. For example, with columns Name (String) and Count and data {Count:
    /// 3}, the row gets Name "" and Count 3.
    /// </summary>
    private ObjectElement FormDataObject(Dictionary<string, object> data)
    {
        ObjectElement newObj = new ObjectElement();

        foreach (var column in Columns)
        {
            if (data.ContainsKey(column.Name))
            {
                DataElement dataElement = column.CreateProperty(data[column.Name]);
                newObj.Add(dataElement);
            }
            else
            {
                // A missing String column gets an empty string and any other column gets null.
                newObj.Add(column.CreateProperty(column.DataType == ListElementColumnDataType.String ? string.Empty : null));
            }
        }

        return newObj;
    }

    /// <summary>
    /// Guards each private handler against being handed an instruction with a different opcode; a
    /// mismatch throws ArgumentException.
    /// </summary>
    private void Validate(ObdenixDataListInstruction instruction, ObdenixDataListInstructionType code)
    {
        if (instruction.OpCode != code)
        {
            throw new ArgumentException();
        }
    }

    internal static ObdenixListElement FromXml(XElement element)
    {
        // Loads a new instance through the generic FromXml overload, using the element name
        // "ObdenixList".
        return FromXml<ObdenixListElement>(new ObdenixListElement(), element, "ObdenixList");
    }

    public override void LoadDataFromXml(XElement element)
    {
        // Base loading runs first; the Items elements are then read from the same XML.
        base.LoadDataFromXml(element);
        Items.TriggerChangedEvent = true;
        foreach (var subElement in element.Elements())
        {
            if (subElement.Name.LocalName.Equals("Items", StringComparison.Ordinal))
            {
                foreach (var subSubElement in subElement.Elements())
                {
                    if (subSubElement.Name.LocalName.Equals("Object", StringComparison.Ordinal))
                    {
                        // Only children named Object inside an Items element become rows, and
                        // AddOrIgnore is given each parsed ObjectElement.
                        Items.AddOrIgnore(ObjectElement.FromXml(subSubElement),true);

                    }

                }
                // Each cell that passes its column's constraint gets its Value assigned back to
                // itself; a failing cell keeps the loaded value, and ValidateConstrains logs the
                // error.
                foreach (var row in Items.OfType<ObjectElement>())
                {
                    foreach (var column in Columns)
                    {
                        var property = row.Properties[column.Name];
                        if (property != null && ValidateConstrains(property.Value, column.Constraint))
                        {
                            property.Value = property.Value;
                        }
                    }
                }

            }
        }
        // The element's Value is set to the Items collection itself.
        Value = Items;
    }

    /// <summary>
    /// Validates constrains using the Constraint as ElementConstraint
    /// </summary> 
    public override bool ValidateConstrains(object value, object? constr = null)
    {
        try
        {
            // Null passes every constraint, including a string list that does not contain an empty
            // value.
            if (value == null)//null allowed
            {
                return true;
            }

            // A non-string value becomes null here, so under a StringConstraint it is looked up in
            // the allowed list as null.
            string valueToCheck = value as string;
            ElementConstraint col = constr as ElementConstraint;


            // No constraint, or a constraint object of another type, accepts any value.
            if (col == null)
            {
                return true;
            }// no constraints assigned match everything


            switch (col.Type)
            {
                case ConstraintType.StringConstraint:
                    var stringConstraintCollection = col.Value as ElementConstraintCollection;
                    if (stringConstraintCollection != null && stringConstraintCollection.Count > 0)
                    {
                        var allowedValues = stringConstraintCollection.Select(x => x.Value);
                        if (!allowedValues.Contains(valueToCheck))
                        {
                            // The message lists allowed values with empty ones last, then in
                            // sorted order: {"b", "", "a"} prints as 'a', 'b', ''.
                            string allowedValuesString = string.Join(", ",
                                allowedValues.OrderBy(x => string.IsNullOrEmpty(x) ? 1 : 0)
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
                    else
                    {
                        // An empty collection or a null constraint value accepts anything; a
                        // constraint value of any other type fails.
                        if (col.Value != null)
                        {
                            Log.Error("Validation failed for '" + Name + "': " +
                                      $"Unexpected constraint value type for StringConstraint."
                                      );
                            return false;
                        }
                    }

                    return true;
                case ConstraintType.NumberConstraint:

                    NumberConstraint nConstraints = col.Value as NumberConstraint;
                    if (nConstraints != null)
                    {
                        //Check value conversion
                        double checkValue;
                        try
                        {
                            // Conversion failures are caught here so that they are logged as a
                            // number error rather than by the general catch.
                            checkValue = Convert.ToDouble(value);
                        }
                        catch
                        {
                            Log.Error($"Validation failed for '{Name}': " +
                                      $"Value '{value}' cannot be converted to a number.");
                            return false;
                        }

                        double min = nConstraints.Min;
                        double max = nConstraints.Max;
                        double ts = nConstraints.TickSize;

                        // Range check
                        if (checkValue < min || checkValue > max)
                        {
                            Log.Error($"Validation failed for '{Name}': " +
                                      $"Value '{checkValue}' is outside the allowed range. " +
                                      $"Min = {min}, Max = {max}, TickSize = {ts}.");
                            return false;
                        }

                        // TickSize check
                        if (ts != 0)
                        {
                            // The value must sit a whole number of ticks above Min. For example,
                            // with Min 1 and TickSize 0.5, 2.5 gives 3 and passes, while 2.2 gives
                            // 2.4 and fails. The quotient is rounded to 9 decimals first, so a
                            // value on the grid such as 0.3 with TickSize 0.1 is not rejected by
                            // floating-point error.
                            double fitTS = (checkValue - min) / ts;
                            if (!IsInteger(Math.Round(fitTS, 9)))
                            {
                                Log.Error($"Validation failed for '{Name}': " +
                                          $"Value '{checkValue}' does not align with TickSize {ts}. " +
                                          $"Allowed values must differ from Min ({min}) in multiples of TickSize.");
                                return false;
                            }

                        }

                        return true;
                    }
                    else
                    {
                        Log.Error("Validation failed for '" + Name + "': " +
                                  $"Unexpected constraint value type for NumberConstraint."
                                  );
                        return false;
                    }

                // Constraint types other than string and number always fail.
                default:

                    Log.Error($"Validation failed for '{Name}': " +
                              $"Constraint type '{col.Type}' is not valid."
                              );
                    return false;
            }

        }
        catch (Exception e)
        {
            // Any other exception is logged and reported as false, so callers only ever get a
            // boolean.
            Log.Error(e, "Validation failed for '" + Name + "'");

            return false;
        }
    }



    /// <summary>
    /// Ceiling equals Floor only for whole numbers: 3.0 gives true and 2.4 gives false. NaN gives
    /// false because NaN never equals itself.
    /// </summary>
    private bool IsInteger(double num)
    {
        return (Math.Ceiling(num) == System.Math.Floor(num));
    }

    protected override async Task SetupOverrideAsync()
    {
        await base.SetupOverrideAsync();
        // After the base setup finishes, a change notification is raised under this element's
        // Name.
        RaisePropertyChanged(Name, true);
    }


    private bool _disposed = false;

    public void Dispose()
    {
        Dispose(true);

        // Suppress finalizer, because all resources are already freed by hand. 
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeated calls do nothing; the semaphore is disposed only when called from Dispose, not from
    /// a finalizer path.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;

        if (disposing)
        {
            _asyncLock.Dispose();
        }

        _disposed = true;
    }
}
