namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// A response that carries a Result, read without its value type.
/// </summary>
public interface IResultResponseMessage
{
    Result GetResult();
}
