using System;
using System.Windows;
using System.Windows.Input;


namespace Privivia.ObdeRex.Controls
{
	/// <summary>
	/// Interaction logic for MessageBox.xaml
	/// </summary>
	public partial class MessageBox : Window
	{
		public MessageBox()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Each thread keeps its own most recent dialog, which CloseIt and the key handler act on.
		/// </summary>
		[ThreadStatic]
		private static MessageBox _messageBox;

		public MessageBoxResult Result { get; set; }

		public static MessageBoxResult Show(string message)
		{
			return Show(string.Empty, message, String.Empty, MessageBoxButtons.OK);
		}

		public static MessageBoxResult Show(string title, string message)
		{
			return Show(title, message, String.Empty, MessageBoxButtons.OK);
		}

		public static MessageBoxResult Show(string title, string message, string details)
		{
			return Show(title, message, details, MessageBoxButtons.OK);
		}

		public static MessageBoxResult Show(string title, string message, MessageBoxButtons buttonOption, int timespan = 0)
		{
			return Show(title, message, String.Empty, buttonOption, timespan);
		}

		/// <summary>
		/// ShowDialog blocks until a command, the timer or CloseIt closes the window; Result is
		/// read only after that.
		/// </summary>
		public static MessageBoxResult Show(string title, string message, string details, MessageBoxButtons buttonOption, int timespan = 0)
		{
			_messageBox = new MessageBox();
			var viewModel = new MessageBoxViewModel(_messageBox, title, message, details, buttonOption, timespan);
			_messageBox.KeyUp += MessageBoxKeyUp;
			_messageBox.DataContext = viewModel;
			_messageBox.ShowDialog();
			return _messageBox.Result;
		}
       
        /// <summary>
        /// With no buttons, the dialog closes only by timeout, CloseIt or the Y and N keys.
        /// </summary>
        public static MessageBoxResult Show(string message, int timespan)
        {
            return Show(String.Empty, message, String.Empty, MessageBoxButtons.None, timespan);
        }

        public static void  CloseIt()
        {
            _messageBox.Result = MessageBoxResult.Close;
            _messageBox.Close();
        }

		/// <summary>
		/// The window handle first exists here, so the style changes must be made at this point.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
            WindowHelper.RemoveIcon(this);
            WindowHelper.RemoveCloseButton(this);
		}

		/// <summary>
		/// Y and N run the same commands as the Yes and No buttons, so the result and the close
		/// match a click.
		/// </summary>
		static void MessageBoxKeyUp(object sender, KeyEventArgs e) // Shortcut for yes and no.
		{
			switch (e.Key)
			{
				case Key.Y:
					((MessageBoxViewModel)_messageBox.DataContext).YesCommand.Execute(null);
					break;
				case Key.N:
					((MessageBoxViewModel)_messageBox.DataContext).NoCommand.Execute(null);
					break;
			}
		}
	}
}
