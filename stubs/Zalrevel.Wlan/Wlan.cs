// Stand-in for the maker's Zalrevel.Wlan library, which drives the Windows WLAN service and the
// wireless adapter. It works from one XML file whose path ZALREVEL_WLAN_FILE gives (format in
// the README): the networks in range, their state and the service's availability. State is read
// from the file on every call, so another process sees what this one changed.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Zalrevel.Wlan
{
    public enum WlanAvailability
    {
        Ok,
        ServiceNotStarted,
        PoweredDown,
        GeneralError,
    }

    [Flags]
    public enum WlanNetworkStatusFlags
    {
        None = 0,
        HasAdapter = 1,
        HasAnyNetwork = 2,
        HasZalrevelNetwork = 4,
    }

    public enum WlanNetworkType
    {
        Other,
        Zalrevel,
    }

    public enum WlanNotificationEnum
    {
        Acm_ConnectionStart,
        Acm_ConnectionComplete,
        Acm_ConnectionAttemptFail,
        Acm_Disconnecting,
        Acm_Disconnected,
        Acm_AdhocNetworkStateChange,
        Msm_Associating,
        Msm_Connected,
        Msm_PeerJoin,
    }

    public enum WlanConnectionState
    {
        NotStarted,
        Started,
        Succeeded,
        Failed,
    }

    public interface IWlanNetworkList
    {
        WlanAvailability Availability { get; }
        IWlanNetwork[] GetAvailableNetworks(out WlanNetworkStatusFlags flags);
        void EnableNotification(bool enable);
        event Action<WlanNotificationEnum, object> Notification;
    }

    public interface IWlanNetwork
    {
        string Name { get; }
        bool IsConnected { get; }
        WlanNetworkType NetworkType { get; }
        bool IsAdHoc { get; }
        string DefaultPassword { get; }
        bool NeedsPassword { get; }
        bool NeedsUsername { get; }
        bool HasProfile { get; }
        NetworkInterface NetworkInterface { get; }
        void Disconnect();
        void Rescan();
        void DeleteProfile();
        bool BeginConnect(string username, string password);
        int GetSignalStrength();
        int GetCurrentFrequencyMHz();
        string[] GetInfo();
    }

    public static class WlanFactory
    {
        public static IWlanNetworkList CreateWlanNetworkList()
        {
            return new WlanNetworkList();
        }
    }

    internal static class WlanFile
    {
        private static readonly object fileLock = new object();

        private static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("ZALREVEL_WLAN_FILE"); }
        }

        /// <summary>
        /// No file means a service with no network in range.
        /// </summary>
        public static XElement Load()
        {
            lock (fileLock)
            {
                return FilePath != null && File.Exists(FilePath) ? XDocument.Load(FilePath).Root : new XElement("wlan");
            }
        }

        public static void Change(Action<XElement> change)
        {
            lock (fileLock)
            {
                var root = Load();
                change(root);
                root.Save(FilePath);
            }
        }

        public static NetworkInterface FirstWirelessInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
        }
    }

    internal class WlanNetworkList : IWlanNetworkList
    {
        private volatile bool notificationEnabled;

        public event Action<WlanNotificationEnum, object> Notification;

        public WlanAvailability Availability
        {
            get { return (WlanAvailability)Enum.Parse(typeof(WlanAvailability), (string)WlanFile.Load().Attribute("availability") ?? "Ok"); }
        }

        public IWlanNetwork[] GetAvailableNetworks(out WlanNetworkStatusFlags flags)
        {
            var elements = WlanFile.Load().Elements("network").ToArray();
            var networks = elements.Select(e => new WlanNetwork(this, (string)e.Attribute("name"))).ToArray();
            flags = WlanNetworkStatusFlags.None;
            if (WlanFile.FirstWirelessInterface() != null)
            {
                flags |= WlanNetworkStatusFlags.HasAdapter;
            }
            if (networks.Length > 0)
            {
                flags |= WlanNetworkStatusFlags.HasAnyNetwork;
            }
            if (elements.Any(e => WlanNetwork.TypeOf(e) != WlanNetworkType.Other))
            {
                flags |= WlanNetworkStatusFlags.HasZalrevelNetwork;
            }
            return networks;
        }

        public void EnableNotification(bool enable)
        {
            notificationEnabled = enable;
        }

        /// <summary>
        /// Raises the codes in order on a worker thread, as the WLAN service does, while
        /// notifications are enabled.
        /// </summary>
        public void Raise(params WlanNotificationEnum[] codes)
        {
            Task.Run(() =>
            {
                foreach (var code in codes)
                {
                    var handler = Notification;
                    if (notificationEnabled && handler != null)
                    {
                        handler(code, null);
                    }
                }
            });
        }
    }

    internal class WlanNetwork : IWlanNetwork
    {
        private readonly WlanNetworkList list;

        public WlanNetwork(WlanNetworkList list, string name)
        {
            this.list = list;
            Name = name;
        }

        public string Name { get; private set; }

        private XElement Find(XElement root)
        {
            var network = root.Elements("network").FirstOrDefault(e => (string)e.Attribute("name") == Name);
            if (network == null)
            {
                throw new InvalidOperationException("Network " + Name + " is out of range");
            }
            return network;
        }

        private string Get(string attribute)
        {
            return (string)Find(WlanFile.Load()).Attribute(attribute);
        }

        private void Set(string attribute, bool value)
        {
            WlanFile.Change(root => Find(root).SetAttributeValue(attribute, value));
        }

        public bool IsConnected => Get("connected") == "true";
        public WlanNetworkType NetworkType => TypeOf(Find(WlanFile.Load()));

        public static WlanNetworkType TypeOf(XElement network)
        {
            return (WlanNetworkType)Enum.Parse(typeof(WlanNetworkType), (string)network.Attribute("type") ?? "Other", true);
        }

        public bool IsAdHoc => Get("adHoc") == "true";
        public string DefaultPassword => Get("defaultPassword");
        public bool NeedsPassword => Get("password") != null;
        public bool NeedsUsername => Get("needsUsername") == "true";
        public bool HasProfile => Get("profile") == "true";
        public NetworkInterface NetworkInterface => WlanFile.FirstWirelessInterface();

        public void Disconnect()
        {
            Set("connected", false);
        }

        /// <summary>
        /// The file is read on every call, so there is nothing to scan.
        /// </summary>
        public void Rescan()
        {
        }

        public void DeleteProfile()
        {
            Set("profile", false);
        }

        /// <summary>
        /// An open network needs no password; an empty password uses the saved profile. On
        /// success this network is the only connected one and its profile is saved.
        /// </summary>
        public bool BeginConnect(string username, string password)
        {
            var connected = false;
            WlanFile.Change(root =>
            {
                var network = Find(root);
                var expected = (string)network.Attribute("password");
                var userOk = (string)network.Attribute("needsUsername") != "true" || !string.IsNullOrEmpty(username);
                var passwordOk = expected == null || (string.IsNullOrEmpty(password) ? (string)network.Attribute("profile") == "true" : password == expected);
                connected = userOk && passwordOk;
                if (connected)
                {
                    foreach (var other in root.Elements("network"))
                    {
                        other.SetAttributeValue("connected", other == network);
                    }
                    network.SetAttributeValue("profile", true);
                }
            });
            list.Raise(WlanNotificationEnum.Acm_ConnectionStart, WlanNotificationEnum.Msm_Associating, connected ? WlanNotificationEnum.Msm_Connected : WlanNotificationEnum.Acm_ConnectionAttemptFail, WlanNotificationEnum.Acm_ConnectionComplete);
            return connected;
        }

        public int GetSignalStrength()
        {
            return int.Parse(Get("signal") ?? "0");
        }

        public int GetCurrentFrequencyMHz()
        {
            return int.Parse(Get("frequency") ?? "0");
        }

        public string[] GetInfo()
        {
            return new[] { "Name: " + Name, "Type: " + NetworkType, "Signal: " + GetSignalStrength() + " %", "Frequency: " + GetCurrentFrequencyMHz() + " MHz" };
        }
    }
}
