/*
 * Extends stored raw sensor data for every test data entry in parallel and recalculates results by
 * replaying recorded samples of primary units through ProcessOfflineData. Sensors are wired in
 * either for wireless transfer or for live DataReceived events. ExtendRawDataAsync uses the
 * _extendingRawData flag so that a call made while another is running waits for it to finish.
 * Recalculate depends on InitRecalculation approving the run first and on FinalizeRecalculation
 * closing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.System;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public partial class TestBase : ITestBase, IResultsSource, ICloneable, INotifyPropertyChanged, IExportable, IReportDataContainer
{
	private readonly object _extendingRawDataLock = new object();

#region ExtandRawData

	public async Task<bool> ExtendRawDataAsync()
	{
		IoC.Get<ILogger>().Info("Extending Raw Data Async");
		try
		{
			// When another extension is in progress, this polls every 100 ms until that call's
			// finally block clears the flag.
			while (true)
			{
				lock (_extendingRawDataLock)
				{
					if (!_extendingRawData)
					{
						_extendingRawData = true;
						break;
					}
				}
				await Task.Delay(100);
			}
			Offline = true;
			// Returns false when no entry has samples, while Offline stays true; the finally block
			// still clears the flag.
			if (Data.All(t => t.RawData == null || t.RawData.Count == 0))
				return false;

			// Entries are queued with MultiTestData first, then unindexed entries, then indexed
			// ones in ascending Index order. For example, Index values "2" and "1" run as 1 then
			// 2. An unparsable or duplicate Index leaves the entry in the unindexed group.
			var inAndOffLineData = Data.Where(t => t is MultiTestData).ToList();
			var tempData = Data.Where(t => !(t is MultiTestData)).ToList();
			var tdWIndex = tempData.Where(d => d.TemplateUnit is not null && !d.TemplateUnit.GetProperty("Index").IsNullOrEmpty()).ToList();
			var indexedDataSorted = new SortedDictionary<int, ITestData>();
			foreach (var data in tdWIndex)
			{
				var exists = int.TryParse(data.TemplateUnit.GetProperty("Index"), out var value);
				if (exists && !indexedDataSorted.ContainsKey(value))
				{
					indexedDataSorted.Add(value, data);
					tempData.Remove(data);
				}
			}
			inAndOffLineData.AddRange(tempData);
			inAndOffLineData.AddRange(indexedDataSorted.Select(a => a.Value));
			var tasks = new List<Task>();
			foreach (var data in inAndOffLineData)
			{
				// Each entry is extended on its own task, so they run concurrently. A failure
				// surfaces at WhenAll and lands in the catch, which returns false.
				var t = new Task(() => ExtendCollectionData(data));
				tasks.Add(t);
				t.Start();
			}
			await Task.WhenAll(tasks);
		}
		catch (Exception ex)
		{
			IoC.Get<ILogger>().Warn("[TestBase.GetData] - GetData Failed.");
			IoC.Get<ILogger>().Warn($"[TestBase.GetData] - {Description} : {Taken.ToShortDateString()} : {Taken.ToLongTimeString()} : {Person?.Name}");
			IoC.Get<ILogger>().Warn("$[TestBase.GetData] - " + ex.Message);
			return false;
		}
		finally
		{
			_extendingRawData = false;
		}

		return true;
	}


#endregion

#region Recalculate

	public virtual void Recalculate(object result = null)
	{
		if (!InitRecalculation(result as ITestResult))
			return;

		CalculatedDataObject = null;
		CalcObjectCollection = new List<object>();
		var counter = 0;
		foreach (var testData in Data.Where(t => t.TemplateUnit?.IsPrimary == true))
		{
			counter++;
			ISensor softSensor = null;
			var templateUnit = (TemplateUnit)testData.TemplateUnit;
			var isDummy = false;
			// Without a preferred sensor, this builds a unit of UnitType through its parameterless
			// constructor and borrows its first sensor. isDummy makes the loop clear that sensor
			// afterwards, while PreferredUnit keeps the created unit.
			if (templateUnit.PreferredSensor is null)
			{
				var type = Type.GetType(templateUnit.UnitType.FullName);
				if (type is not null)
				{
					var ctor = type.GetConstructor(Type.EmptyTypes);
					if (ctor is not null)
					{
						var dummyUnit = ctor.Invoke(new object[] { }) as Unit;
						// This skip and the empty-data skip below move on to the next entry, so
						// FinalizeRecalculation still runs.
						if (dummyUnit is null)
							continue;
						softSensor = dummyUnit.Sensors[0];
						templateUnit.PreferredUnit = dummyUnit;
						templateUnit.PreferredSensor = softSensor;
						isDummy = true;
					}
				}
			}
			else if (templateUnit.PreferredUnit == null)
			{
				templateUnit.PreferredUnit = templateUnit.PreferredSensor.Unit;
			}
			var rawData = testData.RawData;

			if (rawData.Count == 0)
				continue;

			int start;
			int end;

			if (result != null)
			{
				// The window starts 50 before the result's Start, and both ends are shifted by
				// TimestampOffset. For example, Start 1000, End 2000 and offset 10 give samples
				// 960 to 2010 inclusive.
				start = ((dynamic)result).Start - 50;
				end = ((dynamic)result).End;
				start += TimestampOffset;
				end += TimestampOffset;
			}
			else
			{
				start = rawData.Min(t => t.Key);
				end = rawData.Max(t => t.Key);
			}
			var measurements =
			(from measurement in (from t in rawData
								  where t.Key >= start && !(t.Key > end)
								  select new
								  {
									  t.Key,
									  t.Value
								  }).ToDictionary(t => t.Key, t => t.Value).OrderBy(t => t.Key)
				select measurement.Value).ToList();

			var args = new OfflineDataReceivedEventArgs
			{
				Data = measurements,
				DataSampleRate = testData.SampleRate,
				Sensor = templateUnit.PreferredSensor,
				TemplateUnit = templateUnit,
				ShouldPlot = true,
				ShouldSave = false,
				ShouldRecalculate = true,
				LastData = counter == Data.Count(d => d.TemplateUnit?.IsPrimary == true)
			};

			if (testData is MultiTestData)
			{
				var mtd = testData as MultiTestData;
				templateUnit = (TemplateUnit)mtd.TemplateUnit;
				var ctu = (CombinedTemplateUnit)mtd.CombinedTemplateUnit;
				ProcessOfflineData(args, this, templateUnit, ctu);
			}
			else
				ProcessOfflineData(args, this, templateUnit, null);

			if (isDummy)
				templateUnit.PreferredSensor = null;
		}
		FinalizeRecalculation(result as ITestResult);
	}

#endregion

#region EventHandlers

	public virtual void Attach(ISensor sensor)
	{
		// Soft sensors are used directly. Any other sensor must be found among the INetProxy
		// units' sensors, compared by reference.
		ISensor unit = sensor as SoftSensor;
		if (unit is null)
		{
			var unitCollection = IoC.Get<INetProxy>().Units;
			if (unitCollection is null || !unitCollection.Any())
				return;
			unit = unitCollection.Where(u => u.Sensors != null)
				.SelectMany(t => t.Sensors)
				.FirstOrDefault(g => g == sensor);
		}
		if (unit is null)
			return;

		if (TestStatus == TestStatuses.DataTransfer)
		{
			SetupCommunication(sensor);
			IoC.Get<ILogger>().Info("[TestBase] > Attaching for wireless transfer> sensor> " + sensor.Name);
		}
		else
		{
			// Removing the handler before adding it keeps a repeated Attach from subscribing
			// twice.
			unit.DataReceived -= DataReceived;
			unit.DataReceived += DataReceived;
			IoC.Get<ILogger>().Info("[TestBase] > Attaching for data transfer> sensor> " + sensor.Name);
		}
		CanAddNewData = true;
	}

	public virtual void Detach(ISensor sensor)
	{
		// Mirrors Attach by status: DataTransfer drops the communication channel, and any other
		// status unsubscribes the handler.
		if (TestStatus == TestStatuses.DataTransfer)
		{
			sensor.RemoveComChannel();
			IoC.Get<ILogger>().Info("[TestBase] > Detaching from wireless transfer> sensor> " + sensor.Name);
		}
		else
		{
			sensor.DataReceived -= DataReceived;
			IoC.Get<ILogger>().Info("[TestBase] > Detaching from data transfer> sensor> " + sensor.Name);
		}
		CanAddNewData = false;
	}

#endregion
	/// <summary>
	/// Clears the stored offsets and the time flag together.
	/// </summary>
	public void ResetTimeFlag()
	{
		_offsetTable.Clear();
		_timeset = false;
	}

	/// <summary>
	/// Registers constant info, then flags the test as running with offset changes allowed, before
	/// switching the status to ManualMode.
	/// </summary>
	public virtual void ManualStart()
	{
		RegisterConstantInfo(false);
		Finished = false;
		Running = true;
		CanChangeOffset = true;
		ChangeTestStatus(TestStatuses.ManualMode);
	}

	public virtual void ManualStop()
	{
	}
}
