/*
 * Code-behind that only loads the view's XAML markup through InitializeComponent, adding no
 * behaviour.
 */
using Lleap.Ui.Base.Bases.UserControls;
using System.Windows;

namespace Zalrevel.Startup
{
    public partial class WlanConnectView : LleapBaseSpecialIotUserControl
    {
        public WlanConnectView()
        {
            this.InitializeComponent();
        }
    }
}
