using System.Windows.Controls;

namespace TimeClockServiceManager.Views
{
    /// <summary>
    /// Interaction logic for ServiceView.xaml
    /// </summary>
    public partial class ServiceView : UserControl
    {
        public ServiceView()
        {
            // Builds the controls declared in ServiceView.xaml; nothing else runs here.
            this.InitializeComponent();
        }
    }
}
