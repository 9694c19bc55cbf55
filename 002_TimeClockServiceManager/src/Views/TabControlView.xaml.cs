using System.Windows.Controls;

namespace TimeClockServiceManager.Views
{
    /// <summary>
    /// Interaction logic for TabControlView.xaml
    /// </summary>
    public partial class TabControlView : UserControl
    {
        public TabControlView()
        {
            // Builds the controls declared in TabControlView.xaml; nothing else runs here.
            this.InitializeComponent();
        }
    }
}
