using System.Globalization;
using System.Resources;

namespace WifiNetworkSelector.ElteNo.Startup
{
	/// <summary>
	/// Strongly typed access to Resources.resx.
	/// </summary>
	internal static class Resources
	{
		private static ResourceManager resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceManager == null)
				{
					resourceManager = new ResourceManager("WifiNetworkSelector.ElteNo.Startup.Resources", typeof(Resources).Assembly);
				}
				return resourceManager;
			}
		}

		/// <summary>
		/// Null means the current UI culture.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		internal static string Wlan_WlanAvailability_ServiceNotStarted
		{
			get { return ResourceManager.GetString("Wlan_WlanAvailability_ServiceNotStarted", Culture); }
		}

		internal static string Wlan_WlanAvailability_PoweredDown
		{
			get { return ResourceManager.GetString("Wlan_WlanAvailability_PoweredDown", Culture); }
		}

		internal static string Wlan_WlanAvailability_GeneralError
		{
			get { return ResourceManager.GetString("Wlan_WlanAvailability_GeneralError", Culture); }
		}

		internal static string Wlan_NoNetworksFound
		{
			get { return ResourceManager.GetString("Wlan_NoNetworksFound", Culture); }
		}

		internal static string Wlan_NoZalrevelNetworksFound
		{
			get { return ResourceManager.GetString("Wlan_NoZalrevelNetworksFound", Culture); }
		}

		internal static string Wlan_ConnectionIsTakingLongerThanUsual
		{
			get { return ResourceManager.GetString("Wlan_ConnectionIsTakingLongerThanUsual", Culture); }
		}

		internal static string Wlan_Connected
		{
			get { return ResourceManager.GetString("Wlan_Connected", Culture); }
		}

		internal static string Wlan_NoName
		{
			get { return ResourceManager.GetString("Wlan_NoName", Culture); }
		}
	}
}
