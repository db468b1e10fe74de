namespace Obdenix.Designer
{
    /// <summary>
    /// A name and the name it was changed to, e.g. a renamed font style.
    /// </summary>
    internal sealed record NamePair<TOld, TNew>(TOld OldName, TNew NewName);
}
