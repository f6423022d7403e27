using System;
using System.IO;
using Zalrevel.Startup;
using Zalrevel.Wlan;

namespace WifiNetworkSelector
{
	/// <summary>
	/// The chosen network, shared by the wizard and the runner through one file that both read.
	/// </summary>
	public class Settings
	{
		private static string FilePath
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical", "WifiNetworkSelector", "Settings.xml");
			}
		}

		/// <summary>
		/// Null when no network is chosen.
		/// </summary>
		public string SelectedNetwork { get; set; }

		public WlanNetworkType SelectedNetworkType { get; set; }

		public bool ConnectSelectedNetworkAtLogon { get; set; } = true;

		/// <summary>
		/// Gives the defaults when nothing has been saved yet.
		/// </summary>
		public static Settings Load()
		{
			if (!File.Exists(FilePath))
			{
				return new Settings();
			}
			return Tools.FromXml<Settings>(File.ReadAllText(FilePath));
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, Tools.ToXml(this));
		}
	}
}
