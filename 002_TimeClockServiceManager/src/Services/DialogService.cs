/*
 * Wraps WPF MessageBox for errors, warnings, confirmations and information notes, and closes the
 * application by closing its main window. ShowConfirmation returns true only when the user picks
 * Yes.
 */
using System.Windows;

namespace TimeClockServiceManager.Services
{
    public class DialogService : IDialogService
    {
        public void ShowBusyIndicator()
        {
        }

        public void HideBusyIndicator()
        {
        }

        public void ShowError(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowWarning(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public bool ShowConfirmation(string title, string message)
        {
            return MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public bool ShowInformation(string title, string message)
        {
            // The box offers only an OK button, so this returns true when OK is clicked, and false
            // if the box is dismissed in another way.
            return MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information) == MessageBoxResult.OK;
        }

        public void CloseApplication()
        {
            Application.Current.MainWindow.Close();
        }
    }
}
