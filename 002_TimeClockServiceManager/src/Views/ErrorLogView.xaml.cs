using System.Windows.Controls;

namespace TimeClockServiceManager.Views
{
    /// <summary>
    /// Interaction logic for ErrorLogView.xaml
    /// </summary>
    public partial class ErrorLogView : UserControl
    {
        public ErrorLogView()
        {
            // Builds the controls declared in ErrorLogView.xaml; nothing else runs here.
            this.InitializeComponent();
        }
    }
}
