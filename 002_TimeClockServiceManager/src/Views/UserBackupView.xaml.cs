/*
 * Code-behind for a user control holding a Telerik grid of user backups, with a menu-item handler
 * that clears every column's filters at once.
 */
using System.Windows.Controls;

using Telerik.Windows;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;


namespace TimeClockServiceManager.Views
{
    /// <summary>
    /// Interaction logic for UserBackupView.xaml
    /// </summary>
    public partial class UserBackupView : UserControl
    {
        public UserBackupView()
        {
            InitializeComponent();
        }

        void ClearFiltersMenuItem_Click(object sender, RadRoutedEventArgs e)
        {
            // Notifications are paused so the grid hears about the filter change once on resume
            // rather than once per cleared column.
            GridViewUserBackups.FilterDescriptors.SuspendNotifications();
            foreach (Telerik.Windows.Controls.GridViewColumn column in this.GridViewUserBackups.Columns)
            {
                column.ClearFilters();
            }
            GridViewUserBackups.FilterDescriptors.ResumeNotifications();
        }
    }
}
