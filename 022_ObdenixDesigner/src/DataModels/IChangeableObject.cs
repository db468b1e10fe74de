namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A model part that tracks whether it was changed since it was last saved, and whose change
    /// events may be held back while it is built.
    /// </summary>
    public interface IChangeableObject
    {
        bool HasChanges { get; }

        void SetUnchanged();

        void ActivateChangeEvents();

        void SuppressChangeEvents();
    }
}
