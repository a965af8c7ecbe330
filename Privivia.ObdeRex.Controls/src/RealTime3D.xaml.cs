using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Services.Calc;
using Convert = System.Convert;

namespace Privivia.ObdeRex.Controls
{
    public partial class RealTime3D
    {
        /// <summary>
        /// Replaced on every SetRealTimeValue call with the caller's time step.
        /// </summary>
        private double _deltaT = .005;
        readonly double[] _acc = new double[3];
        readonly double[] _gyr = new double[3];
        readonly double[] _mag = new double[3];

        private ImuOrientation _imuFilter = new ImuOrientation();

        double magSum;
        double accSum;

        Line _xLine;
        Line _yLine;
        Line _zLine;

        double velX, velY, velZ, velTot;
        double distX, distY, distZ, distTot;

        #region Constants
        /// <summary>
        /// Degrees to radians (pi/180), e.g. 90 * Deg2Rad ≈ 1.5708.
        /// </summary>
        private const double Deg2Rad = 0.0174532925;
        /// <summary>
        /// Radians to degrees (180/pi), e.g. 1 rad ≈ 57.3 degrees.
        /// </summary>
        private const double Rad2Deg = 57.29577958;
        #endregion Constants

        #region Intialization

        #region InitializeChart
        public RealTime3D()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the first RefreshChart, because the three lines are created only here.
        /// Colours: x green, y blue, z red.
        /// </summary>
        public override void InitializeChart()
        {
            _xLine = new Line
                {
                    Stroke = new SolidColorBrush(Colors.Green), 
                    StrokeThickness = 5
                };
            _yLine = new Line
            {
                Stroke = new SolidColorBrush(Colors.Blue), 
                StrokeThickness = 5
            };
            _zLine = new Line
                {
                    Stroke = new SolidColorBrush(Colors.Red), 
                    StrokeThickness = 5
                };

            canvas.Children.Add(_xLine);
            canvas.Children.Add(_yLine);
            canvas.Children.Add(_zLine);
        }
        #endregion InitializeChart

        /// <summary>
        /// This chart draws no per-sensor plots, so adding and removing sensors has no effect.
        /// </summary>
        public override void AddPlot(ISensor sensor, params object[] arguments)
        {

        }
        public override void RemovePlot(ISensor sensor)
        {

        }

        #endregion Intialization

        #region Reset
        /// <summary>
        /// Clears the filter state and puts the velocity and distance accumulators back to zero.
        /// </summary>
        public override void Reset()
        {
            _imuFilter.Reset();
          
            
            velTot = 0;
            velX = 0;
            velY = 0;
            velZ = 0;

            distTot = 0;
            distX = 0;
            distY = 0;
            distZ = 0;
        }
        #endregion Reset

        #region Set Value
        /// <summary>
        /// Samples reach this chart only through SetRealTimeValue.
        /// </summary>
        public override void SetValue(ISensor sensor, double x, double y)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Expects data[1..3] accelerometer and data[4..6] gyroscope as boxed floats; unboxing any
        /// other type throws InvalidCastException. Gyroscope values arrive in degrees and are
        /// converted to radians. data[7..9] are magnetometer values; Convert.ToInt16 throws
        /// OverflowException outside -32768..32767. data[0] is not read.
        /// </summary>
        public void SetRealTimeValue(object[] data, double deltaT)
        {
            _deltaT = deltaT;
            
            var gX = Deg2Rad*(float)data[4];
            var gY = Deg2Rad*(float)data[5];
            var gZ = Deg2Rad*(float)data[6];

            var aX = (float)data[1];
            var aY = (float)data[2];
            var aZ = (float)data[3];

            var mX = Convert.ToInt16(data[7]);
            var mY = Convert.ToInt16(data[8]);
            var mZ = Convert.ToInt16(data[9]);

            _mag[0] = mX;
            _mag[1] = mY;
            _mag[2] = mZ;

            // Vector lengths of the raw magnetometer and accelerometer samples, e.g. (3, 4, 0)
            // gives 5.
            magSum = Math.Sqrt(mX * mX + mY * mY + mZ * mZ);
            accSum = Math.Sqrt(aX * aX + aY * aY + aZ * aZ);

            float[] results;

            // An all-zero magnetometer triple is treated as no magnetic reading, so the
            // six-argument update is used instead.
            if (mX != 0 || mY != 0 || mZ != 0)
                results = _imuFilter.UpdateIMU(gX, gY, gZ, aX, aY, aZ, mX, mY, mZ);
            else
                results = _imuFilter.UpdateIMU(gX, gY, gZ, aX, aY, aZ);

            // The filter result holds three gyroscope values followed by three acceleration
            // values.
            _gyr[0] = results[0];
            _gyr[1] = results[1];
            _gyr[2] = results[2];

            _acc[0] = results[3];
            _acc[1] = results[4];
            _acc[2] = results[5];
            
            RefreshChartDispatcher();
        }

        #endregion Set Value

        #region Refresh Chart
        private void RefreshChartDispatcher()
        {
            // Invoke is synchronous: the sensor caller waits until the lines and text have been
            // updated on the UI thread.
            Dispatcher.Invoke(new Action(RefreshChart), null);
        }

        /// <summary>
        /// Axis lines start at the centre of the canvas. Their length is 80% of half the height,
        /// e.g. a height of 300 gives originY 150 and r 120.
        /// </summary>
        private void RefreshChart()
        {
            var originX = canvas.ActualWidth / 2;
            var originY = canvas.ActualHeight / 2;
            var r = (int)(0.8 * originY);

            // Builds a rotation matrix from the conjugate quaternion, with q0 as the scalar part.
            // For a unit quaternion, m11 = 2q0² - 1 + 2q1² equals 1 - 2q2² - 2q3².
            var q = _imuFilter.GetQuaterionConjugate();

            var q0 = q[0];
            var q1 = q[1];
            var q2 = q[2];
            var q3 = q[3];
            
            var m11 = 2 * q0 * q0 - 1 + 2 * q1 * q1;
            var m12 = 2 * ((q1 * q2) + (q0 * q3));
            var m13 = 2 * ((q1 * q3) - (q0 * q2));
            
            var m21 = 2 * ((q1 * q2) - (q0 * q3));
            var m22 = 2 * q0 * q0 - 1 + 2 * q2 * q2;
            var m23 = 2 * ((q0 * q1) + (q2 * q3));

            var m31 = 2 * ((q0 * q2) + (q1 * q3));
            var m32 = 2 * ((q2 * q3) - (q0 * q1));
            var m33 = 2 * q0 * q0 - 1 + 2 * q3 * q3;

            // Three passes update the lines ordered by m21 (z), m22 (x) and m23 (y): largest
            // first, then middle, then smallest. When two of these values are equal, the strict
            // comparisons skip the tied lines, and they keep the previous frame's coordinates.
            if (m21 > m22 && m21 > m23)
            {
                _zLine.X1 = originX;
                // Screen Y grows downward, so the vertical component is negated. The int cast
                // truncates to whole pixels.
                _zLine.X2 = (int)(originX + r * (m11));
                _zLine.Y1 = originY;
                _zLine.Y2 = (int)(originY + r * (-m31));
            }
            else if (m22 > m21 && m22 > m23)
            {
                _xLine.X1 = originX;
                _xLine.X2 = (int)(originX + r * (m12));
                _xLine.Y1 = originY;
                _xLine.Y2 = (int)(originY + r * (-m32));
            }
            else if (m23 > m21 && m23 > m22)
            {
                _yLine.X1 = originX;
                _yLine.X2 = (int)(originX + r * (m13));
                _yLine.Y1 = originY;
                _yLine.Y2 = (int)(originY + r * (-m33));
            }
            
            if ((m21 > m22 && m21 < m23) || (m21 < m22 && m21 > m23))
            {
                _zLine.X1 = originX;
                _zLine.X2 = (int)(originX + r * (m11));
                _zLine.Y1 = originY;
                _zLine.Y2 = (int)(originY + r * (-m31));
            }
            else if ((m22 > m21 && m22 < m23) || (m22 < m21 && m22 > m23))
            {
                _xLine.X1 = originX;
                _xLine.X2 = (int)(originX + r * (m12));
                _xLine.Y1 = originY;
                _xLine.Y2 = (int)(originY + r * (-m32));
            }
            else if ((m23 > m21 && m23 < m22) || (m23 < m21 && m23 > m22))
            {
                _yLine.X1 = originX;
                _yLine.X2 = (int)(originX + r * (m13));
                _yLine.Y1 = originY;
                _yLine.Y2 = (int)(originY + r * (-m33));
            }
            
            if (m21 < m22 && m21 < m23)
            {
                _zLine.X1 = originX;
                _zLine.X2 = (int)(originX + r * (m11));
                _zLine.Y1 = originY;
                _zLine.Y2 = (int)(originY + r * (-m31));
            }
            else if (m22 < m21 && m22 < m23)
            {
                _xLine.X1 = originX;
                _xLine.X2 = (int)(originX + r * (m12));
                _xLine.Y1 = originY;
                _xLine.Y2 = (int)(originY + r * (-m32));
            }
            else if (m23 < m21 && m23 < m22)
            {
                _yLine.X1 = originX;
                _yLine.X2 = (int)(originX + r * (m13));
                _yLine.Y1 = originY;
                _yLine.Y2 = (int)(originY + r * (-m33));
            }

            // The filter angles are in radians and are shown in degrees with one decimal, e.g. 1
            // rad shows as 57.3. No culture is passed, so the decimal separator follows the
            // current culture.
            _txtEulX.Text = string.Format("{0:0.0}", _imuFilter.theta * (180 / Math.PI));
            _txtEulY.Text = string.Format("{0:0.0}", _imuFilter.phi * (180 / Math.PI));
            _txtEulZ.Text = string.Format("{0:0.0}", _imuFilter.psi * (180 / Math.PI));

            _txtYaw.Text = string.Format("{0:0.0}", _imuFilter.yaw * (180 / Math.PI));
            _txtPitch.Text = string.Format("{0:0.0}", _imuFilter.pitch * (180 / Math.PI));
            _txtRoll.Text = string.Format("{0:0.0}", _imuFilter.roll * (180 / Math.PI));

            _txtTiltX.Text = string.Format("{0:0.0}", _imuFilter.tiltX * (180 / Math.PI));
            _txtTiltY.Text = string.Format("{0:0.0}", _imuFilter.tiltY * (180 / Math.PI));
            _txtTiltZ.Text = string.Format("{0:0.0}", _imuFilter.tiltZ * (180 / Math.PI));

            // Acceleration components are shown as the filter provides them, with no unit
            // conversion.
            _txtAccX.Text = string.Format("{0:0.0}", _imuFilter.aXh);
            _txtAccY.Text = string.Format("{0:0.0}", _imuFilter.aYh);
            _txtAccZ.Text = string.Format("{0:0.0}", _imuFilter.aZh);
        }
        #endregion Refresh Chart
    }
}
