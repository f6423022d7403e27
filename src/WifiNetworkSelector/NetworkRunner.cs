/*
 * Command-line entry for a helper that keeps the machine on a chosen Wi-Fi network. Run first
 * requires a wireless adapter, then handles each argument in turn: it can store the chosen name in
 * Settings, connect to it, print the connected network's status, or loop as a runner. In runner
 * mode it re-reads settings about once a second and clears the choice once some other network is
 * connected. Outcomes are reported through one tray NotifyIcon held in static fields, which
 * collects every message; Run then waits until 5 s after the latest one before disposing it.
 * Launch and KillRunners start and stop separate runner processes, and PropertyChangedBase raises
 * property notifications by name or by lambda.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;

using Zalrevel.Wlan;
using Zalrevel.Startup;
using System.Windows;
using System.Drawing;

namespace WifiNetworkSelector
{
    /// <summary>
    /// User interface for showing and selecting a wlan.
    /// </summary>
    public static class NetworkRunner
    {
		/// <summary>
		/// Writes both to the console and to the application log.
		/// </summary>
		private static void Log(string txt)
        {
			Console.WriteLine(txt);
			Zalrevel.Startup.Log.Info(txt);
		}


		public static void Run(string[] args)
		{
			bool foundWifi = false;
			try
			{
				foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
				{
					if (networkInterface.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
					{
						// Only Up or Down adapters count; other statuses such as NotPresent do
						// not.
						if (networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up || networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Down)
                        {
							foundWifi = true;
							break;
                        }
					}
				}
			}
            catch (Exception ex)
            {
				// If enumeration fails, the error is logged and foundWifi stays false, so Run
				// returns.
				Log(ex.ToString());
            }

			if (!foundWifi)
            {
				Console.WriteLine("Cannot manage wlan since wifi is not found");
				return;
            }

			{
				// Arguments run in order. One that throws is logged and the later ones still run,
				// except /getconnectedstatus, which returns at once and also skips the
				// notification wait.
				foreach (var arg in args)
				{
					try
					{
						if (arg.StartsWith("/setnetwork="))
						{
							Log($"Setting network");
							var setting = Settings.Load();
							// Everything after "=" is stored verbatim, which may be an empty
							// string.
							setting.SelectedNetwork = arg.Substring("/setnetwork=".Length);
							setting.Save();
							Log($"Done");
						}
						else if (arg == "/?")
						{
							ShowHelp();
						}
						else if (arg == "/startrunner")
						{
							Log($"Starting runner");
							var setting = Settings.Load();
							// The runner connects at startup only if a name is set and
							// ConnectSelectedNetworkAtLogon is on.
							if (setting.SelectedNetwork != null && setting.ConnectSelectedNetworkAtLogon)
							{
								ConnectNetwork(setting.SelectedNetwork);
							}
							
							// Each pass checks the connection, then pumps WinForms messages 20
							// times with 50 ms sleeps, about 1 s, which keeps the tray icon
							// responsive. Reloading settings lets a cleared selection end the
							// loop.
							while (setting.SelectedNetwork != null)
                            {
								CheckForUpdatedWifi();
								for (int i = 0; i < 20; i++)
								{
									System.Windows.Forms.Application.DoEvents();
									Thread.Sleep(50);
								}
                                setting = Settings.Load();
							}
						}
						else if (arg == "/connectnetwork")
						{
							var setting = Settings.Load();
							if (setting.SelectedNetwork == null)
							{
								Log($"No network chosen");
							}
							else
							{
								ConnectNetwork(setting.SelectedNetwork);
							}

						}

						else if (arg == "/getconnectedstatus")
						{
							try
							{
								var networkList = WlanFactory.CreateWlanNetworkList();
								var found = false;
								// Prints tab-separated fields for each connected network. An error
								// on one network is printed, and the rest are still listed.
								foreach (var network in networkList.GetAvailableNetworks(out _))
								{
									try
									{
										if (network.IsConnected)
										{
											found = true;
											Console.WriteLine("Name\t" + network.Name);
											Console.WriteLine("Type\t" + network.NetworkType);
											Console.WriteLine("Freq[MHz]\t" + network.GetCurrentFrequencyMHz());
											Console.WriteLine("Interface\t" + network.NetworkInterface.Name);
											Console.WriteLine("Speed\t" + network.NetworkInterface.Speed);
											Console.WriteLine("Multicast\t" + network.NetworkInterface.SupportsMulticast);
										}
									}
									catch (Exception ex)
									{
										Console.WriteLine(ex);
									}
								}

								if (!found)
								{
									Console.WriteLine($"No connected wifi found");
								}
							}
							catch (Exception ex)
							{
								Console.WriteLine(ex);
							}

							return;
						}
					}
					catch (Exception ex)
					{
						Log(ex.ToString());
					}
				}
			}

			// Keeps the process alive until 5000 ms after the latest notification. Notify moves
			// balloonStart forward, which extends the wait.
			if (balloonStart != DateTime.MinValue && balloon != null)
            {
				// Example: if the last Notify was at t = 0, this loops until t ≥ 5000 ms, sleeping
				// 500 ms per pass.
				while ((DateTime.Now - balloonStart).TotalMilliseconds < balloonTimeout)
				{
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(balloonTimeout / 10);
				}

				balloon.Dispose();
			}


		}

		private static void KillOthers()
		{
			// Kills every other process that has this process's name; the tray Exit item calls it.
			Log($"Looking for running named " + Process.GetCurrentProcess().ProcessName);
			foreach (var process in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
            {
				if (process.Id != Process.GetCurrentProcess().Id)
                {
					Log(process.ProcessName);

					try
					{
						Log($"Found it, so kill it");
						process.Kill();
					}
					catch (Exception ex)
					{
						Log(ex.ToString());
					}
				}
            }
		}

		public static void CheckForUpdatedWifi(bool allowNotification = true)
			{
				try
				{
					var setting = Settings.Load();
					if (setting.SelectedNetwork == null)
					{
						return;
					}

					// The check is skipped entirely while any process named WifiNetworkSelector
					// exists.
					if (Process.GetProcessesByName("WifiNetworkSelector").Length > 0)
					{
						return;
					}

					var chosen = setting.SelectedNetwork;
					var networkList = WlanFactory.CreateWlanNetworkList();
					foreach (var network in networkList.GetAvailableNetworks(out _))
					{
						try
						{
							// A connected network whose name differs, with a case-sensitive match
							// unlike ConnectNetwork's, clears the selection. The /startrunner loop
							// then ends on its next reload.
							if (network.IsConnected && !network.Name.Equals(chosen))
							{
								setting.SelectedNetwork = null;
								setting.Save();
							}
						}
						catch (Exception ex)
						{
							Log(ex.ToString());
						}
					}
				}
				catch (Exception ex)
				{
					Log(ex.ToString());
				}
			}

		/// <summary>
		/// balloonMessage collects every message. balloonStart holds the time of the latest Notify,
		/// with MinValue meaning none yet. balloonTimeout, in milliseconds, is used both for
		/// showing the tip and for Run's wait.
		/// </summary>
		private static string balloonMessage = "";
        private static DateTime balloonStart = DateTime.MinValue;
        private static int balloonTimeout = 5000;

		/// <summary>
		/// This method finds the selected wlan network and connects to it.
		/// </summary>
		private static void ConnectNetwork(string networkSSID)
		{
			Log($"Looking for {networkSSID}");
			IWlanNetworkList networkList = WlanFactory.CreateWlanNetworkList();
			foreach (IWlanNetwork network in networkList.GetAvailableNetworks(out _))
			{
				// Both names are lowercased for the comparison, and the first match is used.
				if (network.Name.ToLower().Equals(networkSSID.ToLower()))
				{
					if (network.IsConnected)
                    {
						Log($"Already connected");
						return;
                    }

					Log($"Connecting to {networkSSID}");

					var item = new WlanSelectItem(networkList, network, null);
					var connect = new WlanConnectViewModel(item, "", "", true);

					// doneEvent is set once the outcome has been reported. WaitOne(0) tests it
					// without blocking, so any later NextEvent reports nothing.
					AutoResetEvent doneEvent = new AutoResetEvent(false);

					connect.NextEvent += (step) => 
                    {
						if (!doneEvent.WaitOne(0, false))
						{
							// Need lock because connected is asynch
							lock (doneEvent)
                            {
								// Success is judged by whether SelectedNetwork is still set after
								// the connect attempt.
								if (Settings.Load().SelectedNetwork != null)
                                {
									Log($"Connection OK");
									Notify(string.Format(WifiNetworkSelector.Properties.Resources.Notify_ChangedWifiOKFormat, network.Name));
								}
								else
                                {
									Log($"Connection failed");
									Notify(string.Format(WifiNetworkSelector.Properties.Resources.Notify_ChangedWifiFailFormat, network.Name), true);
								}
								doneEvent.Set();
							}
						}
					};
					connect.Start();
					// Waits at most 5 s; on timeout it returns without any notification.
					doneEvent.WaitOne(5000, false);

					return;
				}
			}

			// Reached only when no available network matches the name.
			Notify(String.Format(WifiNetworkSelector.Properties.Resources.Notify_WifiNotFound, networkSSID), true);
			Log($"Network not found");
		}

        public static void ShowHelp()
        {
			Log(@"WifiNetworkSelector manages wifi selection");
			Log(@"Must be called with start /wait WifiNetworkSelector or the user must press enter to continue");
			Log(@"Usage:");
			Log(@"WifiNetworkSelector [command]");
			Log("/startrunner\tContinously monitors wifi network");
			Log("/setnetwork=NAME\tSets selected wifi network name");
			Log("/connectnetwork\tConnect to selected wifi network");
			Log("/getconnectedstatus\tShows status of the currently connected wifi");
			Log(@"");
		}

		private static NotifyIcon balloon;

		private static void Notify(string msg, bool error = false)
		{
			if (balloon == null)
			{
				// The first call builds the icon, its tip and a context menu with a title, Open
				// Network Selector and Exit. Later calls append to the text and show the tip
				// again.
				balloon = new NotifyIcon();
				balloon.Visible = true;
				balloon.BalloonTipTitle = WifiNetworkSelector.Properties.Resources.Notify_GenericTitle;
				balloonMessage += Environment.NewLine + msg + Environment.NewLine;
				balloon.BalloonTipText = balloonMessage + Environment.NewLine + WifiNetworkSelector.Properties.Resources.Notify_ClickToOpen;
				balloon.Icon = System.Drawing.Icon.FromHandle(WifiNetworkSelector.Properties.Resources.Image_WifiSelect_OK.GetHicon());
				balloon.BalloonTipClicked += balloon_Click;
				balloon.ShowBalloonTip(balloonTimeout);

				balloon.ContextMenu = new ContextMenu();
				balloon.ContextMenu.MenuItems.Add("Network Runner");
				balloon.ContextMenu.MenuItems.Add("-");
				var openNetworkSelection = new MenuItem("Open Network Selector");
				openNetworkSelection.Click += balloon_Click;
				var exit = new MenuItem("Exit");
				exit.Click += (object o, EventArgs e) =>
				{
					balloon.Dispose();
					KillOthers();
					Environment.Exit(0);
				};
				balloon.ContextMenu.MenuItems.Add(openNetworkSelection);
				balloon.ContextMenu.MenuItems.Add(exit);
				balloon.ContextMenu.MenuItems.Add("-");

				balloon.DoubleClick += (object o, EventArgs e) =>
				{
					balloon.ShowBalloonTip(balloonTimeout);
				};
			}
			else
			{
				balloonMessage += Environment.NewLine + msg + Environment.NewLine;
				balloon.BalloonTipText = balloonMessage + Environment.NewLine + WifiNetworkSelector.Properties.Resources.Notify_ClickToOpen;
				balloon.ShowBalloonTip(balloonTimeout);

			}
			// Every message is also added to the menu as a time-stamped item.
			balloon.ContextMenu.MenuItems.Add(DateTime.Now.ToString() + " : " + msg);
			// Restart timer
			balloonStart = DateTime.Now;
			if (error)
			{
				// An error switches to the error icon, and later non-error messages do not switch
				// it back.
				balloon.Icon = System.Drawing.Icon.FromHandle(WifiNetworkSelector.Properties.Resources.Image_WifiSelect_Error.GetHicon());
			}
		}

        private static void balloon_Click(object sender, EventArgs e)
        {
			// The selector is opened only if the installation reports Installed and the executable
			// exists; otherwise the click does nothing.
			var installation = UnifiedTools.InstallationManager.Instance.GetInstallation(UnifiedTools.InstallationManager.InstallationEnum.PrivateNetwork);
			if (installation.Installed)
            {
				var selector = Path.Combine(installation.InstallPath, "WifiNetworkSelector", "WifiNetworkSelector.exe");
				if (File.Exists(selector))
                {
					System.Diagnostics.Process.Start(selector);
                }
            }
		}

		public static void KillRunners()
		{
			try
			{
				// A runner that cannot be killed, for example one that has just exited, is passed
				// over, and the remaining runners are still killed.
				foreach (var process in Process.GetProcessesByName("ZalrevelNetworkRunner"))
				{
					// The current process is excluded, and a kill that throws is ignored.
					if (process.Id != Process.GetCurrentProcess().Id)
						try { process.Kill(); } catch { }
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Tries to launch the runner that checks if the wifi is connected or auto connects to the network.
		/// </summary>
		public static void Launch(bool forceNewProcess = false)
		{
			// Without forceNewProcess, any running ZalrevelNetworkRunner prevents a second one
			// from starting.
			if (!forceNewProcess && Process.GetProcessesByName("ZalrevelNetworkRunner").Length > 0)
			{
				return;
			}

			// The runner executable is expected beside this assembly.
			var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ZalrevelNetworkRunner.exe");
			if (!File.Exists(path))
			{
				System.Windows.MessageBox.Show("Couldn't find " + path);
				return;
			}

			var process = new Process();
			process.StartInfo.CreateNoWindow = true; // Hidden window
			process.StartInfo.FileName = path;
			process.StartInfo.Arguments = "";
			try
			{
				// The runner is started in /startrunner mode, and a failure to start is swallowed.
				process.StartInfo.Arguments += "/startrunner ";
				process.Start();
			}
			catch (Exception)
			{
            }
		}
	}

	public class PropertyChangedBase : INotifyPropertyChanged
	{
		#region INotifyPropertyChanged members

		/// <summary>
		/// Raised when a property on this object has a new value.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises this object's PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">The property that has a new value.</param>
		protected virtual void NotifyPropertyChanged(string propertyName)
		{
			// The handler is copied first, so an unsubscribe between the null check and the call
			// cannot leave a null to invoke.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				var e = new PropertyChangedEventArgs(propertyName);
				handler(this, e);
			}
		}

		/// <summary>
		/// Raises this object's PropertyChanged event.
		/// </summary>
		/// <param name="property">An expression identifying the property that has a new value.</param>
		protected virtual void NotifyPropertyChanged<T>(Expression<Func<T>> property)
		{
			// The lambda form lets callers write () => Property and have its name resolved by
			// GetPropertyName.
			var propertyName = GetPropertyName(property);
			NotifyPropertyChanged(propertyName);
		}

		public static string GetPropertyName<T>(Expression<Func<T>> property)
		{
			// A body that is not a member access, such as () => x + 1, fails this cast with
			// InvalidCastException; a member that is a field gives the ArgumentException below.
			var memberExpression = (MemberExpression)property.Body;

			var propertyInfo = memberExpression.Member as System.Reflection.PropertyInfo;

			if (propertyInfo == null)
			{
				throw new ArgumentException("The lambda expression 'property' should point to a valid Property");
			}

			return propertyInfo.Name;
		}

		#endregion
	}
}
