/*
 * Walks the wizard's state machine one step at a time. Each test builds a page directly and checks
 * the type and contents of the page that follows. Next always passes an empty back stack. Networks
 * come from the fake WLAN file. The password handed to a connect page is read from its private
 * field, because the page does not expose it. A null in that field means the connect step falls
 * back on the stored profile.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using Zalrevel.Startup;
using Zalrevel.Wlan;

namespace WifiNetworkSelector.Tests
{
	public class StateMachineTests
	{
		private static WizardStep Next(WizardStep current)
		{
			return StateMachine.GetNextStep(current, new Stack<WizardStep>());
		}

		private static string PasswordGiven(WlanConnectViewModel connect)
		{
			return (string)typeof(WlanConnectViewModel).GetField("password", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connect);
		}

		[Fact]
		public void TheWizardStartsWithTheNetworkListAndRestartsAfterTheFinalStep()
		{
			Assert.IsType<WlanSelectViewModel>(Next(null));
			// An error page is not final, yet the machine returns null after it, which restarts
			// the wizard.
			Assert.Null(Next(StateMachine.GetError(new Exception("x"), "t", "m")));
		}

		[Fact]
		public void SkippingTheListDisconnectsAndClearsTheChoiceThenEnds()
		{
			Wlan.InRange(Wlan.OfficeConnected);
			new Settings { SelectedNetwork = "Office", SelectedNetworkType = WlanNetworkType.Zalrevel }.Save();
			var select = new WlanSelectViewModel();
			// Start, which sets the list, names WPF's Application and cannot run here.
			typeof(WlanSelectViewModel).GetField("networkList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(select, WlanFactory.CreateWlanNetworkList());

			var final = Next(select);

			Assert.True(final.IsFinal);
			// Office started out connected, so a false IsConnected shows that skipping the list
			// dropped the connection.
			Assert.False(WlanSelectViewModel.FindWifiItem("Office").Network.IsConnected);
			Assert.Null(Settings.Load().SelectedNetwork);
		}

		[Fact]
		public void ANetworkWithADefaultPasswordAndNoProfileConnectsWithIt()
		{
			Wlan.InRange(Wlan.Device);
			var select = new WlanSelectViewModel { SelectedNetwork = WlanSelectViewModel.FindWifiItem("Device") };

			var connect = Assert.IsType<WlanConnectViewModel>(Next(select));

			Assert.True(connect.DefaultPasswordAttempt);
			Assert.Equal("device123", PasswordGiven(connect));
		}

		[Fact]
		public void AnyOtherNetworkAsksForThePassword()
		{
			Wlan.InRange(Wlan.Office);
			var select = new WlanSelectViewModel { SelectedNetwork = WlanSelectViewModel.FindWifiItem("Office") };

			var password = Assert.IsType<WlanPasswordViewModel>(Next(select));

			Assert.Equal("Office", password.SelectedNetwork.Name);
		}

		private static WlanPasswordViewModel PasswordStepWith(string typed)
		{
			var step = new WlanPasswordViewModel(WlanSelectViewModel.FindWifiItem("Office"));
			step.Start();
			step.Password = typed;
			return step;
		}

		[Fact]
		public void ThePasswordStepConnectsWithTheTypedPasswordOrTheStoredProfile()
		{
			Wlan.InRange(Wlan.OfficeConnected);
			var typed = PasswordStepWith("newsecret1");
			var stored = PasswordStepWith("Stored password");
			var tooShort = PasswordStepWith("abc");

			// Only the full typed password reaches the connect page. The stored-password text and
			// the three-letter entry both leave null, so both connect through the saved profile.
			Assert.Equal("newsecret1", PasswordGiven(Assert.IsType<WlanConnectViewModel>(Next(typed))));
			Assert.Null(PasswordGiven(Assert.IsType<WlanConnectViewModel>(Next(stored))));
			Assert.Null(PasswordGiven(Assert.IsType<WlanConnectViewModel>(Next(tooShort))));
		}

		[Fact]
		public void SkippingThePasswordEnds()
		{
			Wlan.InRange(Wlan.Office);
			var password = new WlanPasswordViewModel(WlanSelectViewModel.FindWifiItem("Office"));

			// A page that was never started or typed into still has a null Password, which the
			// machine treats as a skip.
			Assert.True(Next(password).IsFinal);
		}

		[Fact]
		public void AConnectedNetworkEndsAndAFailedOneAsksForThePasswordAgain()
		{
			Wlan.InRange(Wlan.Office);
			var item = WlanSelectViewModel.FindWifiItem("Office");
			var connected = new WlanConnectViewModel(item, "", "secret123", false) { IsComplete = true };
			var failed = new WlanConnectViewModel(item, "", "wrong", false);

			var final = Assert.IsType<QuestionViewModel>(Next(connected));
			var password = Assert.IsType<WlanPasswordViewModel>(Next(failed));

			Assert.True(final.IsFinal);
			// The message is the connected-to format filled with the network's name.
			Assert.Equal("Connected to Office.", final.Message);
			// The retry page gets the very same item object.
			Assert.Same(item, password.SelectedNetwork);
		}

		[Fact]
		public void AnErrorStepCarriesTheExceptionAndItsMessage()
		{
			var ex = new InvalidOperationException("broken");

			var error = Assert.IsType<QuestionViewModel>(StateMachine.GetError(ex, "Exception", "Please restart"));

			Assert.Same(ex, error.Data);
			Assert.Equal("Exception", ((WizardStep)error).Title);
			Assert.Equal("Please restart", error.Message);
			Assert.Equal("broken", error.Details);
			Assert.False(error.IsFinal);
		}
	}
}
