using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    internal interface IViewerEngineSupport
    {
        void ShowWelcomeUI();
        Task ShowWelcomeUIAsync();
        void ShowLoadingUI();
        void ShowScreensUI();
        void ShowWaitingUI();
        /// <summary>
        /// Shows a notifier with the given options; HideTNotifiyUI removes it.
        /// </summary>
        void ShowTNotifiyUI(string message, NotifierOptions options);
        void HideTNotifiyUI();
        void UpdateScreens(List<Controls.ScreenView> screens);
        void UpdateScreensDataContext(object data);
        void CleanupScreens();
        void ShowMessage(string message);
        void ShowMessage(string format, params object[] args);
        /// <summary>
        /// Shows the message, then goes back to the welcome screen.
        /// </summary>
        Task ShowMessageAndReturnToWelcomeUIAsync(string message);
        void ShowError(Exception exception);
        void ShowError(string message);
        void ShowError(string format, params object[] args);
        Task ShowErrorAndReturnToWelcomeUIAsync(Exception exception);
    }
}
