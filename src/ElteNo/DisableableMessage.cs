/*
 * Shows a question dialog whose answer can be remembered per id, and stores those answers in one
 * settings string of "id:1" or "id:0" entries joined by ";". Create builds the view model, which
 * reads any stored answer when it is constructed and takes the main window's title. ShowDialog
 * opens a topmost window bound to it and wires RequestClose, so the OK and Cancel commands set the
 * dialog result and close the window. When the save box is ticked, closing writes the answer
 * through SaveChoice, and ClearAllChoices wipes every stored answer.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Ui.Base.Bases.Windows;
using Zalrevel.Startup;
using Icon = System.Drawing.Icon;

namespace ElteNo
{
	public static class DisableableMessage
	{
		private const string RowSep = ";";
		private const string FieldSep = ":";

		public static IDisableableMessage Create(string uniqueId, LleapEventHubHandlerService lleapEventHubHandlerService)
		{
			var dm = new DisableableMessageImpl(uniqueId, lleapEventHubHandlerService);
			try
			{
				// Reading the main window title can throw, for example when no main window exists;
				// the error is logged and the message is returned without a title.
				dm.Title = Application.Current.MainWindow.Title;
			}
			catch (Exception ex)
			{
				Log.Error(ex.ToString());
			}
			return dm;
		}

		public static void ClearAllChoices()
		{
			DisableableMessageImpl.ClearAllChoices();
		}

		internal static bool? ShowDialog(IDisableableMessage vm, LleapEventHubHandlerService lleapEventHubHandlerService)
		{
			var view = new DisableableMessageView(lleapEventHubHandlerService);
			
			(vm as DisableableMessageImpl).RequestClose = (a) =>
			{
				view.DialogResult = a;
				view.Close();
			};
			
			view.Topmost = true;
			view.DataContext = vm;

			return view.ShowDialog();
		}

		public static bool? GetChoice(string uniqueId)
		{
			string allChoices = Properties.ElteNoSettings.Default.DisableableMessage;
			if (string.IsNullOrEmpty(allChoices))
			{
				return null;
			}

			// Searches for "id:" at the start of an entry. The character right after it is the
			// stored answer.
			string searchFor = uniqueId + FieldSep;
			// Putting ";" in front of the stored string lets the first entry match too, and stops
			// one id matching the tail of another, such as "b" inside "ab:1". For "a:1;b:0" and id
			// "b", ";b:" is found at 4 in the prefixed text, which is where "b:" starts in the
			// original, so position 4+2=6 holds '0' and the result is false.
			int index = (RowSep + allChoices).IndexOf(RowSep + searchFor);
			if (index == -1)
			{
				return null;
			}

			char c = allChoices[index + searchFor.Length];
			// Any character other than '1' reads as false.
			return (c == '1');
		}

		public static void SaveChoice(string uniqueId, bool enabled)
		{
			string allChoices = Properties.ElteNoSettings.Default.DisableableMessage;

			string result = "";
			string prefix = uniqueId + FieldSep;
			string postfix = enabled ? "1" : "0";
			if (string.IsNullOrEmpty(allChoices))
			{
				result = prefix + postfix;
			}
			else
			{
				bool found = false;
				List<string> parts = new List<string>();
				// Each entry starting with "id:" is replaced by the new answer and other entries
				// keep their order. The entry is appended when absent, so "a:1" saved with b=false
				// becomes "a:1;b:0".
				foreach (string part in allChoices.Split(RowSep[0]))
				{
					if (part.StartsWith(prefix))
					{
						parts.Add(prefix + postfix);
						found = true;
					}
					else
					{
						parts.Add(part);
					}
				}
				if (!found)
				{
					parts.Add(prefix + postfix);
				}
				result = string.Join(RowSep, parts.ToArray());
			}

			// The settings are saved at once, so the answer is kept even if the app ends right
			// after.
			Properties.ElteNoSettings.Default.DisableableMessage = result;
			Properties.ElteNoSettings.Default.Save();
		}
	}

	class DisableableMessageImpl : WifiNetworkSelector.PropertyChangedBase, IDisableableMessage
	{
		private readonly LleapEventHubHandlerService _lleapEventHubHandlerService;

		string uniqueId;
		bool? lastChoice;
		
		public DisableableMessageImpl(string uniqueId, LleapEventHubHandlerService lleapEventHubHandlerService)
		{
			this.uniqueId = uniqueId;
			// The stored answer is read only once, here; a later SaveChoice for the same id does
			// not change LastChoice or IsDisabled on this instance.
			lastChoice = DisableableMessage.GetChoice(uniqueId);
			_lleapEventHubHandlerService = lleapEventHubHandlerService;
		}

		public bool? LastChoice
		{
			get { return lastChoice; }
		}

		BitmapImage iconImageSource;
		public BitmapImage IconImageSource
		{
			get
			{
				// The bitmap is built on first read and cached; the Icon setter clears the cache
				// so the next read converts the new icon.
				if (iconImageSource == null)
				{
					iconImageSource = FromIcon(icon);
				}
				return iconImageSource;
			}
		}

		private static BitmapImage FromIcon(Icon icon)
		{
			MemoryStream strm = new MemoryStream();
			// The icon goes through PNG bytes in memory so that WPF can load it as a BitmapImage.
			icon.ToBitmap().Save(strm, ImageFormat.Png);
			strm.Position = 0;

			BitmapImage bmp = new BitmapImage();
			bmp.BeginInit();
			bmp.StreamSource = strm;
			bmp.EndInit();

			return bmp;
		}

		Icon icon = System.Drawing.SystemIcons.Question;

		public Icon Icon
		{
			get { return icon; }
			set
			{
				// Setters here return early on an equal value, so no change notification fires
				// when a property is unchanged.
				if (icon == value)
					return;
				icon = value;
				iconImageSource = null;
				NotifyPropertyChanged(() => Icon);
				NotifyPropertyChanged(() => IconImageSource);
			}
		}

		string message;
		public string Message
		{
			get { return message; }
			set
			{
				if (message == value)
					return;
				message = value;
				NotifyPropertyChanged(() => Message);
			}
		}


		private string title;
		public string Title
		{
			get { return title; }
			set
			{
				if (title == value)
					return;
				title = value;
				NotifyPropertyChanged(() => Title);
			}
		}

		private bool isSaveChoice;
		public bool IsSaveChoice
		{
			get { return isSaveChoice; }
			set
			{
				if (isSaveChoice == value)
					return;
				isSaveChoice = value;
				NotifyPropertyChanged(() => IsSaveChoice);
			}
		}

		string saveChoiceText = WifiNetworkSelector.Properties.Resources.DisableableMessage_SaveChoice;
		public string SaveChoiceText
		{
			get { return saveChoiceText; }
			set
			{
				if (saveChoiceText == value)
					return;
				saveChoiceText = value;
				NotifyPropertyChanged(() => SaveChoiceText);
			}
		}

		string okText = WifiNetworkSelector.Properties.Resources.DisableableMessage_Ok;
		public string OkText
		{
			get { return okText; }
			set
			{
				if (okText == value)
					return;
				okText = value;
				NotifyPropertyChanged(() => OkText);
			}
		}

		string cancelText = WifiNetworkSelector.Properties.Resources.DisableableMessage_Cancel;
		public string CancelText
		{
			get { return cancelText; }
			set
			{
				if (cancelText == value)
					return;
				cancelText = value;
				NotifyPropertyChanged(() => CancelText);
			}
		}

		bool enableCancel = true;
		public bool EnableCancel
		{
			get { return enableCancel; }
			set
			{
				if (enableCancel == value)
					return;
				enableCancel = value;
				NotifyPropertyChanged(() => EnableCancel);
			}
		}

		public Action<bool> RequestClose { get; set; }

		private void Close(bool result)
		{
			// When the box is ticked, closing here records the answer given for this id.
			if (IsSaveChoice)
			{
				DisableableMessage.SaveChoice(uniqueId, result);
			}
			if (RequestClose != null)
				RequestClose(result);
		}

		private void Ok()
		{
			if (IsSaveChoice)
			{
				// After this, Close runs the same save again when the box is ticked.
				DisableableMessage.SaveChoice(uniqueId, true);
			}
			Close(true);
		}

		private void Cancel()
		{
			Close(false);
		}

		RelayCommand okCommand;
		public ICommand OkCommand
		{
			get
			{
				if (okCommand == null)
				{
					okCommand = new RelayCommand(p => Ok());
				}
				return okCommand;
			}
		}

		RelayCommand cancelCommand;
		public ICommand CancelCommand
		{
			get
			{
				if (cancelCommand == null)
				{
					cancelCommand = new RelayCommand(p => Cancel());
				}
				return cancelCommand;
			}
		}

		public static void ClearAllChoices()
		{
			// Null empties the whole string, so GetChoice returns null for every id afterwards.
			Properties.ElteNoSettings.Default.DisableableMessage = null;
			Properties.ElteNoSettings.Default.Save();
		}

		public bool? ShowDialog()
		{
			return DisableableMessage.ShowDialog(this, this._lleapEventHubHandlerService);
		}

		public bool IsDisabled
		{
			get
			{
				// True whenever an answer was stored for this id, whether it was OK or Cancel;
				// LastChoice tells which.
				return LastChoice.HasValue;
			}
		}
	}

    public partial class DisableableMessageView : LleapBaseWindow
    {
        public DisableableMessageView(LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
            InitializeComponent();
        }
    }
}
