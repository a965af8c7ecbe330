/*
 * Turns each incoming sensor sample into an orientation quaternion and redraws a live view of it.
 * SetRealTimeValue stores the sample's timestep and field readings, runs FilterImu to step the
 * quaternion held in _sEq1.._sEq4, then blocks while RefreshChart runs on the UI thread.
 * RefreshChart compares the current quaternion with the reference captured by Reset, projects
 * three axis pointers onto the grid, removes predicted gravity from the stored acceleration,
 * integrates velocity and distance, and writes every value into the text blocks. InitializeChart
 * must run before the first sample, because RefreshChart moves the lines it creates. Update and
 * FilterMems step the same quaternion using magnetometer input as well.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using System.Windows.Shapes;

namespace Privivia.ObdeRex.Controls
{
    public partial class RealTime3DCanvasControl
    {
        #region Data Members
        /// <summary>
        /// Current orientation estimate as a unit quaternion, scalar part first; it starts at
        /// identity (1,0,0,0) and every filter step advances and renormalizes it.
        /// </summary>
        private double _sEq1 = 1.0f, _sEq2, _sEq3, _sEq4;
        /// <summary>
        /// Reference orientation that RefreshChart measures against; Reset copies the current
        /// estimate here, so the relative angles read zero at that moment.
        /// </summary>
        private double _aEq1 = 1.0f, _aEq2, _aEq3, _aEq4;
        /// <summary>
        /// Earth magnetic reference split into a horizontal part (_bX) and a vertical part (_bZ);
        /// FilterMems reads them for its field error and rewrites them afterwards, so each call
        /// compares against the previous call's reference.
        /// </summary>
        private double _bX = 1, _bZ;
        /// <summary>
        /// Timestep in seconds for every integration; SetRealTimeValue overwrites it per sample,
        /// and Update uses whatever value was stored last.
        /// </summary>
        private double _deltaT = 0.005;
        /// <summary>
        /// Gyroscope bias estimate, changed only by FilterMems; it starts at zero and FilterMems
        /// subtracts it from the rates it stores for display.
        /// </summary>
        private double _wBx, _wBy, _wBz;
        /// <summary>
        /// Magnitudes computed in SetRealTimeValue and shown unchanged by RefreshChart.
        /// </summary>
        private double magSum, accSum;
        private const double GyroMeasError = 5.0f;
        /// <summary>
        /// Gradient step gain: sqrt(1/4) × 5° in radians = 0.5 × 0.0873 ≈ 0.0436 rad/s; a larger
        /// value pulls the estimate toward the accelerometer faster but passes more of its noise.
        /// </summary>
        private readonly double _beta = Math.Sqrt(1.0f / 4.0f) *
                                        (GyroMeasError * Math.PI * (1.0 / 180.0));
        private const double GyroBiasDrift = 0.2;
        /// <summary>
        /// Bias learning rate: sqrt(3/4) × 0.2° in radians ≈ 0.866 × 0.00349 ≈ 0.00302 rad/s.
        /// </summary>
        private readonly double _zeta = Math.Sqrt(3.0f / 4.0f) *
                                        (GyroBiasDrift * Math.PI * (1.0 / 180.0));
        /// <summary>
        /// Axis pointers stay null until InitializeChart creates them, so RefreshChart needs that
        /// call first.
        /// </summary>
        private Line _xLine, _yLine, _zLine;
        double aaFrameX0, aaFrameY0, aaFrameZ0, aaFrameX, aaFrameY, aaFrameZ;
        double avFrameX0, avFrameY0, avFrameZ0, avFrameX, avFrameY, avFrameZ;
        double apFrameX, apFrameY, apFrameZ;

        /// <summary>
        /// Running velocity and distance from RefreshChart's integration; only Reset zeroes them.
        /// </summary>
        double velX, velY, velZ, velTot;
        double distX, distY, distZ, distTot;
        const double Deg2Rad = 0.0174532925;

        /// <summary>
        /// Last unit accelerometer vector and rates stored by a filter step, plus the magnetometer
        /// readings from SetRealTimeValue, kept for RefreshChart to display.
        /// </summary>
        readonly double[] _acc = new double[3];
        readonly double[] _gyr = new double[3];
        readonly double[] _mag = new double[3];
        #endregion

        public RealTime3DCanvasControl()
        {
            InitializeComponent();
        }

        #region Chart Control members

        /// <summary>
        /// Adds the green, blue and red pointers to the grid in that order, which fixes their
        /// drawing order; a second call adds three more lines, and RefreshChart then moves only the
        /// newest ones.
        /// </summary>
        public override void InitializeChart()
        {
            _xLine = new Line { Stroke = new SolidColorBrush(Colors.Green), StrokeThickness = 3 };
            _yLine = new Line { Stroke = new SolidColorBrush(Colors.Blue), StrokeThickness = 3 };
            _zLine = new Line { Stroke = new SolidColorBrush(Colors.Red), StrokeThickness = 3 };
            canvas.Children.Add(_xLine);
            canvas.Children.Add(_yLine);
            canvas.Children.Add(_zLine);
        }

        public override void AddPlot(ISensor sensor, params object[] arguments)
        {
        }

        public override void RemovePlot(ISensor sensor)
        {
        }

        /// <summary>
        /// Clears only the reference and the integrated motion; the current quaternion and gyro
        /// bias keep running. Right after this call conj(current) ⊗ reference is the identity, so
        /// every relative angle reads 0 until the sensor moves.
        /// </summary>
        public override void Reset()
        {
            _aEq1 = _sEq1;
            _aEq2 = _sEq2;
            _aEq3 = _sEq3;
            _aEq4 = _sEq4;

            velTot = 0;
            velX = 0;
            velY = 0;
            velZ = 0;
            distTot = 0;
            distX = 0;
            distY = 0;
            distZ = 0;
        }

        /// <summary>
        /// Single x,y points are rejected; samples reach this chart only through SetRealTimeValue.
        /// </summary>
        public override void SetValue(ISensor sensor, double x, double y)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads data[1]..data[6] as boxed float values and data[7]..data[9] as numbers convertible
        /// to Int16; data[0] is never read. It runs one filter step and then blocks until the
        /// redraw is done, so a caller feeding samples from a worker thread is paced by the UI
        /// thread.
        /// </summary>
        public void SetRealTimeValue(object[] data, double deltaT)
        {
            // Stored before filtering because FilterImu and RefreshChart both integrate over it,
            // e.g. 0.005 s for a 200 Hz stream.
            _deltaT = deltaT;

            // Casting an object to float unboxes it, so these elements must be boxed floats
            // exactly; a boxed double or int throws InvalidCastException.
            var gyrX = Deg2Rad * (float) data[4];
            var gyrY = Deg2Rad * (float) data[5];
            var gyrZ = Deg2Rad * (float) data[6];
            var accX = (float) data[1];
            var accY = (float) data[2];
            var accZ = (float) data[3];
            // Convert.ToInt16 accepts any IConvertible number, rounds fractions to the nearest
            // even integer and throws OverflowException outside -32768..32767.
            var magX = Convert.ToInt16(data[7]);
            var magY = Convert.ToInt16(data[8]);
            var magZ = Convert.ToInt16(data[9]);
            _mag[0] = magX;
            _mag[1] = magY;
            _mag[2] = magZ;
            // Magnitude of the raw field readings, shown in _txtFlxX.
            magSum = Math.Sqrt(magX * magX + magY * magY + magZ * magZ);
            // Magnitude of the three values read from data[1]..data[3], shown in _txtAcc.
            accSum = Math.Sqrt(accX * accX + accY * accY + accZ * accZ);

            // The filter step must finish before the redraw, since RefreshChart reads the _acc,
            // _gyr and quaternion values it writes.
            FilterImu(gyrX, gyrY, gyrZ, accX, accY, accZ);
            RefreshChartDispatcher();
        }

        private void RefreshChartDispatcher()
        {
            // Dispatcher.Invoke runs RefreshChart synchronously on the control's UI thread, so UI
            // elements are touched only there, and this caller cannot change the fields
            // mid-refresh.
            Dispatcher.Invoke(RefreshChart);
        }

        /// <summary>
        /// Advances _sEq by one step. The quaternion rate from the first three arguments, in rad/s,
        /// is corrected by _beta times the unit gradient of the gap between the gravity direction
        /// that _sEq predicts and the normalized last three arguments. The result is integrated
        /// over _deltaT and renormalized.
        /// </summary>
        void FilterImu(double gyrX, double gyrY, double gyrZ,
            double accX, double accY, double accZ)
        {

            double[] hatDot = new double[4];

            double halfSEq1 = 0.5f * _sEq1;
            double halfSEq2 = 0.5f * _sEq2;
            double halfSEq3 = 0.5f * _sEq3;
            double halfSEq4 = 0.5f * _sEq4;
            double twoSEq1 = 2.0f * _sEq1;
            double twoSEq2 = 2.0f * _sEq2;
            double twoSEq3 = 2.0f * _sEq3;

            // Product 0.5 × q ⊗ (0, gx, gy, gz), the turn rate from the gyro alone; with q at
            // identity it is (0, gx/2, gy/2, gz/2).
            hatDot[0] = -halfSEq2 * gyrX - halfSEq3 * gyrY - halfSEq4 * gyrZ;
            hatDot[1] = halfSEq1 * gyrX + halfSEq3 * gyrZ - halfSEq4 * gyrY;
            hatDot[2] = halfSEq1 * gyrY - halfSEq2 * gyrZ + halfSEq4 * gyrX;
            hatDot[3] = halfSEq1 * gyrZ + halfSEq2 * gyrY - halfSEq3 * gyrX;


            // Only direction matters to the error, so the vector is scaled to length 1; e.g. (0,
            // 0, 2) becomes (0, 0, 1).
            var norm = Math.Sqrt(accX*accX + accY*accY + accZ*accZ);
            if (norm == 0.0) return;
            accX /= norm;
            accY /= norm;
            accZ /= norm;

            // Predicted gravity (2(q2q4−q1q3), 2(q1q2+q3q4), 1−2q2²−2q3²) minus the measurement;
            // at identity the prediction is (0,0,1), so a measured (0,0,1) gives zero error.
            var f1 = twoSEq2 * _sEq4 - twoSEq1 * _sEq3 - accX;
            var f2 = twoSEq1 * _sEq2 + twoSEq3 * _sEq4 - accY;
            var f3 = 1 - twoSEq2 * _sEq2 - twoSEq3 * _sEq3 - accZ;

            // Jacobian entries 2q3, 2q4, 2q1 and 2q2, with 4q2 and 4q3 in the third row; gradient1 to
            // gradient4 are the transposed Jacobian times the error, the gradient entries for q1,
            // q2, q3 and q4 in that order.
            var j11or24 = twoSEq3;
            var j12or23 = 2*_sEq4;
            var j13or22 = twoSEq1;
            var j14or21 = twoSEq2;

            var j32 = 2 * j14or21 ;
            var j33 = 2 * j11or24;
            var gradient1 = j14or21 * f2 - j11or24 * f1;
            var gradient2 = j12or23 * f1 + j13or22 * f2 - j32 * f3;
            var gradient3 = j12or23 * f2 - j33 * f3 - j13or22 * f1;
            var gradient4 = j14or21 * f1 + j11or24 * f2;
            // Scaling the gradient to unit length means _beta alone sets how far one step
            // corrects, whatever the size of the error.
            norm = Math.Sqrt(gradient1*gradient1 + gradient2*gradient2 + gradient3*gradient3 + gradient4*gradient4);
            if (norm == 0.0) norm = 1.0;
            gradient1 /= norm;
            gradient2 /= norm;
            gradient3 /= norm;
            gradient4 /= norm;

            // Subtracting the gradient moves the estimate toward the orientation whose predicted
            // gravity matches the measurement; each component pairs with its own rate term.
            _sEq1 += (hatDot[0] - _beta*gradient1)*_deltaT;
            _sEq2 += (hatDot[1] - _beta*gradient2)*_deltaT;
            _sEq3 += (hatDot[2] - _beta*gradient3)*_deltaT;
            _sEq4 += (hatDot[3] - _beta*gradient4)*_deltaT;

            // Euler integration lets the length drift away from 1; renormalizing keeps _sEq a
            // valid rotation for the formulas in RefreshChart.
            norm = Math.Sqrt(_sEq1*_sEq1 + _sEq2*_sEq2 + _sEq3*_sEq3 + _sEq4*_sEq4);
            _sEq1 /= norm;
            _sEq2 /= norm;
            _sEq3 /= norm;
            _sEq4 /= norm;
            _acc[0] = accX;
            _acc[1] = accY;
            _acc[2] = accZ;
            _gyr[0] = gyrX;
            _gyr[1] = gyrY;
            _gyr[2] = gyrZ;
        }

        /// <summary>
        /// Same step as FilterImu, with a magnetometer term and gyro bias tracking added. The error
        /// gains three rows that compare the field predicted from _bX and _bZ with the normalized
        /// reading. The gradient is then turned into an angular-rate error that accumulates into
        /// _wBx.._wBz at rate _zeta. The bias-corrected rates drive the quaternion step, and the
        /// reading rotated by the new estimate gives the next _bX and _bZ.
        /// </summary>
        private void FilterMems(double gyrX, double gyrY, double gyrZ, 
            double accX, double accY, double accZ, 
            double magX, double magY, double magZ)
        {
            double halfSEq1 = 0.5f * _sEq1;
            double halfSEq2 = 0.5f * _sEq2;
            double halfSEq3 = 0.5f * _sEq3;
            double halfSEq4 = 0.5f * _sEq4;
            double twoSEq1 = 2.0f * _sEq1;
            double twoSEq2 = 2.0f * _sEq2;
            double twoSEq3 = 2.0f * _sEq3;
            double twoSEq4 = 2.0f * _sEq4;
            double twob_x = 2.0f * _bX;
            double twob_z = 2.0f * _bZ;
            double twob_xSEq1 = 2.0f * _bX * _sEq1;
            double twob_xSEq2 = 2.0f * _bX * _sEq2;
            double twob_xSEq3 = 2.0f * _bX * _sEq3;
            double twob_xSEq4 = 2.0f * _bX * _sEq4;
            double twob_zSEq1 = 2.0f * _bZ * _sEq1;
            double twob_zSEq2 = 2.0f * _bZ * _sEq2;
            double twob_zSEq3 = 2.0f * _bZ * _sEq3;
            double twob_zSEq4 = 2.0f * _bZ * _sEq4;
            double SEq_1SEq_3 = _sEq1 * _sEq3;
            double SEq_2SEq_4 = _sEq2 * _sEq4;

            double norm = Math.Sqrt(accX * accX + accY * accY + accZ * accZ);
            if (norm == 0.0) return;
            accX /= norm;
            accY /= norm;
            accZ /= norm;
            norm = Math.Sqrt(magX * magX + magY * magY + magZ * magZ);
            magX /= norm;
            magY /= norm;
            magZ /= norm;
            var twoMx = 2*magX;
            var twoMy = 2*magY;
            var twoMz = 2*magZ;

            double f1 = twoSEq2*_sEq4 - twoSEq1*_sEq3 - accX;
            double f2 = twoSEq1*_sEq2 + twoSEq3*_sEq4 - accY;
            double f3 = 1 - twoSEq2*_sEq2 - twoSEq3*_sEq3 - accZ;
            double f4 = twob_x*(0.5f - _sEq3*_sEq3 - _sEq4*_sEq4) + twob_z*(SEq_2SEq_4 - SEq_1SEq_3) - magX;
            double f5 = twob_x*(_sEq2*_sEq3 - _sEq1*_sEq4) + twob_z*(_sEq1*_sEq2 + _sEq3*_sEq4) - magY;
            double f6 = twob_x*(SEq_1SEq_3 + SEq_2SEq_4) + twob_z*(0.5f - _sEq2*_sEq2 - _sEq3*_sEq3) - magZ;

            var j11or24 = twoSEq3;
            var j12or23 = twoSEq4;
            var j13or22 = twoSEq1;
            var j14or21 = twoSEq2;
            var j32 = 2.0f * j14or21;
            var j33 = 2.0f * j11or24;
            var j41 = twob_zSEq3;
            var j42 = twob_zSEq4;
            var j43 = 2.0f * twob_xSEq3 + twob_zSEq1;
            var j44 = 2.0f * twob_xSEq4 - twob_zSEq2;
            var j51 = twob_xSEq4 - twob_zSEq2;
            var j52 = twob_xSEq3 + twob_zSEq1;
            var j53 = twob_xSEq2 + twob_zSEq4;
            var j54 = twob_xSEq1 - twob_zSEq3;
            var j61 = twob_xSEq3;
            var j62 = twob_xSEq4 - 2.0f * twob_zSEq2;
            var j63 = twob_xSEq1 - 2.0f * twob_zSEq3;
            var j64 = twob_xSEq2;

            var gradient1 = j14or21 * f2 - j11or24 * f1 - j41 * f4 - j51 * f5 + j61 * f6;
            var gradient2 = j12or23 * f1 + j13or22 * f2 - j32 * f3 + j42 * f4 + j52 * f5 + j62 * f6;
            var gradient3 = j12or23 * f2 - j33 * f3 - j13or22 * f1 - j43 * f4 + j53 * f5 + j63 * f6;
            var gradient4 = j14or21 * f1 + j11or24 * f2 - j44 * f4 - j54 * f5 + j64 * f6;
            norm = Math.Sqrt(gradient1 * gradient1 + gradient2 * gradient2 + gradient3 * gradient3 + gradient4 * gradient4);
            if (norm == 0.0) norm = 1.0;
            gradient1 /= norm;
            gradient2 /= norm;
            gradient3 /= norm;
            gradient4 /= norm;

            // Twice conj(q) ⊗ gradient: the gradient expressed as an angular-rate error about each
            // axis.
            var wErrX = twoSEq1 * gradient2 - twoSEq2 * gradient1 - twoSEq3 * gradient4 + twoSEq4 * gradient3;
            var wErrY = twoSEq1 * gradient3 + twoSEq2 * gradient4 - twoSEq3 * gradient1 - twoSEq4 * gradient2;
            var wErrZ = twoSEq1 * gradient4 - twoSEq2 * gradient3 + twoSEq3 * gradient2 - twoSEq4 * gradient1;

            // The bias grows by error × _deltaT × _zeta per call; e.g. an error of 1 at 0.005 s
            // adds about 0.0000151 rad/s, so the bias follows only slow drift.
            _wBx += wErrX * _deltaT * _zeta;
            _wBy += wErrY * _deltaT * _zeta;
            _wBz += wErrZ * _deltaT * _zeta;
            gyrX -= _wBx;
            gyrY -= _wBy;
            gyrZ -= _wBz;
            var hatDot1 = -halfSEq2*gyrX - halfSEq3*gyrY - halfSEq4*gyrZ;
            var hatDot2 = halfSEq1*gyrX + halfSEq3*gyrZ - halfSEq4*gyrY;
            var hatDot3 = halfSEq1*gyrY - halfSEq2*gyrZ + halfSEq4*gyrX;
            var hatDot4 = halfSEq1*gyrZ + halfSEq2*gyrY - halfSEq3*gyrX;
            _sEq1 += (hatDot1 - _beta*gradient1)*_deltaT;
            _sEq2 += (hatDot2 - _beta*gradient2)*_deltaT;
            _sEq3 += (hatDot3 - _beta*gradient3)*_deltaT;
            _sEq4 += (hatDot4 - _beta*gradient4)*_deltaT;
            norm = Math.Sqrt(_sEq1*_sEq1 + _sEq2*_sEq2 + _sEq3*_sEq3 + _sEq4*_sEq4);
            _sEq1 /= norm;
            _sEq2 /= norm;
            _sEq3 /= norm;
            _sEq4 /= norm;
            var SEq_1SEq_2 = _sEq1 * _sEq2;
            SEq_1SEq_3 = _sEq1 * _sEq3;
            var SEq_1SEq_4 = _sEq1 * _sEq4;
            var SEq_3SEq_4 = _sEq3 * _sEq4;
            var SEq_2SEq_3 = _sEq2 * _sEq3;
            SEq_2SEq_4 = _sEq2 * _sEq4;

            // Doubled magnetometer reading rotated by the updated estimate into the earth frame.
            var hx = twoMx * (0.5 - _sEq3 * _sEq3 - _sEq4 * _sEq4) +
                           twoMy * (SEq_2SEq_3 - SEq_1SEq_4) +
                           twoMz * (SEq_2SEq_4 + SEq_1SEq_3);

            var hy = twoMx * (SEq_2SEq_3 + SEq_1SEq_4) + twoMy * (0.5 - _sEq2 * _sEq2 - _sEq4 * _sEq4) +
                           twoMz * (SEq_3SEq_4 - SEq_1SEq_2);

            var hz = twoMx * (SEq_2SEq_4 - SEq_1SEq_3) + twoMy * (SEq_3SEq_4 + SEq_1SEq_2) +
                           twoMz * (0.5 - _sEq2 * _sEq2 - _sEq3 * _sEq3);

            // The horizontal part goes to _bX alone, so the reference has no y component; the next
            // call compares against it.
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
        /// Same gradient-and-gyro step with a magnetometer term, but the earth field reference is
        /// rebuilt from the current estimate on every call instead of being kept in fields, and no
        /// bias is tracked. It returns with nothing changed when either vector has zero length, and
        /// it integrates over the last stored _deltaT.
        /// </summary>
        public void Update(double gx, double gy, double gz, double ax, double ay, double az, double mx, double my, double mz)
        {
            double twoSEq1 = 2.0f * _sEq1;
            double twoSEq2 = 2.0f * _sEq2;
            double twoSEq3 = 2.0f * _sEq3;
            double twoSEq4 = 2.0f * _sEq4;
            double twoSEq1SEq3 = 2.0f * _sEq1 * _sEq3;
            double twoSEq3SEq4 = 2.0f * _sEq3 * _sEq4;
            double SEq_1SEq_1 = _sEq1 * _sEq1;
            double SEq_1SEq_2 = _sEq1 * _sEq2;
            double SEq_1SEq_3 = _sEq1 * _sEq3;
            double SEq_1SEq_4 = _sEq1 * _sEq4;
            double SEq_2SEq_2 = _sEq2 * _sEq2;
            double SEq_2SEq_3 = _sEq2 * _sEq3;
            double SEq_2SEq_4 = _sEq2 * _sEq4;
            double SEq_3SEq_3 = _sEq3 * _sEq3;
            double SEq_3SEq_4 = _sEq3 * _sEq4;
            double SEq_4SEq_4 = _sEq4 * _sEq4;
            double normalize;
            double f1, f2, f3, f4, f5, f6;
            double twoSEq1mx, twoSEq1my, twoSEq1mz, twoSEq2mx;
            double hx, hy, twob_x, twob_z, fourb_x, fourb_z;
            double dSEq_1, dSEq_2, dSEq_3, dSEq_4;
            double qDot1, qDot2, qDot3, qDot4;

            normalize = Math.Sqrt(ax * ax + ay * ay + az * az); // normalise the accelerometer measurement
            if (normalize == 0.0f) return; // handle NaN
            normalize = 1.0f / normalize;
            ax *= normalize;
            ay *= normalize;
            az *= normalize;
            normalize = Math.Sqrt(mx * mx + my * my + mz * mz); // normalise the magnetometer measurement
            if (normalize == 0.0f) return; // handle NaN
            normalize = 1.0f / normalize;
            mx *= normalize;
            my *= normalize;
            mz *= normalize;
            twoSEq1mx = 2.0f * _sEq1 * mx;
            twoSEq1my = 2.0f * _sEq1 * my;
            twoSEq1mz = 2.0f * _sEq1 * mz;
            twoSEq2mx = 2.0f * _sEq2 * mx;

            // reference direction of the earth's magnetic field
            hx = mx * SEq_1SEq_1 - twoSEq1my * _sEq4 + twoSEq1mz * _sEq3 + mx * SEq_2SEq_2 +
                 twoSEq2 * my * _sEq3 + twoSEq2 * mz * _sEq4 - mx * SEq_3SEq_3 - mx * SEq_4SEq_4;
            hy = twoSEq1mx * _sEq4 + my * SEq_1SEq_1 - twoSEq1mz * _sEq2 + twoSEq2mx * _sEq3 -
                 my * SEq_2SEq_2 + my * SEq_3SEq_3 + twoSEq3 * mz * _sEq4 - my * SEq_4SEq_4;
            // Horizontal length of the rotated reading; together with the vertical part below, it
            // forms a reference with no y component.
            twob_x = Math.Sqrt(hx * hx + hy * hy);
            twob_z = -twoSEq1mx * _sEq3 + twoSEq1my * _sEq2 + mz * SEq_1SEq_1 + twoSEq2mx * _sEq4 -
                     mz * SEq_2SEq_2 + twoSEq3 * my * _sEq4 - mz * SEq_3SEq_3 + mz * SEq_4SEq_4;
            fourb_x = 2.0f * twob_x;
            fourb_z = 2.0f * twob_z;

            f1 = 2.0f * SEq_2SEq_4 - twoSEq1SEq3 - ax; // compute the objective function
            f2 = 2.0f * SEq_1SEq_2 + twoSEq3SEq4 - ay;
            f3 = 1.0f - 2.0f * SEq_2SEq_2 - 2.0f * SEq_3SEq_3 - az;
            // Rows f4..f6 compare the field predicted from that reference with the normalized
            // reading, next to gravity rows f1..f3.
            f4 = twob_x * (0.5f - SEq_3SEq_3 - SEq_4SEq_4) + twob_z * (SEq_2SEq_4 - SEq_1SEq_3) - mx;
            f5 = twob_x * (SEq_2SEq_3 - SEq_1SEq_4) + twob_z * (SEq_1SEq_2 + SEq_3SEq_4) - my;
            f6 = twob_x * (SEq_1SEq_3 + SEq_2SEq_4) + twob_z * (0.5f - SEq_2SEq_2 - SEq_3SEq_3) - mz;

            // Gradient of the six-row error, the transposed Jacobian times f, one entry per
            // quaternion component.
            dSEq_1 = -twoSEq3 * f1 + twoSEq2 * f2 - twob_z * _sEq3 * f4 +
                     (-twob_x * _sEq4 + twob_z * _sEq2) * f5 + twob_x * _sEq3 * f6;
            dSEq_2 = twoSEq4 * f1 + twoSEq1 * f2 - 4.0f * _sEq2 * f3 + twob_z * _sEq4 * f4 +
                     (twob_x * _sEq3 + twob_z * _sEq1) * f5 + (twob_x * _sEq4 - fourb_z * _sEq2) * f6;
            dSEq_3 = -twoSEq1 * f1 + twoSEq4 * f2 - 4.0f * _sEq3 * f3 + (-fourb_x * _sEq3 - twob_z * _sEq1) * f4 +
                     (twob_x * _sEq2 + twob_z * _sEq4) * f5 + (twob_x * _sEq1 - fourb_z * _sEq3) * f6;
            dSEq_4 = twoSEq2 * f1 + twoSEq3 * f2 + (-fourb_x * _sEq4 + twob_z * _sEq2) * f4 +
                     (-twob_x * _sEq1 + twob_z * _sEq3) * f5 + twob_x * _sEq2 * f6;

            normalize = 1.0f / Math.Sqrt(dSEq_1 * dSEq_1 + dSEq_2 * dSEq_2 + dSEq_3 * dSEq_3 + dSEq_4 * dSEq_4); // normalise the gradient
            dSEq_1 *= normalize;
            dSEq_2 *= normalize;
            dSEq_3 *= normalize;
            dSEq_4 *= normalize;

            // Gyro rate minus _beta times the unit gradient, as in FilterImu; the rates are used
            // without bias correction.
            qDot1 = 0.5f * (-_sEq2 * gx - _sEq3 * gy - _sEq4 * gz) - _beta * dSEq_1;
            qDot2 = 0.5f * (_sEq1 * gx + _sEq3 * gz - _sEq4 * gy) - _beta * dSEq_2;
            qDot3 = 0.5f * (_sEq1 * gy - _sEq2 * gz + _sEq4 * gx) - _beta * dSEq_3;
            qDot4 = 0.5f * (_sEq1 * gz + _sEq2 * gy - _sEq3 * gx) - _beta * dSEq_4;
            _sEq1 += qDot1 * _deltaT;
            _sEq2 += qDot2 * _deltaT;
            _sEq3 += qDot3 * _deltaT;
            _sEq4 += qDot4 * _deltaT;

            normalize = 1.0f / Math.Sqrt(_sEq1 * _sEq1 + _sEq2 * _sEq2 + _sEq3 * _sEq3 + _sEq4 * _sEq4);
            _sEq1 *= normalize;
            _sEq2 *= normalize;
            _sEq3 *= normalize;
            _sEq4 *= normalize;
            // Stores the normalized accelerometer vector and the rates for display, as the other
            // steps do.
            _acc[0] = ax;
            _acc[1] = ay;
            _acc[2] = az;
            _gyr[0] = gx;
            _gyr[1] = gy;
            _gyr[2] = gz;
        }

        /// <summary>
        /// Reads the latest filter state and sample, then moves the pointers and fills the text
        /// blocks. It derives the relative orientation, gravity-free acceleration, integrated
        /// motion and angles along the way. It runs on the UI thread through
        /// RefreshChartDispatcher.
        /// </summary>
        void RefreshChart()
        {
            // Get canvas midpoint and line length
            double midX = canvas.ActualWidth / 2;
            double midY = canvas.ActualHeight / 2;
            // Pointer length is 80% of half the grid height; e.g. a 400-pixel-high grid gives midY
            // 200 and len 160, and the width does not limit it.
            int len = (int)(0.8 * midY);
            
            #region Quaternion operations

            // Quaternion product of Eq and Eq0
            var q1 = _sEq1;
            // Negating the vector part conjugates the current estimate, so n = conj(s) ⊗ a is the
            // rotation between the estimate and the reference stored by Reset; when the two are
            // equal, n is (1,0,0,0).
            var q2 = -_sEq2;
            var q3 = -_sEq3;
            var q4 = -_sEq4;
            double n1 = q1 * _aEq1 - q2 * _aEq2 - q3 * _aEq3 - q4 * _aEq4;
            double n2 = q1 * _aEq2 + q2 * _aEq1 + q3 * _aEq4 - q4 * _aEq3;
            double n3 = q1 * _aEq3 - q2 * _aEq4 + q3 * _aEq1 + q4 * _aEq2;
            double n4 = q1 * _aEq4 + q2 * _aEq3 - q3 * _aEq2 + q4 * _aEq1;
            #endregion

            // Gravity direction in the board frame
            var gravityX = 2 * (_sEq2 * _sEq4 - _sEq1 * _sEq3);
            var gravityY = 2 * (_sEq1 * _sEq2 + _sEq3 * _sEq4);
            var gravityZ = _sEq1 * _sEq1 - _sEq2 * _sEq2 - _sEq3 * _sEq3 + _sEq4 * _sEq4;

            // Remove effects of gravity
            var accX = (_acc[0] - gravityX) * 9.81;
            // _acc has unit length, so the difference is in g, and 9.81 turns it into m/s²; a
            // measured (0,0,1) against a predicted (0,0,1) gives 0 on every axis.
            var accY = (_acc[1] - gravityY) * 9.81;
            var accZ = (_acc[2] - gravityZ) * 9.81;

            #region Kinematical equations

            // Ignore tiny velocity increments
            var dv = accX * _deltaT;
            // The comparison is strict, so with _deltaT 0.005 an axis needs more than 2 m/s² to
            // count: 1.5 gives 0.0075 and is dropped, 3 gives 0.015 and is added.
            if (Math.Abs(dv) > 0.01)
            {
                velX = velX + dv;
            }

            dv = accY * _deltaT;
            if (Math.Abs(dv) > 0.01)
            {
                velY = velY + dv;
            }

            dv = accZ * _deltaT;
            if (Math.Abs(dv) > 0.01)
            {
                velZ = velZ + dv;
            }

            // Integrate velocity to get distance travelled
            distX = distX + (velX * _deltaT);
            // Distance has no dead band, so any leftover velocity keeps it growing every sample
            // until Reset; e.g. 0.1 m/s at 0.005 s adds 0.0005 m per sample.
            distY = distY + (velY * _deltaT);
            distZ = distZ + (velZ * _deltaT);
            #endregion

            #region Euler angles

            // Convert to Euler angles
            var eulX = Math.Atan2(2 * n3 * n4 - 2 * n1 * n2, 2 * n1 * n1 + 2 * n4 * n4 - 1);
            // Angles of the relative rotation n, so they follow Reset. eulX and eulZ come from
            // Atan2 and span ±180°, while eulY comes from Asin and spans only ±90°; at identity
            // all three are 0.
            var eulY = -Math.Asin(2 * n2 * n4 + 2 * n1 * n3);
            var eulZ = Math.Atan2(2 * n2 * n3 - 2 * n1 * n4, 2 * n1 * n1 + 2 * n2 * n2 - 1);

            // Yaw and the angles below use the current estimate and its gravity vector directly,
            // so Reset does not affect them.
            var yaw = Math.Atan2(2 * (_sEq2 * _sEq3 - _sEq1 * _sEq4), 2 * _sEq1 * _sEq1 + 2 * _sEq2 * _sEq2 - 1);
            // The square root is never negative, so pitch equals tiltX and roll equals tiltY
            // whenever the denominator is nonzero.
            var pitch = Math.Atan(gravityX / Math.Sqrt(gravityY * gravityY + gravityZ * gravityZ));
            var roll = Math.Atan(gravityY / Math.Sqrt(gravityX * gravityX + gravityZ * gravityZ));
            var tiltX = Math.Atan2(gravityX, Math.Sqrt(gravityY * gravityY + gravityZ * gravityZ));
            var tiltY = Math.Atan2(gravityY, Math.Sqrt(gravityX * gravityX + gravityZ * gravityZ));
            var tiltZ = Math.Atan2(gravityZ, Math.Sqrt(gravityX * gravityX + gravityY * gravityY));

            #endregion

            #region Display axes pointers

            // Rotation-matrix terms of n for each pointer: the first two become screen
            // coordinates, and the third decides which tier below places that pointer.
            var ax1 = 2 * (n3 * n4 - n1 * n2);
            var ax2 = 2 * (n2 * n3 + n1 * n4);
            var ax3 = 2 * (n3 * n4 + n1 * n2);

            var ay1 = 2 * n1 * n1 - 1 + 2 * n4 * n4;
            var ay2 = 2 * (n2 * n4 - n1 * n3);
            var ay3 = 2 * (n2 * n3 - n1 * n4);

            var az1 = 2 * (n2 * n4 + n1 * n3);
            var az2 = 2 * n1 * n1 - 1 + 2 * n2 * n2;
            var az3 = 2 * n1 * n1 - 1 + 2 * n3 * n3;

            // Three tiers place the pointers with the largest, middle and smallest third value;
            // ay3 selects _zLine, az3 _xLine and ax3 _yLine. With distinct values each pointer is
            // set once per refresh, but ties can leave a pointer at its previous coordinates; at
            // identity ax3 and ay3 are both 0, so only _xLine moves.
            if (ay3 > az3 && ay3 > ax3)
            {
                _zLine.X1 = midX;
                // Screen x adds the second value; screen y subtracts the first because WPF y grows
                // downward; results are cut to whole pixels. For example, az2 = 1 and az1 = 0 with
                // len 160 puts the tip 160 pixels right of center.
                _zLine.X2 = (int)(midX + len * az2);
                _zLine.Y1 = midY;
                _zLine.Y2 = (int)(midY + len * (0 - az1));
            }
            else if (az3 > ay3 && az3 > ax3)
            {
                _xLine.X1 = midX;
                _xLine.X2 = (int)(midX + len * ax2);
                _xLine.Y1 = midY;
                _xLine.Y2 = (int)(midY + len * (0 - ax1));
            }
            else if (ax3 > ay3 && ax3 > az3)
            {
                _yLine.X1 = midX;
                _yLine.X2 = (int)(midX + len * ay2);
                _yLine.Y1 = midY;
                _yLine.Y2 = (int)(midY + len * (0 - ay1));
            }

            // Middle tier: true when the value lies strictly between the other two.
            if (ay3 > az3 && ay3 < ax3 || ay3 < az3 && ay3 > ax3)
            {
                _zLine.X1 = midX;
                _zLine.X2 = (int)(midX + len * az2);
                _zLine.Y1 = midY;
                _zLine.Y2 = (int)(midY + len * (0 - az1));
            }
            else if (az3 > ay3 && az3 < ax3 || az3 < ay3 && az3 > ax3)
            {
                _xLine.X1 = midX;
                _xLine.X2 = (int)(midX + len * ax2);
                _xLine.Y1 = midY;
                _xLine.Y2 = (int)(midY + len * (0 - ax1));
            }
            else if (ax3 > ay3 && ax3 < az3 || ax3 < ay3 && ax3 > az3)
            {
                _yLine.X1 = midX;
                _yLine.X2 = (int)(midX + len * ay2);
                _yLine.Y1 = midY;
                _yLine.Y2 = (int)(midY + len * (0 - ay1));
            }


            // Smallest tier: true when the value is strictly below both others.
            if (ay3 < az3 && ay3 < ax3)
            {
                _zLine.X1 = midX;
                _zLine.X2 = (int)(midX + len * az2);
                _zLine.Y1 = midY;
                _zLine.Y2 = (int)(midY + len * (0 - az1));
            }
            else if (az3 < ay3 && az3 < ax3)
            {
                _xLine.X1 = midX;
                _xLine.X2 = (int)(midX + len * ax2);
                _xLine.Y1 = midY;
                _xLine.Y2 = (int)(midY + len * (0 - ax1));
            }
            else if (ax3 < ay3 && ax3 < az3)
            {
                _yLine.X1 = midX;
                _yLine.X2 = (int)(midX + len * ay2);
                _yLine.Y1 = midY;
                _yLine.Y2 = (int)(midY + len * (0 - ay1));
            }
            #endregion

            #region Update ui text
            // The first row shows the stored unit vector and the next the gravity-free values in
            // m/s²; string.Format without a provider uses the current culture's decimal separator.
            _txtAccX.Text = string.Format("{0:0.00}", _acc[0]);
            _txtAccY.Text = string.Format("{0:0.00}", _acc[1]);
            _txtAccZ.Text = string.Format("{0:0.00}", _acc[2]);
            _txtAcc.Text = string.Format("{0:0.00}", accSum);
            _txtAccXTrue.Text = string.Format("{0:0.00}", accX);
            _txtAccYTrue.Text = string.Format("{0:0.00}", accY);
            _txtAccZTrue.Text = string.Format("{0:0.00}", accZ);
            // FilterMems stores rates with its bias already removed, so the rates are shown as stored.
            _txtGyrX.Text = string.Format("{0:0.00}", _gyr[0]);
            _txtGyrY.Text = string.Format("{0:0.00}", _gyr[1]);
            _txtGyrZ.Text = string.Format("{0:0.00}", _gyr[2]);
            _txtMagX.Text = string.Format("{0:0.00}", _mag[0]);
            _txtMagY.Text = string.Format("{0:0.00}", _mag[1]);
            _txtMagZ.Text = string.Format("{0:0.00}", _mag[2]);
            _txtFlxX.Text = string.Format("{0:0.00}", magSum);
            // Radians become degrees at one decimal; the other values keep two decimals.
            _txtEulX.Text = string.Format("{0:0.0}", eulX * (180 / Math.PI));
            _txtEulY.Text = string.Format("{0:0.0}", eulY * (180 / Math.PI));
            _txtEulZ.Text = string.Format("{0:0.0}", eulZ * (180 / Math.PI));
            _txtYaw.Text = string.Format("{0:0.0}", yaw * (180 / Math.PI));
            _txtPitch.Text = string.Format("{0:0.0}", pitch * (180 / Math.PI));
            _txtRoll.Text = string.Format("{0:0.0}", roll * (180 / Math.PI));
            _txtTiltX.Text = string.Format("{0:0.0}", tiltX * (180 / Math.PI));
            _txtTiltY.Text = string.Format("{0:0.0}", tiltY * (180 / Math.PI));
            _txtTiltZ.Text = string.Format("{0:0.0}", tiltZ * (180 / Math.PI));
            _txtVelX.Text = string.Format("{0:0.00}", velX);
            _txtVelY.Text = string.Format("{0:0.00}", velY);
            _txtVelZ.Text = string.Format("{0:0.00}", velZ);
            _txtDistX.Text = string.Format("{0:0.00}", distX);
            _txtDistY.Text = string.Format("{0:0.00}", distY);
            _txtDistZ.Text = string.Format("{0:0.00}", distZ);
            #endregion
        }
        #endregion
    }
}
