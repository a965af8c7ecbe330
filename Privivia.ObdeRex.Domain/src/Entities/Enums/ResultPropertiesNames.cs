/*
 * Maps every result quantity the application can report to a display label, attached through
 * DescriptionAttribute so the label is read from member metadata. A small block numbered from 0
 * holds person and session details. A long block numbered from 100 holds measured and derived
 * results and the test settings recorded with them. Related measures sit side by side: whole-body,
 * left and right forms, averages, standard deviations and per-side timing pairs. Label text is not
 * unique across members, so only the member itself, not its label, identifies a result.
 */
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Entities.Enums;

/// <summary>
/// A member without an explicit value takes the previous value plus one, so its position in the
/// list fixes its number. Adding a member anywhere but the end changes the number of every member
/// after it.
/// </summary>
public enum ResultPropertiesNames
{
    /// <summary>
    /// These members are numbered 0 through 12, from Name = 0 to Comment = 12. Their labels
    /// describe the person and the session rather than a measurement.
    /// </summary>
    [Description("Name")] Name,
    [Description("PID")] Pid,
    [Description("FID")] Fid,
    [Description("Gender")] Gender,
    [Description("Age")] Age,
    [Description("Body weight")] BodyWeight,
    [Description("Exercise")] Exercise,
    [Description("Condition")] Condition,
    /// <summary>
    /// Side (8) and SideString (9) carry the same label, so the label alone cannot tell them apart.
    /// </summary>
    [Description("Side")] Side,
    [Description("Side")] SideString,
    [Description("Date")] Date,
    [Description("Time")] Time,
    [Description("Comment")] Comment,
    /// <summary>
    /// The explicit 100 restarts numbering and leaves 13 to 99 unused. tpV becomes 101, dpV 102 and
    /// pF 103, and each later member counts on from there.
    /// </summary>
    [Description("Peak velocity")] pV = 100,
    [Description("Time to peak velocity")] tpV,
    [Description("Distance to peak velocity")] dpV,
    /// <summary>
    /// Its label 'Peak force' is shared with pFt and fvpF, and pP's 'Peak power' is shared with
    /// fvpP, so these members differ only by name.
    /// </summary>
    [Description("Peak force")] pF,
    [Description("Peak power")] pP,
    [Description("Avg. power")] AP,
    [Description("Jump height")] hcg,
    [Description("Flight time")] tf,
    [Description("Contact time")] tc,
    [Description("Movement time")] Tmov,
    [Description("Eccentric time")] tEcc,
    [Description("Concentric time")] tCon,
    [Description("Concentric peak velocity")] pVCon,
    [Description("Eccentric peak velocity")] pVEcc,
    /// <summary>
    /// Stiffness (114) is followed by StiffnessLeft (115) and StiffnessRight (116). The same base,
    /// left, right order repeats for Fi, AFEcc, AFCon, RFD, pFt and pFl, but only by convention;
    /// the type does not enforce it.
    /// </summary>
    [Description("Stiffness")] Stiffness,
    [Description("Stiffness left")] StiffnessLeft,
    [Description("Stiffness right")] StiffnessRight,
    [Description("Force at onset of the concentric phase")] Fi,
    [Description("Force at onset of the concentric phase left")] FiLeft,
    [Description("Force at onset of the concentric phase right")] FiRight,
    [Description("Eccentric average force")] AFEcc,
    [Description("Eccentric average force left")] AFEccLeft,
    [Description("Eccentric average force right")] AFEccRight,
    [Description("Concentric average force")] AFCon,
    [Description("Concentric average force left")] AFConLeft,
    [Description("Concentric average force right")] AFConRight,
    [Description("RFD")] RFD,
    [Description("RFD left")] RFDLeft,
    [Description("RFD right")] RFDRight,
    [Description("Peak force")] pFt,
    [Description("Peak force left")] pFtLeft,
    [Description("Peak force right")] pFtRight,
    [Description("Peak landing force")] pFl,
    [Description("Peak landing force left")] pFlLeft,
    [Description("Peak landing force right")] pFlRight,
    [Description("Assumed peak velocity")] apV,
    [Description("Load at start")] sL,
    [Description("Load at max velocity")] LmV,
    [Description("Distance")] d,
    [Description("Velocity")] V,
    [Description("Velocity raw")] Vr,
    [Description("Force")] F,
    [Description("Avg. velocity")] AV,
    [Description("Avg. force")] AF,
    [Description("Contact length")] cl,
    [Description("Flight length")] fl,
    [Description("Step length")] sl,
    [Description("Step frequency")] sf,
    [Description("Leg stiffness")] legStiff,
    [Description("Vertical stiffness")] vertStiff,
    [Description("Vertical oscillation")] vertOsc,
    [Description("Step angle")] stepAng,
    [Description("Index Cl/Ll")] indxClLl,
    [Description("Maximum force")] mF,
    [Description("Imbalance")] Imb,
    /// <summary>
    /// t (155) shares the label 'Time' with Time (11), and the two sit in different numbering
    /// blocks.
    /// </summary>
    [Description("Time")] t,
    [Description("Timestamp")] tStp,
    [Description("Force Both")] Fboth,
    [Description("Force Left")] Fleft,
    [Description("Force Right")] Fright,
    [Description("True force")] tF,
    [Description("Power")] P,
    /// <summary>
    /// From here on, members prefixed Avg_, Std_ or Fatigue_ are labelled as averages, deviations
    /// or fatigue of quantities that have their own members elsewhere. Their numbers carry no link
    /// to those members.
    /// </summary>
    [Description("Jump No")] JumpNo,
    [Description("RSI")] Rsi,
    [Description("Avg. hcg")] Avg_hcg,
    [Description("Avg. contact time")] Avg_tc,
    [Description("Avg. flight time")] Avg_tf,
    [Description("Avg. of power avegages")] Avg_AP,
    [Description("Avg. stiffness")] Avg_Stiffness,
    [Description("Avg. RSI")] Avg_Rsi,
    [Description("Number of jumps")] Jumps,
    [Description("Total time")] Tt,
    [Description("Frequency")] Freq,
    [Description("Index tf/tc")] Idx_tftc,
    [Description("Avg. top 5 RSI")] Avg_top5Rsi,
    [Description("Fatigue hcg")] Fatigue_hcg,
    [Description("Fatigue tc")] Fatigue_tc,
    [Description("Body Weight Load")] bwLoad,
    [Description("External Load")] eLoad,
    [Description("Total Load")] tLoad,

    /// <summary>
    /// An attribute on its own line applies to the member that follows, exactly as the inline form
    /// does, so the split layout changes neither labels nor numbering.
    /// </summary>
    [Description("Concentric Displacement")]
    DCon,
    [Description("Concentric Average Velocity")]
    AVCon,
    [Description("Concentric Time to peak Velocity")]
    tpVCon,
    [Description("Concentric Mean Propulsive Velocity")]
    mPVCon,
    [Description("Concentric average Power")]
    APCon,
    [Description("Concentric Explosive Acceleration")]
    RVDCon,
    [Description("Eccentric Displacement")] DEcc,
    [Description("Eccentric Average Velocity")]
    AVEcc,
    [Description("Time to peak Power")] tpP,
    [Description("Eccentric average Power")]
    APEcc,

    /// <summary>
    /// Units are kept in the separate enum ResultPropertiesUnits, and nothing in this type ties a
    /// member to its unit. Fatigue members here are labelled per second and per repetition, in
    /// watts and in percent, so each needs its own unit.
    /// </summary>
    [Description("Number of Reps")] Reps,
    [Description("Total Work")] Tw,
    [Description("Total Power")] Tp,
    [Description("Fatigue W/s")] FatgWperSec,
    [Description("Fatigue W/Rep")] FatgWperRep,
    [Description("Fatigue Percent/s")] FatgPercPerSec,
    [Description("Fatigue Percent/Rep")] FatgPercPerRep,

    [Description("Maximal Displacement")] MaxDisp,
    [Description("Angular Velocity at Contact")]
    AngVelC,
    [Description("Angular Velocity at Release")]
    AngVelR,
    [Description("Net Impulse Concentric")]
    NICon,
    [Description("Net Impulse Eccentric")]
    NIEcc,

    /// <summary>
    /// Side forms here are grouped by phase: concentric left and right, then eccentric left and
    /// right. This differs from the base, left, right triplets above, so no fixed offset leads from
    /// a base member to its side forms.
    /// </summary>
    [Description("Net Impulse Concentric left")]
    NIConLeft,
    [Description("Net Impulse Concentric right")]
    NIConRight,
    [Description("Net Impulse Eccentric left")]
    NIEccLeft,
    [Description("Net Impulse Eccentric right")]
    NIEccRight,

    [Description("Drop Height")] DropH,

    [Description("Kinetic energy")] KE,
    [Description("Kinetic energy J/Kg")] KeBw,

    /// <summary>
    /// mFLeft and mFRight sit far from mF (153), and TtLeft and TtRight sit far from Tt, so a side
    /// form cannot be found by adding 1 or 2 to its base member.
    /// </summary>
    [Description("Maximum force left")] mFLeft,
    [Description("Maximum force right")] mFRight,

    [Description("Total time left")] TtLeft,
    [Description("Total time right")] TtRight,

    [Description("Time to max")] TtM,
    [Description("Time to max left")] TtMLeft,
    [Description("Time to max right")] TtMRight,
    [Description("Pull force")] PullF,

    [Description("Body weight percentage as load")]
    bpLoad,

    [Description("Strength speed factor")] SSF,

    /// <summary>
    /// Fly measures come in time, velocity and distance sets, each ordered 10, 20, 30 to match the
    /// numbers in their labels.
    /// </summary>
    [Description("Time fly at 10")] tFly10,
    [Description("Time fly at 20")] tFly20,
    [Description("Time fly at 30")] tFly30,

    [Description("Velocity fly at 10")] vFly10,
    [Description("Velocity fly at 20")] vFly20,
    [Description("Velocity fly at 30")] vFly30,

    [Description("Distance fly at 10")] dFly10,
    [Description("Distance fly at 20")] dFly20,
    [Description("Distance fly at 30")] dFly30,
    [Description("Glide length")] gl,
    [Description("Double support length")] dsL,
    [Description("Glide time")] gt,
    [Description("Double support time")] dsT,
    [Description("Interval time")] IntT,
    [Description("Interval velocity")] IntV,
    [Description("Interval distance")] IntD,
    [Description("Step length at 30")] sl30M,
    [Description("Step frequency at 30")] sf30M,
    [Description("Average contact length")]
    Avg_cl,
    [Description("Average flight length")] Avg_fl,
    [Description("Average step length")] Avg_sl,
    [Description("Average step frequency")] Avg_sf,
    [Description("Average angular velocity at contact")]
    Avg_AngVelC,
    [Description("Average angular velocity at release")]
    Avg_AngVelR,
    [Description("Average glide length")] Avg_gl,
    [Description("Average double support length")] Avg_dsL,
    [Description("Average glide time")] Avg_gt,
    [Description("Average double support time")] Avg_dsT,

    [Description("Average Imbalance")] Avg_Imb,
    /// <summary>
    /// These velocities follow the distances named in their labels, -15 m, -10 m and -5 m, and end
    /// at takeoff.
    /// </summary>
    [Description("Velocity at -15m")] VAtMinus15M,
    [Description("Velocity at -10m")] VAtMinus10M,
    [Description("Velocity at -5m")] VAtMinus5M,
    [Description("Velocity at takeoff")] VAtTakeoff,

    [Description("Rest time")] reT,
    [Description("Fatigue")] Fatigue,

    [Description("Trigger")] Trigg,
    [Description("Calculated drop height")]
    DropHCalc,

    /// <summary>
    /// These labels name test or calculation settings, such as number, repetition and the RFD type,
    /// window and percent, rather than measured values, yet they share this enum with the results.
    /// </summary>
    [Description("Number")] Num,
    [Description("Repetition")] Rep,
    [Description("Displacement")] Disp,
    [Description("RFD Type")] RfdTp,
    [Description("RFD Window")] RfdW,
    [Description("RFD Percent")] RfdP,

    [Description("Average vertical stiffness")]
    Avg_VertStiff,
    [Description("Average vertical oscillation")]
    Avg_VertOsc,
    [Description("Average stride angle")] Avg_StrAng,
    /// <summary>
    /// Each Std_ member is labelled as the standard deviation of a quantity that has its own member
    /// elsewhere, usually an earlier Avg_ or base member.
    /// </summary>
    [Description("Standard deviation contact time")]
    Std_tc,
    [Description("Standard deviation flight time")]
    Std_tf,
    [Description("Standard deviation step length")]
    Std_sl,
    [Description("Standard deviation step frequency")]
    Std_sf,
    [Description("Standard deviation stiffness")]
    Std_Stiffness,
    [Description("Standard deviation vertical stiffness")]
    Std_VertStiff,
    [Description("Standard deviation stride angle")]
    Std_StrAng,
    [Description("Standard deviation vertical oscillation")]
    Std_VertOsc,
    [Description("Average asymmetry")]
    Avg_Asymmetry,
    [Description("Standard deviation asymmetry")]
    Std_Asymmetry,


    /// <summary>
    /// Gait phase members come first, then one Std_ member per phase in the same order, from Std_V
    /// through Std_St.
    /// </summary>
    [Description("Cadence")] Cad,
    [Description("Gait cycle time")] GCT,
    [Description("Steps")] steps,
    [Description("Double support")] DS,
    [Description("Flat foot")] FF,
    [Description("Pre swing")] PS,
    [Description("Swing")] S,
    [Description("Load response")] LR,
    [Description("Stance")] St,
    [Description("Standard deviation Velocity")]
    Std_V,
    [Description("Standard deviation Cadence")]
    Std_Cad,
    [Description("Standard deviation Gait cycle time")]
    Std_GCT,
    [Description("Standard deviation Double support")]
    Std_DS,
    [Description("Standard deviation Flat foot")]
    Std_FF,
    [Description("Standard deviation Pre swing")]
    Std_PS,
    [Description("Standard deviation Swing")]
    Std_S,
    [Description("Standard deviation Load response")]
    Std_LR,
    [Description("Standard deviation Stance")]
    Std_St,
    /// <summary>
    /// Each phase is listed as left time, its standard deviation, right time and its standard
    /// deviation. One asymmetry member per phase follows the set.
    /// </summary>
    [Description("Swing left time")]
    SwgLTime,
    [Description("Standard deviation swing left time")]
    SwgLTimeStd,
    [Description("Swing right time")]
    SwgRTime,
    [Description("Standard deviation swing right time")]
    SwgRTimeStd,
    [Description("Stance left time")]
    StncLTime,
    [Description("Standard deviation stance left time")]
    StncLTimeStd,
    [Description("Stance right time")]
    StncRTime,
    [Description("Standard deviation stance right time")]
    StncRTimeStd,
    [Description("Pre swing left time")]
    PsLTime,
    [Description("Standard deviation pre swing left time")]
    PsLTimeStd,
    [Description("Pre swing right time")]
    PsRTime,
    [Description("Standard deviation pre swing right time")]
    PsRTimeStd,
    [Description("Flat foot left time")]
    FFLTime,
    [Description("Standard deviation flat foot left time")]
    FFLTimeStd,
    [Description("Flat foot right time")]
    FFRTime,
    [Description("Standard deviation flat foot right time")]
    FFRTimeStd,
    [Description("Load response left time")]
    LRLTime,
    [Description("Standard deviation load response left time")]
    LRLTimeStd,
    [Description("Load response right time")]
    LRRTime,
    [Description("Standard deviation load response right time")]
    LRRTimeStd,
    [Description("Swing asymmetry")]
    SwgAsym,
    [Description("Stance asymmetry")]
    StncAsym,
    [Description("Pre swing asymmetry")]
    PsAsym,
    [Description("Flat foot asymmetry")]
    FFAsym,
    [Description("Load response asymmetry")]
    LRAsym,
    [Description("Gait number")] GaitNum,

    /// <summary>
    /// Labels from here on mostly name recorded test configuration, such as duration, metronome,
    /// thresholds and loads. They are stored in the same enum as the results they accompany.
    /// </summary>
    [Description("Duration")]
    Drt,
    [Description("Metronome")]
    Metrm,
    [Description("Biofeedback")]
    Biof,
    [Description("Breaking point")]
    BrkPnt,
    [Description("Cycle")]
    Cyc,
    [Description("Start threshold")]
    SrtThr,
    [Description("Step detection")]
    StpDet,
    [Description("Stopped measure after take-off")]
    StopMeasTkOff,
    [Description("Total length")]
    Tleng,
    [Description("Number of gates")]
    GtsNum,
    [Description("Concentric load")]
    conLoad,
    [Description("Eccentric load")]
    eccLoad,
    [Description("Threshold")]
    Thr,
    [Description("Outwards load")]
    OutLoad,
    [Description("Towards load")]
    ToLoad,
    [Description("Length")]
    len,
    [Description("Skating")]
    Skt,
    [Description("Start mode")]
    SrtMd,
    [Description("Load controlled by")]
    LdCtrl,
    [Description("Load")]
    Load,
    [Description("Termination at force drop")]
    termAtFDrop,
    [Description("Max velocity load")]
    maxVelLoad,
    [Description("Start load")]
    StrLoad,
    [Description("End load")]
    EndLoad,
    [Description("RFD from")]
    RfdFrom,
    [Description("RFD to")]
    RfdTo,
    [Description("Attachment point")]
    AttP,
    [Description("Minimum angle")]
    MinAng,
    [Description("Maximum angle")]
    MaxAng,
    /// <summary>
    /// Balance measures come in AP and ML pairs, plus a combined member where one exists, such as
    /// MPV after MPVAP and MPVML.
    /// </summary>
    [Description("Mean COP distance")]
    MeanCopD,
    [Description("Standard deviation COP distance")]
    StdCopD,
    [Description("Area")]
    Ar,
    [Description("Alignment")]
    Al,
    [Description("Path length")]
    Pl,
    [Description("Path AP")]
    PAP,
    [Description("Path ML")]
    PML,
    [Description("Mean path velocity AP")]
    MPVAP,
    [Description("Mean path velocity ML")]
    MPVML,
    [Description("Mean path velocity")]
    MPV,
    [Description("Range AP")]
    RAP,
    [Description("Range ML")]
    RML,
    [Description("Frequency path AP")]
    FPAP,
    [Description("Frequency path ML")]
    FPML,
    /// <summary>
    /// Load and power profile members cover maximum power, the external and total loads at that
    /// power, and 1RM at external and at total load.
    /// </summary>
    [Description("Maximum power")]
    MaxP,
    [Description("External load at maximum power")]
    ExtLoadMaxP,
    [Description("Total load at maximum power")]
    TotLoadMaxP,
    [Description("Power ratio")]
    PowRat,
    [Description("1RM at external load")]
    OneRepMaxExtLoad,
    [Description("1RM at total load")]
    OneRepMaxTotLoad,
    [Description("Load ratio")]
    LoadRat,
    [Description("Correlation Coefficient")]
    CorrelCoeff,
    [Description("Number of contacts")]
    ContNum,
    [Description("Distance to stop")]
    dTS,
    [Description("Time to stop")]
    tTS,

    /// <summary>
    /// Horizontal braking and acceleration measures come first, then deceleration overall, early
    /// and late, and the ratios between them.
    /// </summary>
    [Description("Horizontal acceleration power")]
    HAP,
    [Description("Horizontal braking power")]
    HBP,
    [Description("Horizontal braking/acceleration power index")]
    ABI,
    [Description("Horizontal braking force")]
    HBF,
    [Description("Horizontal braking impulse")]
    HBI,
    [Description("Average deceleration")]
    AD,
    [Description("Early deceleration")]
    ED,
    [Description("Late deceleration")]
    LD,
    [Description("Deceleration ratio")]
    DecRatio,
    [Description("Deceleration acceleration ratio")]
    DecAccRatio,
    [Description("Reaction Time")]
    ReactT,
    [Description("Sprint Time")]
    SptT,
    [Description("Edge")]
    edge,

    /// <summary>
    /// Dri, Avg_Dri and Avg_top5Dri repeat the pattern of Rsi, Avg_Rsi and Avg_top5Rsi as separate
    /// members with their own labels.
    /// </summary>
    [Description("DRI")]
    Dri,
    [Description("Avg. DRI")]
    Avg_Dri,
    [Description("Avg. top 5 DRI")]
    Avg_top5Dri,

    /// <summary>
    /// fvpF and fvpP are the last members and reuse the 'Peak force' and 'Peak power' labels, so a
    /// list of labels alone would show those texts more than once.
    /// </summary>
    [Description("Peak force")]
    fvpF,
    [Description("Peak power")]
    fvpP,
    TestConditionDescription,

    /// <summary> Gait and running-economy values the report tables name. </summary>
    [Description("Cadence left")]
    CadenceLeft,
    [Description("Cadence right")]
    CadenceRight,
    [Description("Calories per minute")]
    CaloriesPerMinute,
    [Description("Fatpercarb")]
    Fatpercarb,
    [Description("Hr left turn right step")]
    HrLeftTurnRightStep,
    [Description("Hr right turn left step")]
    HrRightTurnLeftStep,
    [Description("Lactate left turn right step")]
    LactateLeftTurnRightStep,
    [Description("Lactate right turn left step")]
    LactateRightTurnLeftStep,
    [Description("Energy cost")]
    RunEcoEnergyCost,
    [Description("Fat perc")]
    RunEcoFatPerc,
    [Description("Oxygen cost")]
    RunEcoOxygenCost,
    [Description("Contact time left")]
    SecContactTimeLeft,
    [Description("Contact time right")]
    SecContactTimeRight,
    [Description("Extension")]
    SecExtension,
    [Description("Foot pressure diff")]
    SecFootPressureDiff,
    [Description("Foot pressure left")]
    SecFootPressureLeft,
    [Description("Foot pressure peak left")]
    SecFootPressurePeakLeft,
    [Description("Foot pressure peak right")]
    SecFootPressurePeakRight,
    [Description("Foot pressure right")]
    SecFootPressureRight,
    [Description("Hr")]
    SecHr,
    [Description("Impact")]
    SecImpact,
    [Description("L foot angle")]
    SecLFootAngle,
    [Description("Lactate")]
    SecLactate,
    [Description("Lifting")]
    SecLifting,
    [Description("Muscle stiffness")]
    SecMuscleStiffness,
    [Description("Propulsion")]
    SecPropulsion,
    [Description("Push time")]
    SecPushTime,
    [Description("R foot angle")]
    SecRFootAngle,
    [Description("Recovery time")]
    SecRecoveryTime,
    [Description("Stride length")]
    SecStrideLength,
    [Description("Stride rate")]
    SecStrideRate,
    [Description("Stroke index")]
    SecStrokeIndex,
    [Description("Swing perc")]
    SecSwingPerc,
}
