using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Privivia.ObdeRex.Controls.Commands;


namespace Privivia.ObdeRex.Controls
{
	/// <summary>
	/// Drives MessageBox through bindings; each command sets the view's Result before closing it,
	/// so Show returns that result.
	/// </summary>
	public class MessageBoxViewModel : INotifyPropertyChanged
	{
        /// <summary>
        /// AutoReset is false, so the timeout fires at most once.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer() { AutoReset = false };
	    private string _title;
        private string _message;
        private string _innerMessageDetails;

        private Visibility _yesNoVisibility;
        private Visibility _cancelVisibility;
        private Visibility _okVisibility;
        private Visibility _closeVisibility;
        /// <summary>
        /// Every Visibility field starts as Visible, its enum default, so SetButtonVisibility only
        /// collapses the buttons that an option does not use.
        /// </summary>
        private Visibility _showDetails;

        private ICommand _yesCommand;
        private ICommand _noCommand;
        private ICommand _cancelCommand;
        private ICommand _closeCommand;
        private ICommand _okCommand;

        private readonly MessageBox _view;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter returns early on an unchanged value, so bindings are only notified of real
        /// changes.
        /// </summary>
        public string Title 
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title == value)
                    return;
                _title = value;
                NotifyPropertyChange("Title");
            }
        }

        public string Message
        { 
            get 
            { 
                return _message; 
            }
            set 
            {
                if (_message == value)
                    return;
                _message = value;
                NotifyPropertyChange("Message");
            }
        }


        public string InnerMessageDetails
        {
            get
            {
                return _innerMessageDetails;
            }
            set
            {
                if (_innerMessageDetails == value)
                    return;
                _innerMessageDetails = value;
                NotifyPropertyChange("InnerMessageDetails");
            }
        }

    
        public Visibility YesNoVisibility
        {
            get
            {
                return _yesNoVisibility;
            }
            set
            {
                if (_yesNoVisibility == value)
                    return;
                _yesNoVisibility = value;
                NotifyPropertyChange("YesNoVisibility");
            }
        }

        public Visibility CancelVisibility
        {
            get
            {
                return _cancelVisibility;
            }
            set
            {
                if (_cancelVisibility == value)
                    return;
                _cancelVisibility = value;
                NotifyPropertyChange("CancelVisibility");
            }
        }

        public Visibility OkVisibility
        {
            get
            {
                return _okVisibility;
            }
            set
            {
                if (_okVisibility == value)
                    return;
                _okVisibility = value;
                NotifyPropertyChange("OkVisibility");
            }
        }


        public Visibility CloseVisibility
        {
            get
            {
                return _closeVisibility;
            }
            set
            {
                if (_closeVisibility == value)
                    return;
                _closeVisibility = value;
                NotifyPropertyChange("CloseVisibility");
            }
        }


        public Visibility ShowDetails
        {
            get
            {
                return _showDetails;
            }
            set
            {
                if (_showDetails == value)
                    return;
                _showDetails = value;
                NotifyPropertyChange("ShowDetails");
            }
        }


        /// <summary>
        /// Commands are created on first access and cached, so every binding and key shortcut
        /// shares one instance.
        /// </summary>
        public ICommand YesCommand 
        {
            get
            {
                return _yesCommand ?? (_yesCommand = new DelegateCommand(() =>
                {
                    _view.Result = MessageBoxResult.Yes;
                    _view.Close();
                }));
            }
        }

       public ICommand NoCommand 
        {
            get
            {
                return _noCommand ?? (_noCommand = new DelegateCommand(() =>
                {
                    _view.Result = MessageBoxResult.No;		
                    _view.Close();
                }));
            }
        }
        

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new DelegateCommand(() =>
                {
                    _view.Result = MessageBoxResult.Cancel;
                    _view.Close();
                }));
            }
        }


        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new DelegateCommand(() =>
                {
                    _view.Result = MessageBoxResult.Close;
                    _view.Close();
                }));
            }
        }

        public ICommand OkCommand
        {
            get
            {
                return _okCommand ?? (_okCommand = new DelegateCommand(() =>
                {
                    _view.Result = MessageBoxResult.Ok;
                    _view.Close();
                }));
            }
        }


        /// <summary>
        /// timespan is in milliseconds; zero or less means no auto-close.
        /// </summary>
        public MessageBoxViewModel(MessageBox view, string title, string message, string innerMessage, MessageBoxButtons buttonOption, int timespan = 0)
        {
            Title = title;
            Message = message;
            // Must be set before SetButtonVisibility, which derives ShowDetails from it.
            InnerMessageDetails = innerMessage;
            SetButtonVisibility(buttonOption);
            _view = view;
            // Closing the window by any means disposes the timer, so it cannot close it again later.
            _view.Closed += (sender, args) => _timer.Dispose();
            // Elapsed runs on a thread-pool thread, so closing the window has to be posted to the
            // UI thread.
            _timer.Elapsed += (sender, args) => Execute.OnUIThread(() =>
            {
                _view.Result = MessageBoxResult.Close;
                _view.Close();
            });
            if (timespan > 0)
            {
                _timer.Interval = timespan;
                _timer.Start();
            }
        }
        

		/// <summary>
		/// Property names passed here must match the XAML binding paths. During the constructor
		/// nothing is subscribed yet; the view reads the initial values when DataContext is
		/// assigned.
		/// </summary>
		private void NotifyPropertyChange(string property) // Create XAML binding to wire viewModel and viewController
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}

		/// <summary>
		/// For example, YesNoCancel collapses OK and Close, leaving Yes, No and Cancel visible; any
		/// option not listed leaves only Close.
		/// </summary>
		private void SetButtonVisibility(MessageBoxButtons buttonOption)
		{
            switch (buttonOption)
            {
                case MessageBoxButtons.YesNo:
                    CancelVisibility = OkVisibility = CloseVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    CloseVisibility = OkVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButtons.OK:
                    YesNoVisibility = CancelVisibility = CloseVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButtons.OKClose:
                    YesNoVisibility = CancelVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButtons.OKCancel:
                    YesNoVisibility = CloseVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButtons.None:
                    YesNoVisibility = CancelVisibility = CloseVisibility = OkVisibility = Visibility.Collapsed;
                    break;
                default:
                    YesNoVisibility = CancelVisibility = OkVisibility = Visibility.Collapsed;
                    break;
            }
            // Details are shown only when there is detail text, so null and empty both hide them.
            ShowDetails = string.IsNullOrEmpty(InnerMessageDetails) ? Visibility.Collapsed : Visibility.Visible; 
        }
	}
}
