/*
 * Holds one poling test measurement: left and right pole force, load, timing and push-off values,
 * tied to the test that owns it. Raw timestamps written to Start and End are also converted into
 * whole seconds relative to the owning test's timestamp offset. The End conversion then derives
 * Duration from the start that was already converted. So Test must be set, and Start assigned
 * before End, for the times to come out right. Deletion goes through the application data manager
 * resolved from the IoC container.
 */
using System;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
	public class PolingTestResult : ITestResult, IResultsSource
	{
		private int _start;

		private int _startTime;

		private int _end;

		private int _endTime;

		private int _duration;

		[TestResultId]
		public int PolingTestResultId { get; private set; }

		public Guid UniversalId { get; set; }

		public float TotalLoad { get; set; }

		public ITestBase Test { get; private set; }

		public TestSide Side { get; set; }

		public string SideUi => Side.ToString();

		public DateTime Taken { get; set; }

		/// <summary>
		/// Keeps the raw timestamp and also passes it to StartTime, which stores it converted, so
		/// the two properties hold different units.
		/// </summary>
		public int Start
		{
			get
			{
				return _start;
			}
			set
			{
				_start = value;
				StartTime = value;
			}
		}

		public int End
		{
			get
			{
				return _end;
			}
			set
			{
				_end = value;
				EndTime = value;
			}
		}

		public float ExternalLoad { get; set; }

		public int LoadStartLeft { get; set; }

		public int LoadStartRight { get; set; }

		public int LoadEndLeft { get; set; }

		public int LoadEndRight { get; set; }

		public int CycleEndTimeLeft { get; set; }

		public int CycleEndTimeRight { get; set; }

		public float ForceLeft { get; set; }

		public float ForwardForceLeft { get; set; }

		public float FfIndexLeft { get; set; }

		public float ForceLeftAvg { get; set; }

		public float ForceLeftPeak { get; set; }

		public float ForceLeftTimeToPeak { get; set; }

		public int PushOffDurationLeft { get; set; }

		public float ForceRight { get; set; }

		public float ForwardForceRight { get; set; }

		public float FfIndexRight { get; set; }

		public float ForceRightAvg { get; set; }

		public float ForceRightPeak { get; set; }

		public float ForceRightTimeToPeak { get; set; }

		public int PushOffDurationRight { get; set; }

		public float Type { get; set; }

		public int Number { get; set; }

		public double Velocity { get; set; }

		public int PoleLength { get; set; }

		public double Incline { get; set; }

		public bool IsSelected { get; set; }

		public int StartTime
		{
			get
			{
				return _startTime;
			}
			set
			{
				// With no owning test, as after the parameterless constructor, the value is
				// dropped and the previous start time stays. Example: a raw 125500 with an offset
				// of 500 gives (125500 - 500) / 1000 = 125, and integer division drops any
				// remainder.
				if (Test != null)
				{
					_startTime = (value - Test.TimestampOffset) / 1000;
				}
			}
		}

		public int EndTime
		{
			get
			{
				return _endTime;
			}
			set
			{
				if (Test != null)
				{
					_endTime = (value - Test.TimestampOffset) / 1000;
					// Passes the converted end to Duration, which subtracts the current StartTime.
					// An end of 130 after a start of 125 gives 5. If End is set first, StartTime
					// is still its default 0 and Duration equals the end time.
					Duration = _endTime;
				}
			}
		}

		public int Duration
		{
			get
			{
				return _duration;
			}
			set
			{
				_duration = value - StartTime;
			}
		}

		public Guid LinkId { get; set; }

		public bool SoftSensor { get; set; }

		public float UserWeight { get; set; }

		private PolingTestResult()
		{
		}

		public PolingTestResult(PolingTest test)
		{
			Test = test;
		}

		public void Update(ITestResult testResult)
		{
		}

		/// <summary>
		/// Reassigns the owner without a null check. Later Start or End writes are converted
		/// against the new test's offset.
		/// </summary>
		public void ChangeOwner(ITestBase test)
		{
			Test = test;
		}

		public void DeleteFromDb()
		{
			IoC.Get<IAppDataManager>().Delete<PolingTestResult>(this);
		}
	}
}
