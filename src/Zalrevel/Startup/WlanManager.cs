/*
 * Keeps one wireless reconnection scanner in a shared static field and stores its list of networks
 * as XML in the user settings. Begin replaces any earlier scanner, reads the saved list and starts
 * scanning if the list has entries. End stops the scanner, saves the list it returns and disposes
 * it, so End does nothing unless Begin ran first.
 */
using System;
using System.Collections.Generic;
using Zalrevel.Wlan;
using ElteNo.Properties;

namespace Zalrevel.Startup
{
    internal static class WlanManager
    {
        private static IWlanReconnection wlanReconnection;

        /// <summary>
        /// Reconnect to wireless networks
        /// </summary>
        public static void BeginRestoreWirelessConnection()
        {
            // A second call stops and disposes the previous scanner before replacing it.
            if (wlanReconnection != null)
            {
                wlanReconnection.StopScanning();
                wlanReconnection.Dispose();
            }

            // The scanner is created before the settings are checked, so End can still save a list
            // when nothing was stored or parsing failed.
            wlanReconnection = WlanFactory.CreateWlanReconnection();

            string reconnectNetworks = ElteNoSettings.Default.ReconnectNetworks;
            if (String.IsNullOrEmpty(reconnectNetworks))
                return;

            // Convert to list
            try
            {
                // A parse or scan failure is caught below and ignored, which leaves the scanner
                // created but not scanning.
                List<WlanReconnect> reconnectList = Tools.FromXml<List<WlanReconnect>>(reconnectNetworks);
                if (reconnectList.Count == 0)
                    return;

                Log.Info("Check whether to restore wireless connection: {0}", reconnectNetworks);

                // Scan for networks
                wlanReconnection.StartScanning(reconnectList);
            }
            catch { }
        }

        /// <summary>
        /// Stop scanning and save the wireless networks to reconnect to
        /// </summary>
        public static void EndRestoreWirelessConnection()
        {
            if (wlanReconnection == null)
                return;

            wlanReconnection.StopScanning();

            List<WlanReconnect> reconnectList = wlanReconnection.GetReconnectionList();
            string reconnectNetworks = null;

            // An empty list is saved as null, so the next Begin returns early at the empty-string
            // check.
            if (reconnectList.Count > 0)
                reconnectNetworks = Tools.ToXml<List<WlanReconnect>>(reconnectList);

            Log.Info("Saving wireless connections: '{0}'", reconnectNetworks);
            ElteNoSettings.Default.ReconnectNetworks = reconnectNetworks;
            ElteNoSettings.Default.Save();

            wlanReconnection.Dispose();
            // Clearing the field makes a second End call return at once.
            wlanReconnection = null;
        }
    }
}
