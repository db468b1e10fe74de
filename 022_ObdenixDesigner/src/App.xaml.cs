using System.Windows;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    /// <summary>
    /// The Designer application: holds the state the whole program shares, the undo manager, the
    /// splash screen shown while loading, and whether it is closing because of an unhandled error.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The one undo manager of the Designer; every window records its undo actions here.
        /// </summary>
        internal static UndoManager UndoManager { get; } = new UndoManager();

        /// <summary>
        /// The splash screen while the Designer loads; null once loading is complete or when none
        /// is shown.
        /// </summary>
        public static ISplashScreen SplashScreen { get; set; }

        /// <summary>
        /// True when the Designer shuts down because of an unhandled exception; closing then skips
        /// saving the window layout and settings.
        /// </summary>
        public static bool UnhandledExceptionShutdown { get; set; }
    }
}
