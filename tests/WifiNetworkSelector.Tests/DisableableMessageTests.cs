/*
 * Checks that dialog choices are stored per id in one user setting and that startup hints follow
 * them. The stored text is a list of id:flag pairs joined by semicolons, with 1 for true and 0 for
 * false.
 */
using ElteNo;
using ElteNo.Properties;
using ElteNo.Startup;
using Xunit;

namespace WifiNetworkSelector.Tests
{
	public class DisableableMessageTests
	{
		/// <summary>
		/// ClearAllChoices goes through DisableableMessageImpl, whose fields are WPF types that
		/// Mono cannot load, so the tests start from no stored choice this way.
		/// </summary>
		public DisableableMessageTests()
		{
			ElteNoSettings.Default.DisableableMessage = null;
		}

		[Fact]
		public void ASavedChoiceIsGivenBackPerId()
		{
			DisableableMessage.SaveChoice("a", true);
			DisableableMessage.SaveChoice("b", false);

			Assert.True(DisableableMessage.GetChoice("a"));
			Assert.False(DisableableMessage.GetChoice("b"));
			Assert.Null(DisableableMessage.GetChoice("c"));
		}

		[Fact]
		public void SavingAnIdAgainReplacesItsEntryInPlace()
		{
			DisableableMessage.SaveChoice("a", true);
			DisableableMessage.SaveChoice("b", true);
			DisableableMessage.SaveChoice("a", false);

			// Here a is saved first. Overwriting it with false gives a:0;b:1, so a stays in front
			// instead of moving behind b.
			Assert.Equal("a:0;b:1", ElteNoSettings.Default.DisableableMessage);
		}

		[Fact]
		public void AHintClosedWithSkipThisStaysHidden()
		{
			var hint = new StartupHint("Connect the simulator first") { SkipThis = true };

			hint.CloseHintCommand.Execute(null);

			Assert.False(hint.ShowHint);
			// A fresh hint with the same text reads the stored choice, so closing with SkipThis
			// hides that hint for every later instance.
			Assert.False(new StartupHint("Connect the simulator first").ShowHint);
		}

		[Fact]
		public void AHintClosedWithoutSkipThisIsHiddenOnlyOnce()
		{
			var hint = new StartupHint("Connect the simulator first");

			hint.CloseHintCommand.Execute(null);

			Assert.False(hint.ShowHint);
			// Without SkipThis, only the closed instance stays hidden.
			Assert.True(new StartupHint("Connect the simulator first").ShowHint);
		}
	}
}
