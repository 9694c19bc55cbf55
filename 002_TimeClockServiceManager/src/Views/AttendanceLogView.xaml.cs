using System.Windows.Controls;

namespace TimeClockServiceManager.Views
{
    /// <summary>
    /// Interaction logic for AttendanceLogView.xaml
    /// </summary>
    public partial class AttendanceLogView : UserControl
    {
        public AttendanceLogView()
        {
            // Builds the controls declared in AttendanceLogView.xaml; the view has no code-behind
            // logic beyond this.
            this.InitializeComponent();
        }
    }
}
