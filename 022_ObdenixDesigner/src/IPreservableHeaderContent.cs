namespace Obdenix.Designer
{
    /// <summary>
    /// A script editor header whose state is kept when the header is rebuilt.
    /// </summary>
    internal interface IPreservableHeaderContent
    {
        object CaptureState();

        void RestoreState(object state);
    }

    /// <summary>
    /// The Designer's main window.
    /// </summary>
    public interface IMainWindow
    {
    }
}
