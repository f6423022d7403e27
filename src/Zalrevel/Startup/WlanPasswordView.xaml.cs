/*
 * Code-behind that copies the PasswordBox text into its WlanPasswordViewModel data context on
 * every key release and before connecting, and runs the ConnectCommand from the button or the
 * Return key. Copying is needed because PasswordBox.Password cannot be data-bound. The DataContext
 * must be a WlanPasswordViewModel, since each handler casts it and uses the result directly.
 */
using Lleap.Ui.Base.Bases.UserControls;
using System.Windows;
using System.Windows.Input;

namespace Zalrevel.Startup
{
    public partial class WlanPasswordView : LleapBaseSpecialIotUserControl
    {
        public WlanPasswordView()
        {
            this.InitializeComponent();
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            this.LocalClickEventHandler(sender, e);
            (this.DataContext as WlanPasswordViewModel).Password = this.PasswordBox1.Password;
            (this.DataContext as WlanPasswordViewModel).ConnectCommand.Execute(null);
        }

        private void PasswordBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (this.DataContext as WlanPasswordViewModel).Password = this.PasswordBox1.Password;
                (this.DataContext as WlanPasswordViewModel).ConnectCommand.Execute(null);
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // The placeholder must match the literal that the view model's Password setter
                // checks, so that it is not treated as a newly typed password.
                this.PasswordBox1.Password = (this.DataContext as WlanPasswordViewModel).IsStoredPassword ? "Stored password" : "";
            }
        }

        /// <summary>
        /// Keeps Password current while typing so that CanConnect updates on each key.
        /// </summary>
        private void PasswordBox1_KeyUp(object sender, KeyEventArgs e)
        {
            (this.DataContext as WlanPasswordViewModel).Password = this.PasswordBox1.Password;
        }
    }
}
