using System;
using System.Collections.Generic;
using Xunit;
using Zalrevel.Startup;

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

			step.OkCommand.Execute(null);

			Assert.Equal(new[] { "ready", "next" }, order);
		}

		[Fact]
		public void APasswordNeedsEightCharacters()
		{
			Wlan.InRange(Wlan.Office);
			var step = new WlanPasswordViewModel(WlanSelectViewModel.FindWifiItem("Office"));
			step.Start();

			step.Password = "1234567";
			Assert.False(step.CanConnect);
			step.Password = "12345678";
			Assert.True(step.CanConnect);
		}

		[Fact]
		public void FindWifiItemIgnoresCaseAndGivesNullWhenAbsent()
		{
			Wlan.InRange(Wlan.Office, Wlan.Cafe);

			Assert.Equal("Office", WlanSelectViewModel.FindWifiItem("oFFICE").Name);
			Assert.Null(WlanSelectViewModel.FindWifiItem("Nowhere"));
		}
	}
}
