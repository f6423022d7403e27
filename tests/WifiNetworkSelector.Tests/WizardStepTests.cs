/*
 * Checks wizard step view models against networks listed in the file that Wlan.InRange writes.
 * Each test rewrites that file and clears saved settings before building a step, so a step sees
 * only the networks named there. Reflection fills private WlanSelectViewModel fields that its own
 * start-up would normally set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;
using Zalrevel.Startup;
using Zalrevel.Wlan;

namespace WifiNetworkSelector.Tests
{
	public class WizardStepTests
	{
		[Fact]
		public void ForceNextAlsoSkipsOnBackAndContinuesImmediately()
		{
			Wlan.InRange(Wlan.Office);
			var step = new WlanPasswordViewModel(WlanSelectViewModel.FindWifiItem("Office"));

			step.ForceNext = true;

			Assert.True(step.SkipOnBack);
			Assert.True(step.ContinueImmediately);
		}

		[Fact]
		public void NextReportsReadyBeforeMovingOn()
		{
			var step = new QuestionViewModel(null, null, "t", "m", null, "OK");
			var order = new List<string>();
			step.IsReadyForNextChanged += s => order.Add("ready");
			step.NextEvent += s => order.Add("next");

			// The list records the order in which the two events fire.
			step.OkCommand.Execute(null);

			Assert.Equal(new[] { "ready", "next" }, order);
		}

		[Fact]
		public void APasswordNeedsEightCharacters()
		{
			Wlan.InRange(Wlan.Office);
			var step = new WlanPasswordViewModel(WlanSelectViewModel.FindWifiItem("Office"));
			step.Start();

			// Seven characters is one short of the minimum; eight is the first length accepted.
			step.Password = "1234567";
			Assert.False(step.CanConnect);
			step.Password = "12345678";
			Assert.True(step.CanConnect);
		}

		/// <summary>
		/// GetField returns null for an unknown name, so a renamed field fails here with a
		/// NullReferenceException.
		/// </summary>
		private static void SetField(WlanSelectViewModel select, string name, object value)
		{
			typeof(WlanSelectViewModel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(select, value);
		}

		/// <summary>
		/// Start and the list's refresh name WPF types and cannot run here, so the state they leave
		/// is set directly.
		/// </summary>
		[Fact]
		public void TheListReportsNoVendorNetworkOrAStoppedServiceInsteadOfSearching()
		{
			// Cafe has type Other, so the list holds no Zalrevel network. With all-network display
			// off and the first update done, the text must report that instead of searching.
			Wlan.InRange(Wlan.Cafe);
			var list = WlanFactory.CreateWlanNetworkList();
			WlanNetworkStatusFlags flags;
			list.GetAvailableNetworks(out flags);
			var vendorOnly = new WlanSelectViewModel { IsFirstUpdateDone = true };
			SetField(vendorOnly, "networkList", list);
			SetField(vendorOnly, "networkStatusFlags", flags);
			SetField(vendorOnly, "isShowAllNetworks", false);

			Assert.Equal("No Zalrevel networks found.", vendorOnly.NetworkStatusText);

			// The file now reports ServiceNotStarted with no networks, and a fresh view model is
			// used, so the flags set above do not apply.
			File.WriteAllText(Wlan.FilePath, "<wlan availability=\"ServiceNotStarted\" />");
			var stopped = new WlanSelectViewModel();
			SetField(stopped, "networkList", list);

			Assert.Equal("The wireless service is not started.", stopped.NetworkStatusText);
		}

		[Fact]
		public void FindWifiItemIgnoresCaseAndGivesNullWhenAbsent()
		{
			Wlan.InRange(Wlan.Office, Wlan.Cafe);

			// The lookup matches despite every letter differing in case; an absent name gives
			// null, not an exception.
			Assert.Equal("Office", WlanSelectViewModel.FindWifiItem("oFFICE").Name);
			Assert.Null(WlanSelectViewModel.FindWifiItem("Nowhere"));
		}
	}
}
