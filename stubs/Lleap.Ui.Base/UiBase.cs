// Stand-in for the maker's Lleap.Ui.Base controls, which no registry serves. Click telemetry is
// written to System.Diagnostics.Trace instead of being sent to the event hub.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace Lleap.Ui.Base.Bases.UserControls
{
    public class LleapBaseSpecialIotUserControl : UserControl
    {
        protected void LocalClickEventHandler(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Clicked: " + (sender as FrameworkElement)?.Name);
        }
    }
}

namespace Lleap.Ui.Base.Bases.Windows
{
    public class LleapBaseWindow : Window
    {
        public LleapBaseWindow(LleapEventHubHandlerService lleapEventHubHandlerService)
        {
        }

        protected void LocalClickEventHandler(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Clicked: " + (sender as FrameworkElement)?.Name);
        }
    }
}

namespace Lleap.Ui.Base.Resources.Life.WPFComponents
{
    public class LifePasswordBox : UserControl
    {
        private readonly PasswordBox passwordBox = new PasswordBox();

        public LifePasswordBox()
        {
            Content = passwordBox;
        }

        public string Password
        {
            get { return passwordBox.Password; }
            set { passwordBox.Password = value; }
        }
    }
}

namespace Lleap.EventHub.Handler.Services.LleapEventHubHandler
{
    /// <summary>
    /// Stand-in for the event hub server's client; the program calls none of its members.
    /// </summary>
    public class LleapEventHubHandlerService
    {
    }
}
