/*
 * Loads PLC rows into a list: XML configuration supplies a program with its variables, and
 * Validate rejects a missing program or an empty variable list. Each reload reads data over the
 * shared connection into Items. ReloadOverrideAsync checks the same preconditions again at
 * runtime, but it logs and returns false instead of throwing, so the previous Items stay in place.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime;

/// <summary>
/// Element representing a Beckhoff PLC dataset.
/// </summary>
public partial class BeckhoffListElement : ReloadableListElement
{
    private BeckhoffProgram? _selectedProgram;
    public BeckhoffProgram? SelectedProgram 
    { 
        get => _selectedProgram;
        set => SetProperty(value, ref _selectedProgram, nameof(SelectedProgram));
    }

    /// <summary>
    /// Hides the base property with a typed view; it is null both when no connection is found and
    /// when the found one is not a BeckhoffConnection.
    /// </summary>
    public new BeckhoffConnection? Connection => base.Connection as BeckhoffConnection;
    protected override async Task SetupOverrideAsync()
    {
        await base.SetupOverrideAsync();

    }

    protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = default)
    {
        if (Connection is null)
        {
            Log.Error($"Shared connection not found for '{Name}'.");
            return false;
        }
        if(SelectedProgram is null)
        {
            Log.Error($"Program not initialized for '{Name}'.");
            return false;
        }
        // A variable list with zero entries fails the same way as a null one.
        if (SelectedProgram.BeckhoffVariableCollection is null || SelectedProgram.BeckhoffVariableCollection.Count == 0)
        {
            Log.Error($"Variables not initialized for '{Name}'.");
            return false;
        }

        var newItems = new ObjectElementCollection();

        try
        {
            // A failed read is logged and returns false, so the previous items stay.
            newItems = await Task.Run(()=>BeckhoffDataHelper.GetDataAsync(Connection,SelectedProgram,Columns)).ConfigureAwait(false);
            
        }
        catch (Exception e)
        {
            // Uses the inner exception's message when there is one, otherwise the outer one.
            Log.Error($"{Name} : {(e.InnerException ?? e).Message}");
            return false;
        }

        // Items is replaced as a whole collection, and only after a successful read.
        Items = newItems;

        return true;
    }
    public static new BeckhoffListElement? FromXml(XElement element)
    {
        return FromXml<BeckhoffListElement>(new BeckhoffListElement(), element, "BeckhoffList");
    }

    public override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);

        foreach (var property in element.Elements())
        {
            // Program children are matched by exact, case-sensitive local name; if several appear,
            // the last one wins.
            if (property.Name.LocalName.Equals("Program", StringComparison.Ordinal))
            {
                SelectedProgram = BeckhoffProgram.FromXml(property);
            }
        }
    }

    protected override void Validate()
    {
        if (SelectedProgram is null)
        {
            throw new InvalidOperationException($"No Program defined for '{Name}'");
        }
        if (SelectedProgram.BeckhoffVariableCollection is null || SelectedProgram.BeckhoffVariableCollection.Count == 0)
        {
            throw new InvalidOperationException($"No Variable defined for '{Name}'");
        }
    }
}
