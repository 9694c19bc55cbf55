using System.Windows.Controls;

namespace TimeClockServiceManager.Views
{
    /// <summary>
    /// Interaction logic for DatabaseCreateView.xaml
    /// </summary>
    public partial class DatabaseCreateView : UserControl
    {
        public DatabaseCreateView()
        {
            // Builds the controls declared in DatabaseCreateView.xaml; behaviour comes from its
            // bindings.
            this.InitializeComponent();
        }
    }
}
