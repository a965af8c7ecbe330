/*
 * Shows a four-bar battery gauge coloured from a voltage reading, along with a charging sign and a
 * rotation. The public UpdateBatteryLevel(float?) maps a voltage to a private BatteryLevels value
 * and passes it to the private overload, which repaints Bar1 to Bar4. That overload,
 * ToggleCharging and Rotate all hand their changes to Caliburn.Micro's Execute.OnUIThread, so they
 * can be called from any thread. The constructor must run InitializeComponent before
 * InitializeControl, because InitializeControl touches named elements that only exist once the
 * markup is loaded.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;
using Privivia.ObdeRex.Controls.Annotations;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;

namespace Privivia.ObdeRex.Controls.UserControls
{
    public partial class BatteryIndicatorControl : UserControl, INotifyPropertyChanged
    {
        #region Colors

        /// <summary>
        /// These brushes are static and shared by every instance of the control; the grey one marks
        /// a bar that is not lit.
        /// </summary>
        private static readonly SolidColorBrush LightGrayColor = new SolidColorBrush(Colors.Lavender);
        private static readonly SolidColorBrush RedColor = new SolidColorBrush(Colors.DarkRed);
        private static readonly SolidColorBrush YellowColor = new SolidColorBrush(Colors.DarkOrange);
        private static readonly SolidColorBrush Green1Color = new SolidColorBrush(Colors.ForestGreen);
        private static readonly SolidColorBrush Green2Color = new SolidColorBrush(Colors.ForestGreen);

        #endregion

        /// <summary>
        /// The levels are ordered by how many bars they light: Off lights none, Red one, Yellow
        /// two, Green1 three and Green2 all four.
        /// </summary>
        private enum BatteryLevels
        {
            Off,
            Red,
            Yellow,
            Green1,
            Green2
        }

        private float _rotationAngle;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter raises PropertyChanged only when the value really changes, and it is private,
        /// so only this class can set the angle.
        /// </summary>
        public float RotationAngle
        {
            get => _rotationAngle;
            private set
            {
                if (_rotationAngle == value) return;
                _rotationAngle = value;
                NotifyOnPropertyChanged();
            }
        }

        public BatteryIndicatorControl()
        {
            InitializeComponent();
            InitializeControl();
        }

        /// <summary>
        /// Puts the control in the Off look: all bars grey, the charging sign hidden and the angle
        /// zero.
        /// </summary>
        private void InitializeControl()
        {
            ChargingSign.Visibility = Visibility.Hidden;
            Bar1.Fill = LightGrayColor;
            Bar2.Fill = LightGrayColor;
            Bar3.Fill = LightGrayColor;
            Bar4.Fill = LightGrayColor;
            RotationAngle = 0;
        }

        private void UpdateBatteryLevel(BatteryLevels level)
        {
            Execute.OnUIThread(() =>
            {
                // Each case sets all four bars, so no bar keeps a colour left over from an earlier
                // level.
                switch (level)
                {
                    case BatteryLevels.Off:

                        Bar1.Fill = LightGrayColor;
                        Bar2.Fill = LightGrayColor;
                        Bar3.Fill = LightGrayColor;
                        Bar4.Fill = LightGrayColor;

                        break;

                    case BatteryLevels.Red:

                        Bar1.Fill = RedColor;
                        Bar2.Fill = LightGrayColor;
                        Bar3.Fill = LightGrayColor;
                        Bar4.Fill = LightGrayColor;

                        break;

                    case BatteryLevels.Yellow:

                        Bar1.Fill = YellowColor;
                        Bar2.Fill = YellowColor;
                        Bar3.Fill = LightGrayColor;
                        Bar4.Fill = LightGrayColor;

                        break;

                    case BatteryLevels.Green1:

                        Bar1.Fill = Green1Color;
                        Bar2.Fill = Green1Color;
                        Bar3.Fill = Green1Color;
                        Bar4.Fill = LightGrayColor;

                        break;

                    case BatteryLevels.Green2:

                        Bar1.Fill = Green2Color;
                        Bar2.Fill = Green2Color;
                        Bar3.Fill = Green2Color;
                        Bar4.Fill = Green2Color;

                        break;
                }
            });
        }

        public void UpdateBatteryLevel(float? voltage)
        {
            var level = BatteryLevels.Off;

            // For readings above 5 the factor doubles every threshold. For example, 7.6 gives
            // limits of 7.24, 7.54 and 7.84, so it lands in Green1. A reading of 3.7 keeps a
            // factor of 1 and lands in Yellow.
            var factor = 1;

            if (voltage.HasValue)
            {
                var v = ((decimal)voltage.Value).TruncateDecimal(2);

                if (v > 5)
                {
                    factor = 2;
                }

                // Only an exact zero counts as Off. A negative reading is non-zero and below the
                // first limit, so it shows as Red.
                if (v == decimal.Zero)
                {
                    level = BatteryLevels.Off;
                }
                else if (v <= (3.62M * factor))
                {
                    level = BatteryLevels.Red;

                }
                else if (v > (3.62M * factor) && v <= (3.77M * factor))
                {
                    level = BatteryLevels.Yellow;
                }
                else if (v > (3.77M * factor) && v <= (3.92M * factor))
                {
                    level = BatteryLevels.Green1;
                }
                else if (v > (3.92M * factor))
                {
                    level = BatteryLevels.Green2;
                }
            }

            // A null voltage skips the mapping and leaves the level at Off, which greys out every
            // bar.
            UpdateBatteryLevel(level);
        }

        public void ToggleCharging(bool charging)
        {
            Execute.OnUIThread(() =>
            {
                if (charging)
                {
                    // The sign is switched between Visible and Hidden rather than Collapsed, so it
                    // keeps its layout space and nothing around it moves when charging toggles.
                    ChargingSign.Visibility = Visibility.Visible;
                }
                else
                {
                    ChargingSign.Visibility = Visibility.Hidden;
                }
            });
        }

        public void Rotate(float angle)
        {
            Execute.OnUIThread(() =>
            {
                // Writes the angle straight to the RotateTransform named in the markup.
                RotateTransform.Angle = angle;

            });
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call means that raising the event with no subscribers does
            // nothing instead of throwing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
