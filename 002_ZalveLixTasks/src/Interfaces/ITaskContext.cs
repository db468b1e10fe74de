namespace ZalveLix.Tasks.Interfaces;

/// <summary>
/// Provides shared context for setup tasks, including variable storage and resolution.
/// </summary>
public interface ITaskContext
{
    /// <summary>
    /// Gets a variable value by key.
    /// </summary>
    string this[string key] { get; set; }

    /// <summary>
    /// Resolves variable placeholders in the format ${VariableName}.
    /// </summary>
    /// <param name="value">The string containing variable placeholders.</param>
    /// <returns>The resolved string with variable values substituted.</returns>
    string Resolve(string value);

    /// <summary>
    /// Checks if a variable exists.
    /// </summary>
    bool HasVariable(string key);

    /// <summary>
    /// Gets all variable names.
    /// </summary>
    IEnumerable<string> GetVariableNames();

    /// <summary>
    /// Gets the raw variable value, or null if not set.
    /// </summary>
    string? GetVariable(string key);

    /// <summary>
    /// Sets a variable value.
    /// </summary>
    void SetVariable(string key, string value);

    /// <summary>
    /// Gets all variables as a dictionary.
    /// </summary>
    Dictionary<string, string> GetVariables();
}
