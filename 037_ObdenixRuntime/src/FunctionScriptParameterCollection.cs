namespace Obdenix.Runtime
{
    /// <summary>
    /// Contains a list of <see cref="FunctionScriptParameter"/> instances.
    /// </summary>
    public class FunctionScriptParameterCollection : DataCollection<FunctionScriptParameter>
    {
    }
}
