using System.Windows;

namespace WifiNetworkSelector
{
	/// <summary>
	/// The wizard's window: shows the current step of a MainViewModel started once loaded.
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
			var viewModel = new MainViewModel();
			DataContext = viewModel;
			Loaded += (sender, e) => viewModel.Start();
		}
	}
}
