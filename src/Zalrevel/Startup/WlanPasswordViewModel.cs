/*
 * Runs the wizard step that collects a password for one network. Start marks the step ready and
 * records whether the network already has a stored profile. Each change to Password recomputes
 * CanConnect and drops the stored-profile flag once a real password of 8 or more characters is
 * typed. Connect advances only with a password, a stored profile or an open network, and Skip
 * disconnects, clears Password and advances. ReconnectWifi reads and writes a Settings flag
 * directly.
 */
using Zalrevel.Startup;
using Zalrevel.Wlan;
using System;
using System.Threading;
using System.Windows.Input;
using WifiNetworkSelector;

namespace Zalrevel.Startup
{
    internal class WlanPasswordViewModel : WizardStep
    {
        private readonly WlanSelectItem network;
        private bool isStoredPassword;
        private string password;
        private bool canConnect;


        public ICommand SkipCommand => new RelayCommand((o) =>
        {
            // A failing disconnect is only logged, so Skip still advances.
            try
            {
                if (network != null)
                {
                    network.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error when removing alt config from ad hoc connection");
            }
            this.Password = null;
            Next();
        });
        public bool IsFirstLaunch
        {
            // True when "/setupwifi" appears anywhere in the process command line.
            get { return Environment.CommandLine.Contains("/setupwifi"); }
        }
        /// <summary>
        /// A stored profile means no password has to be typed, even on a secured network.
        /// </summary>
        public bool IsPasswordNeeded { get { return this.network.NeedsPassword && !this.IsStoredPassword; } }
        public bool IsUsernameNeeded { get { return this.network.NeedsUsername; } }
        public bool IsOpenNetwork { get { return !this.network.NeedsPassword; } }
        public bool IsStoredPassword { get { return this.isStoredPassword; } }
        string username = "";

        public WlanPasswordViewModel(WlanSelectItem network)
        {
            this.network = network;
            this.SkipOnBack = false;
        }

        public override void Stop(StopMethod method)
        {
        }
        public override void Start(CancellationToken token)
        {
            this.IsReadyForNext = true;
            // Recomputed on each Start from whether a profile currently exists.
            this.isStoredPassword = this.network.HasProfile;
        }
        public WlanSelectItem SelectedNetwork => this.network;

        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                if (this.password == value)
                {
                    return;
                }
                this.password = value;
                NotifyPropertyChanged(() => Password);
                // Null or empty gives false, "abc" gives false, and "abcdefgh" (8 characters)
                // gives true.
                CanConnect = !string.IsNullOrEmpty(value) && !(value.Length < 8);
                // The placeholder "Stored password" is long enough to pass the length check but is
                // excluded here, so only a real typed password clears the stored flag.
                if (this.isStoredPassword && this.canConnect && this.password != "Stored password")
                {
                    this.isStoredPassword = false;
                    NotifyPropertyChanged(() => IsStoredPassword);
                }
                NotifyPropertyChanged(() => CanConnect);
            }
        }

        public string Username
        {
            get => this.username;
            set
            {
                this.username = value;
                NotifyPropertyChanged(() => Username);
            }
        }

        public bool CanConnect
        {
            // The getter ORs three conditions, so setting false still reads true for a stored
            // profile or an open network.
            get => this.canConnect || IsStoredPassword || IsOpenNetwork;
            set
            {
                canConnect = value;
                NotifyPropertyChanged(() => CanConnect);
            }
        }
        public string NetworkName
        {
            get { return this.network.Title; }
        }

        private void Connect()
        {
            // Same three conditions as CanConnect, except that any non-empty password passes here
            // regardless of length.
            if (string.IsNullOrEmpty(this.Password) && !IsStoredPassword && !IsOpenNetwork)
            {
                return;
            }
            Next();
        }

        public ICommand ConnectCommand => new RelayCommand((o) => Connect());
       
        public bool ReconnectWifi
        {
            get
            {
                try
                {
                    return Settings.Load().ConnectSelectedNetworkAtLogon;
                }
                catch
                {
                    // Defaults to true when the settings cannot be loaded.
                    return true;
                }
            }
            set
            {
                // Each assignment loads, changes and saves the settings at once.
                Settings settings = Settings.Load();
                settings.ConnectSelectedNetworkAtLogon = value;
                settings.Save();
                NotifyPropertyChanged("ReconnectWifi");
            }
        }

    }
}
