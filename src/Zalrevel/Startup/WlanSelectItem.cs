/*
 * Wraps one IWlanNetwork together with its IWlanNetworkList for display in a selection list and
 * for the connect steps. Display values such as the title, subtitle, type text, icon, signal step
 * and tooltip are recomputed from the network on every read. Connection operations pass straight
 * to the network, and SelectCommand hands this item to the callback given to the constructor.
 */
using Zalrevel.Wlan;
using System;
using System.Windows.Input;
using WifiNetworkSelector;
using System.Windows.Media.Imaging;
using WifiNetworkSelector.ElteNo.Startup;
using System.Collections.Generic;

namespace Zalrevel.Startup
{
    class WlanSelectItem : NotifyPropertyChangedBase
    {
        private bool subTitleIsColored = true;
        private IWlanNetwork network;
        private IWlanNetworkList networkList;
        public IWlanNetwork Network => this.network;
        public IWlanNetworkList NetworkList => this.networkList;

        Action<WlanSelectItem> select;
        /// <summary>
        /// Only assigned here, so CanConnect reads true.
        /// </summary>
        bool canConnect = true; 

        public WlanSelectItem(IWlanNetworkList networkList, IWlanNetwork network, Action<WlanSelectItem> select)
        {
            this.network = network;
            this.networkList = networkList;
            this.select = select;
        }
        public void Disconnect()
        {
            this.network.Disconnect();
        }
        public string DefaultPassword => network.DefaultPassword;

        public bool NeedsPassword => this.network.NeedsPassword;
        public bool NeedsUsername => this.network.NeedsUsername;
        public bool HasProfile => this.network.HasProfile;

        public bool BeginConnect(string username, string password)
        {
            // Returns whatever the wrapped network reports and catches nothing.
            return this.network.BeginConnect(username, password);
        }

        protected static BitmapImage GetImage(string resource)
        {
            // The relative URI is resolved by WPF against the application's base location or
            // resources.
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(resource, UriKind.Relative);

            image.EndInit();
            return image;
        }
        public virtual string SubTitle
        {
            get
            {
                var flags = new List<string>();
                if (network.IsConnected)
                {
                    flags.Add(WifiNetworkSelector.ElteNo.Startup.Resources.Wlan_Connected);
                }
                // Either the connected text or an empty string.
                return string.Join(", ", flags.ToArray());
            }
        }
        public bool SubTitleIsColored => this.subTitleIsColored;

        public virtual string TypeDescription
        {
            get
            {

                // Secured or unsecured text, with the connected text appended after a comma when
                // connected.
                string typeDescription = network.NeedsPassword ? WifiNetworkSelector.Properties.Resources.Wlan_SecuredNet : WifiNetworkSelector.Properties.Resources.Wlan_UnsecuredNet;

                if (network.IsConnected)
                {
                    typeDescription += ", " + WifiNetworkSelector.Properties.Resources.Wlan_Connected;
                }

                return typeDescription;


            }
        }

        /// <summary>
        /// The file name comes from the lowercased enum name of the network type, so each type
        /// needs a matching file such as Resources\network_&lt;type&gt;.png.
        /// </summary>
        public virtual BitmapImage ImageSource => GetImage($"Resources\\network_{network.NetworkType.ToString().ToLower()}.png");

        public bool CanClick { get { return true; } }

        public bool CanConnect { get { return this.canConnect; } }
        public string DisconnectText => WifiNetworkSelector.Properties.Resources.Disconnect;

        /// <summary>
        /// A null, empty or whitespace name shows the Wlan_NoName resource instead.
        /// </summary>
        public string Name =>
            string.IsNullOrWhiteSpace(this.network.Name) ? WifiNetworkSelector.ElteNo.Startup.Resources.Wlan_NoName : this.network.Name;

        public virtual string Title => Name;

        /// <summary>
        /// Integer division maps strength to a step: for example 0 gives 0, 60 gives 75/25 = 3 and
        /// 100 gives 115/25 = 4.
        /// </summary>
        public int SignalStrengthStep => (network.GetSignalStrength() + 15) / 25;

        public int SignalStrength => network.GetSignalStrength();

        /// <summary>
        /// Joins the network's info lines into a multi-line tooltip.
        /// </summary>
        public virtual string Tip => string.Join(Environment.NewLine, this.network.GetInfo());
        private void Select()
        {
            this.select(this);
        }
        public ICommand SelectCommand => new RelayCommand((o) => Select());

        public bool DeleteProfile()
        {
            // Exceptions are logged and turned into a false return, so callers can ignore the
            // result without a try block.
            try
            {
                this.network.DeleteProfile();
                return true;
            }
            catch (Exception ex)
            {
                Log.Info(ex, "Unable to delete wireless profile");
            }
            return false;

        }

    }
}
