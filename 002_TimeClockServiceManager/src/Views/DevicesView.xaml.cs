using System.Windows.Controls;

namespace TimeClockServiceManager.Views
{
    /// <summary>
    /// Interaction logic for DevicesView.xaml
    /// </summary>
    public partial class DevicesView : UserControl
    {
        public DevicesView()
        {
            // Builds the controls declared in DevicesView.xaml; nothing else runs here.
            this.InitializeComponent();
        }
    }
}
