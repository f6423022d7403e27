/*
 * Runs the wizard step that connects to one chosen wireless network and reports progress through
 * bindable flags. Start resets the flags, stops any NetworkRunner instances, subscribes to the
 * network list's notifications, saves the network as the default selection and begins connecting
 * on a background task. Results arrive in NetworkList_Notification: when a username was given it
 * polls the available networks and gives up after 30 s, otherwise it moves ConnectionState through
 * a small state machine driven by the notification codes. Success launches NetworkRunner and calls
 * Next; failure deletes the stored profile, clears the saved selection and shows retry. Start adds
 * a handler each time it runs, so Stop must run before the next Start.
 */
using Zalrevel.Wlan;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using WifiNetworkSelector;

namespace Zalrevel.Startup
{
    internal class WlanConnectViewModel : WizardStep
    {
        /// <summary>
        /// Starts true so progress shows from construction, before Start sets it again.
        /// </summary>
        private bool isProgressVisible = true;
        private bool isRetryVisible;
        private bool isComplete;
        private bool isFailed;

        private string details;
        private string errorText;

        private WlanSelectItem network;
        private WlanConnectionState connectionState;
        private readonly Stopwatch elapsed = new Stopwatch();
        private IWlanNetworkList networkList;
        private string username;
        private string password;
        /// <summary>
        /// When true, a failed attempt calls Next as well as showing the failure.
        /// </summary>
        private bool defaultPasswordAttempt;

        public bool IsProgressVisible
        {
            get { return this.isProgressVisible; }
            set
            {
                if (this.isProgressVisible == value)
                {
                    return;
                }
                this.isProgressVisible = value;
                NotifyPropertyChanged(() => this.IsProgressVisible);
                // IsCancelVisible is derived from this value and IsRetryVisible, so it has to be
                // re-announced whenever either one changes.
                NotifyPropertyChanged(() => this.IsCancelVisible);
            }
        }
        /// <summary>
        /// True while progress or retry is shown; it has no backing field and is announced only by
        /// the IsProgressVisible and IsRetryVisible setters.
        /// </summary>
        public bool IsCancelVisible { get { return this.IsRetryVisible || this.IsProgressVisible; } }

        public bool IsRetryVisible
        {
            get { return this.isRetryVisible; }
            // Unlike IsProgressVisible there is no equality check, so every assignment raises both
            // notifications.
            set
            {
                this.isRetryVisible = value;
                NotifyPropertyChanged(() => this.IsRetryVisible);
                NotifyPropertyChanged(() => this.IsCancelVisible);
            }
        }

        public bool IsComplete
        {
            get { return this.isComplete; }
            set
            {
                this.isComplete = value;
                NotifyPropertyChanged(() => this.IsComplete);
            }
        }

        public bool IsFailed
        {
            get { return this.isFailed; }
            set
            {
                this.isFailed = value;
                NotifyPropertyChanged(() => this.IsFailed);
            }
        }

        public string Details
        {
            get
            {
                return this.details;
            }
            set
            {
                if (this.details == value)
                {
                    return;
                }
                this.details = value;
                NotifyPropertyChanged(() => this.Details);
            }
        }
        public string ErrorText
        {
            get { return this.errorText; }
            set
            {
                this.errorText = value;
                NotifyPropertyChanged(() => this.ErrorText);
            }
        }

        /// <summary>
        /// Logs the message, writes the field directly so the Details notification is raised even
        /// for an unchanged text, and then sets ErrorText to null.
        /// </summary>
        private void AddDetail(string detail)
        {
            Log.Info(detail);
            this.details = detail;
            NotifyPropertyChanged(() => Details);
            this.ErrorText = null;
        }

        public WlanSelectItem Network => this.network;
        public WlanConnectionState ConnectionState
        {
            get { return this.connectionState; }
            // Setting the state also derives the outcome flags: for example Failed gives
            // IsComplete false, IsFailed true and IsRetryVisible true, which also makes
            // IsCancelVisible true.
            set
            {
                this.connectionState = value;
                this.IsComplete = this.connectionState == WlanConnectionState.Succeeded;
                this.IsFailed = this.connectionState == WlanConnectionState.Failed;
                this.IsRetryVisible = this.IsFailed;
            }
        }
        public WlanConnectViewModel(WlanSelectItem network, string username, string password, bool defaultPasswordAttempt)
        {
            // The list is taken from the item so that Start and Stop subscribe and unsubscribe on
            // the same object.
            this.SkipOnBack = true;
            this.network = network;
            this.username = username;
            this.password = password;
            this.networkList = network.NetworkList;
            this.defaultPasswordAttempt = defaultPasswordAttempt;
        }

        private void Cancel()
        {
            // A failing disconnect is only logged, so Back still runs.
            try
            {
                this.network.Disconnect();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error when disconnecting current network connection due to cancel");
            }
            Back();
        }

        /// <summary>
        /// Each read of these properties builds a new RelayCommand.
        /// </summary>
        public ICommand RetryCommand => new RelayCommand((o) => Retry());

        public ICommand CancelCommand => new RelayCommand((o) => Cancel());

        private void Forget()
        {
            // WlanSelectItem.DeleteProfile catches and logs its own exceptions, so Back is reached
            // even when deletion fails.
            this.network.DeleteProfile();
            Back();
        }

        public ICommand ForgetCommand => new RelayCommand((o) => Forget());

        public bool DefaultPasswordAttempt => this.defaultPasswordAttempt;

        /// <summary>
        /// The stop method is ignored; the step only detaches its handler and switches
        /// notifications off.
        /// </summary>
        public override void Stop(StopMethod method)
        {
            this.networkList.Notification -= NetworkList_Notification;
            this.networkList.EnableNotification(false);
        }
        public override void Start(CancellationToken token)
        {
            // Going through the ConnectionState setter also clears IsComplete, IsFailed and
            // IsRetryVisible; the lines below set them again explicitly.
            this.ConnectionState = WlanConnectionState.NotStarted;
            this.IsProgressVisible = true;
            this.IsFailed = false;
            this.IsRetryVisible = false;
            this.IsComplete = false;
            this.ErrorText = null;
            try
            {
                // Any failure from stopping the runners is swallowed so the connection attempt
                // still starts.
                NetworkRunner.KillRunners();
            }
            catch { }
            // The handler is attached before BeginConnect so no notification from this attempt is
            // missed.
            this.networkList.Notification += NetworkList_Notification;
            this.networkList.EnableNotification(true);
            try
            {
                // The restarted stopwatch is what the handler compares against 30000 ms for the
                // slow notice and the timeout.
                this.elapsed.Restart();

                IsProgressVisible = true;
                try
                {
                    // Copies the UI thread's UI culture to this thread so the resource strings
                    // formatted below come out in the interface language; a failure is only
                    // logged.
                    Thread.CurrentThread.CurrentUICulture = System.Windows.Application.Current.Dispatcher.Thread.CurrentUICulture;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.ToString());
                }

                AddDetail(string.Format(WifiNetworkSelector.Properties.Resources.Wlan_ConnectingToFormat, network.Name));

                // ------- Save the current selection as default ------- //  
                Settings settings = Settings.Load();
                // The network is stored as the default before the attempt; the failure paths later
                // set SelectedNetwork back to null.
                settings.SelectedNetwork = network.Name;
                settings.SelectedNetworkType = network.Network.NetworkType;
                settings.Save();

                // ------- Connect ------- //  
                new System.Threading.Tasks.Task(() =>
                {
                    try
                    {
                        this.network.BeginConnect(username, password);
                    }
                    catch (Exception ex)
                    {
                        this.OnConnectError(ex);
                    }
                }).Start();
                // Set as soon as the attempt is launched, not when it succeeds.
                IsReadyForNext = true;


            }
            catch (Exception ex)
            {
                this.OnConnectError(ex);
            }
        }

        /// <summary>
        /// Can run on the background connect task or on the thread that called Start. It deletes
        /// the profile and, when no password was supplied, waits 500 ms and calls Next on a new
        /// task.
        /// </summary>
        private void OnConnectError(Exception ex)
        {
            Log.Info(ex, "Failed to connect to wireless network probably due to short or wrong password");

            IsProgressVisible = false;
            AddDetail(string.Format(WifiNetworkSelector.Properties.Resources.Wlan_ConnectingToFailedFormat, network.Name));
            this.IsFailed = true;
            this.IsRetryVisible = true;
            // ------- Delete profile in case password has changed ------- //  
            network.DeleteProfile();

            // ------- If no password is supplied go to password page ------- //  
            if (this.password == null)
            {
                network.DeleteProfile();
                System.Threading.Thread.Sleep(500);
                // Unlike the notification path, Next runs on a separate task here, so this method
                // returns without waiting for it.
                new System.Threading.Tasks.Task(() => Next()).Start();

            }
        }

        private void NetworkList_Notification(WlanNotificationEnum code, object data)
        {
            // The notice is shown again on every notification after 30 s while the attempt runs.
            // A result resets the stopwatch, so the notice never replaces it.
            if (this.elapsed.ElapsedMilliseconds > 30000)
            {
                AddDetail(WifiNetworkSelector.ElteNo.Startup.Resources.Wlan_ConnectionIsTakingLongerThanUsual);
            }
            // With a username the notification code is ignored; every notification triggers a scan
            // of the available networks for this network's name being connected.
            if (!string.IsNullOrEmpty(this.username))
            {
                WlanNetworkStatusFlags flags;
                var networks = this.networkList.GetAvailableNetworks(out flags);
                foreach (IWlanNetwork n in networks)
                {
                    if (n.Name == this.network.Name)
                    {
                        if (n.IsConnected)
                        {
                            ConnectionState = WlanConnectionState.Succeeded;
                            IsProgressVisible = false;
                            AddDetail(string.Format(WifiNetworkSelector.Properties.Resources.Wlan_ConnectedToFormat, network.Name));
                            // Reset stops and zeroes the stopwatch, so later notifications neither
                            // show the slow notice nor reach the timeout branch.
                            this.elapsed.Reset();
                            NetworkRunner.Launch(false);
                            Next();
                            // Returning here skips the log line at the end of the handler.
                            return;
                        }
                    }
                }
                // Only reached when the network is not yet connected: after 30 s the attempt is
                // treated as failed.
                if (this.elapsed.ElapsedMilliseconds > 30000)
                {
                    this.elapsed.Reset();
                    IsProgressVisible = false;
                    ConnectionState = WlanConnectionState.Failed;

                    string detail = string.Format(WifiNetworkSelector.Properties.Resources.Wlan_CouldNotConnectToFormat, network.Name);
                    if (network.Network.IsAdHoc)
                    {
                        ErrorText = WifiNetworkSelector.Properties.Resources.NetworkPatch_ConnectFail_v2;
                    }
                    this.AddDetail(detail);
                    // ------- Delete profile since password has probably changed ------- //  
                    network.DeleteProfile();
                    // ------- Reset network ------- //  
                    Settings settings = Settings.Load();
                    settings.SelectedNetwork = null;
                    settings.Save();

                    // Next is called here, yet the handler still goes on to the stored-password
                    // check below.
                    if (this.DefaultPasswordAttempt)
                    {
                        this.Next();
                    }

                    if (this.password == null && this.network.NeedsPassword)
                    {
                        this.network.DeleteProfile();
                        this.ErrorText = WifiNetworkSelector.Properties.Resources.Wlan_ConnectWithStoredPassFailed;
                    }

                }
                // Username-mode notifications always return here and are never logged below.
                return;
            }
            else
            {
                // State machine: start or associating moves NotStarted to Started, a failure or
                // disconnect moves Started to Failed, Msm_Connected or Msm_PeerJoin moves Started
                // to Succeeded, and Acm_ConnectionComplete acts on the resulting state.
                switch (code)
                {
                    case WlanNotificationEnum.Acm_ConnectionStart:
                    case WlanNotificationEnum.Msm_Associating:
                        // Only from NotStarted, so a repeated start notice cannot undo a later
                        // state.
                        if (ConnectionState == WlanConnectionState.NotStarted)
                        {
                            ConnectionState = WlanConnectionState.Started;
                        }
                        break;
                    case WlanNotificationEnum.Acm_ConnectionAttemptFail:
                    case WlanNotificationEnum.Acm_Disconnecting:
                    case WlanNotificationEnum.Acm_Disconnected:
                        // Only from Started; a disconnect before the attempt starts or after it
                        // succeeds leaves the state unchanged.
                        if (ConnectionState == WlanConnectionState.Started)
                        {
                            ConnectionState = WlanConnectionState.Failed;
                            IsProgressVisible = false;
                            // ------- If no password is supplied go to password page ------- //  
                            if (this.password == null)
                            {
                                network.DeleteProfile();
                                System.Threading.Thread.Sleep(500);
                                // Next runs synchronously on the notification thread, after the
                                // 500 ms pause.
                                Next();
                            }

                        }
                        break;
                    case WlanNotificationEnum.Msm_Connected:
                    case WlanNotificationEnum.Msm_PeerJoin:
                        // This only updates the display; the step advances on
                        // Acm_ConnectionComplete.
                        if (ConnectionState == WlanConnectionState.Started)
                        {
                            ConnectionState = WlanConnectionState.Succeeded;
                            IsProgressVisible = false;
                            AddDetail(string.Format(WifiNetworkSelector.Properties.Resources.Wlan_ConnectedToFormat, network.Name));
                        }
                        break;
                    // Example trace: Acm_ConnectionStart gives Started, Msm_Connected gives
                    // Succeeded, then this code launches the runner and calls Next.
                    case WlanNotificationEnum.Acm_ConnectionComplete:
                        // An ad hoc network may report no Msm_Connected, so its completion after a
                        // start is the success.
                        if (network.Network.IsAdHoc)
                        {
                            if (ConnectionState == WlanConnectionState.Started)
                            {
                                ConnectionState = WlanConnectionState.Succeeded;
                            }
                        }
                        if (ConnectionState == WlanConnectionState.Succeeded)
                        {
                            this.elapsed.Reset();
                            IsProgressVisible = false;
                            NetworkRunner.Launch(false);
                            Next();
                        }
                        else if (ConnectionState == WlanConnectionState.Failed)
                        {
                            // Same handling as the 30 s timeout in username mode: reset the timer,
                            // show the failure, delete the profile and clear the saved selection.
                            this.elapsed.Reset();
                            IsProgressVisible = false;
                            string detail = string.Format(WifiNetworkSelector.Properties.Resources.Wlan_CouldNotConnectToFormat, network.Name);
                            if (network.Network.IsAdHoc)
                            {
                                ErrorText = WifiNetworkSelector.Properties.Resources.NetworkPatch_ConnectFail_v2;
                            }
                            this.AddDetail(detail);
                            // ------- Delete profile since password has probably changed ------- //  
                            network.DeleteProfile();
                            // ------- Reset network ------- //  
                            Settings settings = Settings.Load();
                            settings.SelectedNetwork = null;
                            settings.Save();


                            if (this.DefaultPasswordAttempt)
                            {
                                this.Next();
                            }

                            if (this.password == null && this.network.NeedsPassword)
                            {
                                this.network.DeleteProfile();
                                this.ErrorText = WifiNetworkSelector.Properties.Resources.Wlan_ConnectWithStoredPassFailed;
                            }

                        }
                        else
                        {
                            //unexpected end
                            IsProgressVisible = false;
                            // Reached when the completion arrives in NotStarted or Started. Unlike
                            // the Failed branch, the profile and settings are kept unless no
                            // password was supplied and the network needs one.
                            Log.Info("Acm_ConnectionComplete but neither failed nor succeeded, assuming failed...");
                            this.elapsed.Reset();
                            ConnectionState = WlanConnectionState.Failed;
                            IsProgressVisible = false;
                            // ------- If no password is supplied go to password page ------- //  
                            if (this.password == null && this.network.NeedsPassword)
                            {
                                this.network.DeleteProfile();
                                this.ErrorText = WifiNetworkSelector.Properties.Resources.Wlan_ConnectWithStoredPassFailed;
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
            // Records each code and the state that resulted from it.
            Log.Info("Wlan notification: " + code.ToString() + " --> " + ConnectionState.ToString());
        }
    }
}
