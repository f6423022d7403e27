using System.Globalization;
using System.Resources;

namespace WifiNetworkSelector.Properties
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
					resourceManager = new ResourceManager("WifiNetworkSelector.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceManager;
			}
		}

		/// <summary>
		/// Null means the current UI culture.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		internal static string Close
		{
			get { return ResourceManager.GetString("Close", Culture); }
		}

		internal static string Apply
		{
			get { return ResourceManager.GetString("Apply", Culture); }
		}

		internal static string Next
		{
			get { return ResourceManager.GetString("Next", Culture); }
		}

		internal static string Disconnect
		{
			get { return ResourceManager.GetString("Disconnect", Culture); }
		}

		internal static string QuestionRemoveOldDriver
		{
			get { return ResourceManager.GetString("QuestionRemoveOldDriver", Culture); }
		}

		internal static string QuestionRemoveOldDriverTitle
		{
			get { return ResourceManager.GetString("QuestionRemoveOldDriverTitle", Culture); }
		}

		internal static string RemoveOldDriverDone
		{
			get { return ResourceManager.GetString("RemoveOldDriverDone", Culture); }
		}

		internal static string Notify_ChangedWifiOKFormat
		{
			get { return ResourceManager.GetString("Notify_ChangedWifiOKFormat", Culture); }
		}

		internal static string Notify_ChangedWifiFailFormat
		{
			get { return ResourceManager.GetString("Notify_ChangedWifiFailFormat", Culture); }
		}

		internal static string Notify_WifiNotFound
		{
			get { return ResourceManager.GetString("Notify_WifiNotFound", Culture); }
		}

		internal static string Notify_GenericTitle
		{
			get { return ResourceManager.GetString("Notify_GenericTitle", Culture); }
		}

		internal static string Notify_ClickToOpen
		{
			get { return ResourceManager.GetString("Notify_ClickToOpen", Culture); }
		}

		internal static string DisableableMessage_SaveChoice
		{
			get { return ResourceManager.GetString("DisableableMessage_SaveChoice", Culture); }
		}

		internal static string DisableableMessage_Ok
		{
			get { return ResourceManager.GetString("DisableableMessage_Ok", Culture); }
		}

		internal static string DisableableMessage_Cancel
		{
			get { return ResourceManager.GetString("DisableableMessage_Cancel", Culture); }
		}

		internal static string Wlan_FirstUpdateStatus
		{
			get { return ResourceManager.GetString("Wlan_FirstUpdateStatus", Culture); }
		}

		internal static string Wlan_NoNetworkFoundSearching
		{
			get { return ResourceManager.GetString("Wlan_NoNetworkFoundSearching", Culture); }
		}

		internal static string Wlan_NoAdapterFound2
		{
			get { return ResourceManager.GetString("Wlan_NoAdapterFound2", Culture); }
		}

		internal static string Info_AdHocNotSupported
		{
			get { return ResourceManager.GetString("Info_AdHocNotSupported", Culture); }
		}

		internal static string Info_AdHocNotSupportedTitle
		{
			get { return ResourceManager.GetString("Info_AdHocNotSupportedTitle", Culture); }
		}

		internal static string Wlan_ConnectingToFormat
		{
			get { return ResourceManager.GetString("Wlan_ConnectingToFormat", Culture); }
		}

		internal static string Wlan_ConnectingToFailedFormat
		{
			get { return ResourceManager.GetString("Wlan_ConnectingToFailedFormat", Culture); }
		}

		internal static string Wlan_ConnectedToFormat
		{
			get { return ResourceManager.GetString("Wlan_ConnectedToFormat", Culture); }
		}

		internal static string Wlan_CouldNotConnectToFormat
		{
			get { return ResourceManager.GetString("Wlan_CouldNotConnectToFormat", Culture); }
		}

		internal static string NetworkPatch_ConnectFail_v2
		{
			get { return ResourceManager.GetString("NetworkPatch_ConnectFail_v2", Culture); }
		}

		internal static string Wlan_ConnectWithStoredPassFailed
		{
			get { return ResourceManager.GetString("Wlan_ConnectWithStoredPassFailed", Culture); }
		}

		internal static string Wlan_SecuredNet
		{
			get { return ResourceManager.GetString("Wlan_SecuredNet", Culture); }
		}

		internal static string Wlan_UnsecuredNet
		{
			get { return ResourceManager.GetString("Wlan_UnsecuredNet", Culture); }
		}

		internal static string Wlan_Connected
		{
			get { return ResourceManager.GetString("Wlan_Connected", Culture); }
		}

		internal static System.Drawing.Bitmap Image_WifiSelect_OK
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Image_WifiSelect_OK", Culture); }
		}

		internal static System.Drawing.Bitmap Image_WifiSelect_Error
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Image_WifiSelect_Error", Culture); }
		}
	}
}
