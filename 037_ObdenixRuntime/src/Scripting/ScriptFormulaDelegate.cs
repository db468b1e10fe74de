/*
 * Delegate taking a string value and returning an object result for script formulas.
 */
namespace Obdenix.Runtime.Scripting
{
    public delegate object ScriptFormulaDelegate(string value);
}
