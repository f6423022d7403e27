/*
 * Holds a startup hint that the user can close, and close for good when SkipThis is set. The hint
 * text is itself the id under which DisableableMessage stores that choice as false, and a stored
 * false hides the hint from construction on.
 */
using System.Windows.Input;
using Zalrevel.Startup;


namespace ElteNo.Startup
{
	class StartupHint : NotifyPropertyChangedBase
	{
		bool _userHidden;
		bool _skipThis;

		string _hint = "";

		public StartupHint(string aHint)
		{
			this.Hint = aHint;
			var disableMessage = DisableableMessage.GetChoice(this.Hint);
			if (disableMessage.HasValue && disableMessage == false)
			{
				_userHidden = true;
			}

		}

		public string Hint
		{
			get { return _hint; }
			set
			{
				_hint = value;
				NotifyPropertyChanged(() => this.Hint);
			}
		}

		bool _showHint = true;
		public bool ShowHint
		{
			// A close by the user wins over ShowHint being set true again.
			get { return _showHint && !_userHidden; }
			set
			{
				_showHint = value;
				NotifyPropertyChanged(() => ShowHint);
			}
		}

		public bool SkipThis
		{
			get { return _skipThis; }
			set
			{
				_skipThis = value;
				NotifyPropertyChanged(() => SkipThis);
			}
		}

		private void UserCloseHint()
		{
			_userHidden = true;
			if (SkipThis)
			{
				DisableableMessage.SaveChoice(Hint, false);
			}
			NotifyPropertyChanged(() => ShowHint);
		}

		public ICommand CloseHintCommand
		{
			get
			{
				return new RelayCommand(o =>
				{
					UserCloseHint();
				}
				);
			}
		}
	}
}
