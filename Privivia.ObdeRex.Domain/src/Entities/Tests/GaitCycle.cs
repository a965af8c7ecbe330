/*
 * Holds one gait cycle's number, side, timing, velocity and distance values, alongside mean values
 * for the phases, step velocity and step length. Being a struct, it is copied on assignment, so
 * changing a field of an element read from a list changes only the copy and the element must be
 * written back. default(GaitCycle) has Started false, CycleNumber 0, Side Both and every measure
 * at 0.
 */
namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    using Privivia.ObdeRex.Domain.Entities.Enums;

    [global::System.Serializable]
    public struct GaitCycle
    {
        public bool Started;
        public int CycleNumber;
        public TestSide Side;
        public double CycleTime;
        public double DoubleSupport;
        public double FlatFoot;
        public double PreSwing;
        public double LoadResponse;
        public double Swing;
        public double Stance;
        public double Cadence;
        public double StepVelocity;
        public double StepLength;
        public double SwingDistance;
        public double CycleVelocity;

        public double MeanSwing;
        public double MeanPreSwing;
        public double MeanFlatFoot;
        public double MeanLoadResponse;
        public double MeanStance;
        public double MeanDoubleSupport;
        public double MeanStepVelocity;
        public double MeanStepLength;
    }
}
