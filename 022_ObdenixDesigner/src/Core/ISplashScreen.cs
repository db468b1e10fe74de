namespace Obdenix.Designer.Core
{
    /// <summary>
    /// The window shown while the Designer loads: it shows one line of progress and closes when
    /// loading is complete.
    /// </summary>
    public interface ISplashScreen
    {
        void AddMessage(string message);

        void ClearMessage();

        void LoadComplete();
    }
}
