/*
 * Runs a setup wizard step that lists nearby Wi-Fi networks and lets the user pick one or skip.
 * Start creates the network list once and, when the WLAN service is usable, triggers a rescan on
 * each network and starts a dispatcher timer. UpdateList then rebuilds the list every seven
 * seconds, filtered by IsShowAllNetworks and sorted by name with the connected network first. Each
 * rebuild refreshes networkStatusFlags, which NetworkStatusText reads to pick a status message
 * while also setting the spinner and HasWifi flags. Choosing a network, or skipping, moves the
 * wizard on; Stop halts the timer and notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WifiNetworkSelector;
using Zalrevel.Wlan;
using ElteNo.Startup;
using Properties = WifiNetworkSelector.Properties;
using Resources = WifiNetworkSelector.ElteNo.Startup.Resources;
using Cursors = System.Windows.Input.Cursors;

namespace Zalrevel.Startup
{
	internal class WlanSelectViewModel : WizardStep
	{

		IWlanNetworkList networkList;
		/// <summary>
		/// Assumes an adapter and networks are present until the first GetAvailableNetworks call
		/// fills in the real flags, so no "not found" text appears before any data.
		/// </summary>
		private WlanNetworkStatusFlags networkStatusFlags = WlanNetworkStatusFlags.HasAdapter | WlanNetworkStatusFlags.HasAnyNetwork | WlanNetworkStatusFlags.HasZalrevelNetwork;
		private bool _isInitializing = true;
		private DateTime _timeStarted = DateTime.Now;

		public ICommand SkipCommand
		{
			get
			{
				return new RelayCommand(o =>
				{
					// Skipping clears the choice before moving on, so the next step sees no
					// network selected.
					this.SelectedNetwork = null;
					this.Next();
				}
				);
			}
		}

		public WlanSelectViewModel()
		{
		}

		public bool IsShowAllNetworksVisible
		{
			get
			{
				return (networkList.Availability == WlanAvailability.Ok 
				        && this.networkStatusFlags.HasFlag(WlanNetworkStatusFlags.HasAdapter)
				        );
			}
		}

		public bool IsFirstLaunch
		{
			// Counts as a first launch whenever the process command line contains "/setupwifi"
			// anywhere.
			get { return Environment.CommandLine.Contains("/setupwifi"); }
		}

		public bool IsInitializing
		{
			get { return _isInitializing; }
			set
			{
				_isInitializing = value;
				NotifyPropertyChanged("IsInitializing");
			}
		}

		bool _showLegacyItems = false;
		public bool ShowLegacyItems
		{
			get { return _showLegacyItems; }
			set {
				_showLegacyItems = value;
				this.NotifyPropertyChanged(() => this.ShowLegacyItems);
				this.NotifyPropertyChanged(() => this.StartServiceButtonVisible);
			}
		}

		bool _startServiceButtonVisible = false;
		public bool StartServiceButtonVisible
		{
			// The start service button shows only while legacy items are shown too, which is why
			// ShowLegacyItems also raises this property.
			get { return this._startServiceButtonVisible && this._showLegacyItems; }
			set {
				_startServiceButtonVisible = value;
				this.NotifyPropertyChanged(() => this.StartServiceButtonVisible);
			}
		}

		bool _hasWifi = false;
		public bool HasWifi
		{
			get { return this._hasWifi; }
			set
			{
				_hasWifi = value;
				this.NotifyPropertyChanged(() => this.HasWifi);
			}
		}
		
		bool _isFirstUpdateDone = false;
		public bool IsFirstUpdateDone
		{
			get { return this._isFirstUpdateDone; }
			set {
				_isFirstUpdateDone = value;
				this.NotifyPropertyChanged(() => this.IsFirstUpdateDone);
			}
		}


		public bool ReconnectWifi
		{
			get {
				// When the settings cannot be loaded, reconnecting at logon is reported as on.
				try
				{
					var settings = Settings.Load();
					return settings.ConnectSelectedNetworkAtLogon;
				}
				catch
				{
					return true;
				}
			}
			set {
				var settings = Settings.Load();
				settings.ConnectSelectedNetworkAtLogon = value;
				settings.Save();
				NotifyPropertyChanged("ReconnectWifi");
			}
		}

		public void DisconnectCurrentWifi()
		{
			var settings = Settings.Load();
			{
				// The enumeration also refreshes networkStatusFlags as a side effect.
				foreach (IWlanNetwork wireless in this.networkList.GetAvailableNetworks(out this.networkStatusFlags))
				{
					if (wireless.IsConnected)
					{
						wireless.Disconnect();
					}
				}
			}
			// The saved selection is cleared after the connected networks are disconnected, so no
			// network stays stored as selected.
			settings.SelectedNetwork = null;
			settings.SelectedNetworkType = WlanNetworkType.Other;
			settings.Save();
		}

		bool _showNetworkStatusTextSpinner = false;
		public bool ShowNetworkStatusTextSpinner
		{
			get
			{
				return _showNetworkStatusTextSpinner;
			}
			set
			{
				_showNetworkStatusTextSpinner = value;
				NotifyPropertyChanged(() => ShowNetworkStatusTextSpinner);
			}
		}


		public string NetworkStatusText
		{
			get
			{
				// This getter also sets ShowNetworkStatusTextSpinner and HasWifi, so raising a
				// change for it updates them too. The checks run in this order: waiting for data
				// while the service works and no network is in range, service state, adapter, any
				// network, then vendor networks.
				ShowNetworkStatusTextSpinner = false;
				// For example, 10 seconds after Start with no list built yet, the text is the
				// first-update status; after 15 seconds with still no network in range it becomes
				// the searching text, and the spinner shows in both cases.
				if (this.networkList.Availability == WlanAvailability.Ok && (!IsFirstUpdateDone || !this.networkStatusFlags.HasFlag(WlanNetworkStatusFlags.HasAnyNetwork)))
				{
					ShowNetworkStatusTextSpinner = true;
					if (DateTime.Now - _timeStarted < new TimeSpan(0, 0, 15))
					{
						return Properties.Resources.Wlan_FirstUpdateStatus;
					}
					else
					{
						return Properties.Resources.Wlan_NoNetworkFoundSearching;
					}

				}

				if (this.networkList.Availability == WlanAvailability.ServiceNotStarted)
				{
					HasWifi = false;
					return Resources.Wlan_WlanAvailability_ServiceNotStarted;
				}
				if (this.networkList.Availability == WlanAvailability.PoweredDown)
				{
					HasWifi = false;
					return Resources.Wlan_WlanAvailability_PoweredDown;
				}
				// A general error leaves HasWifi as it was.
				if (this.networkList.Availability == WlanAvailability.GeneralError)
				{
					return Resources.Wlan_WlanAvailability_GeneralError;
				}
				
				if (!this.networkStatusFlags.HasFlag(WlanNetworkStatusFlags.HasAdapter))
				{
					HasWifi = false;
					return Properties.Resources.Wlan_NoAdapterFound2;
				}
				if (!this.networkStatusFlags.HasFlag(WlanNetworkStatusFlags.HasAnyNetwork))
				{
					return Resources.Wlan_NoNetworksFound;
				}
				HasWifi = true;
				// When all networks are shown, a missing vendor network needs no message, so null
				// hides the text.
				if (this.IsShowAllNetworks)
				{
					return null;
				}
				if (!this.networkStatusFlags.HasFlag(WlanNetworkStatusFlags.HasZalrevelNetwork))
				{
					return Resources.Wlan_NoZalrevelNetworksFound;
				}
				return null;
			}
		}

		ObservableCollection<WlanSelectItem> networks = new ObservableCollection<WlanSelectItem>();
		
		public ObservableCollection<WlanSelectItem> Networks
		{
			get { return this.networks; }
		}

		WlanSelectItem selectedNetwork;

		public WlanSelectItem SelectedNetwork
		{
			get {
				return this.selectedNetwork;
			}
			set
			{
				if (this.selectedNetwork == value)
					return;
				this.selectedNetwork = value;
				// Any change of value, null included, marks the step ready.
				this.IsReadyForNext = true;
				this.NotifyPropertyChanged(() => this.SelectedNetwork);
			}
		}

		private void SelectNetworkEvent(WlanSelectItem network)
		{
			// Ad hoc networks need the user to confirm with OK; any other answer keeps the current
			// selection and stays on this step.
			if (network.Network.IsAdHoc)
			{
				if (MessageBox.Show(Properties.Resources.Info_AdHocNotSupported,
				                    Properties.Resources.Info_AdHocNotSupportedTitle,
				                    MessageBoxButton.OKCancel) != MessageBoxResult.OK)
				{
					return;
				}
			}

			// The field is set directly, so no SelectedNetwork change is raised and IsReadyForNext
			// is not touched before Next.
			selectedNetwork = network;
			Next();
		}

		public override void Stop(StopMethod method)
		{
			// The timer exists only after a Start that found the service usable, so this check
			// also skips unhooking notifications that were never hooked.
			if (updateTimer != null)
			{
				updateTimer.Stop();
				networkList.EnableNotification(false);
				networkList.Notification -= Notification;
			}
		}

		public override void Start(System.Threading.CancellationToken cancellationToken)
		{
			Log.Info("Starting WlanSelect");
			_timeStarted = DateTime.Now;
			if (this.networkList == null)
			{
				this.networkList = WlanFactory.CreateWlanNetworkList();
				Log.Info("NetworkList created");
			}
			this.IsInitializing = false;
			Log.IsError = false;

			// Without a usable service there is nothing to list: the status text and the show-all
			// toggle are refreshed once and the step may still go next, but no timer starts.
			if (networkList.Availability != WlanAvailability.Ok)
			{
				NotifyPropertyChanged(() => this.NetworkStatusText);
				NotifyPropertyChanged(() => this.IsShowAllNetworksVisible);
				this.IsReadyForNext = true;
				return;
			}

			this.networkList.Notification += this.Notification;
			this.networkList.EnableNotification(true);
			

			try
			{
				
				// A failing rescan on one network is logged and the rest are still tried; a
				// failure of the enumeration itself is logged and Start goes on.
				foreach (IWlanNetwork wireless in this.networkList.GetAvailableNetworks(out this.networkStatusFlags))
				{
					try
					{
						wireless.Rescan();
					}
					catch (Exception ex)
					{
						Log.Error(ex, "Exception while triggering rescan");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Exception in WlanSelectViewModel start");
			}


			
			if (updateTimer == null)
			{
				// The first tick comes after 10 ms at idle priority, so the list fills quickly
				// after Start.
				updateTimer = new DispatcherTimer(
					TimeSpan.FromMilliseconds(10),
					DispatcherPriority.ApplicationIdle,
					UpdateList,
					System.Windows.Application.Current.Dispatcher);
			}
			updateTimer.Interval = TimeSpan.FromMilliseconds(10);
			updateTimer.Start();

			this.IsReadyForNext = true;
			this.CanGoBack = false;
		}

		DispatcherTimer updateTimer;
		private const int UpdateListIntervalSeconds = 7;
		private bool isUpdating;
		bool isShowAllNetworks = true;
		
		private void UpdateList(object sender, EventArgs args)
		{
			if (updateTimer == null)
				return;
			// Only the first tick runs at 10 ms; from then on the timer fires every seven seconds.
			if (updateTimer.Interval.TotalSeconds < UpdateListIntervalSeconds)
				updateTimer.Interval = TimeSpan.FromSeconds(UpdateListIntervalSeconds);
			// Skips a tick while a rebuild is running, for example when IsShowAllNetworks has
			// queued an extra UpdateList.
			if (isUpdating)
				return;
			if (this.networks == null)
				return;
			lock (this.networks)
			{
				this.isUpdating = true;
				
				ObservableCollection<WlanSelectItem> networksNew = new ObservableCollection<WlanSelectItem>();
				
				foreach (var wirelessNetwork in networkList.GetAvailableNetworks(out this.networkStatusFlags))
				{
					// With the filter on, only the connected network and networks whose type is
					// not Other are listed.
					if (IsShowAllNetworks || wirelessNetwork.IsConnected || wirelessNetwork.NetworkType != WlanNetworkType.Other)
					{
						networksNew.Add(new WlanSelectItem(this.networkList, wirelessNetwork, SelectNetworkEvent));
					}
					try
					{
						// Each pass also asks for a fresh scan, so the next tick sees newer
						// results.
						wirelessNetwork.Rescan();
					}
					catch (Exception ex)
					{
						Log.Error(ex, "Exception while triggering rescan");
					}
				}


				this.Sort(networksNew, (a, b) => a.Name.CompareTo(b.Name));

				try
				{
					WlanSelectItem connected = null;
					// If more than one item reports connected, the last one in name order is the
					// one moved to the top.
					foreach (var networkItem in networksNew)
					{
						if (networkItem != null && networkItem.Network != null && networkItem.Network.IsConnected)
						{
							connected = networkItem;
						}					
					}
					if (connected != null)
					{
						networksNew.Remove(connected);
						networksNew.Insert(0, connected);
					}
				}
				catch (Exception e)
				{
					Log.Error(e, "Exception moving connected network on top");
				}

				// A new collection replaces the old one, and the Networks notification makes
				// bindings pick it up.
				this.networks = networksNew;
				IsFirstUpdateDone = true;
				NotifyPropertyChanged(() => Networks);
				NotifyPropertyChanged(() => NetworkStatusText);
				NotifyPropertyChanged(() => IsShowAllNetworksVisible);
				isUpdating = false;
			}
		}

		protected void Sort<T>(ObservableCollection<T> collection, Comparison<T> comparison)
		{
			// Items are moved within the same collection rather than re-added. For [c, a, b]
			// sorted to [a, b, c], step 0 moves a from 1 to 0 giving [a, c, b], step 1 moves b
			// from 2 to 1 giving [a, b, c], and step 2 leaves c in place.
			var sortableList = new List<T>(collection);
			sortableList.Sort(comparison);

			for (int i = 0; i < sortableList.Count; i++)
			{
				collection.Move(collection.IndexOf(sortableList[i]), i);
			}
		}

		private void Notification(WlanNotificationEnum code, object data)
		{
		}

		public bool IsPatientMonitor { get {return false;} }

		public bool IsShowAllNetworks
		{
			get {
				return isShowAllNetworks;
			}
			set
			{
				if (isShowAllNetworks == value)
					return;
				isShowAllNetworks = value;
				NotifyPropertyChanged(() => this.IsShowAllNetworks);
				// The list is rebuilt at idle priority with the new filter instead of waiting up
				// to seven seconds for the timer.
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new EventHandler(UpdateList), DispatcherPriority.ApplicationIdle, null, null);
				// This calls back into this setter with the same value, which returns at the
				// equality check, so there is no loop.
				this.IsShowOnlyZalrevelNetworks = !value;
			}
		}

		public bool IsShowOnlyZalrevelNetworks
		{
			get
			{
				return !isShowAllNetworks;
			}
			set
			{
				this.IsShowAllNetworks = !value;
			}
		}

		public static WlanSelectItem FindWifiItem(string ssid)
		{
			var wlanNetworkList = WlanFactory.CreateWlanNetworkList();
			WlanNetworkStatusFlags networkStatusFlags;
			// A new network list is built on each call, apart from any step instance. The name
			// match ignores case, the item's selection callback does nothing, and null comes back
			// when no network has that name.
			IWlanNetwork[] availableNetworks = wlanNetworkList.GetAvailableNetworks(out networkStatusFlags);
			foreach (var network in availableNetworks)
			{
				if (network.Name.Equals(ssid, StringComparison.InvariantCultureIgnoreCase))
				{
					return new WlanSelectItem(wlanNetworkList, network, o => { });
				}
			}
			return null;
		}
	}
}
