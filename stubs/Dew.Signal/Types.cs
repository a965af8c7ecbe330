// Stand-in for DSP Master's filter types (Dew.Signal): the IIR state and the design enums the callers name.
namespace Dew.Signal
{
    /// <summary>Filter kind of a design.</summary>
    public enum TFilterType
    {
        ftLowpass
    }

    /// <summary>How the analog prototype is moved to the wanted band (the designed filter is the same).</summary>
    public enum TIirFrequencyTransform
    {
        ftNone,
        ftStateSpaceAnalog
    }

    /// <summary>State of an IIR filter: normalized coefficients and the delay line, kept between IirFilter calls.</summary>
    public struct TIirState
    {
        public double[] Num;
        public double[] Den;
        public double[] Delay;
    }
}
