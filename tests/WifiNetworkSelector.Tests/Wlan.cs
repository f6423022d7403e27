/*
 * Provides the shared WLAN test setup: a fixed temp file path, the environment variable that
 * points to it, and XML fragments for single networks that InRange joins into one document.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WifiNetworkSelector.Tests
{
	/// <summary>
	/// Points the WLAN stand-in at a file that lists the given networks, and starts with no saved
	/// selection.
	/// </summary>
	internal static class Wlan
	{
		/// <summary>
		/// Every test shares this one fixed name, which is why the assembly disables parallel test
		/// runs.
		/// </summary>
		public static readonly string FilePath = Path.Combine(Path.GetTempPath(), "wifinetworkselector-tests-wlan.xml");

		public static void InRange(params string[] networks)
		{
			// Fragments are joined with no separator inside a single root whose availability is
			// Ok.
			File.WriteAllText(FilePath, "<wlan availability=\"Ok\">" + string.Concat(networks) + "</wlan>");
			Environment.SetEnvironmentVariable("ZALREVEL_WLAN_FILE", FilePath);
			new Settings().Save();
		}

		/// <summary>
		/// The connected variants add connected, and Office also adds profile; Device carries a
		/// defaultPassword equal to its password.
		/// </summary>
		public const string Office = "<network name=\"Office\" type=\"Zalrevel\" password=\"secret123\" signal=\"70\" frequency=\"5180\" />";
		public const string OfficeConnected = "<network name=\"Office\" type=\"Zalrevel\" password=\"secret123\" signal=\"70\" frequency=\"5180\" connected=\"true\" profile=\"true\" />";
		public const string Cafe = "<network name=\"Cafe\" type=\"Other\" signal=\"40\" frequency=\"2412\" />";
		public const string CafeConnected = "<network name=\"Cafe\" type=\"Other\" signal=\"40\" frequency=\"2412\" connected=\"true\" />";
		public const string Device = "<network name=\"Device\" type=\"Zalrevel\" password=\"device123\" defaultPassword=\"device123\" signal=\"90\" frequency=\"2437\" />";
	}
}
