/*
 * Checks the Tools helpers and the Log error path. It covers a Settings XML round trip, the
 * ten-entry recent list, single-group regex extraction, line-break markers, typed app settings
 * with a fallback, enum descriptions and error logging. Tests that change static state either
 * restore it or reset it first, because all tests share one process.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;
using Zalrevel.Startup;

namespace WifiNetworkSelector.Tests
{
	public class ToolsTests
	{
		private enum Sample
		{
			[Description("Described")]
			WithDescription,
			Plain,
		}

		[Fact]
		public void FromXmlGivesBackWhatToXmlWrote()
		{
			// The value holds a CR LF pair, so the round trip also proves that line breaks inside
			// a string survive.
			var xml = Tools.ToXml(new Settings { SelectedNetwork = "two\r\nlines", ConnectSelectedNetworkAtLogon = false });

			var back = Tools.FromXml<Settings>(xml);

			Assert.Equal("two\r\nlines", back.SelectedNetwork);
			Assert.False(back.ConnectSelectedNetworkAtLogon);
			// Writing again reuses the serializer instead of building another assembly.
			var loaded = AppDomain.CurrentDomain.GetAssemblies().Length;
			Tools.ToXml(back);
			Assert.Equal(loaded, AppDomain.CurrentDomain.GetAssemblies().Length);
		}

		[Fact]
		public void RecentEntriesAreUniqueNewestFirstAndAtMostTen()
		{
			// Eleven names overflow the ten-entry limit, so the oldest one, 'a', drops out. Saving
			// 'e' again moves it to the front instead of adding a duplicate.
			foreach (var name in "abcdefghijk")
			{
				Tools.SaveRecent(Tools.RecentType.SelectedProfiles, name.ToString());
			}
			Tools.SaveRecent(Tools.RecentType.SelectedProfiles, "e");

			var recent = Tools.GetRecent(Tools.RecentType.SelectedProfiles);

			// Values are positions with 0 as the newest, so ordering by them gives e, then k down
			// to f, then d, c, b.
			Assert.Equal("ekjihgfdcb", string.Concat(recent.OrderBy(r => r.Value).Select(r => r.Key)));
			Assert.Equal(Enumerable.Range(0, 10), recent.Values.OrderBy(v => v));
		}

		[Fact]
		public void GetRegexNeedsExactlyOneGroup()
		{
			Assert.Equal("42", Tools.GetRegex("id=42;", @"id=(\d+)"));
			// A pattern with no group, or with two groups, gives null rather than the whole match
			// or the first group.
			Assert.Null(Tools.GetRegex("id=42;", @"id=\d+"));
			Assert.Null(Tools.GetRegex("id=42;", @"(id)=(\d+)"));
		}

		[Fact]
		public void EachKindOfLineBreakBecomesOneMarker()
		{
			// CR LF counts as one break, so four parts give three markers.
			Assert.Equal("a£b£c£d", Tools.ReplaceNewLines("a\r\nb\nc\rd"));
			Assert.Equal("", Tools.ReplaceNewLines(null));
		}

		[Fact]
		public void AppSettingsAreConvertedOrFallBackToTheDefault()
		{
			var appSettings = Tools.AppSettings;
			// The collection is swapped for one the test controls and put back in finally, so
			// later tests see the real values.
			Tools.AppSettings = new NameValueCollection { { "Retries", "42" } };
			try
			{
				// The string "42" is converted to the type of the default; an absent key returns
				// the default itself.
				Assert.Equal(42, Tools.GetAppSettingOrDefault("Retries", 3));
				Assert.Equal(3, Tools.GetAppSettingOrDefault("Missing", 3));
			}
			finally
			{
				Tools.AppSettings = appSettings;
			}
		}

		[Fact]
		public void GetDescriptionPrefersTheAttributeToTheName()
		{
			Assert.Equal("Described", Sample.WithDescription.GetDescription());
			Assert.Equal("Plain", Sample.Plain.GetDescription());
		}

		[Fact]
		public void AnErrorIsFlaggedAndLoggedToTheFile()
		{
			// This is cleared first, since an earlier error in the process would leave it set and
			// pass the check anyway.
			Log.IsError = false;
			// A fresh GUID proves this call wrote the file, not an earlier run.
			var marker = Guid.NewGuid().ToString();

			Log.Error("Failed: {0}", marker);

			Assert.True(Log.IsError);
			Assert.Contains(marker, File.ReadAllText(Log.FilePath));
		}
	}
}
