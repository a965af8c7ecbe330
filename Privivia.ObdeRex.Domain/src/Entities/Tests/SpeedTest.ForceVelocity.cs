/*
 * Decides, per test condition, whether a sprint or resisted-run test qualifies for a velocity
 * profile, gates load changes, records adjusted forces and reshapes motion samples.
 * CanForceVelocity lazily caches the protocol step's template and condition in the shared
 * _template and _conditionId fields and then branches: LFV checks run distance, RES and OVR check
 * load variety and distance, SST checks the gate count, and any other condition falls to the base
 * class. Force updates are written both to this test and to its template, and the template is
 * persisted right away. ForwardWithStartDirection rewrites each sample's velocity sign according to the start direction
 * before handing it to OnDataAvailable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class SpeedTest : TestBase
    {
        #region Methods

        /// <summary>
        /// Returns true only when the active condition's threshold is met; LFV, RES and OVR cases
        /// that miss their threshold fall through to base.CanForceVelocity, while SST always
        /// returns its own answer.
        /// </summary>
        public override bool CanForceVelocity()
        {
            bool result = false;
            // The template is cached on the first call and reused afterwards, so later calls
            // ignore any change to ProtocolStep.Template.
            if (_template == null)
            {
                _template = ProtocolStep.Template;
            }

            // A default id means the condition is not yet resolved, so it is read once from the
            // cached template.
            if (_conditionId == default)
            {
                _conditionId = _template.Condition.TestConditionId;
            }

            if (_conditionId == TestConditionCode.Lfv)
            {
                // A missing or unparsable test value leaves testTotalDistance at 0, which is
                // treated the same as not set.
                float.TryParse(GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out var testTotalDistance);

                float templateTotalDistance;
                // If the user has not changed the TotalDistance in the test then set the templateTotalDistance to the testTotalDistance.

                if (testTotalDistance == 0f)
                {
                    float.TryParse(_template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint,
                        CultureInfo.InvariantCulture, out templateTotalDistance);
                }
                else
                {
                    templateTotalDistance = testTotalDistance;
                }
                //hack to set TotalDistance on LFV tests if its not set. Can happen in TP constantfoce protocols.
                var data = Data.FirstOrDefault(d => d.TemplateUnit.IsPrimary && d.TemplateUnit.UnitTypeMseId == 12)?.RawData.ToList();
                // maxDistance stays 0 when there is no primary unit of type 12 or it has no
                // samples, which blocks both the derivation and the final pass below.
                float maxDistance = 0;
                
                if (data != null && data.Any())
                {
                    // Takes the largest second sample value, truncated to int before scaling by
                    // 1/1000; for example 47350 gives 47.35.
                    maxDistance = data.Max(ld => (int)ld.Value[1]) / 1000f;
                }

                // Runs only when neither the test nor the template gives a distance. For example
                // 47.35 becomes 40 and 7.8 becomes 7, and the result is written to the test's
                // TotalDistance and persisted.
                if (templateTotalDistance == 0 && maxDistance > 0)
                {
                    // If the template distance is in 10m or less then we want to round down to nearest metre, otherwise we want to round down to nearest 10m.
                    if(maxDistance >= 10)
                        templateTotalDistance = maxDistance - (maxDistance % 10);
                    else
                        templateTotalDistance = (float)Math.Floor(maxDistance);

                    SetProperty("TotalDistance", templateTotalDistance.ToString(CultureInfo.InvariantCulture));

                    IoC.Get<IAppDataManager>().Persist(this);
                }

                DistanceConverter converter = new DistanceConverter();
                // The distance is converted using the template's SoM before the threshold check,
                // but maxDistance is not, so each value must reach 30 in its own terms.
                templateTotalDistance = (float)converter.Convert(templateTotalDistance, null, $"ownSom*{_template.SoM}", null);

                if (templateTotalDistance >= 30 && maxDistance >= 30)
                    return true;

                // By this stage the Max distance for LFV is always equal to at least the qualified distance so always pass LFVs if the distance is reached.

            }
            else if (_conditionId == TestConditionCode.Res || _conditionId == TestConditionCode.Ovr)
            {
                // Velocity-controlled templates never qualify.
                if (_template.DynaVelocityControl) return false;
                // With a fixed load, the Force marker values must hold at least two distinct
                // values; Skip(1).Any on the groups is true only then.
                if (!_template.DynaSelectableLoad)
                {
                    //Can NOT force velocity if only one load is available.
                    if (_template.GetDynaMarkers().SelectMany(a => a.Value.Where(k => k.Key == "Force")).GroupBy(a => a.Value).Skip(1).Any() == false) 
                        return false;

                }

                if (Results.Any())
                {
                    // Only the first basic result is used; if there is none, this branch gives no
                    // pass.
                    var basicResult = Results.Cast<SpeedTestResult>().FirstOrDefault(a => a.Basic);

                    if (basicResult != null)
                    {
                        var basicDistance = basicResult.Distance;

                        // A zero basic distance falls back to the longest non-basic result or, if
                        // there are none, to MaxDistance of the calculated data, which is cast to
                        // DynaSpeedCalc.
                        if (basicDistance == 0)
                        {
                            if (Results.Cast<SpeedTestResult>().Any(a => !a.Basic))
                                basicDistance = Results.Cast<SpeedTestResult>().Where(a => !a.Basic)
                                                        .Max(a => a.Distance);
                            else if (CalculatedDataObject != null)
                                basicDistance = ((DynaSpeedCalc)CalculatedDataObject).MaxDistance;
                        }
                        // Only pass DYNA if the distance is at least 30m
                        if (basicDistance >= 30)
                            return true;
                    }
                }
                else
                {
                    // Has not setup load, look at data to find out to find max distance
                    if (Data.Any(a => a.TemplateUnit.IsPrimary && a.TemplateUnit.UnitTypeMseId == 11))
                    {
                        // Without results, the largest fourth value of the primary unit of type 11
                        // serves as the distance, with no unit conversion.
                        var distData = Data.FirstOrDefault(a =>
                            a.TemplateUnit.IsPrimary && a.TemplateUnit.UnitTypeMseId == 11);

                        if (distData != null && distData.RawData.Any())
                        {
                            var maxDistance = distData.RawData.Max(a => (float)a.Value[3]);

                            // Only pass DYNA if the distance is at least 30m
                            if (maxDistance >= 30)
                                return true;
                        }
                    }

                    // ignore SoM
                }
            }
            else if (_conditionId == TestConditionCode.Sst)
            {
                // int.Parse throws if StartMode is missing or not numeric, unlike the TryParse
                // calls that follow.
                var startMode = (StartModes)int.Parse(_template.GetProperty("StartMode"));
                int.TryParse(_template.GetProperty("Gates"), out var gates);

                // The gate count falls back from Gates to LastIndex and then to the number of
                // primary units of type 13.
                if (gates == 0) int.TryParse(_template.GetProperty("LastIndex"), out gates);

                if (gates == 0)
                    if (_template.UnitTypes.Any(t => t.UnitTypeMseId == 13 && t.IsPrimary))
                        gates = _template.UnitTypes.Count(t => t.UnitTypeMseId == 13 && t.IsPrimary);

                // Standing and accelerating starts need six gates and fixed-distance starts need
                // five; for example, 5 gates passes StandingStart60M but not Standing. Any other
                // start mode returns false.
                switch (startMode)
                {
                    case StartModes.Standing:
                    case StartModes.Accelerating:
                        if (gates >= 6)
                            result = true;
                        break;

                    case StartModes.StandingStart30M:
                    case StartModes.StandingStart60M:
                    case StartModes.StandingStart100M:
                    case StartModes.High100M:
                    case StartModes.High200M:
                        if (gates >= 5)
                            result = true;
                        break;
                }

                return result;
            }

            return base.CanForceVelocity();
        }

        /// <summary>
        /// True only when CanChangeDynaLoad is set and the test has no results yet; otherwise
        /// false.
        /// </summary>
        public override bool CanChangeLoad()
        {
            var result = false;

            var template = ProtocolStep.Template;

            IoC.Get<ILogger>().Info($"Dyna load can be changed {CanChangeDynaLoad}");

            if (CanChangeDynaLoad)
            {
                // Only change the load if no results are present
                if (!Results.Any())
                    result = true;
            }
            // Otherwise allow only displaying the selected load
            else
            {
                result = CanChangeDynaLoad;
            }

            return result;
        }

        public void UpdateDynaForceParameters(string parameterName, double value)
        {
            // Names are matched case-insensitively, and any other name is ignored without error.
            switch (parameterName.ToLower())
            {
                case "resistanceforce":
                {
                    _resistanceForce = value;
                    
                    // The test keeps the force as given, while the template gets it divided by the
                    // constant, for example 98.0665 becomes about 10. The template is persisted at
                    // once, so every call writes to storage.
                    SetProperty("OutwardsForce", value.ToString(CultureInfo.InvariantCulture));

                    // Result needs to be in kg.
                    // 9.806650161743164 like in DynaCalc

                    value = (value / 9.806650161743164d);

                    ProtocolStep.Template.SetProperty("OutwardsLoad", value.ToString(CultureInfo.InvariantCulture));

                    IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template);
                }
                    break;

                case "assistanceforce":
                {
                    _assistanceForce = value;

                    // Same split as for resistance: the value as given goes on the test as
                    // TowardsForce, and the divided value goes on the template as TowardsLoad.
                    SetProperty("TowardsForce", value.ToString(CultureInfo.InvariantCulture));

                    // Result needs to be in kg.
                    // 9.806650161743164 like in DynaCalc

                    value = (value / 9.806650161743164d);

                    ProtocolStep.Template.SetProperty("TowardsLoad", value.ToString(CultureInfo.InvariantCulture));

                    IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template);
                }
                    break;
            }
        }

        /// <summary> The incoming event and the template unit its samples are forwarded with. </summary>
        private struct OnDataAvailableArg
        {
            public DataReceivedEventArgs Args;
            public ITemplateUnit TemplateUnit;
        }

        /// <summary>
        /// Each sample must be timestamp, velocity and force, with the last two as boxed doubles,
        /// or the casts throw. The argument a is passed by ref but only read.
        /// </summary>
        private void ForwardWithStartDirection(List<object[]> dataCollection, ref OnDataAvailableArg a)
        {
            if (dataCollection == null || dataCollection.Count == 0)
                return;

            foreach (object[] dataSet in dataCollection)
            {
                double pos = 0d;
                var timestamp = dataSet[0];
                var velocity = (double)dataSet[1];
                var force = (double)dataSet[2];

                // For Towards starts the velocity sign is inverted, so 2.5 becomes -2.5 and -1.2
                // becomes 1.2; other directions pass it unchanged.
                if (_codStartDirection == DynaDirection.Towards)
                {
                    // force negative.
                    if (velocity > 0)
                        pos = velocity * -1;
                    else
                        pos = Math.Abs(velocity);
                }
                else
                    pos = velocity;

                // Each sample is forwarded on its own with the sensor and timestamp of the
                // incoming event, prefixed by 9, with the adjusted value in the position slot.
                OnDataAvailable(a.Args.Sensor, new object[] { 9, timestamp, pos, force }, a.TemplateUnit);
            }
        }

        #endregion
    }
}
