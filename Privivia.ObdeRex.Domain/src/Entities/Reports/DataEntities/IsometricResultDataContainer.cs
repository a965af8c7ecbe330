/*
 * Holds one isometric strength result as a report row with typed, nullable values and a caption
 * for each column. The row is filled from a result, or left empty by the parameterless constructor
 * so the values can be set by hand.
 */
using System;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class IsometricResultDataContainer : IReportDataContainer
    {
        #region Ctor
        public IsometricResultDataContainer(IsometricStrengthTestResult result)
        {
            // A null result fails at once instead of leaving a half-filled row.
            if (result == null) throw new ArgumentNullException(nameof(result));

            Taken = result.Taken;
            // Side is stored as the TestSide enum name.
            Side = result.Side.ToString();
            MaxForce = (float)result.MaximumForce;
            TimeToMax = (float)result.TimeToMaximumForce;
            // TotalTime holds the result's TimeToFailure.
            TotalTime = (float)result.TimeToFailure;
            Rfd = (float)result.Rfd;
            RfdType = result.RfdType;
            RfdWindow = result.RfdWindow;
            RfdPercent = result.RfdPercent;
        }

        public IsometricResultDataContainer()
        {
        }

        #endregion

        /// <summary>
        /// This has no caption; the t column shows it through TakenTime.
        /// </summary>
        public DateTime? Taken { get; set; }

        [Description("Side")]
        public string Side { get; set; }

        [Description("t")]
        public string TakenTime { get { return Taken == null ? "" : Taken.Value.ToString("HH:mm:ss"); } }

        [Description("mF,N")]
        public float? MaxForce { get; set; }

        [Description("TtM,Sec")]
        public float? TimeToMax { get; set; }

        [Description("Tt,Sec")]
        public float? TotalTime { get; set; }

        [Description("RFD")]
        public float? Rfd { get; set; }

        [Description("RfdTp")]
        public string RfdType { get; set; }

        [Description("RfdW,ms")]
        public string RfdWindow { get; set; }

        [Description("RfdP")]
        public string RfdPercent { get; set; }
    }
}
