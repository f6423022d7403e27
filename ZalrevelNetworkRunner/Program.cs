using System;

namespace ZalrevelNetworkRunner
{
	/// <summary>
	/// The runner: a separate program so that it can be told from the wizard by process name.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			WifiNetworkSelector.NetworkRunner.Run(args);
		}
	}
}
