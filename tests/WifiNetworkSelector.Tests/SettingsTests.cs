/*
 * Checks that what one Settings instance saves comes back from a fresh Load, and that connecting
 * at logon is on when nothing has been saved.
 */
using Xunit;
using Zalrevel.Wlan;

namespace WifiNetworkSelector.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void WhatOneInstanceSavesAnotherLoads()
		{
			Wlan.InRange();
			Assert.True(Settings.Load().ConnectSelectedNetworkAtLogon);

			new Settings { SelectedNetwork = "Office", SelectedNetworkType = WlanNetworkType.Zalrevel, ConnectSelectedNetworkAtLogon = false }.Save();
			var loaded = Settings.Load();

			Assert.Equal("Office", loaded.SelectedNetwork);
			Assert.Equal(WlanNetworkType.Zalrevel, loaded.SelectedNetworkType);
			Assert.False(loaded.ConnectSelectedNetworkAtLogon);
		}
	}
}
