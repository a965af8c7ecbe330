/*
 * Runs sprint and speed tests on top of TestBase, and almost every lifecycle step branches on the
 * test condition code held in _conditionId. Start and StartTest set the processing flags, the
 * starting status and the timing-cell LEDs. Stop and ConditionalStop end the run for each
 * condition, generating results when a recalculation is under way. FinalizeTest decides whether a
 * run counts, and CalculateResults turns the collected SpeedTestResult items into summary values.
 * Fields such as _conditionId, _startMode, _totalDistance and _firstStep carry state between these
 * calls; CalculateResults is the only method here that reloads _conditionId from the template.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Calc;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
	/// <summary>
	/// <strong>Entity</strong><br />
	/// Структура тестов со скоростью 
	/// </summary>
	public partial class SpeedTest : TestBase
    {
        /// <summary>
        /// Start test
        /// </summary>
        /// <param name="customRecording">The custom recording.</param>
        /// <param name="recording">The recording.</param>
        /// <returns>Test start result</returns>
        public override TestStartResult Start(bool customRecording = false, Recording recording = Recording.Off)
        {
            InitializeTest();

            // Results are replaced with an empty collection on every Start, so the collection
            // shows nothing from earlier runs.
            Results = new ObservableCollection<ITestResult>();
            IUnit unit = null;

            // Picks the first primary unit type with id 15 that has a preferred unit. Its unit is
            // used only to set a sprint starter to NotInUse; when nothing matches, unit stays null
            // and that setup is skipped.
            var su = UnitTypesList.FirstOrDefault(t => t.IsPrimary && t.PreferredUnit != null && t.UnitTypeMseId == 15);
            if (su != null)
            {
                unit = su.PreferredUnit;
            }

            // Rus returns through base.Start whether or not the test is offline, so
            // _currentDistance is not reset and the sprint starter is not touched.
            if (_conditionId == TestConditionCode.Rus)
            {
                _canProcessData = true;
                return base.Start(false, Recording.Off);
            }

            if (_conditionId == TestConditionCode.Lfv)
            {
                // For Lfv, data processing is enabled only in SprintStartBasic mode, and other
                // modes turn it off; conditions not named in these checks keep their previous
                // _canProcessData.
                _canProcessData = _startMode == StartModes.SprintStartBasic;
            }

            if (_conditionId == TestConditionCode.Ada)
            {
                _canProcessData = true;
            }

            if (_conditionId == TestConditionCode.Cod)
            {
                _canProcessData = true;
            }

            // Online runs go through base.Start, while offline runs only reset _currentDistance
            // and report NoError without calling base.Start.
            if (Offline == false)
            {
                if (_conditionId == TestConditionCode.Res || _conditionId == TestConditionCode.Ovr)
                {
                    _canCalculate = true;
                }

                if (unit is StartSprintUnit startSprintUnit)
                {
                    // The type pattern also rejects null, so a missing unit or a unit that is not
                    // a sprint starter skips the setup.
                    startSprintUnit.SendSetup(SprintStarterMode.NotInUse);
                }
                return base.Start(false, Recording.Off);
            }
            _currentDistance = 0;
            return TestStartResult.NoError;
        }

        /// <summary>
        /// Start sprint test
        /// </summary>
        /// <returns>
        /// Test start result
        /// </returns>
        public override TestStartResult StartTest()
        {
            // Res and Ovr begin in GettingReady. Every other condition requests Idle, which
            // ChangeTestStatus turns into Started when the template trigger is Rft.
            if (_conditionId == TestConditionCode.Res || _conditionId == TestConditionCode.Ovr)
            {
                ChangeTestStatus(TestStatuses.GettingReady);
            }
            else
            {
                ChangeTestStatus(TestStatuses.Idle);
            }

            _imuOn = UnitTypesList.Any(t => t.IsPrimary && t.PreferredSensor is ImuSensor);

            // Shs and A180 make the same two LED calls and differ only in the last argument of the
            // second call, _restTime against 0. All other conditions make a single call with the
            // fourth flag set, and Stop uses that same call to finish Shs and A180 runs.
            if (_conditionId == TestConditionCode.Shs)
            {
                ToggleCellsLed(false, false, true, false, 0);
                ToggleCellsLed(true, true, false, false, _restTime);
            }
            else if (_conditionId == TestConditionCode.A180)
            {
                ToggleCellsLed(false, false, true, false, 0);
                ToggleCellsLed(true, true, false, false, 0);
            }
            else
            {
                ToggleCellsLed(false, false, false, true, 0);
            }
            return base.StartTest();
        }

		/// <summary>
		/// Changes the test status.
		/// </summary>
		/// <param name="newStatus">The new status.</param>
		/// <returns>TestStatuses.</returns>
		public override TestStatuses ChangeTestStatus(TestStatuses newStatus = TestStatuses.Idle)
		{
			// Without a template the requested status goes straight to the base. During a
			// recalculation any request is ignored and Recalculating is returned, so this override
			// cannot move a recalculation to another status.
			if (_template != null)
			{
				if (TestStatus == TestStatuses.Recalculating)
				{
					return TestStatuses.Recalculating;
				}

				if (_template.Trigger.TriggerType == TriggerType.Rft && newStatus == TestStatuses.Idle)
				{
					newStatus = TestStatuses.Started;
				}
				return base.ChangeTestStatus(newStatus);
			}
			return base.ChangeTestStatus(newStatus);
		}

		/// <summary>
		/// Stop test from execution
		/// </summary>
		/// <param name="silentStop">The silent stop.</param>
		public override async Task Stop(bool silentStop = false)
		{
			// Rus: when the status is Recalculating or CalculatingResults, results are generated
			// from _dataBuffer and the buffer is cleared; otherwise the run simply finishes.
			// Either way the method returns here, so no other branch runs.
			if (_conditionId == TestConditionCode.Rus)
			{
				if (Offline == false)
				{
					await base.Stop(silentStop);
				}

                if (TestStatus != TestStatuses.Recalculating && TestStatus != TestStatuses.CalculatingResults)
                {
                    _testStarted = false;
                    Started = false;
                    ChangeTestStatus(TestStatuses.Finished);
                }
                else
                {
                    Started = false;
                    GenerateTestResults();
                    _dataBuffer.Clear();
                    ChangeTestStatus(TestStatuses.Finished);
                }
                return;
            }

			// Res and Ovr return early only when no recalculation is running. After generating
			// results they fall through to the later checks, which for these codes only reassign
			// TimestampOffset.
			if (_conditionId == TestConditionCode.Res || _conditionId == TestConditionCode.Ovr)
			{
				if (Offline == false)
				{
                    Started = false;
                    await base.Stop(silentStop);
				}

                if (TestStatus != TestStatuses.Recalculating && TestStatus != TestStatuses.CalculatingResults)
                {
                    _testStarted = false;
                    ChangeTestStatus(TestStatuses.Finished);
                    return;
                }
                else
                {
                    GenerateTestResults();
                    _testStarted = false;
                    ChangeTestStatus(TestStatuses.Finished);
                }
			}

			// Lfv online: the sprint starter is set to None for all three sprint start modes.
			// Unless results are already being calculated, _laserSprintDist decides the status;
			// for example 8 leads to ForcedTermination and 12 leads to CalculatingResults.
			if (_conditionId == TestConditionCode.Lfv)
			{
                if (Offline == false)
                {
                    if (_startMode == StartModes.SprintStartBasic || _startMode == StartModes.SprintStartOsg || _startMode == StartModes.SprintStartOg)
                    {
                        var startSprint = Units?.FirstOrDefault(un => un is StartSprintUnit);
                        if (startSprint is StartSprintUnit sprintUnit)
                        {
                            sprintUnit.SendSetup(SprintStarterMode.None);
                        }
                    }

					if (TestStatus != TestStatuses.CalculatingResults)
					{
						if (_laserSprintDist < 10)
						{
							ChangeTestStatus(TestStatuses.ForcedTermination);
						}
						else
						{ 
							ChangeTestStatus(TestStatuses.CalculatingResults);
						}
					}
				}
                await StopTheTest();
			}
			else
			{
				// Every condition except Lfv restores TimestampOffset here, and the Ada check
				// repeats this for all non-Ada codes, so most codes assign the same value twice.
				TimestampOffset = _timestampOffset;
			}

			if (_conditionId == TestConditionCode.Ada)
			{
                await StopTheTest();
			}
			else
			{
				TimestampOffset = _timestampOffset;
			}
			
			if (_conditionId == TestConditionCode.Cod)
			{
                await StopTheTest();
			}

			// Shs blocks the calling thread for 300 ms after finishing, then switches the cells to
			// the LED state that other conditions use at StartTest.
			if (_conditionId == TestConditionCode.Shs)
			{
				await base.Stop(silentStop);
				ChangeTestStatus(TestStatuses.Finished);
				Thread.Sleep(300);
                ToggleCellsLed(false, false, false, true, 0);
			}
            else if (_conditionId == TestConditionCode.A180)
            {
                await base.Stop(silentStop);
                ToggleCellsLed(false, false, false, true, 0);
            }

			if (_conditionId == TestConditionCode.Sst)
			{
				await base.Stop(silentStop);
			}

			if (_conditionId == TestConditionCode.Lps)
			{
				await base.Stop(silentStop);
			}
		}

		public override async Task ConditionalStop()
		{
			// For Sst while recording with the finish timer stopped, the test is not stopped. The
			// first primary online unit becomes the finish sensor, _testFinished is set, the
			// finish timer starts and a blue waiting status is shown. Every other case stops the
			// test and then runs the base ConditionalStop.
			if (TestStatus == TestStatuses.Recording && _conditionId == TestConditionCode.Sst && !_finishTimer.Enabled)
			{
				var unit = ProtocolStep.Template.UnitTypes.FirstOrDefault(a =>
					a.IsPrimary && a.PreferredUnit != null && a.PreferredUnit.Status.HasFlag(UnitStatus.Online));
				if (unit != null)
				{
					_finishSensor = unit.PreferredSensor;
					_finishTemplateUnit = (TemplateUnit)unit;
				}

				_testFinished = true;
				_finishTimer.Start();
				ChangeCustomStatus("Waiting cells data", null, TestViewLedColors.Blue);
				return;
			}

			await Stop();
            await base.ConditionalStop();
        }

		/// <summary>
		/// Finalize and save sprint. Set initial state for sensors and manipulators
		/// </summary>
		public override bool FinalizeTest()
		{
            // When the status is not Recording there is nothing to finalize, so the status returns
            // to Idle and false is returned.
            if (TestStatus != TestStatuses.Recording)
			{
				ChangeTestStatus(TestStatuses.Idle);
				return false;
            }

            if (_conditionId == TestConditionCode.Res || _conditionId == TestConditionCode.Ovr)
            {
	            // For Res and Ovr, a run shorter than _sprintMinDistance or _lastMaxDistance is
	            // rejected. For example, with _distance 18 and a minimum of 20, the state becomes
	            // Restart, false is returned and base.FinalizeTest is never reached.
	            if (_distance < _sprintMinDistance || _distance < _lastMaxDistance)
	            {
					_dynaSpeedState = DynaSpeedStates.Restart;
					return false;
	            }
	            _dynaSpeedState = DynaSpeedStates.Finished;
			}

            return base.FinalizeTest();
		}

		/// <summary>
		///  Delete sprint from database 
		/// </summary>
		public override void Delete()
		{
			// TestId passes through LittleEndianGuidConverter, and the text form of the resulting
			// Guid goes to Firebird's CHAR_TO_UUID.
			var converter = new LittleEndianGuidConverter();
			var tId = (Guid)converter.Convert(TestId, null, null, null);

			// The result rows are deleted in their own committed transaction before base.Delete
			// runs, so they stay deleted even if base.Delete fails.
			using (var session = NHibernateHelper.GetSession())
			{
				using (var transaction = session.BeginTransaction())
				{
					string sqlQuery = string.Format("DELETE FROM SpeedTestResult WHERE TEST=CHAR_TO_UUID('{0}')", tId);
					session.CreateSQLQuery(sqlQuery).ExecuteUpdate();
					transaction.Commit();
				}
				session.Close();
			}

			base.Delete();
        }

	    public override void Clear(ClearDataType clearData, List<ITestResult> items)
		{
			// Only RemoveAll and SelectedItems reach base.Clear, and SelectedItems also drops
			// _result. KeepTheBest, LastItem and any unlisted value leave everything unchanged.
			switch (clearData)
			{
				case ClearDataType.RemoveAll:
					base.Clear(clearData, items);
					break;
				case ClearDataType.SelectedItems:
					base.Clear(clearData, items);
					_result = null;
					break;
				case ClearDataType.KeepTheBest:
				case ClearDataType.LastItem:
					break;
			}
		}

		/// <summary>
		/// Renumbers the results.
		/// </summary>
		public void ReEnumerate()
		{
			// Renumbering applies only to Rus with at least one result, and numbers follow
			// collection order starting at 1.
			if (_conditionId != TestConditionCode.Rus || !Results.Any())
			{
				return;
			}

			int iterator = 1;

			foreach (var result in Results)
			{
				((SpeedTestResult)result).TestNumber = iterator;

				iterator++;
			}
		}

		/// <summary>
		/// Ручная фильтрация лазерных данных
		/// </summary>
		public void CheckLaserData()
		{
			// Only the first primary laser data set is filtered, and only the third element of
			// each sample.
			var laser = Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.PreferredSensor is LaserSensor);

			if (laser != null && laser.RawData.Any())
			{
				int count = laser.RawData.Count;

				// Sorting by key makes "previous" mean the sample with the next lower key. The
				// loop starts at index 1, so the first sample is never replaced.
				var rawData = laser.RawData.OrderBy(t => t.Key).ToList();

				for (int i = 1; i < count; i++)
				{
					var item = rawData[i];

					float value = (float)item.Value[2];

					// A value above 14 is overwritten with the previous sample's value. That value
					// has already been corrected, so a run of high values all copy the last value
					// at or below 14; for example 9, 16, 20 becomes 9, 9, 9.
					if (value > 14)
					{
						float prevValue = (float)rawData[i - 1].Value[2];

						item.Value[2] = prevValue;
						laser.RawData[item.Key] = item.Value;
					}
				}
			}
		}

		/// <summary>
		/// Calculate results
		/// </summary>
		public override void CalculateResults()
		{
			if (Results == null || !Results.Any())
			{
				return;
			}

			// The condition is reloaded from the template, so results follow the template even if
			// _conditionId was changed elsewhere.
			_conditionId = ProtocolStep.Template.Condition.TestConditionId;
			switch (_conditionId)
			{
				case TestConditionCode.Shs:
					// Fatigue is the last IntervalVelocity by Start time divided by the first,
					// times 100; for example 7.2 / 8.0 * 100 = 90. A single result gives 100.
					Fatigue = Results.Cast<SpeedTestResult>().OrderBy(t => t.Start).Last().IntervalVelocity /
							  Results.Cast<SpeedTestResult>().OrderBy(t => t.Start).First().IntervalVelocity * 100;
					TotalRunTime = Results.Cast<SpeedTestResult>().OrderBy(t => t.Start).Last().RunTime;
					AverageVelocity = Results.Cast<SpeedTestResult>().OrderBy(t => t.Start).Last().AverageVelocity;
					ResultTime = Results.Cast<SpeedTestResult>().OrderBy(t => t.Start).Last().Taken;
					break;
				case TestConditionCode.Sst:

					// When _totalDistance is still 0, it is read from the template's TotalDistance
					// property. AllowDecimalPoint with the invariant culture accepts "12.5" but
					// rejects a sign, spaces or thousands separators, which leaves it at 0.
					if (_totalDistance == 0f)
					{
                        if (float.TryParse(ProtocolStep.Template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var dist))
						{
							_totalDistance = dist;
                        }
					}

					// Each result becomes a WPF Point with RunTime as X and Distance as Y.
					// ForceVelocitySprint derives the velocity, power and 95 percent values from
					// these points, the total distance, UsedWeight and UsedHeight.
					var resultList = Results.Cast<SpeedTestResult>().Select(t => new Point(t.RunTime, t.Distance)).ToList();

					ForceVelocitySprint = new ForceVelocitySprint(resultList, _totalDistance, UsedWeight, UsedHeight);
					Distance95 = ForceVelocitySprint.distV95;
					Time95 = ForceVelocitySprint.timeV95;
					PeakVelocity = ForceVelocitySprint.MaxV;
					StrengthSpeedFactor = ForceVelocitySprint.SSFactor;
					PeakPower = ForceVelocitySprint.PeakPower;
                    TimeToPeakPower = ForceVelocitySprint.TimeToPeakPower;

                    RunTime = Results.Cast<SpeedTestResult>().Max(t => t.RunTime);
					break;
				case TestConditionCode.Cod:
					if (!Results.Any())
					{
						break;
					}

					// Cod totals the run times of all results; for example 2.1 and 2.3 give 4.4.
					TotalRunTime = Results.Cast<SpeedTestResult>().Sum(a => a.RunTime);
					break;
			}

			// base.CalculateResults runs for every condition, including codes with no case above.
			base.CalculateResults();
		}

		public override void Destroy()
		{
			// Once the template is cleared, ChangeTestStatus skips its Recalculating and Rft
			// handling.
			_template = null;
			base.Destroy();
		}

        /// <summary>
        /// Pause the test
        /// </summary>
        /// <param name="onlyTestPause">if set to <c>true</c> [only test pause].</param>
        public override void Pause(bool onlyTestPause = true)
        {
            base.Pause(onlyTestPause);
        }

        /// <summary>
        /// Uns the pause.
        /// </summary>
        /// <param name="onlyTestPause">if set to <c>true</c> [only test pause].</param>
        public override void UnPause(bool onlyTestPause = true)
        {
            base.UnPause(onlyTestPause);
        }

        /// <summary>
        /// The property stores the chosen side before the toggling starts. Non-basic, non-interval
        /// results then get alternating sides in collection order, beginning with value. Choosing
        /// Right with three such results gives Right, Left, Right, and _firstStep ends as Left.
        /// </summary>
        public void ChangeFirstStep(TestSide value)
        {
	        _firstStep = value;
			SetProperty("FirstStepSide", value.ToString());

			if (Results.Cast<SpeedTestResult>().Any(r => r.Basic == false))
			{
				foreach (var result in Results.Cast<SpeedTestResult>().Where(r => r.Basic == false && r.IntervalResult == false))
				{
					result.Side = _firstStep;
					_firstStep = _firstStep == TestSide.Right ? TestSide.Left : TestSide.Right;
				}
			}
        }

		/// <summary>
		/// Сброс аутентифицированных юнитов
		/// </summary>
		public override void ResetUnits()
		{
			// Lfv and Rus keep their units; every other condition resets them through the base.
			if (_conditionId != TestConditionCode.Lfv && _conditionId != TestConditionCode.Rus)
			{
				base.ResetUnits();
			}
		}

		public override void UpdateSetupParameters((TestSetupParameters, object) parameter)
		{
			switch (parameter.Item1)
			{
				case TestSetupParameters.FirstStep:
				{
					// Item2 must hold the exact boxed type. TotalDistance unboxes to float, so a
					// boxed double throws InvalidCastException, and unlisted parameters are
					// ignored.
					var step = (TestSide)parameter.Item2;
					ChangeFirstStep(step);
					break;
				}
				case TestSetupParameters.TotalDistance:
				{
					var dist = (float)parameter.Item2;
					_totalDistance = dist;
					// The distance is stored with the invariant culture, which matches the
					// invariant parsing used when results are calculated.
					SetProperty("TotalDistance", dist.ToString(CultureInfo.InvariantCulture));
					break;
				}
			}
		}

		public override List<(string, string, string, string)> GetExchangeProperties()
		{
			// For Res and Ovr, each non-empty property adds a tuple of code, label, unit and
			// value, and the Kg and percentBw loads share a code. The condition comes from the
			// template, not from _conditionId; every other condition uses the base properties.
			var values = new List<(string, string, string, string)>();

			if (ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.Res || ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.Ovr)
			{
				var apV = GetProperty("MaxVelocity");
				if (!string.IsNullOrEmpty(apV))
				{
					values.Add(("apV", "Assumed peak Velocity", "MperSec", apV));
				}

				var sllKg = GetProperty("StartLoadK");
				if (!string.IsNullOrEmpty(sllKg))
				{
					values.Add(("sL", "Load at start", "Kg", sllKg));
				}

				var sllPs = GetProperty("StartLoadP");
				if (!string.IsNullOrEmpty(sllPs))
				{
					values.Add(("sL", "Load at start", "percentBw", sllPs));
				}

				var mvlKg = GetProperty("MaxVelLoadK");
				if (!string.IsNullOrEmpty(mvlKg))
				{
					values.Add(("LmV", "Load at max Velocity", "Kg", mvlKg));
				}

				var mvlPs = GetProperty("MaxVelLoadP");
				if (!string.IsNullOrEmpty(mvlPs))
				{
					values.Add(("LmV", "Load at max Velocity", "percentBw", mvlPs));
				}

				return values;
			}

			return base.GetExchangeProperties();
		}
	}
}
