/*
 * Drives a step-by-step wizard: StateMachine chooses each next WizardStep, a stack records the
 * steps taken, and each step's Start runs on the BackgroundThread queue. Start must be called
 * first. It launches a background check for outdated wireless drivers, subscribes to
 * background-thread changes, clears the history and asks for the first step. Forward moves go
 * through NextStep, which pushes the new step; BackStep pops entries, passes over steps marked
 * SkipOnBack and restarts the earlier step without auto-advancing. Computed properties such as
 * IsNextEnabled, CanGoBack, NextText and Title are re-announced whenever the current step or the
 * background thread changes.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Input;

using Zalrevel.Startup;
using System.Linq.Expressions;
using WifiNetworkSelector.Properties;
using System.IO;
using Lleap.Common.Abstractions;
using System.Diagnostics;
namespace WifiNetworkSelector
{
    internal class MainViewModel : NotifyPropertyChangedBase
    {
		/// <summary>
		/// History of started steps with the current step on top. A count of 1 means only the first
		/// step is present, so there is nothing to go back to.
		/// </summary>
		private Stack<WizardStep> backSteps = new Stack<WizardStep>();

		public string ApplicationTitle
        {
            get
            {
                // Yields "Name - Version"; if the version is null the text ends after the dash.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + " - " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            }
        }

        public bool Start()
        {
			CheckForDriverRemoval();
            // IsNextEnabled and CanGoBack both read the background thread's state, so they are
            // re-announced on each of its changes.
            BackgroundThread.Instance.PropertyChanged += BackgroundThread_PropertyChanged;

			// Clearing the history and the current step makes NextStep ask the state machine for
			// the very first step.
			backSteps.Clear();
			CurrentStep = null;
			NextStep();

			return true;
		}


		private void BackgroundThread_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			NotifyPropertyChanged(() => IsNextEnabled);
			NotifyPropertyChanged(() => CanGoBack);
		}

        public BackgroundThread BackgroundThread
        {
            get
            {
				return BackgroundThread.Instance;
			}
        }

		private void NextStep()
		{
			// Advancing is refused while queued work runs; only the message is shown and no state
			// changes.
			if (BackgroundThread.Instance.IsRunning)
            {
				MessageBox.Show("Cannot go next while a process is running");
				return;
            }

			// Snapshot taken before the state machine can alter backSteps. Building a Stack from a
			// Stack reverses its order, and the second copy when restoring reverses it back. For
			// example, history A,B with B on top gives a copy with A on top, and restoring gives B
			// on top again.
			var backCopy = new Stack<WizardStep>(backSteps);

			try
			{
				if (CurrentStep != null)
                {
					// The outgoing step is stopped before its successor is chosen.
					currentStep.Stop(StopMethod.Next);
				}

				var nextStep = StateMachine.GetNextStep(CurrentStep, backSteps);

				// null means we should restart
				if (nextStep == null)
				{
					// A null step restarts the wizard: history and snapshot are emptied and the
					// state machine is asked again with no current step, as in Start.
					backSteps.Clear();
					backCopy.Clear();
					CurrentStep = null;

					nextStep = StateMachine.GetNextStep(CurrentStep, backSteps);
				}

				StartStep(nextStep);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "MainViewModel.NextStep() failed");

				backSteps = new Stack<WizardStep>(backCopy);
				// The error step is pushed onto the restored history like any other step.
				StartStep(StateMachine.GetError(ex, "Exception!", "Exception occurred! Please restart the application. If the error continues contact Zalrevel support."));
			}
		}

		private void StartStep(WizardStep nextStep)
		{
			// The step is pushed before CurrentStep is assigned, so the setter's CanGoBack
			// notification already sees the new count.
			backSteps.Push(nextStep);

			CurrentStep = nextStep;

			StartCurrentStep(false);
		}

		private void StartCurrentStep(bool isBackStep)
		{
			// Each handler is removed before it is added, so a step re-entered by Back or Retry is
			// not subscribed twice. IsReadyForNext is reset so that Next stays disabled until the
			// step reports readiness again.
			CurrentStep.IsReadyForNextChanged -= CurrentStep_IsReadyForNextChanged;
			CurrentStep.NextEvent -= CurrentStep_NextEvent;
			CurrentStep.BackEvent -= CurrentStep_BackEvent;
			CurrentStep.RetryEvent -= CurrentStep_RetryEvent;
			CurrentStep.IsReadyForNext = false;
			CurrentStep.IsReadyForNextChanged += CurrentStep_IsReadyForNextChanged;
			CurrentStep.NextEvent += CurrentStep_NextEvent;
			CurrentStep.BackEvent += CurrentStep_BackEvent;
			CurrentStep.RetryEvent += CurrentStep_RetryEvent;

			// Start runs on the background queue. The callback receives whether the run was
			// canceled and any exception it threw.
			BackgroundThread.Instance.Enqueue(CurrentStep.Start, (canceled, ex) => 
			{
				// When the step fails we show an error step instead.
				if (ex != null)
				{
					Log.Error(ex, "Exception in wizard step");
					StartStep(StateMachine.GetError(ex, "Exception", "Please start the application again. If this problem continues to occur, consider contacting Zalrevel support"));
				}

				if (canceled)
				{
					MessageBox.Show("Running was canceled.");
					return;
				}

				// Steps flagged ForceNext or ContinueImmediately advance by themselves after
				// starting. This does not happen when they are reached by going back, so Back does
				// not bounce straight forward again.
				if (!isBackStep && (CurrentStep.ForceNext || CurrentStep.ContinueImmediately))
				{
					NextStep();
				}
			});
		}

        private void CurrentStep_NextEvent(WizardStep sender)
        {
			NextStep();
        }

        private void CurrentStep_BackEvent(WizardStep sender)
        {
			Back();
		}

		private void CurrentStep_RetryEvent(WizardStep sender)
		{
			// Retry starts the step again through the background queue, as any other start, so a
			// failure shows the error step. The subscriptions stay as they are.
			CurrentStep.Stop(StopMethod.Back);
			StartCurrentStep(false);
		}

		private void CurrentStep_IsReadyForNextChanged(WizardStep sender)
		{
			NotifyPropertyChanged(() => IsNextEnabled);
		}

		private void BackStep()
		{
			// Any running background work is canceled before the history changes.
			BackgroundThread.Instance.Cancel();

			if (backSteps.Count > 1)
			{
				CurrentStep.Stop(StopMethod.Back);

				// Example: with history A, B (SkipOnBack), C and C current, C is popped, B is
				// popped because it is skipped, and A becomes current. The loop always leaves the
				// last entry, even if that entry is marked SkipOnBack.
				backSteps.Pop();
                var before = backSteps.Peek();
				while (before.SkipOnBack && backSteps.Count > 1)
                {
					backSteps.Pop();
					before = backSteps.Peek();
				}

                CurrentStep = before;
                // Passing true stops the restarted step from auto-advancing.
                StartCurrentStep(true);
			}
			else
			{
				CurrentStep = null;
			}
		}

		WizardStep currentStep;
        public WizardStep CurrentStep
		{
			get
			{
				return currentStep;
			}
			set
			{
				// Assigning the same step again returns early and raises no notifications.
				if (currentStep == value)
				{
					return;
				}
				currentStep = value;

				NotifyPropertyChanged(() => CanGoBack);
				NotifyPropertyChanged(() => IsNextEnabled);
				NotifyPropertyChanged(() => CurrentStep);
				NotifyPropertyChanged(() => NextText);
				NotifyPropertyChanged(() => Title);
			}
		}

		public string Title
		{
			get
			{
				if (currentStep == null)
                {
					return null;
                }

				return currentStep.Title;
			}
		}

		public string NextText
		{
			get
			{
				// IsFinal takes precedence over IsNextApply; with no step the text is Next.
				if (CurrentStep != null)
				{
					if (CurrentStep.IsFinal)
					{
						return Resources.Close;
					}

					if (CurrentStep.IsNextApply)
					{
						return Resources.Apply;
					}
				}
				return Resources.Next;
			}
		}

		bool IsFinal
		{
			get
			{
				return CurrentStep != null ? CurrentStep.IsFinal : false;
			}
		}

		public bool IsNextEnabled
		{
			get
			{
				// Running work disables Next before any other check. Otherwise a final step is
				// always enabled, because Next then closes the window.
				if (BackgroundThread.Instance.IsRunning)
					return false;

				if (CurrentStep == null)
					return false;

				if (CurrentStep.IsFinal)
					return true;

				return CurrentStep.IsReadyForNext;
			}
		}

		public bool CanGoBack
		{
			get
			{
				if (CurrentStep == null)
					return false;

				if (CurrentStep.IsFinal)
					return false;

				if (!CurrentStep.CanGoBack)
					return false;

				// Even when the step allows going back, at least two history entries are needed.
				return (backSteps.Count > 1);
			}
		}

		void Next()
		{
			if (IsFinal)
			{
				Close();
			}
			else
			{
				NextStep();
			}
		}

		void Back()
		{
			BackStep();
		}

		void Close()
		{
			if (Application.Current != null) 
			{
				Application.Current.MainWindow.Close();
			}
		}

		public ICommand NextCommand
		{
			get
			{
				// A new command is created on each read. It has no can-execute check, but Next
				// still refuses through NextStep while work runs.
				return new RelayCommand(o => Next());
			}
		}

		public ICommand BackCommand
		{
			get
			{
				// Back is enabled exactly when CanGoBack is true.
				return new RelayCommand(o => Back(), o => CanGoBack);
			}
		}

		public ICommand CloseCommand
		{
			get
			{
				return new RelayCommand(o => Close());
			}
		}

		public ICommand ShowHelpCommand
		{
			get
			{
				return new RelayCommand(o => ShowHelpFile("lshNetwork"));
			}
		}

		private static void ShowHelpFile(string helpFile)
		{
			var filename = "";
			try
            {
				// The viewer path is read from the LaunchPath value. If that read throws, the code
				// falls back to the Path value joined with the executable name.
				filename = RegistryAccessor.LocalMachine.OpenSubKey(@"Software\Zalrevel Medical\Zalrevel Documentation Viewer", false).GetValue("LaunchPath").ToString();
			}
			catch
            {
				filename = Path.Combine(RegistryAccessor.LocalMachine.OpenSubKey(@"Software\Zalrevel Medical\Zalrevel Documentation Viewer", false).GetValue("Path").ToString(), "DocumentationViewer.exe");
			}

			var arguments = "doc=" + helpFile;
			// The help topic is passed as a doc= argument.
			Process.Start(new ProcessStartInfo { FileName = filename, Arguments = arguments });
        }

		private void CheckForDriverRemoval()
		{
			// The check runs on a thread-pool thread, so Start returns without waiting for WMI or
			// the dialog.
			ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
			{
				try
				{
					var hadWiFi = false;

					List<string> driversToRemove = new List<string>();
					foreach (var networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
					{
						// Only wireless interfaces that are present count, and the first one found
						// ends the search.
						if (networkInterface.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 && networkInterface.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.NotPresent)
						{
							hadWiFi = true;
							Log.Info("Found wifi: " + networkInterface.Name);
							break;
						}
					}

					if (hadWiFi)
					{
						try
						{
							// Selects signed drivers by provider, network device class, device
							// name and one exact driver version.
							ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPSignedDriver where DriverProviderName like '%Intel%' and ClassGuid like '%{4d36e972-e325-11ce-bfc1-08002be10318}%' and DeviceName like '%Wireless%' and DriverVersion='19.10.4.1'");
							foreach (ManagementObject queryObj in searcher.Get())
							{
								try
								{
									if (queryObj != null)
									{
										// DriverDate is a CIM datetime string whose first eight
										// characters are yyyyMMdd. For example, "20170815…" parses
										// to 15 Aug 2017, which is before the cutoff, so that
										// driver's INF name is queued.
										var date = queryObj.GetPropertyValue("DriverDate").ToString();
										// Ex: 20180402000000.000000-000 - YYYYMMDD

										var name = "";
										// The name is used only for logging: it is the first
										// non-empty value of three properties, and a failure
										// reading any one of them is ignored.
										if (string.IsNullOrEmpty(name)) try { name = queryObj.GetPropertyValue("FriendlyName").ToString(); } catch { }
										if (string.IsNullOrEmpty(name)) try { name = queryObj.GetPropertyValue("DisplayName").ToString(); } catch { }
										if (string.IsNullOrEmpty(name)) try { name = queryObj.GetPropertyValue("DriverName").ToString(); } catch { }

										Log.Info($"Date for driver " + name + $": {date}");

										var creation = new DateTime(int.Parse(date.Substring(0, 4)), int.Parse(date.Substring(4, 2)), int.Parse(date.Substring(6, 2)));
										if (creation < new DateTime(2018, 1, 1))
										{
											// Too old! 
											Log.Info($"Seems to be too old");
											driversToRemove.Add(queryObj.GetPropertyValue("InfName").ToString());
										}
									}
								}
								catch (Exception ex)
								{
									// A failure on one driver is logged, and the remaining drivers
									// are still checked.
									Log.Error(ex, $"Error");
								}
							}

							
						}
						catch (Exception ex)
						{
							Log.Error(ex, "Error checking driver status");
						}
					}

					// Removal happens only when a wireless adapter exists, old drivers were found,
					// and the user answers OK.
					if (hadWiFi && driversToRemove.Count > 0 && System.Windows.Forms.MessageBox.Show(WifiNetworkSelector.Properties.Resources.QuestionRemoveOldDriver, WifiNetworkSelector.Properties.Resources.QuestionRemoveOldDriverTitle, System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
					{
						foreach (var driver in driversToRemove)
						{
							// Only INF names made of letters, digits, underscore, dot or hyphen
							// are written into the batch command; other names are logged and
							// skipped.
							if (!Regex.IsMatch(driver, @"^[A-Za-z0-9_.\-]+$"))
							{
								Log.Info("Skipping driver with unexpected name");
								continue;
							}

							var file = Path.Combine(Path.GetTempPath(), "driverRemoval.bat");
							// The same temp file is rewritten for each driver. The sysnative path
							// reaches the 64-bit pnputil from a 32-bit process.
							File.WriteAllText(file, "%windir%\\sysnative\\pnputil.exe /delete-driver " + driver + " /uninstall /force");

							// The runas verb with shell execute requests elevation. WaitForExit
							// runs the removals one at a time, so the file is not rewritten while
							// it is running.
							Process.Start(new ProcessStartInfo { WorkingDirectory = Path.GetTempPath(), FileName = "driverRemoval.bat", Verb = "runas", UseShellExecute = true }).WaitForExit();
						}

						// The completion message follows the loop whatever each removal's result
						// was.
						System.Windows.Forms.MessageBox.Show(WifiNetworkSelector.Properties.Resources.RemoveOldDriverDone, WifiNetworkSelector.Properties.Resources.QuestionRemoveOldDriverTitle, System.Windows.Forms.MessageBoxButtons.OK);
					}
				}
				catch (Exception ex)
				{
					// Any error in the whole check is logged here and goes no further.
					Log.Error(ex, "Error while checking for driver removal");
				}
			}));
		}
	}
}
