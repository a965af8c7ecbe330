/*
 * Picks, from a full list of measurement descriptors, the subset that a report shows and the order
 * it shows them in. Each of the two static helpers builds its list in three parts: a shared head
 * group, then a group chosen by the skating flag, then a shared tail group. Every entry is found
 * by its enum value with First, so mlProps must hold every requested value, or the call throws
 * InvalidOperationException. If a value occurs more than once, the first match wins.
 */
using System.Linq;
using Privivia.ObdeRex.Reports.ReportComponents.Models;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer
{
    public partial class ReportComposerBase : Privivia.ObdeRex.Reports.ReportComponents.Interfaces.IReportComposer, System.IDisposable
    {
        /// <summary>
        /// Builds the general selection: four metabolic and heart-rate entries, then turn-specific
        /// lactate and heart-rate entries for skating or foot angle and pressure-peak entries for
        /// running, then three foot-pressure entries. Skating gives 4 + 4 + 3 = 11 entries and
        /// running gives 4 + 6 + 3 = 13.
        /// </summary>
        private static System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo> GetFilteredProps(System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo> mlProps, bool skating)
        {
            // The head group comes first whatever the mode, so these four always lead the returned
            // list in this order.
            var filteredProps = new System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo>
            {
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.Fatpercarb),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecHr),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecLactate),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.CaloriesPerMinute)
            };

            // The flag switches between two groups of different lengths, so a later entry's index
            // depends on the mode. SecFootPressureLeft is at index 8 for skating and index 10 for
            // running.
            if (skating)
            {
                var skatingProps = new System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo>
                {
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.LactateRightTurnLeftStep),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.LactateLeftTurnRightStep),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.HrRightTurnLeftStep),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.HrLeftTurnRightStep)
                };
                // AddRange appends, so the mode group always sits between the head and the
                // foot-pressure group.
                filteredProps.AddRange(skatingProps);
            }
            else
            {
                var runningProps = new System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo>
                {
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecExtension),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecLifting),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecLFootAngle),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecRFootAngle),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecFootPressurePeakLeft),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecFootPressurePeakRight)
                };
                filteredProps.AddRange(runningProps);
            }

            // This group is requested in both modes, so a run or a skate without these three
            // entries still fails here.
            var footPressureProps = new System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo>
            {
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecFootPressureLeft),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecFootPressureRight),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecFootPressureDiff)
            };
            filteredProps.AddRange(footPressureProps);

            // The heart-rate entry stays in the list, so every index and the count are unchanged,
            // but it is flagged hidden. This is the object found in mlProps, so the flag is set on
            // that descriptor, not on a copy.
            filteredProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecHr).IsHidden = true;
            // The caller receives a new list, and reordering it leaves mlProps untouched.
            return filteredProps;
        }

        /// <summary>
        /// Builds the run-economy selection: oxygen cost, energy cost, fat share, heart rate,
        /// lactate and calories first, then stride and push timing for skating or cadence, contact
        /// time, stroke index and swing share for running, then stiffness, propulsion and impact.
        /// Skating gives 6 + 4 + 3 = 13 entries and running gives 6 + 6 + 3 = 15. Unlike
        /// GetFilteredProps, this method flags nothing as hidden.
        /// </summary>
        private static System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo> GetFilteredPropsRunEco(System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo> mlProps, bool skating)
        {
            var filteredProps = new System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo>
            {
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.RunEcoOxygenCost),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.RunEcoEnergyCost),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.RunEcoFatPerc),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecHr),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecLactate),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.CaloriesPerMinute)
            };

            // Left and right cadence and contact time appear only for running. Skating gets single
            // stride-level values in their place.
            if (skating)
            {
                var skatingProps = new System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo>
                {
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecStrideRate),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecStrideLength),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecPushTime),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecRecoveryTime)
                };
                filteredProps.AddRange(skatingProps);
            }
            else
            {
                var runningProps = new System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo>
                {
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.CadenceLeft),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.CadenceRight),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecContactTimeLeft),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecContactTimeRight),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecStrokeIndex),
                    mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecSwingPerc)
                };
                filteredProps.AddRange(runningProps);
            }

            // These three close the list in both modes, so they are always the last three entries.
            filteredProps.AddRange(new System.Collections.Generic.List<Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo>
            {
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecMuscleStiffness),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecPropulsion),
                mlProps.First(r => r.PropertyNameEnum == Privivia.ObdeRex.Domain.Entities.Enums.ResultPropertiesNames.SecImpact)
            });

            // The order of this list is the order in which the entries were appended.
            return filteredProps;
        }
    }
}
