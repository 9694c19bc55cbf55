/*
 * Wraps user-facing dialogs: a busy indicator, message boxes and closing the application.
 * ShowConfirmation and ShowInformation return a bool, while ShowError and ShowWarning return
 * nothing.
 */
namespace TimeClockServiceManager.Services
{
    public interface IDialogService
    {
        #region Busy indicator

        void ShowBusyIndicator();
        void HideBusyIndicator();

        #endregion

        #region Message

        void ShowError(string title, string message);
        void ShowWarning(string title, string message);
        bool ShowConfirmation(string title, string message);
        bool ShowInformation(string title, string message);
        void CloseApplication();

        #endregion
    }
}
