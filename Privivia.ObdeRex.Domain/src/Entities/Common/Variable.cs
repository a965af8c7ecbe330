/*
 * Numbers every measured quantity and result, from basic signals to concentric, eccentric,
 * endurance, isometric, jump, gait, sway, protocol and sprint values. Every value is written out
 * explicitly, and the values are grouped in ranges that mostly start at a hundred: basic signals
 * are 1 to 20, concentric values start at 100 and eccentric values at 200. The same pattern
 * continues through 300, 400, 500, 600, 700 and 800, and sprint values start at 900. Because each
 * number is fixed, reordering lines changes nothing. Changing a number does change the value, and
 * no two members may share one.
 */
using Privivia.ObdeRex.Domain.Services.Tools;

namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum Variable
    {
        /// <summary>
        /// Raw has value 0 and is the only member marked Visible(false).
        /// </summary>
        [Visible(false)]
        Raw = 0,

        //BASIC common navigation items
        Force = 1,
        Displacement = 2,
        Velocity = 3,
        Acceleration = 4,
        CenterOfPressure = 5,
        Distance = 6,
        TiltAngle = 7,
        Volt = 8,
        Angle = 9,
        AngularVelocity = 10,
        NumberOfTimes = 11,
        SwayLr = 12,
        SwayBf = 13,
        Fatigue = 14,
        AverageVelocity = 15,
        EulerAngle = 16,
        ForceDyna = 17,
        ForwardForce = 18,
        Incline = 19,
        Side = 20,

        /// <summary>
        /// None is 99 rather than 0, so default(Variable) is Raw, not None. Placing it at 99 keeps
        /// it between the basic signals, which end at 20, and the first concentric value at 100.
        /// </summary>
        None = 99,

        //CONCENTRIC
        ConcentricTime = 100,
        ConcentricDisplacement = 101,
        ConcentricVelocityAverage = 102,
        ConcentricVelocityPeak = 103,
        ConcentricTimeToPeakVelocity = 104,
        ConcentricForceAverage = 105,
        ConcentricForceAveragePerBw = 106,
        ConcentricPowerAverage = 107,
        ConcentricPowerAveragePerBw = 108,

        //ECCENTRIC
        EccentricTime = 200,
        EccentricDisplacement = 201,
        EccentricVelocityAverage = 202,
        EccentricVelocityPeak = 203,
        EccentricTimeToPeakVelocity = 204,
        EccentricForceAverage = 205,
        EccentricForceAveragePerBw = 206,
        EccentricPowerAverage = 207,
        EccentricPowerAveragePerBw = 208,

        //ENDURANCE
        ConcentricTotalPower = 300,
        ConcentricTotalPowerPerBw = 301,
        ConcentricTotalWork = 302,
        ConcentricTotalWorkPerBw = 303,
        ConcentricAveragePower = 304,
        ConcentricAveragePowerPerBw = 305,
        ConcentricNumberOfReps = 306,
        ConcentricFrequency = 307,
        ConcentricFatiqueWPerSec = 308,
        ConcentricFatiqueWPerRep = 309,
        ConcentricFatiquePercentPerSec = 310,
        ConcentricFatiquePercentPerRep = 311,
        ConcentricMeanPropulsiveVelocity = 312,
        ConcentricExplosiveAcceleration = 313,

        //ISOMETRIC
        MaximalForce = 400,
        MaximalForcePerBw = 401,
        TimeToMaximalForce = 402,
        Rfd = 403,
        TimeToDrop = 404,
        RecordTimeToDrop = 405,
        OneRepMax = 406,
        MaxPower = 407,
        OneRepMaxPerBw = 408,
        MaxPowerPerBw = 409,
        PeakPower = 410,
        TimeToPeakPower = 411,
        TimeToFailure = 412,

        //JUMP
        JumpHeight = 500,
        ContactTime = 501,
        FlightTime = 502,
        Power = 503,
        PowerAverage = 504,
        JumpCoefficient = 505,
        NumberOfJumps = 506,
        FatigueContactTimePs = 507,
        FatigueJumpHeightPs = 508,
        FlightTimeAverage = 509,
        CtFtRatio = 510,
        VerticalOscillation = 511,
        StrideAng = 512,
        StepLength = 513,
        StepFreq = 514,
        Imbalance = 515,
        HcIndex = 516,
        TrueJumpHeight = 517,
        Rsi = 518,
        ContactLength = 519,
        PeakForce = 520,
        PeakForceL = 521,
        PeakForceR = 522,
        FlightLength = 523,
        GlideTime = 524,
        GlideLength = 525,
        DoubleSupportTime = 526,
        DoubleSupportLength = 527,

        //GAIT
        Cadence = 550,
        GaitCycleTime = 551,
        DoubleSupport = 552,
        Swing = 553,
        Stance = 554,
        PreSwing = 555,
        FlatFoot = 556,
        LoadResponse = 557,
        SwingAsymmetry = 558,
        StanceAsymmetry = 559,
        PreSwingAsymmetry = 560,
        FlatFootAsymmetry = 561,
        /// <summary>
        /// This is the last gait value, 562. The sway values start right after it at 563, so there
        /// is no free number for another gait quantity without reusing a sway value.
        /// </summary>
        LoadResponseAsymmetry = 562,

        //SWAY
        MeanCopDistance = 563,
        StdCopDistance = 564,
        Area = 565,
        Alignment = 566,
        PathLength = 567,
        PathAp = 568,
        PathMl = 569,
        MeanPathVelocityAp = 570,
        MeanPathVelocityMl = 571,
        MeanPathVelocity = 572,
        RangeAp = 573,
        RangeMl = 574,
        FftPathAp = 575,
        FftPathMl = 576,

        //NEW
        PowerPerBw = 600,
        PowerPerBwAverage = 601,
        JumpHeightAverage = 602,
        ContactTimeAverage = 603,
        Stiffness = 604,

        /// <summary>
        /// From EffortLevel on, the values keep counting in the 600 range without gaps through
        /// IndexLgLl at 621.
        /// </summary>
        EffortLevel = 605,
        SpeedEndurance15S = 606,
        SpeedEndurance30S = 607,
        SpeedEndurance45S = 608,
        SpeedEndurance60S = 609,
        FtOverCtAverage = 610,
        
        //MORE3
        LegStiffness = 611,
        VerticalStiffness = 612,
        StiffnessAverage = 613,

        ForcePerBwAverage = 614,
        PeakForcePerKgBw = 615,
        PeakForceLPerKgBw = 616,
        PeakForceRPerKgBw = 617,
        MaxForce = 618,
        IndexLcLl = 619,

        StepAng = 620,
        IndexLgLl = 621,

        //LEPS protocol
        NumberOfReps = 700,
        TotalTime = 701,
        TotalWork = 702,
        TotalPower = 703,
        FatigueWPerS = 704,
        FatigueWPerRep = 705,
        FatiguePs = 706,
        FatuguePRep = 707,
        RequiredTime = 708,
        Frequency = 709,
        MaxDisplacement = 710,
        FrequencyRepsPerSecond = 711,
        FrequencyJumpsPerSecond = 712,
        /// <summary>
        /// ExcludeJumps closes the 700 range at 713; the next value used is 800.
        /// </summary>
        ExcludeJumps = 713,

        //FV protocol
        CorrectCycles = 800,
        /// <summary>
        /// MeanMovementTime is 801, and PercentSuccess follows at 802 in the same 800 range.
        /// </summary>
        MeanMovementTime = 801,

        //Reaction
        PercentSuccess = 802,

        //Sprint
        FinishTime = 900,
        MinAngle = 901,
        MaxAngle = 902,
        TotalRunTime = 903,
        Time95Velocity = 904,
        Distance95Velocity = 905,
        PeakVelocity = 906,

        /// <summary>
        /// The sprint values continue without gaps from 907 up to AngVelTf at 916, the highest
        /// value in the enum.
        /// </summary>
        StrengthSpeedFactor = 907,
        Motor = 908,
        Damping = 909,
        AverageAcceleration = 910,
        ImuImpactPercentage = 911,
        StrideNumber = 912,
        StrideSide = 913,
        StrideLength = 914,

        AngVelTc = 915,
        AngVelTf = 916,
    }
}
