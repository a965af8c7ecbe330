/*
 * Rebuilds a speed test's state before recalculation and then steers how recorded data is used.
 * InitRecalculation must run first: it clears per-run buffers and flags, reads the template
 * condition into _conditionId, and may move StartTimeMark and _goTimestamp from raw start-unit
 * samples. DefineSendingData and PrepareAnalysisData branch on that _conditionId, so they act on
 * whatever condition the last initialisation stored. GetUnitDataRange builds its window from the
 * calculated results and TimestampOffset.
 */
#nullable enable
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Helpers;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using MathNet.Numerics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public partial class SpeedTest : TestBase
{
    internal virtual void NotifyOnTestFinished()
    {
		// Raises OnTestFinished with empty event args, and does nothing when there are no
		// subscribers.
		OnTestFinished?.Invoke(this, EventArgs.Empty);
	}

	protected virtual void OnResultDataAvailable()
	{
		// Copying the delegate to a local before the null check means a handler removed after the
		// check cannot cause a null invocation.
		EventHandler handler = ResultDataAvailable;
		if (handler != null)
		{
			handler(this, EventArgs.Empty);
		}
	}
	
	protected override int[] GetUnitDataRange()
	{
		if (Results is not null)
		{
			if (Results.Any())
			{
				// The window is padded 1500 before the earliest start and 500 after the latest
				// end, both shifted by TimestampOffset. For example, Start 1000, End 5000 and
				// offset 200 give [-300, 5700].
				var start = Results.Min(t => (t as SpeedTestResult).Start) + this.TimestampOffset - 1500;
				var end = Results.Max(t => (t as SpeedTestResult).End) + this.TimestampOffset + 500;
				return [start, end];
			}
		}
		// When there are no results, the base class range is returned.
		return base.GetUnitDataRange();;
	}

	protected override bool InitRecalculation(ITestResult? initResult = null)
	{
		ChangeTestStatus(TestStatuses.Recalculating);
		// Every buffer and flag is reset here so that a recalculation never reuses samples,
		// segments or detection state from an earlier run.
		_laserSprintStates = LaserSprintStates.Idle;
		_dynaSpeedState = DynaSpeedStates.TakingPosition;
		_dataBuffer = new List<KeyValuePair<int, object[]>>();
		_calculatedResults = new List<ITestResult>();
		_photoCellsList = new();
		_codSegmentsCollection = new List<(int startIndex, int endIndex, DynaDirection direction)>();
		_codAllDataCollection = new List<object[]>();
		_testFinished = false;
		_hasIrMatData = false;
		_hasLaserData = false;
		_hasLeftImuData = false;
		_hasRightImuData = false;
		_hasDynaSpeedData = false;
		_hasPhotoLegacyData = false;
		_hasStartSprintData = false;
		_canProcessData = false;
		// The base initialisation result decides whether the reordering and start detection below
		// run, but the template fields are read either way.
		var isInit = base.InitRecalculation(null);
		_template = ProtocolStep.Template;
		_condition = _template.Condition.Code;
		_conditionId = _template.Condition.TestConditionId;
		_prevDistance = 0;
		PrevTimestamp = 0;

		if (isInit)
		{
			// For Sst, primary units of type 13 or 8 are moved to the front in ascending order of
			// their Index property, and the other units follow in their original order. For
			// example, indexes 2, 0, 1 become 0, 1, 2. An Index that does not parse counts as 0,
			// and two units with the same index make SortedDictionary.Add throw.
			if (_conditionId == TestConditionCode.Sst)
			{
				_photoCellsList = new();
				var indexedUnitsData = new SortedDictionary<int, ITestData>();
				var otherData = new List<ITestData>();
				foreach (var testData in _testData)
				{
					if ((testData.TemplateUnit.IsPrimary) && ((testData.TemplateUnit.UnitTypeMseId == 13) || (testData.TemplateUnit.UnitTypeMseId == 8)))
					{
						int.TryParse(testData.TemplateUnit.GetProperty("Index"), out var index);
						indexedUnitsData.Add(index, testData);
						continue;
					}
					otherData.Add(testData);
				}
				var orderedData = new List<ITestData>(indexedUnitsData.Select(t => t.Value).ToList());
				orderedData.AddRange(otherData);
				_testData = new List<ITestData>(orderedData);
			}
			// InitializeTest runs after the reordering, so it sees the ordered _testData.
			InitializeTest();
			// When StartMode is missing or does not parse, StartTimeMark is left unchanged.
			if (Enum.TryParse(_template.GetProperty("StartMode"), out StartModes startMode))
			{
				ITestData? startCellSource = null;
				switch (startMode)
				{
					case StartModes.FirstCellHit:
					case StartModes.FirstCellRelease:
						// This matches primary units of type 8 or type 13.
						startCellSource = Data.FirstOrDefault(a => (a.TemplateUnit?.IsPrimary == true) && ((a.TemplateUnit.UnitType?.MseId == 8) || (a.TemplateUnit.UnitType?.MseId == 13)));
						break;
					case StartModes.ContactGridHit:
					case StartModes.ContactGridRelease:
						startCellSource = Data.FirstOrDefault(a => (a.TemplateUnit?.IsPrimary == true) && (a.TemplateUnit.UnitType?.MseId == 7));
						break;
					case StartModes.SprintStartBasic:
					case StartModes.SprintStartOsg:
					case StartModes.SprintStartOg:
						startCellSource = Data.FirstOrDefault(a => (a.TemplateUnit?.IsPrimary == true) && (a.TemplateUnit.UnitType?.MseId == 15));
						break;
				}

				if (startCellSource != null)
				{
					if (startCellSource.RawData.Any())
					{
						// Samples are sorted by timestamp key, so each FirstOrDefault below finds
						// the earliest matching sample.
						var exportData = startCellSource.RawData.ToList().OrderBy(a => a.Key).ToList();

						var startTimestamp = -1;

						switch (startMode)
						{
							case StartModes.FirstCellHit:
							case StartModes.ContactGridHit:
								// Hit modes take the first sample whose second field is 1, and
								// release modes take the first sample whose second field is 0.
								var data = exportData.FirstOrDefault(a => (byte)a.Value[1] == 1);
								if (!data.IsDefault())
								{
									startTimestamp = data.Key;
								}

								break;
							case StartModes.FirstCellRelease:
							case StartModes.ContactGridRelease:
							case StartModes.SprintStartBasic:
							case StartModes.SprintStartOsg:
							case StartModes.SprintStartOg:
								data = exportData.FirstOrDefault(a => (byte)a.Value[1] == 0);

								if (!data.IsDefault())
								{
									startTimestamp = data.Key;
								}

								// In the sprint start modes, a later match on the third field
								// replaces the release timestamp: a value of 4 sets the start, and
								// a value of 3 sets _goTimestamp.
								if ((startMode == StartModes.SprintStartBasic) || (startMode == StartModes.SprintStartOsg) || (startMode == StartModes.SprintStartOg))
								{
									data = exportData.FirstOrDefault(a => (byte)a.Value[2] == 4);

									if (!data.IsDefault())
									{
										startTimestamp = data.Key;
									}

									data = exportData.FirstOrDefault(a => (byte)a.Value[2] == 3);

									if (!data.IsDefault())
									{
										_goTimestamp = data.Key;
									}
								}

								break;
						}

						// If nothing matched, startTimestamp stays -1, so StartTimeMark keeps its
						// earlier value; a key of 0 is ignored too.
						if (startTimestamp > 0)
						{
							StartTimeMark = startTimestamp;
						}
					}
				}
			}

			// If parsing fails, Enum.TryParse sets _firstStep to the enum's default value.
			Enum.TryParse(GetProperty("FirstStepSide"), out _firstStep);
		}

		return isInit;
	}

	protected override (ISensor, int, ITemplateUnit, ITemplateUnit) DefineSendingData()
	{
		// Only during CalculatingResults is the base choice overridden: the preferred sensor of
		// the primary unit of type 12 (Lfv, Rus), 11 (Res, Ovr) or 8/13 (Sst) is used, and the
		// second item is set to 14.
		if ((_conditionId == TestConditionCode.Lfv) || (_conditionId == TestConditionCode.Rus))
		{
			if (TestStatus == TestStatuses.CalculatingResults)
			{
				var sensor = ProtocolStep.Template.UnitTypes.FirstOrDefault(t => (t.IsPrimary) && (t.UnitTypeMseId == 12)).PreferredSensor;
				var sendingData = base.DefineSendingData();
				sendingData.Item2 = 14;
				sendingData.Item1 = sensor;
				return sendingData;
			}
		}
		else if ((_conditionId == TestConditionCode.Res) || (_conditionId == TestConditionCode.Ovr))
		{
			if (TestStatus == TestStatuses.CalculatingResults)
			{
				var sensor = ProtocolStep.Template.UnitTypes.FirstOrDefault(t => (t.IsPrimary) && (t.UnitTypeMseId == 11)).PreferredSensor;
				var sendingData = base.DefineSendingData();
				sendingData.Item2 = 14;
				sendingData.Item1 = sensor;
				return sendingData;
			}
		}
		else if ((_conditionId == TestConditionCode.Sst) && (TestStatus == TestStatuses.CalculatingResults))
		{
			var sensor = ProtocolStep.Template.UnitTypes.FirstOrDefault(t => (t.IsPrimary) && ((t.UnitTypeMseId == 8) || (t.UnitTypeMseId == 13))).PreferredSensor ;
			var sendingData = base.DefineSendingData();
			sendingData.Item2 = 14;
			sendingData.Item1 = sensor;
			return sendingData;
		}
		return base.DefineSendingData();
	}

	protected override void PrepareAnalysisData(ref List<KeyValuePair<int, object[]>>? leftImuData, ref List<KeyValuePair<int, object[]>>? rightImuData)
	{
		// For these four conditions, IMU samples stamped before TimestampOffset are dropped and no
		// further base preparation happens. Null or empty lists are left as they are.
		if ((_conditionId == TestConditionCode.Res) || (_conditionId == TestConditionCode.Ovr) ||  (_conditionId == TestConditionCode.Sst) || (_conditionId == TestConditionCode.Lfv))
		{
			if ((leftImuData != null) && (leftImuData.Any()))
			{
				leftImuData = leftImuData.Where(t => t.Key >= TimestampOffset).ToList();
			}

			if ((rightImuData != null) && (rightImuData.Any()))
			{
				rightImuData = rightImuData.Where(t => t.Key >= TimestampOffset).ToList();
			}
		}
		else
		{
			base.PrepareAnalysisData(ref leftImuData, ref rightImuData);
		}
	}
}
