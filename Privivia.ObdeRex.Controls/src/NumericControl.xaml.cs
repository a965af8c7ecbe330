using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for NumericControl.xaml
    /// </summary>
    public partial class NumericControl : UserControl
    {
        /// <summary>
        /// Value is not clamped in its setter. Only the buttons and the Min and Max setters keep it
        /// between Min and Max.
        /// </summary>
        private int _value;
        private int _min;
        private int _max;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Max 
        {
            get { return _max; }
            set
            {
                _max = value;
                
                // Lowering Max below the current value pulls the value down to it. Min is not
                // checked against Max.
                if(_value > value)
                {
                    Value = value;
                    UpdateTextBox();
                }
            }
        }
        
        public int Min 
        {
            get { return _min; }
            set
            {
                _min = value;
                
                if(_value < value)
                {
                    Value = value;
                    UpdateTextBox();
                }
            }
        }

        public int Value 
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyOfPropertyChanged("Value");
                UpdateTextBox();

            }

        }

        public NumericControl()
        {
            InitializeComponent();
        }

        protected virtual void NotifyOfPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private void NumberChanged(object sender, RoutedEventArgs e)
        {
            var button = (Button) sender;

            switch(button.Name)
            {
                case "_up1":
                    if (_value >  Max - 1)
                        break;
                    Value += 1;
                    break;
                // _up2 is the tens-digit button. A step of 10 is refused if it would pass Max,
                // e.g. with Max 99, 89 goes to 99 but 90 stays.
                case "_up2":
                    if (_value > Max - 10)
                        break;
                    Value += 10;
                    break;
                case "_down1":
                    if (_value <= Min)
                        break;
                    Value -= 1;
                    break;
                case "_down2":
                    // The same rule applies downward: with Min 0, 10 goes to 0 but 9 stays.
                    if (_value < Min + 10)
                        break;
                    Value -= 10;
                    break;
            }

            UpdateTextBox();
        }

        /// <summary>
        /// This always shows exactly two characters: 5 becomes "05", 123 shows "1" and "2", and -3
        /// shows "-" and "3".
        /// </summary>
        private void UpdateTextBox()
        {
            var textValue = _value.ToString(CultureInfo.InvariantCulture);

            if (textValue.Length == 1)
                textValue = "0" + textValue;

            _num1.Text = textValue.Substring(0, 1);
            _num2.Text = textValue.Substring(1, 1);
        }
    }
}
