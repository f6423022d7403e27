using System.Drawing;

namespace ElteNo
{
	/// <summary>
	/// A message dialog whose answer can be remembered, so it is not asked again.
	/// </summary>
	public interface IDisableableMessage
	{
		string Title { get; set; }
		string Message { get; set; }
		Icon Icon { get; set; }
		string SaveChoiceText { get; set; }
		string OkText { get; set; }
		string CancelText { get; set; }
		bool EnableCancel { get; set; }
		bool? LastChoice { get; }
		bool IsDisabled { get; }
		bool? ShowDialog();
	}
}
