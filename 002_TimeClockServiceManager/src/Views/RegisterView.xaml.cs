/*
 * Walks keyboard focus through a five-box entry of four characters per box: each box's key-up
 * handler checks its own text length and, at exactly four, moves on to the next box, and the fifth
 * box hands focus to the register button.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace TimeClockServiceManager.Views
{
    /// <summary>
    /// Interaction logic for RegisterView.xaml
    /// </summary>
    public partial class RegisterView : UserControl
    {
        public RegisterView()
        {
            this.InitializeComponent();
        }

        #region event handler

        private void textBoxSection1_KeyUp(object sender, KeyEventArgs e)
        {
            // Checked on every key release, so any key let go while the box holds exactly four
            // characters, arrows included, moves focus; five or more characters does not.
            if (textBoxSection1.Text.Length == 4)
            {
                textBoxSection2.Focus();
                // Selecting the next box's text lets new typing replace whatever it already held.
                textBoxSection2.SelectAll();
            }
        }
        private void textBoxSection2_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxSection2.Text.Length == 4)
            {
                textBoxSection3.Focus();
                textBoxSection3.SelectAll();
            }
        }
        private void textBoxSection3_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxSection3.Text.Length == 4)
            {
                textBoxSection4.Focus();
                textBoxSection4.SelectAll();
            }
        }
        private void textBoxSection4_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxSection4.Text.Length == 4)
            {
                textBoxSection5.Focus();
                textBoxSection5.SelectAll();
            }
        }
        private void textBoxSection5_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxSection5.Text.Length == 4)
            {
                buttonRegister.Focus();
            }
        }
        #endregion
    }
}
