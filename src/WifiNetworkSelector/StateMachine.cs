/*
 * Picks the wizard's next page from the page just finished and what it holds. The network list
 * leads to the password page, or straight to connecting when a default password can be tried. The
 * password page leads to connecting. A connection that completed leads to a closing page, and one
 * that failed leads back to the password page. Any other page returns null.
 */
using System;
using System.Collections.Generic;
using WifiNetworkSelector.Properties;
using Zalrevel.Startup;

namespace WifiNetworkSelector
{
	/// <summary>
	/// The wizard's flow: choose a network, give its password, connect, then the final page.
	/// </summary>
	internal static class StateMachine
	{
		/// <summary>
		/// Null means the wizard restarts.
		/// </summary>
		public static WizardStep GetNextStep(WizardStep current, Stack<WizardStep> backSteps)
		{
			if (current == null)
			{
				return new WlanSelectViewModel();
			}

			var select = current as WlanSelectViewModel;
			if (select != null)
			{
				var item = select.SelectedNetwork;
				// No selection means the list was skipped, so the current wifi is dropped and the
				// wizard ends with no message.
				if (item == null)
				{
					select.DisconnectCurrentWifi();
					return GetFinal(current, null);
				}
				// A default password is tried only while no profile is saved. It goes in with an
				// empty username and the default-attempt flag set.
				if (!string.IsNullOrEmpty(item.DefaultPassword) && !item.HasProfile)
				{
					return new WlanConnectViewModel(item, "", item.DefaultPassword, true);
				}
				return new WlanPasswordViewModel(item);
			}

			var password = current as WlanPasswordViewModel;
			if (password != null)
			{
				// A null password means the page was skipped.
				if (password.Password == null)
				{
					return GetFinal(current, null);
				}
				// A null password makes the connect step use the stored profile.
				return new WlanConnectViewModel(password.SelectedNetwork, password.Username, password.IsStoredPassword ? null : password.Password, false);
			}

			var connect = current as WlanConnectViewModel;
			if (connect != null)
			{
				if (connect.IsComplete)
				{
					return GetFinal(current, string.Format(Resources.Wlan_ConnectedToFormat, connect.Network.Name));
				}
				return new WlanPasswordViewModel(connect.Network);
			}

			// Final and error pages reach this line, so the wizard restarts after them.
			return null;
		}

		public static WizardStep GetError(Exception ex, string title, string message)
		{
			return new QuestionViewModel(null, ex, title, message, ex.Message, Resources.Next);
		}

		private static WizardStep GetFinal(WizardStep referer, string message)
		{
			return new QuestionViewModel(referer, null, null, message, null, Resources.Close) { IsFinal = true };
		}
	}
}
