namespace Wellano.Common
{
    /// <summary>
    /// An element that <see cref="NamedList{T}"/> finds by name.
    /// </summary>
    internal interface IHasName
    {
        string Name { get; }
    }

    /// <summary>
    /// An object that returns a copy of itself holding copies of everything it owns.
    /// </summary>
    internal interface IDeepCopyable
    {
        object ObjectCopyDeep();
    }
}
