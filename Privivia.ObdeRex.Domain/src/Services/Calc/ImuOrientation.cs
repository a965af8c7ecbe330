/*
 * Estimates a sensor's orientation as a unit quaternion with a gradient-descent filter, then uses
 * that orientation to turn acceleration into the earth frame and integrate swing velocity and
 * distance. Each public UpdateIMU call runs one filter step over a fixed 5 ms interval. It then
 * refreshes the gravity vector and the angle fields, and adds the earth-frame acceleration to the
 * running velocity and distance fields. The nine-argument overload also fuses magnetometer data,
 * and it keeps a gyroscope bias estimate and an earth-frame flux reference that carry over between
 * calls. All state lives in instance fields, so samples must arrive in order. ResetMotion clears
 * only the swing totals, and calcSwingDist corrects those totals in place.
 */
using System;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    public class ImuOrientation
    {

        /// <summary>
        /// Mutable quaternion used for both orientations and pure vectors (W = 0); the default
        /// constructor gives the identity rotation (1, 0, 0, 0).
        /// </summary>
        protected class Quaternion
        {
            public float W;        // W-component
            public float X;        // X-component
            public float Y;        // Y-component
            public float Z;        // Z-component

            public Quaternion()
            {
                W = 1;
                X = 0;
                Y = 0;
                Z = 0;
            }

            public Quaternion(float nw, float nx, float ny, float nz)
            {
                W = nw;
                X = nx;
                Y = ny;
                Z = nz;

            }
            /** Get quaternion product with second quaternion.
            * @param q Quaternion
            * @return Quaternion object equal to product of current quaternion and second quaternion
            * @see #GetProduct(Quaternion q1, Quaternion q2)
            */
            internal Quaternion GetProduct(Quaternion q)
            {
                // Hamilton product this ⊗ q, which is not commutative: a.GetProduct(b) and
                // b.GetProduct(a) differ unless both rotations share an axis.
                return new Quaternion(W * q.W - X * q.X - Y * q.Y - Z * q.Z, // new W-component
                                        W * q.X + X * q.W + Y * q.Z - Z * q.Y, // new X-component
                                        W * q.Y - X * q.Z + Y * q.W + Z * q.X, // new Y-component
                                        W * q.Z + X * q.Y - Y * q.X + Z * q.W);// new Z-component
            }

            /** Get quaternion product of two given quaternions.
            * @param q1 Quaternion
            * @param q2 Quaternion
            * @return Quaternion object equal to product of q1 and q2
            * @see #GetProduct(Quaternion q)
            */
            internal Quaternion GetProduct(Quaternion q1, Quaternion q2)
            {
                // Same product as q1 ⊗ q2, ignoring the instance it is called on; callers use it
                // on _q only as a convenient receiver.
                return new Quaternion(q1.W * q2.W - q1.X * q2.X - q1.Y * q2.Y - q1.Z * q2.Z, // new W-component
                                        q1.W * q2.X + q1.X * q2.W + q1.Y * q2.Z - q1.Z * q2.Y, // new X-component
                                        q1.W * q2.Y - q1.X * q2.Z + q1.Y * q2.W + q1.Z * q2.X, // new Y-component
                                        q1.W * q2.Z + q1.X * q2.Y - q1.Y * q2.X + q1.Z * q2.W);// new Z-component
            }

            /** Get the conjugate of quaternion
            * @return Quaternion object of the conjugate of current quaternion
            */
            internal Quaternion GetConjugate()
            {
                // For a unit quaternion the conjugate is also the inverse rotation, which is what
                // the sandwich products below rely on.
                return new Quaternion(W, -X, -Y, -Z);
            }

            /** Return magnitude of Quaternion.
            * @return magnitude
            */
            internal float GetMagnitude()
            {
                return (float)Math.Sqrt(W * W + X * X + Y * Y + Z * Z);
            }

            /** Normalize Quaternion.
            * @see #GetNormalized()
            */
            internal void Normalize()
            {

                float m = GetMagnitude();

                // A zero quaternion would divide by zero and become NaN; dividing by 0.0001
                // instead leaves all components at 0.
                if (m == 0)
                    m = 0.0001f;

                W /= m;
                X /= m;
                Y /= m;
                Z /= m;
            }

            /** Return the normalized quaternion
            * Normalize quaternion of given quaternion and return the result (non-destructive).
            * @return Normalized quaternion
            * @see #GetMagnitude()
            */
            internal Quaternion GetNormalized()
            {
                Quaternion r = new Quaternion(W, X, Y, Z);
                r.Normalize();
                return r;
            }
        }
        /// <summary>
        /// Mutable three-component vector with the same normalise-in-place and copy-then-normalise
        /// pair as Quaternion.
        /// </summary>
        protected class VectorFloat
        {
            public float X;        // X-component
            public float Y;        // Y-component
            public float Z;        // Z-component

            public VectorFloat()
            {
                X = 0;
                Y = 0;
                Z = 0;
            }

            public VectorFloat(float nx, float ny, float nz)
            {
                X = nx;
                Y = ny;
                Z = nz;
            }

            /** Return magnitude of vector.
            * @return magnitude
            */
            internal float GetMagnitude()
            {
                return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
            }

            /** Normalize vector.
            * @see #GetNormalized()
            */
            internal void Normalize()
            {

                float m = GetMagnitude();

                // A zero vector, such as an all-zero accelerometer sample, stays zero instead of
                // turning into NaN.
                if (m == 0)
                    m = 0.0001f;

                X /= m;
                Y /= m;
                Z /= m;
            }

            /** Return the normalized vector
            * Normalize a copy of the vector and return the result (non-destructive).
            * @return Normalized vector
            * @see #GetMagnitude()
            */
            internal VectorFloat GetNormalized()
            {
                VectorFloat r = new VectorFloat(X, Y, Z);
                r.Normalize();
                return r;
            }


            /** Rotate the vector along with rotation of quaternion
            * @param q Rotation quaternion
            * @see Quaternion#GetProduct(Quaternion q)
            * @see https://stackoverflow.com/a/1677548
            */
            internal void Rotate(Quaternion q)
            {

                // Rotates by computing q ⊗ (0, v) ⊗ q̄; the result has unit length only when q is
                // a unit quaternion, otherwise the vector is also scaled by |q|².
                Quaternion p = new Quaternion(0, X, Y, Z);
                p = q.GetProduct(p);
                p = p.GetProduct(q.GetConjugate());

                X = p.X;
                Y = p.Y;
                Z = p.Z;
            }

            /** Return the rotated vector from quaternion.
            * Rotate a copy of the vector via quaternion and return the result (non-destructive).
            * @param q Quaternion
            * @see #Rotate(Quaternion q)
            * @see Quaternion#GetProduct(Quaternion q)
            * @see https://stackoverflow.com/a/1677548
            */
            internal VectorFloat GetRotated(Quaternion q)
            {

                // Works on a copy so the caller's vector is left unchanged.
                VectorFloat r = new VectorFloat(X, Y, Z);
                r.Rotate(q);
                return r;
            }
        }

        public ImuOrientation()
        {
        }

        /// <summary>
        /// Current orientation estimate; it starts as the identity and is advanced and renormalised
        /// on every UpdateIMU call.
        /// </summary>
        Quaternion _q = new Quaternion();
        Quaternion _qDir = new Quaternion();
        /// <summary>
        /// Raw accelerometer sample as a pure quaternion (W = 0), rotated into the earth frame
        /// after each filter step.
        /// </summary>
        Quaternion _qAcc = new Quaternion();
        Quaternion _qAccGlobal = new Quaternion();
        Quaternion _qOffset = new Quaternion();
        Quaternion _qOrigin = new Quaternion();
        Quaternion _qGerr = new Quaternion();
        /// <summary>
        /// Scratch terms ½·_q and 2·_q, rebuilt at the start of every filter step.
        /// </summary>
        Quaternion _qHalf = new Quaternion();
        Quaternion _qTwo = new Quaternion();
        /// <summary>
        /// Filter residuals: entries 0–2 compare predicted and measured gravity, and entries 3–5
        /// compare predicted and measured magnetic flux; the six-axis step only fills 0–2.
        /// </summary>
        float[] _qObjf = new float[6];

        VectorFloat avIMU = new VectorFloat();
        VectorFloat gvIMU = new VectorFloat();
        VectorFloat mvIMU = new VectorFloat();
        /// <summary>
        /// Expected gravity direction in the sensor frame, derived from _q after each step and read
        /// by CalcAngles.
        /// </summary>
        VectorFloat gravity = new VectorFloat();
        VectorFloat aaReal = new VectorFloat();
        VectorFloat aaFrame = new VectorFloat();
        VectorFloat aaFrame0 = new VectorFloat();
        VectorFloat avFrame = new VectorFloat();
        VectorFloat avFrame0 = new VectorFloat();
        VectorFloat avFrameRef = new VectorFloat();
        VectorFloat apFrame = new VectorFloat();

        public float tiltX;
        public float tiltY;
        public float tiltZ;
        public float yaw;
        public float pitch;
        public float roll;
        public float phi;
        public float psi;
        public float theta;

        float[] _angles = new float[3];
        float[] _ypr = new float[3];

        /// <summary>
        /// The constants are compile-time consts, so being declared below does not matter; π/180
        /// turns deg/s into rad/s, giving beta ≈ 0.866 × 0.0873 ≈ 0.0756 and zeta ≈ 0.866 × 0.00349
        /// ≈ 0.00302.
        /// </summary>
        private static readonly double _beta = Math.Sqrt(3.0f / 4.0f) * (Math.PI * (GyroMeasError / 180.0));   // compute beta
        private static readonly double _zeta = Math.Sqrt(3.0f / 4.0f) * (Math.PI * (GyroBiasDrift / 180.0));   // compute zeta
        const double GyroMeasError = 5;          // gyroscope measurement error in deg/s
        const double GyroBiasDrift = 0.2;        // gyroscope bias drift in deg/s/s

        const double deg2Rad = 0.0174532925;
        const double rad2Deg = 57.29577958;

        /// <summary>
        /// Jacobian entries are kept as fields and overwritten on every step; neither update reads
        /// values left from an earlier call.
        /// </summary>
        private float _J11or24;    // J_11 negated in matrix multiplication
        private float _J12or23;
        private float _J13or22;
        private float _J14or21;
        private float _J32;
        private float _J33;
        private float _J41;        // negated in matrix multiplication
        private float _J42;
        private float _J43;
        private float _J44;
        private float _J51;        // negated in matrix multiplication
        private float _J52;
        private float _J53;
        private float _J54;
        private float _J61;
        private float _J62;
        private float _J63;
        private float _J64;
        /// <summary>
        /// Earth-frame flux reference, horizontal (b_x) and vertical (b_z); it starts as (1, 0) and
        /// is re-estimated from the measured field after each magnetometer step.
        /// </summary>
        private float b_x = 1; // reference direction of flux in earth frame
        private float b_z = 0; // reference direction of flux in earth frame

        /// <summary>
        /// Running gyroscope bias estimate; only the magnetometer step updates it, and it persists
        /// until the object is replaced.
        /// </summary>
        private float w_bx; // estimate gyroscope biases error
        private float w_by; // estimate gyroscope biases error
        private float w_bz; // estimate gyroscope biases error

        /// <summary>
        /// Fixed integration step in seconds: every call is treated as 5 ms, whatever the real
        /// sample spacing, so 200 calls count as 1 s of swingTime.
        /// </summary>
        const float dT = 0.005f;      //0.05f for 20Hz, 0.005f for 200Hz

        private float SEqHatDot_1;
        private float SEqHatDot_2;
        private float SEqHatDot_3;
        private float SEqHatDot_4;

        /** Estimates the orientation of IMU with no magnetometer values acquired
        */
        private void UpdateImuOrientation(VectorFloat gv, VectorFloat av)
        {

            //Fix a division by zero bug. Also happens in the Madgwick IMU code
            if (_q.W == 0 && _q.X == 0 && _q.Y == 0 && _q.Z == 0) _q.W = 1.0f;

            //Compute the quaternion rate delta
            _qHalf.W = .5f * _q.W;
            // Half of _q feeds the gyroscope rate term ½·q ⊗ (0, gv) computed further down.
            _qHalf.X = .5f * _q.X;
            _qHalf.Y = .5f * _q.Y;
            _qHalf.Z = .5f * _q.Z;

            // Only W, X and Y of _qTwo are needed for the gravity residuals, so Z is not written
            // here.
            _qTwo.W = 2.0f * _q.W;
            _qTwo.X = 2.0f * _q.X;
            _qTwo.Y = 2.0f * _q.Y;


            //Normalise the accelerometer measurement
            av.Normalize();


            //Compute the objective function and Jacobean,

            _qObjf[0] = _qTwo.X * _q.Z - _qTwo.W * _q.Y - av.X;
            // Each residual is the gravity direction predicted from _q minus the normalised
            // accelerometer reading; all three are zero when the estimate matches the measured
            // tilt.
            _qObjf[1] = _qTwo.W * _q.X + _qTwo.Y * _q.Z - av.Y;
            _qObjf[2] = 1 - _qTwo.X * _q.X - _qTwo.Y * _q.Y - av.Z;

            //Jacobean
            _J11or24 = _qTwo.Y;//2*q4;
            // Entries of the gravity Jacobian; the same four magnitudes recur with different
            // signs, so they are stored once.
            _J12or23 = 2 * _q.Z;//2*q3;
            _J13or22 = _qTwo.W;//2*q2;
            _J14or21 = _qTwo.X;//2*q1;
            _J32 = 2 * _J14or21; //2*qObjf[3];
            _J33 = 2 * _J11or24; //2*qObjf[0];

            //Compute the gradient (matrix multiplication)
            _qGerr.W = _J14or21 * _qObjf[1] - _J11or24 * _qObjf[0];
            // Gradient Jᵀ·f of the squared residual; it is normalised next, so only its direction
            // matters and beta alone sets the correction size.
            _qGerr.X = _J12or23 * _qObjf[0] + _J13or22 * _qObjf[1] - _J32 * _qObjf[2];
            _qGerr.Y = _J12or23 * _qObjf[1] - _J33 * _qObjf[2] - _J13or22 * _qObjf[0];
            _qGerr.Z = _J14or21 * _qObjf[0] + _J11or24 * _qObjf[1];

            //Normalise the gradient
            _qGerr.Normalize();

            //Compute the quaternion derivative
            _qOffset.W = -_qHalf.X * gv.X - _qHalf.Y * gv.Y - _qHalf.Z * gv.Z;
            // Quaternion rate from the gyroscope, ½·q ⊗ (0, gx, gy, gz); because dT is in seconds,
            // gv is treated as rad/s.
            _qOffset.X = _qHalf.W * gv.X + _qHalf.Y * gv.Z - _qHalf.Z * gv.Y;
            _qOffset.Y = _qHalf.W * gv.Y - _qHalf.X * gv.Z + _qHalf.Z * gv.X;
            _qOffset.Z = _qHalf.W * gv.Z + _qHalf.X * gv.Y - _qHalf.Y * gv.X;

            //Compute then Integrate the estimated quaternion derivative
            _q.W += (float)((_qOffset.W - _beta * _qGerr.W) * dT);
            // One Euler step: q += (gyro rate − beta·gradient)·dT, so each call moves the estimate
            // by at most beta·dT ≈ 0.00038 toward the accelerometer's tilt, followed by
            // renormalisation.
            _q.X += (float)((_qOffset.X - _beta * _qGerr.X) * dT);
            _q.Y += (float)((_qOffset.Y - _beta * _qGerr.Y) * dT);
            _q.Z += (float)((_qOffset.Z - _beta * _qGerr.Z) * dT);

            //Normalise quaternion
            _q.Normalize();



            // Gravity direction in the sensor frame, taken from the third column of _q's rotation
            // matrix; CalcAngles reads it, so this must run before CalcAngles.
            gravity.X = 2 * (_q.X * _q.Z - _q.W * _q.Y);
            gravity.Y = 2 * (_q.W * _q.X + _q.Y * _q.Z);
            gravity.Z = _q.W * _q.W - _q.X * _q.X - _q.Y * _q.Y + _q.Z * _q.Z;
            _ = av.X;
            _ = gravity.X;
            _ = av.Y;
            _ = gravity.Y;
            _ = av.Z;
            _ = gravity.Z;

            double normValue = Math.Sqrt(av.X * av.X + av.Y * av.Y + av.Z * av.Z);
        }



        /// <summary>
        /// Earth-frame Z component of the latest acceleration sample, in the caller's accelerometer
        /// units.
        /// </summary>
        public float VerticalAcc;
        public float HorizontalAcc;

        public float testX;
        public float testY;
        public float testZ;

        public float testSum;

        /// <summary>
        /// Latest acceleration rotated into the earth frame.
        /// </summary>
        public float aXh;
        public float aYh;
        public float aZh;

        /// <summary>
        /// Running velocity, integrated from earth-frame acceleration since the last ResetMotion.
        /// </summary>
        public float swingVelX;
        public float swingVelY;
        public float swingVelZ;
        public float swingVel;

        public float swingDistX;
        public float swingDistY;
        public float swingDistZ;

        /// <summary>
        /// Number of steps since the last ResetMotion; calcSwingDist uses it together with dT as
        /// elapsed time.
        /// </summary>
        private int swingCounter;
        public int nSwing;
        public float swingTime;
        public float gaitTime;
        public int nGait;

        /** Updates the orientation from gyroscope and accelerometer samples
        * and integrates the swing velocity and distance.
        * Returns the gyroscope and accelerometer vectors used.
        */
        public float[] UpdateIMU(double gyrX, double gyrY, double gyrZ, double accX, double accY, double accZ)
        {

            // gv and av are fresh copies; the filter normalises av in place, so the returned
            // accelerometer values have unit length, for example (0, 0, 9.81) comes back as (0, 0,
            // 1).
            VectorFloat gv = new VectorFloat((float)(gyrX), (float)(gyrY), (float)(gyrZ));
            VectorFloat av = new VectorFloat((float)accX, (float)accY, (float)accZ);
            // The raw, unnormalised sample is kept here so the earth-frame acceleration retains
            // physical units.
            _qAcc.W = 0f;
            _qAcc.X = (float)accX;
            _qAcc.Y = (float)accY;
            _qAcc.Z = (float)accZ;

            // Order matters: the filter updates _q and gravity, CalcAngles reads both, and the
            // rotation below uses the new _q.
            UpdateImuOrientation(gv, av);
            CalcAngles();

            // Sandwich product q ⊗ a ⊗ q̄, which rotates the sensor-frame acceleration into the
            // earth frame.
            _qAccGlobal = _q.GetProduct(_q.GetProduct(_q, _qAcc), _q.GetConjugate());

            VerticalAcc = _qAccGlobal.Z;
            aXh = _qAccGlobal.X;
            aYh = _qAccGlobal.Y;
            aZh = _qAccGlobal.Z;

            swingVelX += aXh * dT;
            swingVelY += aYh * dT;
            // Only the vertical axis has 9.81 removed, so at rest with an earth-frame Z reading of
            // 9.81 m/s² the vertical velocity stays unchanged; other units or orientations leave a
            // drift.
            swingVelZ += (aZh - 9.81f) * dT;

            // Distance integrates the velocity that was just updated, a semi-implicit Euler step.
            swingDistX += swingVelX * dT;
            swingDistY += swingVelY * dT;
            swingDistZ += swingVelZ * dT;

            swingCounter++;
            swingTime += dT;

            // Returns gyro then accelerometer, six values, with the accelerometer part already
            // normalised.
            return (new float[] { gv.X, gv.Y, gv.Z, av.X, av.Y, av.Z });
        }



        /** Estimates the orientation of IMU with magnetometer values acquired
        */
        private void UpdateImuOrientation(VectorFloat gv, VectorFloat av, VectorFloat mv)
        {

            //Fix a division by zero bug. Also happens in the Madgwick IMU code
            if (_q.W == 0 && _q.X == 0 && _q.Y == 0 && _q.Z == 0) _q.W = 1.0f;

            //Compute the quaternion rate delta
            _qHalf.W = .5f * _q.W;
            // Same ½·q and 2·q scratch as the six-axis step, but here Z of _qTwo is also used by
            // the bias-rate terms.
            _qHalf.X = .5f * _q.X;
            _qHalf.Y = .5f * _q.Y;
            _qHalf.Z = .5f * _q.Z;

            _qTwo.W = 2.0f * _q.W;
            _qTwo.X = 2.0f * _q.X;
            _qTwo.Y = 2.0f * _q.Y;
            _qTwo.Z = 2.0f * _q.Z;

            //Auxiliary variables to avoid repeated arithmetic
            float _2bx;
            // Products of q with the flux reference and with itself are computed once because
            // several residual and Jacobian entries reuse them.
            float _2bz;
            float _2bxq1;
            float _2bxq2;
            float _2bxq3;
            float _2bxq4;
            float _2bzq1;
            float _2bzq2;
            float _2bzq3;
            float _2bzq4;
            float _q1q2;
            float _q1q3;
            float _q1q4;
            float _q2q3;
            float _q2q4;
            float _q3q4;
            float _2mx;
            float _2my;
            float _2mz;

            // b_x and b_z still hold the reference estimated on the previous call; this call
            // updates them only at its end.
            _2bx = 2 * b_x;

            _2bz = 2 * b_z;
            _2bxq1 = 2 * b_x * _q.W;
            _2bxq2 = 2 * b_x * _q.X;
            _2bxq3 = 2 * b_x * _q.Y;
            _2bxq4 = 2 * b_x * _q.Z;
            _2bzq1 = 2 * b_z * _q.W;
            _2bzq2 = 2 * b_z * _q.X;
            _2bzq3 = 2 * b_z * _q.Y;
            _2bzq4 = 2 * b_z * _q.Z;
            // These two products use _q before integration; they are recomputed further down from
            // the updated _q.
            _q1q3 = _q.W * _q.Y;
            _q2q4 = _q.X * _q.Z;
            // The doubled field components are taken from the normalised field, so hx, hy and hz
            // do not scale with the raw field magnitude.
            VectorFloat mvNormalized = mv.GetNormalized();
            _2mx = 2 * mvNormalized.X;
            _2my = 2 * mvNormalized.Y;
            _2mz = 2 * mvNormalized.Z;

            // Angular-rate error that drives the bias estimate; it is recomputed on every call.
            float w_x = 0;
            float w_y = 0;
            float w_z = 0;


            //Normalise the accelerometer measurement
            av.Normalize();

            //Normalize the magnetic field - calculate the magnitdue but don't use it
            double normValue = Math.Sqrt(mv.X * mv.X + mv.Y * mv.Y + mv.Z * mv.Z);
            // A zero field vector stays zero because of the 0.0001 divisor in Normalize.
            mv.Normalize();

            //Compute the objective function and Jacobean,

            _qObjf[0] = _qTwo.X * _q.Z - _qTwo.W * _q.Y - av.X;
            // Residuals 3–5 compare the flux predicted from the reference (b_x, 0, b_z) rotated
            // into the sensor frame with the normalised reading.
            _qObjf[1] = _qTwo.W * _q.X + _qTwo.Y * _q.Z - av.Y;
            _qObjf[2] = 1 - _qTwo.X * _q.X - _qTwo.Y * _q.Y - av.Z;
            _qObjf[3] = _2bx * (0.5f - _q.Y * _q.Y - _q.Z * _q.Z) + _2bz * (_q2q4 - _q1q3) - mv.X;
            _qObjf[4] = _2bx * (_q.X * _q.Y - _q.W * _q.Z) + _2bz * (_q.W * _q.X + _q.Y * _q.Z) - mv.Y;
            _qObjf[5] = _2bx * (_q1q3 + _q2q4) + _2bz * (0.5f - _q.X * _q.X - _q.Y * _q.Y) - mv.Z;

            //Jacobean

            _J11or24 = _qTwo.Y;//2*q4;
            // The first six Jacobian entries repeat the gravity block; the _J4x–_J6x entries below
            // form the flux block and depend on b_x and b_z.
            _J12or23 = 2 * _q.Z;//2*q3;
            _J13or22 = _qTwo.W;//2*q2;
            _J14or21 = _qTwo.X;//2*q1;
            _J32 = 2 * _J14or21; //2*qObjf[3];
            _J33 = 2 * _J11or24; //2*qObjf[4];

            _J41 = _2bzq3;
            _J42 = _2bzq4;
            _J43 = 2 * _2bxq3 + _2bzq1;
            _J44 = 2 * _2bxq4 - _2bzq2;
            _J51 = _2bxq4 - _2bzq2;
            _J52 = _2bxq3 + _2bzq1;
            _J53 = _2bxq2 + _2bzq4;
            _J54 = _2bxq1 - _2bzq3;
            _J61 = _2bxq3;
            _J62 = _2bxq4 - 2 * _2bzq2;
            _J63 = _2bxq1 - 2 * _2bzq3;
            _J64 = _2bxq2;

            //Compute the gradient (matrix multiplication)
            SEqHatDot_1 = _J14or21 * _qObjf[1] - _J11or24 * _qObjf[0] - _J41 * _qObjf[3] - _J51 * _qObjf[4] + _J61 * _qObjf[5];
            // Full gradient Jᵀ·f over all six residuals, one component per quaternion element;
            // signs that are negated in the Jacobian are applied here.
            SEqHatDot_2 = _J12or23 * _qObjf[0] + _J13or22 * _qObjf[1] - _J32 * _qObjf[2] + _J42 * _qObjf[3] + _J52 * _qObjf[4] + _J62 * _qObjf[5];
            SEqHatDot_3 = _J12or23 * _qObjf[1] - _J33 * _qObjf[2] - _J13or22 * _qObjf[0] - _J43 * _qObjf[3] + _J53 * _qObjf[4] + _J63 * _qObjf[5];
            SEqHatDot_4 = _J14or21 * _qObjf[0] + _J11or24 * _qObjf[1] - _J44 * _qObjf[3] - _J54 * _qObjf[4] + _J64 * _qObjf[5];



            //Normalise the gradient
            float normSEqHatDot = (float)Math.Sqrt(SEqHatDot_1 * SEqHatDot_1 + SEqHatDot_2 * SEqHatDot_2 + SEqHatDot_3 * SEqHatDot_3 + SEqHatDot_4 * SEqHatDot_4);
            // The gradient is scaled to unit length so the bias update depends only on its
            // direction.
            SEqHatDot_1 /= normSEqHatDot;
            SEqHatDot_2 /= normSEqHatDot;
            SEqHatDot_3 /= normSEqHatDot;
            SEqHatDot_4 /= normSEqHatDot;


            // Compute then integrate the estimated quaternion derivative

            w_x = _qTwo.W * SEqHatDot_2 - _qTwo.X * SEqHatDot_1 - _qTwo.Y * SEqHatDot_4 + _qTwo.Z * SEqHatDot_3;
            // Angular-rate error 2·q̄ ⊗ gradient, keeping only its vector part, which is the
            // rotation the gradient implies in the sensor frame.
            w_y = _qTwo.W * SEqHatDot_3 + _qTwo.X * SEqHatDot_4 - _qTwo.Y * SEqHatDot_1 - _qTwo.Z * SEqHatDot_2;
            w_z = _qTwo.W * SEqHatDot_4 - _qTwo.X * SEqHatDot_3 + _qTwo.Y * SEqHatDot_2 - _qTwo.Z * SEqHatDot_1;

            // The bias accumulates zeta·dT times the rate error on every call, so it changes by at
            // most about 0.0000151 per axis per step.
            w_bx += w_x * dT * (float)_zeta;
            w_by += w_y * dT * (float)_zeta;
            w_bz += w_z * dT * (float)_zeta;

            // The bias is subtracted in place, so the gyro values that UpdateIMU returns are the
            // bias-corrected ones.
            gv.X -= w_bx;
            gv.Y -= w_by;
            gv.Z -= w_bz;

            // Quaternion rate from the bias-corrected gyro, ½·q ⊗ (0, gv).
            _qOffset.W = -_qHalf.X * gv.X - _qHalf.Y * gv.Y - _qHalf.Z * gv.Z;
            _qOffset.X = _qHalf.W * gv.X + _qHalf.Y * gv.Z - _qHalf.Z * gv.Y;
            _qOffset.Y = _qHalf.W * gv.Y - _qHalf.X * gv.Z + _qHalf.Z * gv.X;
            _qOffset.Z = _qHalf.W * gv.Z + _qHalf.X * gv.Y - _qHalf.Y * gv.X;

            // Euler step that adds the gyro rate term minus beta times the normalised gradient,
            // over one dT.
            _q.W += (float)((_qOffset.W - _beta * SEqHatDot_1) * dT);
            _q.X += (float)((_qOffset.X - _beta * SEqHatDot_2) * dT);
            _q.Y += (float)((_qOffset.Y - _beta * SEqHatDot_3) * dT);
            _q.Z += (float)((_qOffset.Z - _beta * SEqHatDot_4) * dT);


            _q.Normalize();


            //Compute flux in the earth frame
            _q1q2 = _q.W * _q.X;
            // Products recomputed from the updated _q for the flux rotation below.
            _q1q3 = _q.W * _q.Y;
            _q1q4 = _q.W * _q.Z;
            _q3q4 = _q.Y * _q.Z;
            _q2q3 = _q.X * _q.Y;
            _q2q4 = _q.X * _q.Z;

            // Measured flux rotated into the earth frame, q ⊗ m ⊗ q̄, using the doubled
            // normalised components.
            double hx = _2mx * (0.5f - _q.Y * _q.Y - _q.Z * _q.Z) + _2my * (_q2q3 - _q1q4) + _2mz * (_q2q4 + _q1q3);
            double hy = _2mx * (_q2q3 + _q1q4) + _2my * (0.5f - _q.X * _q.X - _q.Z * _q.Z) + _2mz * (_q3q4 - _q1q2);
            double hz = _2mx * (_q2q4 - _q1q3) + _2my * (_q3q4 + _q1q2) + _2mz * (0.5f - _q.X * _q.X - _q.Y * _q.Y);


            // Re-estimates the reference: the horizontal part becomes b_x and the vertical part
            // becomes b_z, so h = (3, 4, 5) gives b_x = 5 and b_z = 5 for the next call.
            b_x = (float)Math.Sqrt(hx * hx + hy * hy);
            b_z = (float)hz;

            // Gravity direction in the sensor frame, as in the six-axis step, for CalcAngles.
            gravity.X = 2 * (_q.X * _q.Z - _q.W * _q.Y);
            gravity.Y = 2 * (_q.W * _q.X + _q.Y * _q.Z);
            gravity.Z = _q.W * _q.W - _q.X * _q.X - _q.Y * _q.Y + _q.Z * _q.Z;
            _ = av.X;
            _ = gravity.X;
            _ = av.Y;
            _ = gravity.Y;
            _ = av.Z;
            _ = gravity.Z;
            normValue = Math.Sqrt(av.X * av.X + av.Y * av.Y + av.Z * av.Z);
        }



        /** Updates the orientation from gyroscope, accelerometer and magnetometer samples
        * and integrates the swing velocity and distance.
        * Returns the gyroscope and accelerometer vectors used.
        */
        public float[] UpdateIMU(double gyrX, double gyrY, double gyrZ, double accX, double accY, double accZ, double mX, double mY, double mZ)
        {

            // The same flow as the six-axis overload, with magnetometer fusion added; the returned
            // gyro values have the current bias removed.
            VectorFloat gv = new VectorFloat((float)(gyrX), (float)(gyrY), (float)(gyrZ));
            VectorFloat av = new VectorFloat((float)accX, (float)accY, (float)accZ);
            VectorFloat mv = new VectorFloat((float)mX, (float)mY, (float)mZ);
            _qAcc.W = 0f;
            _qAcc.X = (float)accX;
            _qAcc.Y = (float)accY;
            _qAcc.Z = (float)accZ;

            // Must come before CalcAngles and the earth-frame rotation, which both read the
            // updated _q and gravity.
            UpdateImuOrientation(gv, av, mv);
            CalcAngles();

            _qAccGlobal = _q.GetProduct(_q.GetProduct(_q, _qAcc), _q.GetConjugate());

            VerticalAcc = _qAccGlobal.Z;
            aXh = _qAccGlobal.X;
            aYh = _qAccGlobal.Y;
            aZh = _qAccGlobal.Z;

            swingVelX += aXh * dT;
            swingVelY += aYh * dT;
            // As in the six-axis overload, 9.81 is removed from the vertical axis only.
            swingVelZ += (aZh - 9.81f) * dT;

            swingDistX += swingVelX * dT;
            swingDistY += swingVelY * dT;
            swingDistZ += swingVelZ * dT;

            swingCounter++;
            swingTime += dT;

            return (new float[] { gv.X, gv.Y, gv.Z, av.X, av.Y, av.Z });
        }

        public float calcSwingDist()
        {
            // dT·swingCounter is the elapsed time, so the subtraction is half of the final
            // velocity times that time; after 200 steps with swingVelX = 0.4, swingDistX drops by
            // 0.4 × 1 × 0.5 = 0.2.
            float xSwingVel2 = swingVelX * dT * swingCounter * 0.5f;
            float ySwingVel2 = swingVelY * dT * swingCounter * 0.5f;
            float zSwingVel2 = swingVelZ * dT * swingCounter * 0.5f;
            // The distance fields are changed in place, so each further call subtracts the term
            // again.
            swingDistX -= xSwingVel2;
            swingDistY -= ySwingVel2;
            swingDistZ -= zSwingVel2;

            // Returns the horizontal (X, Y) distance only; the Z distance is adjusted but not
            // included.
            return (float)Math.Sqrt(swingDistX * swingDistX + swingDistY * swingDistY);
        }

        public float[] GetQuaterionProduct()
        {
            // Returns conj(_q) ⊗ _qOrigin as W, X, Y, Z, computed through the two-argument
            // GetProduct.
            Quaternion qConj = _q.GetConjugate();
            Quaternion qLocalZero = _q.GetProduct(qConj, _qOrigin);
            return new float[] { qLocalZero.W, qLocalZero.X, qLocalZero.Y, qLocalZero.Z };
        }

        public float[] GetQuaterionConjugate()
        {
            // For a unit _q the conjugate is the inverse rotation, returned as W, X, Y, Z.
            Quaternion qLocalZero = _q.GetConjugate();
            return new float[] { qLocalZero.W, qLocalZero.X, qLocalZero.Y, qLocalZero.Z };
        }

        /** Reset current orientation to be the local zero origin.
        * Based on: https://forum.arduino.cc/t/quaternion-offset-quat-multiply-doesnt-work-as-expected/425291/6
        */
        public void Reset()
        {
            // Copies the current orientation component by component, so later changes to _q do not
            // alter the stored value.
            _qOrigin.W = _q.W;
            _qOrigin.X = _q.X;
            _qOrigin.Y = _q.Y;
            _qOrigin.Z = _q.Z;
        }

        public void ResetMotion()
        {
            // Clears the swing totals and the step counter only; the orientation, gyro bias and
            // flux reference carry on.
            swingVelX = 0;
            swingVelY = 0;
            swingVelZ = 0;
            swingVel = 0;

            swingDistX = 0;
            swingDistY = 0;
            swingDistZ = 0;
            swingTime = 0;
            swingCounter = 0;
        }


        void CalcAngles()
        {
            // Yaw comes from the quaternion and roll and pitch from the gravity vector, all in
            // radians; Atan limits roll and pitch to ±π/2.
            yaw = (float)Math.Atan2(2.0f * (_q.X * _q.Y - _q.W * _q.Z), 2f * _q.W * _q.W + 2f * _q.X * _q.X - 1);
            roll = (float)Math.Atan(gravity.X / Math.Sqrt(gravity.Y * gravity.Y + gravity.Z * gravity.Z));
            pitch = (float)Math.Atan(gravity.Y / Math.Sqrt(gravity.X * gravity.X + gravity.Z * gravity.Z));

            // psi uses the same expression as yaw; theta and phi complete a Z-Y-X angle set taken
            // directly from _q.
            psi = (float)Math.Atan2(2 * (_q.X * _q.Y - _q.W * _q.Z), 2 * _q.W * _q.W + 2 * _q.X * _q.X - 1f);
            theta = (float)-Math.Asin(2 * (_q.X * _q.Z + _q.W * _q.Y));
            phi = (float)Math.Atan2(2 * (_q.Y * _q.Z - _q.W * _q.X), 2 * _q.W * _q.W + 2 * _q.Z * _q.Z - 1f);

            // Atan2 covers all quadrants, so gravity (0, 0, 1) gives tiltZ = π/2 and tiltX = tiltY
            // = 0.
            tiltX = (float)Math.Atan2(gravity.X, Math.Sqrt(gravity.Y * gravity.Y + gravity.Z * gravity.Z));
            tiltY = (float)Math.Atan2(gravity.Y, Math.Sqrt(gravity.X * gravity.X + gravity.Z * gravity.Z));
            tiltZ = (float)Math.Atan2(gravity.Z, Math.Sqrt(gravity.X * gravity.X + gravity.Y * gravity.Y));
        }

        void UpdateMotion()
        {

            double absValue = Math.Sqrt(_qAccGlobal.X * _qAccGlobal.X + _qAccGlobal.Y * _qAccGlobal.Y + _qAccGlobal.Z * _qAccGlobal.Z);

            aaReal.X = _qAccGlobal.X - gravity.X;
            aaReal.Y = _qAccGlobal.Y - gravity.Y;
            aaReal.Z = _qAccGlobal.Z - gravity.Z;
            absValue = Math.Sqrt(aaReal.X * aaReal.X + aaReal.Y * aaReal.Y + aaReal.Z * aaReal.Z);

            aaFrame0.X = aaFrame.X;
            aaFrame0.Y = aaFrame.Y;
            aaFrame0.Z = aaFrame.Z;

            aaFrame = aaReal.GetRotated(_q);

            _qAccGlobal = _q.GetProduct(_q.GetProduct(_q, _qAcc), _q.GetConjugate());
            aaFrame.X = (float)(aaFrame0.X + (0.25 * (aaFrame.X - aaFrame0.X)));
            aaFrame.Y = (float)(aaFrame0.Y + (0.25 * (aaFrame.Y - aaFrame0.Y)));
            aaFrame.Z = (float)(aaFrame0.Z + (0.25 * (aaFrame.Z - aaFrame0.Z)));


            avFrame0.X = avFrame.X;
            avFrame0.Y = avFrame.Y;
            avFrame0.Z = avFrame.Z;
            avFrame.X += (aaFrame0.X + aaFrame.X) / 2;
            avFrame.Y += (aaFrame0.Y + aaFrame.Y) / 2;
            avFrame.Z += (aaFrame0.Z + aaFrame.Z) / 2;

            apFrame.X += (avFrame0.X + avFrame.X) / (64);
            apFrame.Y += (avFrame0.Y + avFrame.Y) / (64);
            apFrame.Z += (avFrame0.Z + avFrame.Z) / (64);
        }
    }
}
