/*
 * Backs a dialog with two commands: one opens the purchase link, and one raises ClosingRequest so
 * the view can close itself. Each command is built on first access and then reused.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace BSSDashboard
{
    public class BlacklistDialogViewModel : INotifyPropertyChanged
    {
		private ICommand nextCommand;
		private ICommand _CommandBuyClick;

	    public BlacklistDialogViewModel()
	    {
		
	    }

		public ICommand CommandBuyClick
		{
			get
			{
				if (_CommandBuyClick == null)
				{
					// The command is created only once and cached, so every binding gets the same
					// instance. Its can-execute predicate returns true, so the command is always
					// enabled.
					_CommandBuyClick = new RelayCommand((param) =>
					{
						lock (this)
						{
							OnBuyLinkClick();
						}
					},
					param => true);
				}

				return _CommandBuyClick;
			}
		}

		public void OnBuyLinkClick()
		{
			try
			{
				App.LaunchProcess(App.BuyLink);
			}
			catch (Exception ex)
			{
				// A failed launch is logged to the file and the event log rather than rethrown, so
				// the command returns normally.
				App.Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "BlacklistDialogViewModel.BuyDrives", "Error ", ex);
			}
		}
		public ICommand NextCommand
		{
			get
			{
				if (nextCommand == null)
				{
					nextCommand = new RelayCommand((param) =>
					{
						lock (this)
						{
							OnNext();
						}
					},
					param => true);
				}

				return nextCommand;
			}
		}

        private void OnNext()
        {
            OnClosingRequest();
        }

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
		public event EventHandler ClosingRequest;

		protected void OnClosingRequest()
		{
			// If no handler is subscribed, nothing happens and the dialog stays open.
			if (this.ClosingRequest != null)
				this.ClosingRequest(this, EventArgs.Empty);
		}
    }
}
