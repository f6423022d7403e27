/*
 * Static helpers shared by the startup code for enums, appSettings, files, processes, XML and
 * dialogs. The stateful pair handles most-recently-used lists kept in user settings. SaveRecent
 * moves an entry to the front of the chosen list, trims the list to MaxRecent and persists the
 * settings. GetRecent turns the same list into a name-to-rank map in which 0 is the newest entry.
 */
namespace Zalrevel.Startup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Xml;
    using System.Xml.Serialization;

    public static class Tools
    {
        /// <summary>
        /// Each value selects its own StringCollection property in the user settings, through the
        /// matching switches in GetRecent and SaveRecent.
        /// </summary>
        public enum RecentType
        {
            SelectedVirtualSimulators,
            SelectedSimulators,
            SelectedDebriefers,
            SelectedProfiles,
        };

        /// <summary>
        /// Marker that ReplaceNewLines puts in place of every line break.
        /// </summary>
        private const string NewLine = "£";
        private const int MaxRecent = 10;
        /// <summary>
        /// Public and writable, so both GetAppSetting helpers read whatever collection is assigned
        /// here; by default this is the application's appSettings.
        /// </summary>
        public static NameValueCollection AppSettings = ConfigurationManager.AppSettings;

        /// <summary>
        /// Gets the description of an enum
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetDescription(this Enum value)
        {
            // Null when the enum member has no DescriptionAttribute; it is used only as the last
            // fallback.
            DescriptionAttribute attribute = Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute;

            // The resource key is the enum type name, an underscore and the member name; for
            // example, member Red of an enum Color looks up Color_Red.
            string lookup = value.GetType().Name + "_" + value.ToString();
            string resourceResult = WifiNetworkSelector.Properties.Resources.ResourceManager.GetString(lookup);
            string displayResult = string.IsNullOrEmpty(resourceResult) ? lookup : resourceResult;

            // A missing or empty resource leaves displayResult equal to the key, which is replaced
            // here by the plain member name.
            if (displayResult == null || displayResult == lookup)
            {
                displayResult = value.ToString();
            }

            // The description is used only when no resource text was found or the resource text
            // equals the member name; otherwise the resource text takes precedence.
            if ((displayResult == null || displayResult == value.ToString()) && attribute != null)
            {
                displayResult = attribute.Description;
            }

            return displayResult;
        }

        /// <summary>
        /// A missing key returns defaultValue. A present value goes through Convert.ChangeType,
        /// which throws when the text does not fit T, such as "abc" for int.
        /// </summary>
        public static T GetAppSettingOrDefault<T>(string settingName, T defaultValue)
        {
            var val = AppSettings[settingName];
            if (val != null)
            {
                return (T)Convert.ChangeType(val, typeof(T));
            }
            return defaultValue;
        }

        public static T GetAppSetting<T>(string settingName)
        {
            var val = AppSettings[settingName];
            if (val != null)
            {
                return (T)Convert.ChangeType(val, typeof(T));
            }
            return default(T);
        }

        public static string GetRegex(string page, string pattern)
        {
            var match = Regex.Match(page, pattern);
            // Two groups means the whole match plus one capture, so the pattern needs exactly one
            // capturing group. Group 1's text is returned; otherwise the result is null.
            if (match.Groups.Count == 2)
            {
                return match.Groups[1].Value;
            }

            return null;
        }

        /// <summary>
        /// The public static fields of an enum type are its named members; each name is parsed
        /// back, so two names sharing one value add that value twice.
        /// </summary>
        public static List<Enum> GetNames(Type enumType)
        {
            var result = new List<Enum>();
            foreach (FieldInfo fi in enumType.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                result.Add((Enum)Enum.Parse(enumType, fi.Name, true));
            }
            return result;
        }

        public static List<T> GetNames<T>()
        {
            var enumType = typeof(T);
            var result = new List<T>();
            foreach (FieldInfo fi in enumType.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                result.Add((T)Enum.Parse(enumType, fi.Name, true));
            }
            return result;
        }

        public static bool ReadFile(string path, out byte[] data)
        {
            // Data stays null on every false return, whether the file is missing or reading
            // failed.
            data = null;
            try
            {
                MemoryStream stream = new MemoryStream();
                if (!File.Exists(path))
                {
                    return false;
                }
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // Copies the file in 4096-byte chunks into the memory stream until Read
                    // returns 0 at end of file.
                    byte[] buffer = new Byte[4096];
                    int count = fs.Read(buffer, 0, buffer.Length);
                    while (count > 0)
                    {
                        stream.Write(buffer, 0, count);
                        count = fs.Read(buffer, 0, buffer.Length);
                    }
                }
                data = stream.ToArray();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool IsRunning(List<string> checkProcessNames, out List<Process> runningProcesses)
        {
            // Names are matched exactly by List.Contains, so they must match in case and leave out
            // the .exe extension, which ProcessName does not include.
            var currentProcesses = Process.GetProcesses();
            runningProcesses = new List<Process>();
            foreach (var process in currentProcesses)
            {
                if (checkProcessNames.Contains(process.ProcessName))
                {
                    runningProcesses.Add(process);
                }
            }

            return runningProcesses.Count > 0;
        }

        public static bool KillProcesses(List<int> pids)
        {
            var failed = false;
            foreach (int pid in pids)
            {
                Log.Info("KillProcesses: {0}", pid);
                var process = Process.GetProcessById(pid);
                if (process == null)
                {
                    Log.Info("Unable to get the process to kill");
                    return true;
                }
                process.Kill();
                // Waits up to 10000 ms for each process to exit; a timeout marks the whole call as
                // failed, but the loop still goes on to the remaining ids.
                if (!process.WaitForExit(10000))
                {
                    Log.Info("Failed to kill process {0}", process.Id);
                    failed = true;
                }
                else
                {
                    Log.Info("Killed process: {0}", process.Id);
                }
            }
            return !failed;
        }

        public static string ReplaceNewLines(string text)
        {
            // Windows pairs are replaced first, so "\r\n" becomes one marker rather than two;
            // "a\r\nb\nc" thus gets exactly two markers. Null yields an empty string.
            return text == null ? "" : text.Replace("\r\n", NewLine).Replace("\n", NewLine).Replace("\r", NewLine);
        }

        public static string ToXml<T>(T t) where T : class
        {
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            // With no declaration and indented output, Entitize writes newlines inside text as
            // character references, so they survive a round trip through FromXml.
            xmlSettings.OmitXmlDeclaration = true;
            xmlSettings.Indent = true;
            xmlSettings.NewLineHandling = NewLineHandling.Entitize;

            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xsi and xsd declarations to the root element.
            namespaces.Add("", "");

            // This constructor's serializer is cached, so repeated calls build no new assembly.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            StringWriter stringWriter = new StringWriter();

            // The writer must be disposed before stringWriter is read, because disposal flushes
            // the buffered output.
            using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlSettings))
            {
                serializer.Serialize(xmlWriter, t, namespaces);
            }

            return stringWriter.ToString();
        }

        public static T FromXml<T>(string xml) where T : class
        {
            Object result = null;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                result = serializer.Deserialize(reader);
            }
            return result as T;
        }

        public static void MessageBox(string message)
        {
            var title = "";
            try
            {
                // Throws when no Application or main window exists yet. The error then goes
                // through Log.Error, which also sets Log.IsError, and the box is shown with an
                // empty title.
                title = Application.Current.MainWindow.Title;
            }
            catch (Exception error)
            {
                Log.Error(error.ToString());
            }
            System.Windows.MessageBox.Show(message, title);
        }

        /// <summary>
        /// Maps each stored entry to its position, 0 for the most recent; for example, the list B,
        /// A gives B as 0 and A as 1. An unknown enum value yields null, and a missing list yields
        /// an empty map.
        /// </summary>
        public static Dictionary<string, int> GetRecent(RecentType recentType)
        {
            StringCollection recent;
            switch (recentType)
            {
                case RecentType.SelectedVirtualSimulators:
                    recent = ElteNo.Properties.ElteNoSettings.Default.RecentSelectedVirtualSimulators;
                    break;

                case RecentType.SelectedSimulators:
                    recent = ElteNo.Properties.ElteNoSettings.Default.RecentSelectedSimulators;
                    break;

                case RecentType.SelectedDebriefers:
                    recent = ElteNo.Properties.ElteNoSettings.Default.RecentSelectedDebriefers;
                    break;

                case RecentType.SelectedProfiles:
                    recent = ElteNo.Properties.ElteNoSettings.Default.RecentSelectedProfiles;
                    break;

                default:
                    return null;
            }

            if (recent == null)
            {
                recent = new StringCollection();
            }

            Dictionary<string, int> result = new Dictionary<string, int>();
            var i = 0;
            foreach (var item in recent)
            {
                // Dictionary.Add throws on a repeated entry; SaveRecent keeps lists free of
                // duplicates by removing an entry before it reinserts it.
                result.Add(item, i++);
            }

            return result;
        }

        public static void SaveRecent(RecentType recentType, string recent)
        {
            StringCollection recentList;
            switch (recentType)
            {
                case RecentType.SelectedVirtualSimulators:
                    recentList = ElteNo.Properties.ElteNoSettings.Default.RecentSelectedVirtualSimulators;
                    break;

                case RecentType.SelectedSimulators:
                    recentList = ElteNo.Properties.ElteNoSettings.Default.RecentSelectedSimulators;
                    break;

                case RecentType.SelectedDebriefers:
                    recentList = ElteNo.Properties.ElteNoSettings.Default.RecentSelectedDebriefers;
                    break;

                case RecentType.SelectedProfiles:
                    recentList = ElteNo.Properties.ElteNoSettings.Default.RecentSelectedProfiles;
                    break;

                default:
                    return;
            }

            if (recentList == null)
            {
                recentList = new StringCollection();
            }
            else if (recentList.Contains(recent))
            {
                recentList.Remove(recent);
            }

            recentList.Insert(0, recent);

            // With ten entries A to J, saving C gives C, A, B, D to J; saving a new K then gives
            // K, C, A, B, D to I, and J is dropped.
            while (recentList.Count > MaxRecent)
            {
                recentList.RemoveAt(recentList.Count - 1);
            }

            // Assigning the list back stores a collection that was created above for a null
            // setting; Save then persists the user settings.
            switch (recentType)
            {
                case RecentType.SelectedVirtualSimulators:
                    ElteNo.Properties.ElteNoSettings.Default.RecentSelectedVirtualSimulators = recentList;
                    break;

                case RecentType.SelectedSimulators:
                    ElteNo.Properties.ElteNoSettings.Default.RecentSelectedSimulators = recentList;
                    break;

                case RecentType.SelectedDebriefers:
                    ElteNo.Properties.ElteNoSettings.Default.RecentSelectedDebriefers = recentList;
                    break;

                case RecentType.SelectedProfiles:
                    ElteNo.Properties.ElteNoSettings.Default.RecentSelectedProfiles = recentList;
                    break;

                default:
                    return;
            }

            ElteNo.Properties.ElteNoSettings.Default.Save();
        }
    }
}
