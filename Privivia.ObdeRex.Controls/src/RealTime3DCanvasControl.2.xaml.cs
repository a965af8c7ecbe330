using System;
using System.Windows;
using System.Windows.Media.Media3D;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Point = System.Windows.Point;

namespace Privivia.ObdeRex.Controls
{
	/// <summary>
	/// Interaction logic for RealTime3DCanvasControl.xaml
	/// </summary>
	public partial class RealTime3DCanvasControl
	{
        #region Properties

		/// <summary>
		/// Seconds per sample; 0.005 corresponds to 200 Hz. Every SetRealTimeValue call overwrites
		/// it with the caller's cycle time.
		/// </summary>
		private double _deltaT = 0.005;					              //	sample frequency
		private double _sEq1 = 1.0, _sEq2, _sEq3, _sEq4;	          // estimated orientation quaternion elements with initial conditions
		/// <summary>
		/// Reference orientation set by Reset. It starts as the identity, so until the first Reset
		/// the display shows the estimate relative to the sensor frame.
		/// </summary>
		private double _aEq1 = 1.0, _aEq2, _aEq3, _aEq4;	
		/// <summary>
		/// Reference flux has components only in x and z. It starts as a unit vector along x, and
		/// FilterMems replaces it after every step.
		/// </summary>
		private double _bX = 1.0, _bZ;
		private double _wBx, _wBy, _wBz;

        private double magSum = 0.0;
        private double accSum = 0.0;

        private System.Windows.Shapes.Line _xLine = null;
        private System.Windows.Shapes.Line _yLine = null;
        private System.Windows.Shapes.Line _zLine = null;

        private double aaFrameX0 = 0.0;                                 // average x axis value during initial standing in gravity
        private double aaFrameY0 = 0.0;                                 // average y axis value during initial standing in gravity
        private double aaFrameZ0 = 0.0;                                 // average z axis value during initial standing in gravity
        private double aaFrameX = 0.0;                                  // corrected for gravity x axis value
        private double aaFrameY = 0.0;                                  // corrected for gravity y axis value
        private double aaFrameZ = 0.0;                                  // corrected for gravity z axis value

        private double avFrameX0 = 0.0;                                 // average x axis value during initial standing in gravity
        private double avFrameY0 = 0.0;                                 // average y axis value during initial standing in gravity
        private double avFrameZ0 = 0.0;                                 // average z axis value during initial standing in gravity
        private double avFrameX = 0.0;                                  // corrected for gravity x axis value
        private double avFrameY = 0.0;                                  // corrected for gravity y axis value
        private double avFrameZ = 0.0;                                  // corrected for gravity z axis value

        private double apFrameX = 0.0;                                  // position in x axit
        private double apFrameY = 0.0;                                  // position in y axit
        private double apFrameZ = 0.0;                                  // position in z axit

        private double velX = 0.0;                                      // velocity in x
        private double velY = 0.0;                                      // velocity in y
        private double velZ = 0.0;                                      // velocity in z
        private double velTot = 0.0;                                    // total velocity
        
        private double distX = 0.0;                                     // distance in x
        private double distY = 0.0;                                     // distance in y
        private double distZ = 0.0;                                     // distance in z
        private double distTot = 0.0;                                   // total distance

        /// <summary>
        /// π/180, converting degrees to radians.
        /// </summary>
        private const double Deg2Rad = 0.0174532925;

        private const double GyroMeasError = 5.0;                       // gyroscope measurement error in rad/s (shown as 5 deg/s)
		/// <summary>
		/// sqrt(1/4) * 5° in rad gives beta ≈ 0.5 * 0.0873 ≈ 0.0436. Because the gradient is
		/// normalised, this alone sets how fast the accelerometer pulls the estimate.
		/// </summary>
		private readonly double _beta = Math.Sqrt(1.0 / 4.0) * (GyroMeasError * Math.PI / 180.0);  // compute beta
		private const double GyroBiasDrift = 0.2;                       // gyroscope measurement drift in rad/s/s (shown as 0.2f deg/s/s)
		/// <summary>
		/// sqrt(3/4) * 0.2° in rad gives zeta ≈ 0.866 * 0.00349 ≈ 0.00302, the gain of the
		/// gyroscope bias integration in FilterMems.
		/// </summary>
		private readonly double _zeta = Math.Sqrt(3.0 / 4.0) * (GyroBiasDrift * Math.PI / 180.0);  // compute zeta;

		private readonly double[] _acc = new double[3];		                            // acceleration array
        private readonly double[] _gyr = new double[3];		                            // gyroscope array
        private readonly double[] _mag = new double[3];                                  // magninetic field array

        #endregion Properties

        #region Constructors

        public RealTime3DCanvasControl()
		{
			InitializeComponent();
		}

        #endregion Constructors

        public override void InitializeChart()
		{
            // Axis colours: x green, y blue, z red. This must run before the first RefreshChart,
            // which dereferences all three lines.
            _xLine = new System.Windows.Shapes.Line() { Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green), StrokeThickness = 3 };
            _yLine = new System.Windows.Shapes.Line() { Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue), StrokeThickness = 3 };
            _zLine = new System.Windows.Shapes.Line() { Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red), StrokeThickness = 3 };

            canvas.Children.Add(_xLine);
            canvas.Children.Add(_yLine);
            canvas.Children.Add(_zLine);
		}

		public override void AddPlot(ISensor sensor, params object[] arguments)
        {
           // Not supported but still abstract, so strange it needs to be implemented
		}

		public override void RemovePlot(ISensor sensor)
        {
            // Not supported but still abstract, so strange it needs to be implemented        
        }

		public override void Reset()
		{
		    // Reset to initial Euler values 0,0,0--> yaw, pitch roll
            _aEq1 = _sEq1;
            // Copies the current estimate into the reference. conj(s) ⊗ s is the identity, so
            // roll, pitch, yaw and the drawn axes read 0 until the sensor moves. yaw1 and the tilt
            // angles use _sEq directly and are not affected.
            _aEq2 = _sEq2;
            _aEq3 = _sEq3;
            _aEq4 = _sEq4;

            // Reset shown velocity and distance
            velTot = 0.0;
            velX = 0.0;
            velY = 0.0;
            velZ = 0.0;

            distTot = 0.0;
            distX = 0.0;
            distY = 0.0;
            distZ = 0.0;
		}

		public override void SetValue(ISensor sensor, double x, double y)
		{
		    // Callers must feed data through SetRealTimeValue.
		    throw new NotSupportedException();
		}

        /// <summary>
		/// Update the MadgwickControl by Madgwick's IMU Algorithm
        /// </summary>
        public void SetRealTimeValue(object[] data, double deltaT)
		{
		    // Set cycle time
            _deltaT = deltaT;
		    
            // Convert gyroscope values to rad
            var gyrX = Deg2Rad * (float) data[4];
			// data[4]..data[6] are angular rates in degrees per second. The filter expects rad/s.
			var gyrY = Deg2Rad * (float) data[5];
			var gyrZ = Deg2Rad * (float) data[6];

            // Set accelerometer
            var accX = (float)data[1];
            // An unboxing cast: each element must be a boxed float exactly, otherwise
            // InvalidCastException is thrown.
            var accY = (float)data[2];
            var accZ = (float)data[3];

            // Set magnetometer
            var magX = Convert.ToInt16(data[7]);
            // Convert.ToInt16 rounds fractional values and throws OverflowException outside
            // -32768..32767.
            var magY = Convert.ToInt16(data[8]);
            var magZ = Convert.ToInt16(data[9]);

            // The magnetometer reading is only displayed; FilterImu takes no magnetic input.
            _mag[0] = magX;
            _mag[1] = magY;
            _mag[2] = magZ;

            magSum = Math.Sqrt(magX * magX + magY * magY + magZ * magZ);
            accSum = Math.Sqrt(accX * accX + accY * accY + accZ * accZ);

            FilterImu(gyrX, gyrY, gyrZ, accX, accY, accZ);
            RefreshChartDispatcher();
        }

        private void RefreshChartDispatcher()
        {
            // Invoke blocks until RefreshChart has finished on the UI thread. Each sample is
            // therefore integrated into velocity and distance exactly once, before the next filter
            // step overwrites _sEq1.._sEq4 and _acc.
            Dispatcher.Invoke(new Action(RefreshChart), null);
        }

        /// <summary>
        /// Update the MadgwickControl by Madgwick's IMU Algorithm
        /// </summary>
        private void FilterImu(double gyrX, double gyrY, double gyrZ, double accX, double accY, double accZ)
        {
			//Local system variables
			var q1Dot = 0.5 * (-_sEq2 * gyrX - _sEq3 * gyrY - _sEq4 * gyrZ);        // quaternion derrivative from gyroscopes elements
			var q2Dot = 0.5 * (_sEq1 * gyrX + _sEq3 * gyrZ - _sEq4 * gyrY);
			var q3Dot = 0.5 * (_sEq1 * gyrY - _sEq2 * gyrZ + _sEq4 * gyrX);
			var q4Dot = 0.5 * (_sEq1 * gyrZ + _sEq2 * gyrY - _sEq3 * gyrX);

			var twoQ1 = 2.0 * _sEq1;                                                    // 2 * q1
			var twoQ2 = 2.0 * _sEq2;                                                    // 2 * q2		
			var twoQ3 = 2.0 * _sEq3;                                                    // 2 * q3
			var twoQ4 = 2.0 * _sEq4;

            // Normalise accelerometer
	   		var normal = Math.Sqrt(accX * accX + accY * accY + accZ * accZ);
            // A zero-length reading has no direction, so the sample is skipped.
            if (normal == 0.0) return;
            accX /= normal;
            accY /= normal;
            accZ /= normal;

            // Compute the objective function and Jacobian
            var f1 = twoQ2 * _sEq4 - twoQ1 * _sEq3 - accX;
            // Difference between the gravity direction the estimate predicts (the rotated unit z
            // vector) and the measured direction. For the identity quaternion f1 = -accX, f2 =
            // -accY, f3 = 1 - accZ.
            var f2 = twoQ1 * _sEq2 + twoQ3 * _sEq4 - accY;
            var f3 = 1.0 - twoQ2 * _sEq2 - twoQ3 * _sEq3 - accZ;
            var j11 = twoQ3;
            var j12 = twoQ4;
            var j13 = twoQ1;
            var j14 = twoQ2;
            var j32 = twoQ2 * 2.0;
            var j33 = twoQ3 * 2.0;


            // Compute the gradient (matrix multiplication)
            var gradientO1 = j14 * f2 - j11 * f1;
            var gradientO2 = j12 * f1 + j13 * f2 - j32 * f3;
            var gradientO3 = j12 * f2 - j33 * f3 - j13 * f1;
            var gradientO4 = j14 * f1 + j11 * f2;

            // Normalise the gradient
	        normal = Math.Sqrt(gradientO1 * gradientO1 + gradientO2 * gradientO2 + gradientO3 * gradientO3 + gradientO4 * gradientO4);
	        if (normal == 0.0) normal = 1.0;
	        gradientO1 /= normal;
	        gradientO2 /= normal;
	        gradientO3 /= normal;
	        gradientO4 /= normal;
			
            // Compute quaternion derrivative by taking gyroscope values and subtract the gradient objective function
            q1Dot -= _beta * gradientO1;
            // Subtracting beta times the unit gradient bends the gyroscope-only derivative toward
            // the accelerometer reading by a fixed rate, whatever the size of the error.
            q2Dot -= _beta * gradientO2;
            q3Dot -= _beta * gradientO3;
            q4Dot -= _beta * gradientO4;

	   	    // Integrate to yield quaternion
		    _sEq1 += q1Dot * _deltaT;
		    _sEq2 += q2Dot * _deltaT;
		    _sEq3 += q3Dot * _deltaT;
		    _sEq4 += q4Dot * _deltaT;

            // Normalise quaternion
		    normal = Math.Sqrt(_sEq1 * _sEq1 + _sEq2 * _sEq2 + _sEq3 * _sEq3 + _sEq4 * _sEq4);
		    // Euler integration lets the norm drift from 1. RefreshChart's angle and matrix
		    // formulas assume a unit quaternion, so this must follow every integration step.
		    _sEq1 /= normal;
		    _sEq2 /= normal;
		    _sEq3 /= normal;
		    _sEq4 /= normal;

            // The normalised reading is stored, so RefreshChart and the display see direction
            // components between -1 and 1.
            _acc[0] = accX;
            _acc[1] = accY;
            _acc[2] = accZ;

            _gyr[0] = gyrX;
            _gyr[1] = gyrY;
            _gyr[2] = gyrZ;
        }

        /// <summary>
        /// Update the MadgwickControl by Madgwick's IMU and magnitometer Algorithm
        /// </summary>
        private void FilterMems(double gyrX, double gyrY, double gyrZ, double accX, double accY, double accZ, double magX, double magY, double magZ)
        {
			// Local system variables
			var twoQ1 = 2.0 * _sEq1;                                                            // 2 * q1
			var twoQ2 = 2.0 * _sEq2;                                                            // 2 * q2
			var twoQ3 = 2.0 * _sEq3;                                                            // 2 * q3
			var twoQ4 = 2.0 * _sEq4;                                                            // 2 * q4
			var twoBx = 2.0 * _bX;                                                              // 2 * bX (bias x)
			var twoBz = 2.0 * _bZ;                                                              // 2 * bZ (bias z)
			var twoQ1Bx = 2.0 * _bX * _sEq1;                                                    // 2 * bX * q1
			var twoQ2Bx = 2.0 * _bX * _sEq2;                                                    // 2 * bX * q2
			var twoQ3Bx = 2.0 * _bX * _sEq3;                                                    // 2 * bX * q3
			var twoQ4Bx = 2.0 * _bX * _sEq4;                                                    // 2 * bX * q4
			var twoQ1Bz = 2.0 * _bZ * _sEq1;                                                    // 2 * bZ * q1
			var twoQ2Bz = 2.0 * _bZ * _sEq2;                                                    // 2 * bZ * q2
			var twoQ3Bz = 2.0 * _bZ * _sEq3;                                                    // 2 * bZ * q3
			var twoQ4Bz = 2.0 * _bZ * _sEq4;                                                    // 2 * bZ * q4
			var q1Q3 = _sEq1 * _sEq3;
			var q2Q4 = _sEq2 * _sEq4;

			// Normalise accelerometer
	   		var normal = Math.Sqrt(accX * accX + accY * accY + accZ * accZ);
	        if (normal == 0.0) return;
	        accX /= normal;
	        accY /= normal;
	        accZ /= normal;

			// Normalise magnetometer
            normal = Math.Sqrt(magX * magX + magY * magY + magZ * magZ);
	        magX /= normal;
	        magY /= normal;
	        magZ /= normal;
			var twoMx = 2.0 * magX;                                                             // 2 * magX (magnometer x)
			var twoMy = 2.0 * magY;                                                             // 2 * magY (magnometer y)
			var twoMz = 2.0 * magZ;                                                             // 2 * magZ (magnometer z)

			// Compute the objective function and Jacobian
			var f1 = twoQ2 * _sEq4 - twoQ1 * _sEq3 - accX;
			var f2 = twoQ1 * _sEq2 + twoQ3 * _sEq4 - accY;
			var f3 = 1.0 - twoQ2 * _sEq2 - twoQ3 * _sEq3 - accZ;
			var f4 = twoBx * (0.5 - _sEq3 * _sEq3 - _sEq4 * _sEq4) + twoBz * (q2Q4 - q1Q3) - magX;
			var f5 = twoBx * (_sEq2 * _sEq3 - _sEq1 * _sEq4) + twoBz * (_sEq1 * _sEq2 + _sEq3 * _sEq4) - magY;
			var f6 = twoBx * (q1Q3 + q2Q4) + twoBz * (0.5 - _sEq2 * _sEq2 - _sEq3 * _sEq3) - magZ;
			var j11 = twoQ3;
			var j12 = twoQ4;
			var j13 = twoQ1;
			var j14 = twoQ2;
			var j32 = twoQ2 * 2.0;
			var j33 = twoQ3 * 2.0;
			var j41 = twoQ3Bz;
			var j42 = twoQ4Bz;
			var j43 = 2.0 * twoQ3Bx + twoQ1Bz;
			var j44 = 2.0 * twoQ4Bx - twoQ2Bz;
			var j51 = twoQ4Bx - twoQ2Bz;
			var j52 = twoQ3Bx + twoQ1Bz;
			var j53 = twoQ2Bx + twoQ4Bz;
			var j54 = twoQ1Bx - twoQ3Bz;
			var j61 = twoQ3Bx;
			var j62 = twoQ4Bx - 2.0 * twoQ2Bz;
			var j63 = twoQ1Bx - 2.0 * twoQ3Bz;
			var j64 = twoQ2Bx;

			// Compute the gradient (matrix multiplication)
			var gradientO1 = j14 * f2 - j11 * f1 - j41 * f4 - j51 * f5 + j61 * f6;
			var gradientO2 = j12 * f1 + j13 * f2 - j32 * f3 + j42 * f4 + j52 * f5 + j62 * f6;
			var gradientO3 = j12 * f2 - j33 * f3 - j13 * f1 - j43 * f4 + j53 * f5 + j63 * f6;
			var gradientO4 = j14 * f1 + j11 * f2 - j44 * f4 - j54 * f5 + j64 * f6;

			// Normalise the gradient to estimate direction of the gyroscope error
            normal = Math.Sqrt(gradientO1 * gradientO1 + gradientO2 * gradientO2 + gradientO3 * gradientO3 + gradientO4 * gradientO4);  
	        if (normal == 0.0) normal = 1.0;
	        gradientO1 /= normal;
	        gradientO2 /= normal;
	        gradientO3 /= normal;
	        gradientO4 /= normal;

            // Compute angular estimated direction of the gyroscope error
		    var w_err_x = twoQ1 * gradientO2 - twoQ2 * gradientO1 - twoQ3 * gradientO4 + twoQ4 * gradientO3;
		    var w_err_y = twoQ1 * gradientO3 + twoQ2 * gradientO4 - twoQ3 * gradientO1 - twoQ4 * gradientO2;
		    var w_err_z = twoQ1 * gradientO4 - twoQ2 * gradientO3 + twoQ3 * gradientO2 - twoQ4 * gradientO1;

	   		// Accumulate integral of estimated error
		    _wBx += w_err_x * _deltaT * _zeta;
		    _wBy += w_err_y * _deltaT * _zeta;
		    _wBz += w_err_z * _deltaT * _zeta;
		    gyrX -= _wBx;
		    gyrY -= _wBy;
            gyrZ -= _wBz;

			var q1Dot = 0.5 * (-_sEq2 * gyrX - _sEq3 * gyrY - _sEq4 * gyrZ);                  // quaternion derrivative from gyroscopes elements
			var q2Dot = 0.5 * (_sEq1 * gyrX + _sEq3 * gyrZ - _sEq4 * gyrY);
			var q3Dot = 0.5 * (_sEq1 * gyrY - _sEq2 * gyrZ + _sEq4 * gyrX);
			var q4Dot = 0.5 * (_sEq1 * gyrZ + _sEq2 * gyrY - _sEq3 * gyrX);

            // Compute quaternion derrivative by taking gyroscope values and subtract the gradient objective function
            q1Dot -= _beta * gradientO1;
            q2Dot -= _beta * gradientO2;
            q3Dot -= _beta * gradientO3;
            q4Dot -= _beta * gradientO4;

		    // Integrate to yield quaternion
	   		_sEq1 += q1Dot * _deltaT;
		    _sEq2 += q2Dot * _deltaT;
		    _sEq3 += q3Dot * _deltaT;
	   		_sEq4 += q4Dot * _deltaT;

            // Normalise quaternion
	   		normal = Math.Sqrt(_sEq1 * _sEq1 + _sEq2 * _sEq2 + _sEq3 * _sEq3 + _sEq4 * _sEq4);
	   		_sEq1 /= normal;
	   		_sEq2 /= normal;
	   		_sEq3 /= normal;
	   		_sEq4 /= normal;

			// Compute flux in the earth frame
			var quaterwxC = _sEq1 * _sEq2;                  // calculate common terms 
			var quaterxyC = _sEq1 * _sEq3;                  // calculate common terms 
			var quaterwzC = _sEq1 * _sEq4;                  // calculate common terms 
			var quaterywC = _sEq3 * _sEq4;                  // calculate common terms 
			var quaterxzC = _sEq2 * _sEq3;                  // calculate common terms 
			var quaterzwC = _sEq2 * _sEq4;                  // calculate common terms 
			var hx = twoMx * (0.5 - _sEq3 * _sEq3 - _sEq4 * _sEq4) + twoMy * (quaterxzC - quaterwzC) + twoMz * (quaterzwC + quaterxyC);
			var hy = twoMx * (quaterxzC + quaterwzC) + twoMy * (0.5 - _sEq2 * _sEq2 - _sEq4 * _sEq4) + twoMz * (quaterywC - quaterwxC);
			var hz = twoMx * (quaterzwC - quaterxyC) + twoMy * (quaterywC + quaterwxC) + twoMz * (0.5 - _sEq2 * _sEq2 - _sEq3 * _sEq3);

            // Normalise the flux vector to have only components in the x and z
            _bX = Math.Sqrt(hx * hx + hy * hy);
            _bZ = hz;

            _acc[0] = accX;
            _acc[1] = accY;
            _acc[2] = accZ;

            _gyr[0] = gyrX;
            _gyr[1] = gyrY;
            _gyr[2] = gyrZ;
        }

        /// <summary>
        /// Update the MadgwickControl by Madgwick's IMU and magnitometer Algorithm
        /// </summary>
        public void Update(double gx, double gy, double gz, double ax, double ay, double az, double mx, double my, double mz)
        {
            // Magnetic variant taking rates in rad/s. It returns without changing any state when
            // the accelerometer or magnetometer vector has zero length.
            double norm;

            double hx;
            double hy;
            double _2bx;
            double _2bz;
            double _4bx;
            double _4bz;

            double s1, s2, s3, s4;
            double qDot1, qDot2, qDot3, qDot4;

            // Auxiliary variables to avoid repeated arithmetic
            var _2q1 = 2 * _sEq1;
            var _2q2 = 2 * _sEq2;
            var _2q3 = 2 * _sEq3;
            var _2q4 = 2 * _sEq4;
            var _2q1q3 = 2 * _sEq1 * _sEq3;
            var _2q3q4 = 2 * _sEq3 * _sEq4;
            var q1q1 = _sEq1 * _sEq1;
            var q1q2 = _sEq1 * _sEq2;
            var q1q3 = _sEq1 * _sEq3;
            var q1q4 = _sEq1 * _sEq4;
            var q2q2 = _sEq2 * _sEq2;
            var q2q3 = _sEq2 * _sEq3;
            var q2q4 = _sEq2 * _sEq4;
            var q3q3 = _sEq3 * _sEq3;
            var q3q4 = _sEq3 * _sEq4;
            var q4q4 = _sEq4 * _sEq4;

            // Normalise accelerometer measurement
            norm = Math.Sqrt(ax * ax + ay * ay + az * az);
            if (norm == 0.0) return; // handle NaN
            norm = 1 / norm;        // use reciprocal for division
            ax *= norm;
            ay *= norm;
            az *= norm;

             // Normalise magnetometer measurement
            norm = Math.Sqrt(mx * mx + my * my + mz * mz);
            if (norm == 0.0) return; // handle NaN
            norm = 1 / norm;        // use reciprocal for division
            mx *= norm;
            my *= norm;
            mz *= norm;

            // Reference direction of Earth's magnetic field
            var _2q1mx = 2*_sEq1*mx;
            var _2q1my = 2*_sEq1*my;
            var _2q1mz = 2*_sEq1*mz;
            var _2q2mx = 2*_sEq2*mx;

            hx = mx * q1q1 - _2q1my * _sEq4 + _2q1mz * _sEq3 + mx * q2q2 + _2q2 * my * _sEq3 + _2q2 * mz * _sEq4 - mx * q3q3 - mx * q4q4;
            hy = _2q1mx * _sEq4 + my * q1q1 - _2q1mz * _sEq2 + 2 * _sEq3 * mx * _sEq2 - my * q2q2 + my * q3q3 + _2q3 * mz * _sEq4 - my * q4q4;
            // Horizontal magnitude of the earth-frame flux, so the reference field has no y
            // component.
            _2bx = Math.Sqrt(hx * hx + hy * hy);
            _2bz = -_2q1mx * _sEq3 + _2q1my * _sEq2 + mz * q1q1 + _2q2mx * _sEq4 - mz * q2q2 + _2q3 * my * _sEq4 - mz * q3q3 + mz * q4q4;
            _4bx = 2 * _2bx;
            _4bz = 2 * _2bz;

            // Gradient decent algorithm corrective step
            s1 = -_2q3 * (2 * q2q4 - _2q1q3 - ax) + _2q2 * (2 * q1q2 + _2q3q4 - ay) - _2bz * _sEq3 * (_2bx * (0.5 - q3q3 - q4q4) + _2bz * (q2q4 - q1q3) - mx) + (-_2bx * _sEq4 + _2bz * _sEq2) * (_2bx * (q2q3 - q1q4) + _2bz * (q1q2 + q3q4) - my) + _2bx * _sEq3 * (_2bx * (q1q3 + q2q4) + _2bz * (0.5 - q2q2 - q3q3) - mz);
            s2 = _2q4 * (2 * q2q4 - _2q1q3 - ax) + _2q1 * (2 * q1q2 + _2q3q4 - ay) - 4 * _sEq2 * (1 - 2 * q2q2 - 2 * q3q3 - az) + _2bz * _sEq4 * (_2bx * (0.5 - q3q3 - q4q4) + _2bz * (q2q4 - q1q3) - mx) + (_2bx * _sEq3 + _2bz * _sEq1) * (_2bx * (q2q3 - q1q4) + _2bz * (q1q2 + q3q4) - my) + (_2bx * _sEq4 - _4bz * _sEq2) * (_2bx * (q1q3 + q2q4) + _2bz * (0.5 - q2q2 - q3q3) - mz);
            s3 = -_2q1 * (2 * q2q4 - _2q1q3 - ax) + _2q4 * (2 * q1q2 + _2q3q4 - ay) - 4 * _sEq3 * (1 - 2 * q2q2 - 2 * q3q3 - az) + (-_4bx * _sEq3 - _2bz * _sEq1) * (_2bx * (0.5 - q3q3 - q4q4) + _2bz * (q2q4 - q1q3) - mx) + (_2bx * _sEq2 + _2bz * _sEq4) * (_2bx * (q2q3 - q1q4) + _2bz * (q1q2 + q3q4) - my) + (_2bx * _sEq1 - _4bz * _sEq3) * (_2bx * (q1q3 + q2q4) + _2bz * (0.5 - q2q2 - q3q3) - mz);
            s4 = _2q2 * (2 * q2q4 - _2q1q3 - ax) + _2q3 * (2 * q1q2 + _2q3q4 - ay) + (-_4bx * _sEq4 + _2bz * _sEq2) * (_2bx * (0.5 - q3q3 - q4q4) + _2bz * (q2q4 - q1q3) - mx) + (-_2bx * _sEq1 + _2bz * _sEq3) * (_2bx * (q2q3 - q1q4) + _2bz * (q1q2 + q3q4) - my) + _2bx * _sEq2 * (_2bx * (q1q3 + q2q4) + _2bz * (0.5 - q2q2 - q3q3) - mz);

            // Normalise step magnitude
            norm = 1 / Math.Sqrt(s1 * s1 + s2 * s2 + s3 * s3 + s4 * s4);
            s1 *= norm;
            s2 *= norm;
            s3 *= norm;
            s4 *= norm;

            // Compute rate of change of quaternion
            qDot1 = 0.5 * (-_sEq2 * gx - _sEq3 * gy - _sEq4 * gz) - _beta * s1;
            qDot2 = 0.5 * (_sEq1 * gx + _sEq3 * gz - _sEq4 * gy) - _beta * s2;
            qDot3 = 0.5 * (_sEq1 * gy - _sEq2 * gz + _sEq4 * gx) - _beta * s3;
            qDot4 = 0.5 * (_sEq1 * gz + _sEq2 * gy - _sEq3 * gx) - _beta * s4;

            // Integrate to yield quaternion
            _sEq1 += qDot1 * _deltaT;
            _sEq2 += qDot2 * _deltaT;
            _sEq3 += qDot3 * _deltaT;
            _sEq4 += qDot4 * _deltaT;
            
            // Normalise quaternion
            norm = 1 / Math.Sqrt(_sEq1 * _sEq1 + _sEq2 * _sEq2 + _sEq3 * _sEq3 + _sEq4 * _sEq4);
            _sEq1 *= norm;
            _sEq2 *= norm;
            _sEq3 *= norm;
            _sEq4 *= norm;

            _acc[0] = ax;
            _acc[1] = ay;
            _acc[2] = az;

            _gyr[0] = gx;
            _gyr[1] = gy;
            _gyr[2] = gz;
        }

        /// <summary>
        /// Refresh chart by the new updated quaternion elements
        /// </summary>
        private void RefreshChart()
        {
			// Local system variables
            var initialX = canvas.ActualWidth / 2.0;                            //Initial X position
			var initialY = canvas.ActualHeight / 2.0;                           //Initial Y position
			// Line length is 80% of half the canvas height. For a height of 400 this is 160
			// pixels. The same scale is used horizontally so the axes keep their proportions.
			var maxHalfscenceY = (int)(0.8 * initialY);                          //Max/min value of sphere according to canvas control range

            //region Set quaternion values quaternion to rotate
            var aEq1 = _sEq1;														
			// Negating the vector part gives the conjugate of the current estimate. mEq1..mEq4
			// below are conj(s) ⊗ a, the rotation between the estimate and the reference in _aEq.
			var sEq2 = -_sEq2;															
			var sEq3 = -_sEq3;															
			var sEq4 = -_sEq4;

			var mEq1 = aEq1 * _aEq1 - sEq2 * _aEq2 - sEq3 * _aEq3 - sEq4 * _aEq4;		
			var mEq2 = aEq1 * _aEq2 + sEq2 * _aEq1 + sEq3 * _aEq4 - sEq4 * _aEq3;
			var mEq3 = aEq1 * _aEq3 - sEq2 * _aEq4 + sEq3 * _aEq1 + sEq4 * _aEq2;
			var mEq4 = aEq1 * _aEq4 + sEq2 * _aEq3 - sEq3 * _aEq2 + sEq4 * _aEq1;
            //endregion

            // Gravity compensated frame 
            var gcfX_XZY = 2 * (_sEq2 * _sEq4 - _sEq1 * _sEq3);						
			// These are the third row of the rotation matrix: the gravity direction the estimate
			// expects in the sensor frame, in units of g. Subtracting it from _acc and multiplying
			// by 9.81 gives m/s².
			var gcfX_XYZ = 2 * (_sEq1 * _sEq2 + _sEq3 * _sEq4);
			var gcfX_ZYZ = _sEq1 * _sEq1 - _sEq2 * _sEq2 - _sEq3 * _sEq3 + _sEq4 * _sEq4;
			var Flx = (_acc[0] - gcfX_XZY) * 9.81;
            var Fly = (_acc[1] - gcfX_XYZ) * 9.81;
            var Flz = (_acc[2] - gcfX_ZYZ) * 9.81;

            // Per-sample velocity increments of 0.01 or less are dropped. At _deltaT = 0.005 this
            // ignores any component with |F| <= 2 m/s² (0.01 / 0.005). A slow steady acceleration
            // never builds up velocity.
            var Florient = Flx * _deltaT;
            if (Math.Abs(Florient) > 0.01)
                velX += Florient;
            
            Florient = Fly * _deltaT;
            if (Math.Abs(Florient) > 0.01)
                velY += Florient;

            Florient = Flz * _deltaT;
            if (Math.Abs(Florient) > 0.01)
                velZ += Florient;

            // Distance integrates velocity on every sample with no threshold. A velocity left over
            // after movement keeps adding distance until Reset clears both.
            distX += velX * _deltaT;
            distY += velY * _deltaT;
            distZ += velZ * _deltaT;

            var roll = Math.Atan2(2 * mEq3 * mEq4 - 2 * mEq1 * mEq2, 2 * mEq1 * mEq1 + 2 * mEq4 * mEq4 - 1);            			// eqn. 11
            var pitch = -Math.Asin(2 * mEq2 * mEq4 + 2 * mEq1 * mEq3);															// eqn. 12
            var yaw = Math.Atan2(2 * mEq2 * mEq3 - 2 * mEq1 * mEq4, 2 * mEq1 * mEq1 + 2 * mEq2 * mEq2 - 1);            			// eqn. 13
            // Unlike yaw above, this uses the absolute estimate, so Reset does not zero it.
            var yaw1 = Math.Atan2(2 * _sEq2 * _sEq3 - 2 * _sEq1 * _sEq4, 2 * _sEq1 * _sEq1 + 2 * _sEq2 * _sEq2 - 1);      			// eqn. 13
            var anx = Math.Atan(gcfX_XZY / Math.Sqrt(gcfX_XYZ * gcfX_XYZ + gcfX_ZYZ * gcfX_ZYZ));							// eqn. 13
            var any = Math.Atan(gcfX_XYZ / Math.Sqrt(gcfX_XZY * gcfX_XZY + gcfX_ZYZ * gcfX_ZYZ));							// eqn. 13
            // The second argument is a non-negative square root, so Atan2 gives the same angle as
            // the Atan form above except when both arguments are zero. Atan2(0, 0) returns 0,
            // while 0/0 makes Atan return NaN.
            var anx1 = Math.Atan2(gcfX_XZY, Math.Sqrt(gcfX_XYZ * gcfX_XYZ + gcfX_ZYZ * gcfX_ZYZ));              				// eqn. 13
            var any1 = Math.Atan2(gcfX_XYZ, Math.Sqrt(gcfX_XZY * gcfX_XZY + gcfX_ZYZ * gcfX_ZYZ));              				// eqn. 13
            var anz = Math.Atan2(gcfX_ZYZ, Math.Sqrt(gcfX_XZY * gcfX_XZY + gcfX_XYZ * gcfX_XYZ));              				// eqn. 13
                
            // Cosine matrix elements to put x,y,z in correct orientation at the correct angle
            var canvasXXX = 2 * mEq1 * mEq1 -1 + 2 * mEq2 * mEq2;							//eqn. 15
			var canvasXXY = 2 * (mEq2 * mEq3 + mEq1 * mEq4);								//eqn. 16
			var canvasXXZ = 2 * (mEq2 * mEq4 - mEq1 * mEq3);								//eqn. 17
			var canvasYYX = 2 * (mEq2 * mEq3 - mEq1 * mEq4);								//eqn. 18
			var canvasYYY = 2 * mEq1 * mEq1 - 1 + 2 * mEq3 * mEq3;							//eqn. 19
			var canvasYYZ = 2 * (mEq3 * mEq4 + mEq1 * mEq2);								//eqn. 20
			var canvasZZX = 2 * (mEq2 * mEq4 + mEq1 * mEq3);								//eqn. 21
			var canvasZZY = 2 * (mEq3 * mEq4 - mEq1 * mEq2);								//eqn. 22
			var canvasZZZ = 2 * mEq1 * mEq1 - 1 + 2 * mEq4 * mEq4;							//eqn. 23
			
            #region Lines drawing
            //Check for planes XY YZ XZ
			if (canvasYYX > canvasYYY && canvasYYX > canvasYYZ)												// XY plane is picked
			{
                // The three if-chains rank canvasYYX, canvasYYY and canvasYYZ as largest, middle
                // and smallest. Whichever rank it holds, canvasYYX always moves _zLine, canvasYYY
                // _xLine and canvasYYZ _yLine. With three distinct values each line is set exactly
                // once per refresh. On a tie some chain matches nothing, and that line keeps its
                // previous coordinates.
                _zLine.X1 = initialX;
                // The (int) cast truncates toward zero, so endpoints snap to whole
                // device-independent pixels.
                _zLine.X2 = (int)(initialX + maxHalfscenceY * canvasXXX);
                _zLine.Y1 = initialY;
                // Screen y grows downward, so the vertical component is negated to draw
                // upward-positive.
                _zLine.Y2 = (int)(initialY + maxHalfscenceY * -canvasZZX);
			}
			else if (canvasYYY > canvasYYX && canvasYYY > canvasYYZ)									//YZ plane is picked
			{
                _xLine.X1 = initialX;
                _xLine.X2 = (int)(initialX + maxHalfscenceY * canvasXXY);
                _xLine.Y1 = initialY;
                _xLine.Y2 = (int)(initialY + maxHalfscenceY * -canvasZZY);
			}
			else if (canvasYYZ > canvasYYX && canvasYYZ > canvasYYY)								   //XZ plane is picked
			{
                _yLine.X1 = initialX;
                _yLine.X2 = (int)(initialX + maxHalfscenceY * canvasXXZ);
                _yLine.Y1 = initialY;
                _yLine.Y2 = (int)(initialY + maxHalfscenceY * -canvasZZZ);
			}


            //Check for planes XY YZ XZ
			if ((canvasYYX > canvasYYY && canvasYYX < canvasYYZ) || (canvasYYX < canvasYYY && canvasYYX > canvasYYZ))	      // plane XZ is overwritten
			{
                _zLine.X1 = initialX;
                _zLine.X2 = (int)(initialX + maxHalfscenceY * canvasXXX);
                _zLine.Y1 = initialY;
                _zLine.Y2 = (int)(initialY + maxHalfscenceY * -canvasZZX);
			}
			else if ((canvasYYY > canvasYYX && canvasYYY < canvasYYZ) || (canvasYYY < canvasYYX && canvasYYY > canvasYYZ))  // plane YZ is overwritten      
			{
                _xLine.X1 = initialX;
                _xLine.X2 = (int)(initialX + maxHalfscenceY * canvasXXY);
                _xLine.Y1 = initialY;
                _xLine.Y2 = (int)(initialY + maxHalfscenceY * -canvasZZY);
			}
			else if ((canvasYYZ > canvasYYX && canvasYYZ < canvasYYY) || (canvasYYZ < canvasYYX && canvasYYZ > canvasYYY)) // plane XZ is overwritten
			{
                _yLine.X1 = initialX;
                _yLine.X2 = (int)(initialX + maxHalfscenceY * canvasXXZ);
                _yLine.Y1 = initialY;
                _yLine.Y2 = (int)(initialY + maxHalfscenceY * -canvasZZZ);
			}


            //Check for planes XY YZ XZ
			if (canvasYYX < canvasYYY && canvasYYX < canvasYYZ)												// XY is overwritten		                                   

			{
                _zLine.X1 = initialX;
                _zLine.X2 = (int)(initialX + maxHalfscenceY * canvasXXX);
                _zLine.Y1 = initialY;
                _zLine.Y2 = (int)(initialY + maxHalfscenceY * -canvasZZX);
			}
			else if (canvasYYY < canvasYYX && canvasYYY < canvasYYZ)									   // YZ is overwritten
			{
                _xLine.X1 = initialX;
                _xLine.X2 = (int)(initialX + maxHalfscenceY * canvasXXY);
                _xLine.Y1 = initialY;
                _xLine.Y2 = (int)(initialY + maxHalfscenceY * -canvasZZY);
        	}
			else if (canvasYYZ < canvasYYX && canvasYYZ < canvasYYY)									  // XZ is overwritten
			{
                _yLine.X1 = initialX;
                _yLine.X2 = (int)(initialX + maxHalfscenceY * canvasXXZ);
                _yLine.Y1 = initialY;
                _yLine.Y2 = (int)(initialY + maxHalfscenceY * -canvasZZZ);
			}
            #endregion Lines drawing

			// The Total column shows the raw magnitude; the components here are the normalised
			// ones.
			_txtAccX.Text = String.Format("{0:0.00}", _acc[0]);
			_txtAccY.Text = String.Format("{0:0.00}", _acc[1]);
			_txtAccZ.Text = String.Format("{0:0.00}", _acc[2]);
            _txtAcc.Text = String.Format("{0:0.00}", accSum);
			_txtAccXTrue.Text = String.Format("{0:0.00}", Flx);
			_txtAccYTrue.Text = String.Format("{0:0.00}", Fly);
			_txtAccZTrue.Text = String.Format("{0:0.00}", Flz);

			// Shown in rad/s, since SetRealTimeValue converts from degrees.
			_txtGyrX.Text = String.Format("{0:0.00}", _gyr[0]);
            _txtGyrY.Text = String.Format("{0:0.00}", _gyr[1]);
            _txtGyrZ.Text = String.Format("{0:0.00}", _gyr[2]);

            _txtMagX.Text = String.Format("{0:0.00}", _mag[0]);
            _txtMagY.Text = String.Format("{0:0.00}", _mag[1]);
            _txtMagZ.Text = String.Format("{0:0.00}", _mag[2]);
		    _txtFlxX.Text = String.Format("{0:0.00}", magSum);

            // 57.2957795… is 180/π, converting radians to degrees.
            _txtEulX.Text = String.Format("{0:0.0}", roll * 57.2957795130823208);		
            _txtEulY.Text = String.Format("{0:0.0}", pitch * 57.2957795130823208);
            _txtEulZ.Text = String.Format("{0:0.0}", yaw * 57.2957795130823208);

         	_txtYaw.Text = String.Format("{0:0.0}", yaw1 * 57.2957795130823208);
		    _txtPitch.Text = String.Format("{0:0.0}", anx * 57.2957795130823208);
			_txtRoll.Text = String.Format("{0:0.0}", any * 57.2957795130823208);

            _txtTiltX.Text = String.Format("{0:0.0}", anx1 * 57.2957795130823208);
            _txtTiltY.Text = String.Format("{0:0.0}", any1 * 57.2957795130823208);
            _txtTiltZ.Text = String.Format("{0:0.0}", anz * 57.2957795130823208);

            _txtVelX.Text = String.Format("{0:0.00}", velX);
            _txtVelY.Text = String.Format("{0:0.00}", velY);
            _txtVelZ.Text = String.Format("{0:0.00}", velZ);

            _txtDistX.Text = String.Format("{0:0.00}", distX);
            _txtDistY.Text = String.Format("{0:0.00}", distY);
            _txtDistZ.Text = String.Format("{0:0.00}", distZ);
		}
	}
}
