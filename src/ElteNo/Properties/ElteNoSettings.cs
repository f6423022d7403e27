/*
 * Holds per-user settings through the .NET settings provider. Each property keeps its value in the
 * base class's indexer, and the user-scoped attribute has the provider store it per user when Save
 * is called. The indexer key in every accessor must equal the property's name, because the base
 * class registers each setting under that name.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace ElteNo.Properties
{
	/// <summary>
	/// User settings: the remembered dialog answers and the recent selections.
	/// </summary>
	internal sealed class ElteNoSettings : ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the instance so that every thread shares this one object and reads
		/// and writes it under a lock.
		/// </summary>
		public static ElteNoSettings Default { get; } = (ElteNoSettings)Synchronized(new ElteNoSettings());

		[UserScopedSetting]
		public string DisableableMessage
		{
			// The cast holds only if the stored object is a string, or null.
			get { return (string)this["DisableableMessage"]; }
			set { this["DisableableMessage"] = value; }
		}

		[UserScopedSetting]
		public StringCollection RecentSelectedVirtualSimulators
		{
			get { return (StringCollection)this["RecentSelectedVirtualSimulators"]; }
			set { this["RecentSelectedVirtualSimulators"] = value; }
		}

		[UserScopedSetting]
		public StringCollection RecentSelectedSimulators
		{
			get { return (StringCollection)this["RecentSelectedSimulators"]; }
			set { this["RecentSelectedSimulators"] = value; }
		}

		[UserScopedSetting]
		public StringCollection RecentSelectedDebriefers
		{
			get { return (StringCollection)this["RecentSelectedDebriefers"]; }
			set { this["RecentSelectedDebriefers"] = value; }
		}

		[UserScopedSetting]
		public StringCollection RecentSelectedProfiles
		{
			get { return (StringCollection)this["RecentSelectedProfiles"]; }
			set { this["RecentSelectedProfiles"] = value; }
		}
	}
}
