/*
 * Maps each Variable to a unit label and to an English display name through two switch statements.
 * A variable without a case falls through with an empty string, and several cases set an empty
 * string explicitly, so callers must handle "". Biofeedback uses GetVariableUnit for its unit
 * label but builds its own display text.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common;

public static class VariableMethods
{
    #region Public Methods

    /// <summary>
    /// Velocity and HcIndex have no case here and give "", even though GetVariableString gives them
    /// names.
    /// </summary>
    public static string GetVariableUnit(Variable variable)
    {
        var unit = string.Empty;
        switch (variable)
        {
            case Variable.Cadence:
                unit = "steps/min";
                break;

            // Gait cycle time is in seconds, while double support and the four phase asymmetries
            // are percentages.
            case Variable.GaitCycleTime:
                unit = "s";
                break;

            case Variable.DoubleSupport:
                unit = "%";
                break;

            case Variable.LoadResponseAsymmetry:
                unit = "%";
                break;

            case Variable.FlatFootAsymmetry:
                unit = "%";
                break;

            case Variable.PreSwingAsymmetry:
                unit = "%";
                break;

            case Variable.StanceAsymmetry:
                unit = "%";
                break;

            case Variable.SwingAsymmetry:
                unit = "%";
                break;

            case Variable.JumpHeight:
                unit = "cm";
                break;

            // Contact and flight times are in milliseconds, unlike GaitCycleTime in seconds.
            case Variable.ContactTime:
                unit = "ms";
                break;

            case Variable.FlightTime:
                unit = "ms";
                break;

            // The stride angle unit is the literal text "ang", not a degree sign.
            case Variable.StrideAng:
                unit = "ang";
                break;

            case Variable.StepFreq:
                unit = "steps/s";
                break;

            case Variable.StepLength:
                unit = "cm";
                break;

            case Variable.VerticalStiffness:
                unit = "kN/m";
                break;

            case Variable.VerticalOscillation:
                unit = "cm";
                break;

            case Variable.LegStiffness:
                unit = "kN/m";
                break;

            case Variable.OneRepMax:
                unit = "kg";
                break;

            // All three power variants share watts.
            case Variable.ConcentricPowerAverage:
            case Variable.ConcentricAveragePower:
            case Variable.MaxPower:
                unit = "W";
                break;

            case Variable.ConcentricVelocityAverage:
                unit = "m/s";
                break;

            case Variable.ConcentricExplosiveAcceleration:
                // This label contains the non-ASCII superscript two character.
                unit = "m/s²";
                break;


            case Variable.ConcentricMeanPropulsiveVelocity:
                unit = "m/s";
                break;
        }

        return unit;
    }

    /// <summary>
    /// FlatFootAsymmetry, PreSwingAsymmetry, StanceAsymmetry, SwingAsymmetry and OneRepMax are set
    /// to "" explicitly, and any variable without a case also gives "".
    /// </summary>
    public static string GetVariableString(Variable variable)
    {
        var text = string.Empty;
        switch (variable)
        {
            case Variable.Cadence:
                text = "Cadence";
                break;

            case Variable.GaitCycleTime:
                text = "Gait cycle time";
                break;

            case Variable.DoubleSupport:
                text = "Double support";
                break;

            case Variable.LoadResponseAsymmetry:
                text = "Load response asymmetry";
                break;

            case Variable.FlatFootAsymmetry:
                text = "";
                break;

            case Variable.PreSwingAsymmetry:
                text = "";
                break;

            case Variable.StanceAsymmetry:
                text = "";
                break;

            case Variable.SwingAsymmetry:
                text = "";
                break;

            case Variable.JumpHeight:
                text = "Jump height";
                break;

            case Variable.ContactTime:
                text = "Contact time";
                break;

            case Variable.FlightTime:
                text = "Flight time";
                break;

            case Variable.StrideAng:
                text = "Stride angle";
                break;

            case Variable.StepFreq:
                text = "Step frequency";
                break;

            case Variable.StepLength:
                text = "Step length";
                break;

            case Variable.VerticalStiffness:
                text = "Vertical Stiffness";
                break;

            case Variable.VerticalOscillation:
                text = "Vertical Oscillation";
                break;

            case Variable.LegStiffness:
                text = "Leg stiffness";
                break;

            case Variable.OneRepMax:
                text = "";
                break;

            case Variable.ConcentricPowerAverage:
            case Variable.ConcentricAveragePower:
            // MaxPower also shows as "Average Power", the same name as both concentric power
            // averages.
            case Variable.MaxPower:
                text = "Average Power";
                break;

            // Velocity and ConcentricVelocityAverage share one display name, so the name alone
            // cannot tell them apart.
            case Variable.Velocity:
            case Variable.ConcentricVelocityAverage:
                text = "Average Velocity";
                break;

            case Variable.HcIndex:
                // HcIndex is shown as "RSI".
                text = "RSI";
                break;

            case Variable.ConcentricExplosiveAcceleration:
                text = "Rate of Velocity Development";
                break;
            case Variable.ConcentricMeanPropulsiveVelocity:
                text = "Mean Propulsive Velocity";
                break;
        }

        return text;
    }

    #endregion Public Methods
}
