/*
 * Drives the command-line runner with argument arrays and checks its console output and the
 * settings it saves. Each test first puts its networks in range in the fake WLAN file. Run swaps
 * Console.Out for a StringWriter and restores it in finally, so a command that throws still leaves
 * later tests writing to the real console.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace WifiNetworkSelector.Tests
{
	/// <summary>
	/// Runs inside stubs/with-wlan, which gives the machine the wireless adapter that Run asks for.
	/// </summary>
	public class NetworkRunnerTests
	{
		private static string Run(params string[] args)
		{
			var output = new StringWriter();
			var console = Console.Out;
			Console.SetOut(output);
			try
			{
				NetworkRunner.Run(args);
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		[Fact]
		public void HelpPrintsTheUsage()
		{
			Wlan.InRange();

			var output = Run("/?");

			Assert.Contains("Usage:", output);
			Assert.Contains("/setnetwork=NAME\tSets selected wifi network name", output);
		}

		[Fact]
		public void SetNetworkStoresTheChoice()
		{
			Wlan.InRange();

			Run("/setnetwork=Office");

			Assert.Equal("Office", Settings.Load().SelectedNetwork);
		}

		[Fact]
		public void GetConnectedStatusPrintsTheConnectedNetwork()
		{
			Wlan.InRange(Wlan.Cafe, Wlan.OfficeConnected);

			var output = Run("/getconnectedstatus");

			Assert.Contains("Name\tOffice", output);
			Assert.Contains("Type\tZalrevel", output);
			Assert.Contains("Freq[MHz]\t5180", output);
			Assert.Contains("Interface\twlan0", output);
			// Cafe is in range but not connected, so only the connected network is printed.
			Assert.DoesNotContain("Cafe", output);
		}

		[Fact]
		public void GetConnectedStatusSaysWhenNoneIsConnected()
		{
			Wlan.InRange(Wlan.Cafe);

			Assert.Contains("No connected wifi found", Run("/getconnectedstatus"));
		}

		[Fact]
		public void StartRunnerWatchesUntilAnotherNetworkIsConnected()
		{
			Wlan.InRange(Wlan.Office, Wlan.Cafe);
			new Settings { SelectedNetwork = "Office", ConnectSelectedNetworkAtLogon = false }.Save();

			var runner = Task.Run(() => Run("/startrunner"));

			// While neither network is connected, the runner must still be going after 2.5 s.
			// Rewriting the file with Cafe connected ends it within ten seconds, and the stored
			// choice is cleared.
			Assert.False(runner.Wait(2500));
			File.WriteAllText(Wlan.FilePath, "<wlan>" + Wlan.Office + Wlan.CafeConnected + "</wlan>");
			Assert.True(runner.Wait(10000));
			Assert.Null(Settings.Load().SelectedNetwork);
		}

		[Fact]
		public void ConnectNetworkNeedsAChosenNetwork()
		{
			Wlan.InRange(Wlan.Office);

			Assert.Contains("No network chosen", Run("/connectnetwork"));
		}

		[Fact]
		public void ConnectNetworkLeavesTheConnectedNetworkAlone()
		{
			Wlan.InRange(Wlan.OfficeConnected);

			// The name is given in lower case and still matches the connected Office.
			Assert.Contains("Already connected", Run("/setnetwork=office", "/connectnetwork"));
		}

		[Fact]
		public void ConnectNetworkShowsTheBalloonForANetworkOutOfRange()
		{
			Wlan.InRange(Wlan.Office);

			var output = Run("/setnetwork=Nowhere", "/connectnetwork");

			Assert.Contains("Network not found", output);
			// The balloon text is held only in a private static field, so reflection reads it, and
			// this name must follow any rename.
			var balloon = (string)typeof(NetworkRunner).GetField("balloonMessage", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.Contains("The wireless network Nowhere was not found.", balloon);
		}
	}
}
