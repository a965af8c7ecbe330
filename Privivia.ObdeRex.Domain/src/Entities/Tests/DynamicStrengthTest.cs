/*
 * Turns barbell position samples from an encoder or DynaSpeed sensor into per-repetition results,
 * then derives set averages, fatigue and force-velocity curves, and trims and stores the data.
 * Live samples arrive through ProcessData, and stored samples through ProcessOfflineData during
 * recalculation; both feed ProcessLinearEncoder. That method classifies each sample's direction
 * against the previous position, buffers the current phase in _data, and hands the phase to
 * CalculateVariables whenever the direction changes. CalculateVariables opens, extends or closes
 * the shared pending _result, rejects phases that fail length, displacement, force and noise-level
 * checks, and smooths the raw curve to get peak velocity, peak power and propulsive velocity.
 * SaveAll later cuts the raw data down to the repetition windows, and for dynamic load it splits
 * the results by side into separate tests through SaveFvTest.
 */
namespace Privivia.ObdeRex.Domain.Entities.Tests
{
	using global::System;
	using global::System.Collections.Concurrent;
	using global::System.Collections.Generic;
	using global::System.Collections.ObjectModel;
	using global::System.Collections.Specialized;
	using global::System.ComponentModel;
	using global::System.Linq;
	using global::System.Windows;

	using Caliburn.Micro;

	using Castle.Core.Logging;

	using Common;
	using Common.Extensions;
	using Entities.System;
	using Entities.System.Collections.Generic;
	using Events.EventArgs;
	using Interfaces.Sensors;
	using Interfaces.Template;
	using Interfaces.TestResults;
	using Interfaces.Tests;
	using Messages;
	using Interfaces.Repository;
	using Sensors;
	using Services.Calc;
	using Services.Tools;
	using Shared;
	using global::System.Threading.Tasks;
	using Enums;
	using Interfaces.Units;
	using global::System.Globalization;
	using global::System.Reflection;
	using Dew.Math;
	using Dew.Signal.Units;
	using NHibernate;
	using NHibernate.Criterion;
	using Template;
	using TestResults;
	using Units;
	using Vector = Dew.Math.Vector;

    /// <summary>
    /// The class representing the dynamic strength test (all out).
    /// </summary>
    [Serializable]
	public class DynamicStrengthTest : TestBase
	{
		#region Nested Types

		/// <summary>
		/// Enumeration of movement directions.
		/// </summary>
		private enum Direction
		{
			/// <summary>
			/// Bar is stopped.
			/// </summary>
			Stop = 0,

			/// <summary>
			/// Concentric movement (up).
			/// </summary>
			Concentric = 1,

			/// <summary>
			/// Eccentric (down).
			/// </summary>
			Eccentric = 2,
		}

		#endregion

		#region Delegates

		/// <summary>
		/// Position data available handler.
		/// </summary>
		/// <param name="data">New data.</param>
		public delegate void PositionDataAvailableHandler(Tuple<float, bool, bool> data);

		#endregion

		#region Events

		/// <summary>
		/// Event that is raised when new position data is available. 
		/// </summary>
		[field: NonSerialized]
		public event PositionDataAvailableHandler PositionDataAvailable;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a value indicating whether the test is a force-velocity test.
		/// </summary>
		public override bool IsForceVelocity
		{
			get
			{
				// True only when the protocol step's template uses the dynamic load type; a
				// missing step or template yields false.
				return VerifyFv();
			}
		}

		/// <summary>
		/// Gets the result data.
		/// </summary>
		public sealed override ObservableCollection<ITestResult> Results
		{
			get
			{
				// Loaded once: the first read asks the data manager for a stored test (non-zero
				// TestId).
				if (_results == null)
				{
					if (TestId != 0)
					{
						List<ITestResult> results = IoC.Get<IAppDataManager>().GetTestResults(this);
						if (results != null)
						{
							_results = new ObservableCollection<ITestResult>(results);
						}
					}

					// Guarantees a non-null collection for unsaved tests or when the data manager
					// returns null.
					if (_results == null)
					{
						_results = new ObservableCollection<ITestResult>();
					}
				}

				return _results;
			}

			set
			{
				base.Results = value;
			}
		}

		/// <summary>
		/// Gets or sets the external load.
		/// </summary>
		public override float ExternalLoad
		{
			get
			{
				return _externalLoad;
			}

			set
			{
				_externalLoad = value;
				// Keeps the concentric force in step with the load, as load times standard
				// gravity: 50 kg gives 490.3325 N. Setting the load therefore replaces any force
				// stored through UpdateDynaForceParameters.
				_concentricForce = _externalLoad * Constants.GRAVITY;
			}
		}

		/// <summary>
		/// Gets or sets the eccentric external load.
		/// </summary>
		public override float ExternalLoadEcc
		{
			get
			{
				return _externalLoadEcc;
			}

			set
			{
				_externalLoadEcc = value;
				// Same rule for the eccentric side: 20 kg gives 196.133 N.
				_eccentricForce = _externalLoadEcc * Constants.GRAVITY;
			}
		}

		/// <summary>
		/// Gets the external weight in string format.
		/// </summary>
		public override string ExternalLoadGui
		{
			get
			{
				// Yields only the concentric load when there is no eccentric load; otherwise "con
				// / ecc", e.g. loads 50 and 30 give "50.00 / 30.00".
				var extloadCon = $"{ExtensionMethods.TruncateFloat(ExternalLoad, 2):0.00}";
				var extloadEcc = ExternalLoadEcc;
				if (ExternalLoadEcc > 0f)
				{
					extloadCon = $"{extloadCon} / {ExtensionMethods.TruncateFloat(ExternalLoadEcc, 2):0.00}";
				}

				return extloadCon;
			}
		}

		/// <summary>
		/// Gets the Total External Load
		/// </summary>
		public override string TotalLoadGui
		{
			get
			{
				var totalLoad = "0";
				// Adds the template's BodyWeightIncluded percentage of UsedWeight to the load:
				// UsedWeight 80, BodyWeightIncluded 50 and ExternalLoad 20 give 80*50/100+20 =
				// 60.00.
				var totalExternalLoad = ((UsedWeight * ProtocolStep.Template.BodyWeightIncluded) / 100) + ExternalLoad;
				totalLoad = $"{ExtensionMethods.TruncateFloat(totalExternalLoad, 2):0.00}";

				var extloadEcc = ExternalLoadEcc;
				// With an eccentric load, the same body-weight share is added to it and appended
				// after a slash, e.g. "60.00 / 70.00" for an eccentric load of 30.
				if (ExternalLoadEcc > 0f)
				{
					var totalExternalLoadEcc = ((UsedWeight * ProtocolStep.Template.BodyWeightIncluded) / 100) + ExternalLoadEcc;
					totalLoad = $"{totalLoad} / {ExtensionMethods.TruncateFloat(totalExternalLoadEcc, 2):0.00}";
				}

				return totalLoad;
			}
		}

		/// <summary>
		/// Gets or sets the required time for protocol measurement.
		/// </summary>
		public uint RequiredTime { get; set; }

		#endregion

		#region Variables

		/// <summary>
		/// The list of calculate variables.
		/// </summary>
		private readonly List<object[]> _data = new List<object[]>();

		#endregion

		#region Properties

		/// <summary>
		/// Gets the average power (mean power) concentric [W].
		/// </summary>
		public float AvgAPcon { get; private set; }

		/// <summary>
		/// Gets the average force concentric [N].
		/// </summary>
		public float AvgAFcon { get; private set; }

		/// <summary>
		/// Gets the average velocity concentric [m/s].
		/// </summary>
		public float AvgAVcon { get; private set; }

		/// <summary>
		/// Gets the peak velocity concentric [m/s].
		/// </summary>
		public float AvgpVcon { get; private set; }

		/// <summary>
		/// Gets the time to peak velocity concentric [s].
		/// </summary>
		public float AvgtpVcon { get; private set; }

		/// <summary>
		/// Gets the peak power [W].
		/// </summary>
		public float AvgPp { get; private set; }

		/// <summary>
		/// Gets the time to peak power [s].
		/// </summary>
		public float AvgtPp { get; private set; }

		/// <summary>
		/// Gets the displacement concentric [m].
		/// </summary>
		public float AvgDcon { get; private set; }

		/// <summary>
		/// Gets the time concentric [s].
		/// </summary>
		public float Avgtcon { get; private set; }

		/// <summary>
		/// Gets the average power (mean power) eccentric [W].
		/// </summary>
		public float AvgAPecc { get; private set; }

		/// <summary>
		/// Gets the average force eccentric [ N].
		/// </summary>
		public float AvgAFecc { get; private set; }

		/// <summary>
		/// Gets the average velocity eccentric [m/s].
		/// </summary>
		public float AvgAVecc { get; private set; }
		
		/// <summary>
		/// Gets the displacement eccentric [m].
		/// </summary>
		public float AvgDecc { get; private set; }

		/// <summary>
		/// Gets the time eccentric [s].
		/// </summary>
		public float Avgtecc { get; private set; }

		/// <summary>
		/// Gets the average propulsive velocity concentric [m/s].
		/// </summary>
		public float AvgAprVcon { get; private set; }

		/// <summary>
		/// Gets the average explosive acceleration [m/s^2].
		/// </summary>
		public float AvgAecon { get; private set; }

		/// <summary>
		/// Gets the number of repetitions.
		/// </summary>
		[VariableReference(Variable.NumberOfReps)]
		[Description("Reps")]
		public int NumberOfReps { get; private set; }

		/// <summary>
		/// Gets the total time [s].
		/// </summary>
		[VariableReference(Variable.TotalTime)]
		[Description("Tt,Sec")]
		public float TotalTime { get; private set; }

		/// <summary>
		/// Gets the total work [J].
		/// </summary>
		[VariableReference(Variable.TotalWork)]
		[Description("Tw,Joule")]
		public float TotalWork { get; private set; }

		/// <summary>
		/// Gets the total power [W].
		/// </summary>
		[VariableReference(Variable.TotalPower)]
		[Description("Tp,W")]
		public float TotalPower { get; private set; }

		/// <summary>
		/// Gets the frequency [r/s].
		/// </summary>
		[VariableReference(Variable.Frequency)]
		[Description("Freq,repsperSec")]
		public float Frequency { get; private set; }

		/// <summary>
		/// Gets the fatigue [W/s].
		/// </summary>
		[VariableReference(Variable.FatigueWPerS)]
		[Description("FatgWperSec,WperSec")]
		public float FatigueWs { get; private set; }

		/// <summary>
		/// Gets the fatigue per rep.
		/// </summary>
		[VariableReference(Variable.FatigueWPerRep)]
		[Description("FatgWperRep,WperRep")]
		public float FatigueWRep { get; private set; }

		/// <summary>
		/// Gets the fatigue per second in percents.
		/// </summary>
		[VariableReference(Variable.FatiguePs)]
		[Description("FatgPercPerSec,PercenPerSec")]
		public float FatiguePs { get; private set; }

		/// <summary>
		/// Gets the fatigue per rep in percents.
		/// </summary>
		[VariableReference(Variable.FatuguePRep)]
		[Description("FatgPercPerRep,PercenPerRep")]
		public float FatiguePRep { get; private set; }
        
        /// <summary>
        /// Gets the maximum concentric vertical displacement of barbell
        /// </summary>
        [VariableReference(Variable.MaxDisplacement)]
        [Description("MaxDisp,cm")]
        public float MaxDisplacement { get; private set; }

		/// <summary>
		/// Gets or sets the start time of movement.
		/// </summary>
		private int _start;

		/// <summary>
		/// Gets or sets the end time of movement.
		/// </summary>
		private int _eEnd;

		/// <summary>
		/// Gets or sets the start time of concentric movement.
		/// </summary>
		private int _conStartTime;

		/// <summary>
		/// Gets or sets a value indicating whether eccentric is in progress.
		/// </summary>
		private bool _eccInProgress;

		/// <summary>
		/// Gets a value indicating whether concentric is in progress.
		/// </summary>
		private bool _conInProgress;

		/// <summary>
		/// Gets a value indicating whether eccentric did not contain data with jumps.
		/// </summary>
		private bool _eccOk;

		/// <summary>
		/// Gets or sets the time concentric movement was completed.
		/// </summary>
		private int _conCompleteTime;

		/// <summary>
		/// Condition code localization property.
		/// </summary>
		private TestConditionCode _condition;

		/// <summary>
		/// Gets the template condition code.
		/// </summary>
		private string _conditionCode;

		/// <summary>
		/// The movement direction.
		/// </summary>
		private Direction _direction;

		/// <summary>
		/// Gets or sets the result data.
		/// </summary>
		private DynamicStrengthTestResult _result;

		/// <summary>
		/// The type of dynamic strength test trigger.
		/// </summary>
		private readonly TriggerType _triggerType;

		/// <summary>
		/// The list of points to calculate fv curve.
		/// </summary>
		private readonly Dictionary<TestSide, List<(DynamicStrengthTestResult, Point)>> _points;

		/// <summary>
		/// The feedback variable.
		/// </summary>
		private readonly Variable _feedbackVariable;

		/// <summary>
		/// Tests if the variable is not 0.
		/// </summary>
		private readonly bool _feedbackEnabled;

        #endregion

        #region Fields

		/// <summary>
		/// The previous position of the barbell.
		/// </summary>
		private float _previousPosition;

        /// <summary>
        /// Variable to check for node with concentric start or not
        /// </summary>
        private bool _concentricStart;

		/// <summary>
		/// Gets or sets the eccentric displacement.
		/// </summary>
		private double _eccDisplacement;

		// fields for calculating fv
		/// <summary>
		/// The concentric force
		/// </summary>
		private double _concentricForce;

		/// <summary>
		/// The eccentric force
		/// </summary>
		private double _eccentricForce;

		/// <summary>
		/// The concentric position in percentage.
		/// </summary>
		private float? _checkPos;

		/// <summary>
		/// The difference between the current and check position.
		/// </summary>
		private float _checkPosDiff;

		/// <summary>
		/// The external load
		/// </summary>
		private float _externalLoad;
		
		/// <summary>
		/// The eccentric external load
		/// </summary>
		private float _externalLoadEcc;
        
        /// <summary>
        /// A position threshold for sending data to chart
        /// </summary>
        private const float _posThreshold = 5f;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DynamicStrengthTest" /> class.
		/// </summary>
		public DynamicStrengthTest()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DynamicStrengthTest" /> class.
		/// </summary>
		/// <param name="type">The type of test.</param>
		/// <param name="protocolStep">The protocol step.</param>
		/// <param name="setInitialStatus">The set initial status.</param>
		public DynamicStrengthTest(ITestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true)
			: base(type, protocolStep, setInitialStatus)
		{
			// One list per side, pairing each live result with its (mean velocity, mean force)
			// point for the force-velocity fit; Clear removes a result's point by reference. Only
			// this constructor builds the dictionary.
			_points = new Dictionary<TestSide, List<(DynamicStrengthTestResult, Point)>>
				{
					{ TestSide.Left, new List<(DynamicStrengthTestResult, Point)>() },
					{ TestSide.Right, new List<(DynamicStrengthTestResult, Point)>() },
					{ TestSide.Both, new List<(DynamicStrengthTestResult, Point)>() }
				};
			// Read once here; SaveAll uses it to stop automatic-trigger tests before saving.
			_triggerType = ProtocolStep.Template.Trigger.TriggerType;
			SaveAutoEnable = true;
			var template = protocolStep.Template;
			_conditionCode = template.Condition.Code;
			_condition = template.Condition.TestConditionId;
			// The END condition records continuous raw data and subscribes to result changes so
			// that Started follows whether any result exists.
			if (_conditionCode == "END")
			{
				ContinuousRawData = true;
                
                // ConcentricStart lets an END repetition begin with the concentric phase; a
                // missing or unparseable value leaves it false.
                var concentricStart = template.GetProperty("ConcentricStart");
                if (!string.IsNullOrEmpty(concentricStart))
                {
                    if (!bool.TryParse(concentricStart, out _concentricStart))
                    {
                        _concentricStart = false;
                    }
                }

                // Reading Results here may already load stored results; Destroy removes this
                // handler.
                Results.CollectionChanged += ResultsOnCollectionChanged;
			}

			// The property must name a Variable member, because Enum.Parse throws for any other
			// text.
			if (!string.IsNullOrEmpty(template.GetProperty("Biofeedback")))
			{
				string property = template.GetProperty("Biofeedback");
				_feedbackVariable = (Variable)Enum.Parse(
					typeof(Variable),
					property);
				_feedbackEnabled = true;
			}
			else
			{
				_feedbackEnabled = false;
			}

			// Dynamic load (force-velocity) tests keep side selection enabled, since SaveAll
			// splits their results per side.
			SideAlwaysEnabled = template.LoadType == TestLoadType.Dynamic;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DynamicStrengthTest" /> class.
		/// </summary>
		/// <param name="type">The type of test.</param>
		/// <param name="protocolStep">The protocol step.</param>
		/// <param name="data">The test data.</param>
		/// <param name="results">The test results.</param>
		public DynamicStrengthTest(ITestType type, TemplateProtocolStep protocolStep, IEnumerable<ITestData> data, IEnumerable<ITestResult> results)
			: base(type, protocolStep)
		{
			// Materialises the results once so they are not enumerated twice; each result and each
			// data record is then re-pointed at this instance.
			var resultsList = results as IList<ITestResult> ?? results.ToList();
			foreach (var result in resultsList.Cast<DynamicStrengthTestResult>())
			{
				result.ChangeOwner(this);
			}

			foreach (var td in data)
			{
				td.Test = this;
			}

			// Taken becomes the earliest result time, or the current time when there are none, and
			// CollectionId is derived from its ticks.
			if (resultsList.Any())
			{
				Taken = resultsList.Cast<DynamicStrengthTestResult>().Min(t => t.Taken);
			}
			else
			{
				Taken = DateTime.Now;
			}

			CollectionId = Taken.Ticks;
		}

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds TimestampSegments from the result windows and then drops unit time gaps that
        /// overlap none of them; does nothing when there are no gaps.
        /// </summary>
        public override void CalculateTimeSegments()
        {
            if (UnitTimeGaps == null || !UnitTimeGaps.Any())
            {
                return;
            }

            string elem = ProtocolStep.Template.Condition.Code;
            // Segments start at the later of FirstTimeStamp and 1500 before TimestampOffset; with
            // offset 10000 and FirstTimeStamp 8000, firstTime is 8500.
            int firstTime = (FirstTimeStamp > TimestampOffset - 1500) ? FirstTimeStamp : TimestampOffset - 1500;
            switch (elem)
            {
                case "END":
                    var start = Results.Min(t => ((DynamicStrengthTestResult)t).Start);
                    start += firstTime;
                    var end = Results.Max(t => ((DynamicStrengthTestResult)t).End);
                    end += TimestampOffset;
                    TimestampSegments.Add(new int[] { start, end });
                    // END adds one segment spanning the first start to the last end and returns
                    // here, so the gap pruning below runs only for the other conditions.
                    return;
                default:
                    // Other conditions give one segment per result, e.g. a result from 0 to 2000
                    // with firstTime 8500 and offset 10000 gives [8500, 12000].
                    foreach (var r in Results)
                    {
                        var result = r as DynamicStrengthTestResult;
                        if (result != null)
                        {
                            int st = result.Start + firstTime;
                            int en = result.End + TimestampOffset;
                            TimestampSegments.Add(new int[] { st, en });
                        }
                    }
                    break;
            }

            // Remove the time gaps that do not overlap any time segment.
            foreach (var kvp in UnitTimeGaps.ToList())
            {
                // A gap is kept when, for some segment, it starts inside the segment, starts
                // before it and ends inside it, or covers it fully; ToList allows removal while
                // iterating.
                if (!TimestampSegments.Any(t => !(kvp.Value[0] < t[0] || kvp.Value[0] > t[1]) ||
                        !(kvp.Value[0] > t[0] || kvp.Value[1] < t[0] || kvp.Value[1] > t[1]) ||
                        !(kvp.Value[0] > t[0] || kvp.Value[1] < t[1])))
                {
                    UnitTimeGaps.Remove(kvp);
                }
            }
        }

        /// <summary>
        /// Saves test template, test and results based on protocol step.
        /// </summary>
        /// <param name="overrideDal">The override DAL.</param>
        /// <returns>The save all data.</returns>
        public override bool SaveAll(bool overrideDal = false)
		{
			// ok turns false only on a template save failure; every earlier failure returns
			// straight away through SaveFailed.
			bool ok = true;
			bool dataSavedSuccessfully = true;
			string failMessage = "";
			
			// Automatic-trigger tests clear Started and stop acquisition before anything is
			// written.
			if (_triggerType == TriggerType.Automatic)
			{
				Started = false;
				base.Stop(false);
			}

			// Non-dynamic tests persist themselves first. With overrideDal the id is reset to 0
			// and EmergencySave is used without checking the outcome; dynamic tests are persisted
			// later by SaveFvTest.
			if (ProtocolStep.Template.LoadType != TestLoadType.Dynamic)
			{
				if (overrideDal)
				{
					TestId = 0;
					NHibernateHelper.EmergencySave(this);
				}
				else if (!IoC.Get<IAppDataManager>().Persist(this))
				{
					return SaveFailed("Dynamic strength test template failed to save.");
				}
			}

			// Stored as invariant-culture strings so that ProcessOfflineData can restore the
			// DynaSpeed forces when the test is recalculated.
			SetProperty("ConcentricForce", _concentricForce.ToString(CultureInfo.InvariantCulture));
			SetProperty("EccentricForce", _eccentricForce.ToString(CultureInfo.InvariantCulture));

			// Clean data
			var coordinates = new List<int>();
			// Same lower bound as CalculateTimeSegments: at most 1500 before TimestampOffset,
			// never before FirstTimeStamp.
			int firstTime = (FirstTimeStamp > TimestampOffset - 1500) ? FirstTimeStamp : TimestampOffset - 1500;
			// END keeps only the samples between the first result's start window and the last
			// result's end. With firstTime 8500, offset 10000, starts from 0 and ends up to 9000,
			// keys outside [8500, 19000] are removed before each record is saved.
			if (ProtocolStep.Template.Condition.Code == "END")
			{
				int start = Results.Min(t => ((DynamicStrengthTestResult)t).Start);
				start += firstTime;
				int end = Results.Max(t => ((DynamicStrengthTestResult)t).End);
				end += TimestampOffset;
				foreach (var data in Data.Where(t => t.RawData.Count > 0))
				{
					// The ToList snapshot allows entries to be removed from RawData during
					// iteration.
					foreach (var kvp in data.RawData.ToList().Where(
									 kvp => kvp.Key < start || kvp.Key > end))
					{
							data.RawData.Remove(kvp.Key);
					}

					if (overrideDal)
					{
						data.SaveAll(overrideDal);
					}
					else if (!data.SaveAll())
					{
						return SaveFailed("Dynamic strength test data failed to save.");
					}
				}
			}
			else if (ProtocolStep.Template.Condition.Code != "END")
			{
				if (ProtocolStep.Template.LoadType == TestLoadType.Dynamic)
				{
					// The grouping query is re-evaluated on every enumeration, so it must run
					// before SaveFvTest clears Results.
					var trGroups = from t in Results.Cast<DynamicStrengthTestResult>() group t by t.Side;
					// With several sides, every group after the first is saved as a new test. The
					// first group stays on this test and is saved last with mainTest true, because
					// that call clears this test's Results.
					if (trGroups.Count() > 1)
					{
						int count = 0;
						foreach (var grp in trGroups)
						{
							if (count == 0)
							{
								count++;
								continue;
							}

							var trs = grp.ToList();
							SaveFvTest(trs, grp.Key, false, overrideDal);
						}
					}

					var trg = trGroups.FirstOrDefault();
					if (trg != null)
					{
						SaveFvTest(trg.ToList(), trg.Key, true, overrideDal);
					}
				}
				else
				{
					// Start and end pairs relative to TimestampOffset, in Results order; the
					// trimming below walks them pair by pair.
					foreach (DynamicStrengthTestResult result in Results)
					{
						coordinates.Add(result.Start);
						coordinates.Add(result.End);
					}

					// Initialize the preferred unit when it is a proxy
					var unit = ((TemplateUnit)ProtocolStep.Template.PrimaryUnitType).PreferredUnit;
					// The preferred unit can be a lazy NHibernate proxy and is initialised before
					// the unit type checks below.
					if (unit.GetType().Name == "UnitProxy")
					{
						NHibernateUtil.Initialize(unit);
					}

					var template = ((TemplateUnit)ProtocolStep.Template.PrimaryUnitType).PreferredUnit;
					var template1 = ((TemplateUnit)ProtocolStep.Template.PrimaryUnitType).PreferredUnit;
					// Only encoder and DynaSpeed units have their raw data trimmed between
					// repetitions.
					if (((TemplateUnit)ProtocolStep.Template.PrimaryUnitType).PreferredUnit is EncoderUnit ||
						((TemplateUnit)ProtocolStep.Template.PrimaryUnitType).PreferredUnit is DynaSpeedUnit)
					{
						foreach (var data in Data.Where(t => t.RawData.Count > 0))
						{
							int start;
							// Sorted by the timestamp in column 0; the first and last timestamps
							// bound the leading and trailing cuts.
							var sortedRawData = data.RawData.ToList().OrderBy(t => t.Value[0]).ToList();
							var rawDataStart = sortedRawData.Select(t => (int)t.Value[0]).FirstOrDefault();
							var lastTimeStamp = sortedRawData.Select(t => (int)t.Value[0]).LastOrDefault();
							Logger.InfoFormat("");
							Logger.Info("Removing unwanted Encoder data");
							Logger.Info("------------------------------");
							Logger.InfoFormat("First timestamp in rawdata: {0}, last timestamp: {1}", rawDataStart,
								lastTimeStamp);
							// Traverse the coordinates and remove data
							for (int j = 0; j < coordinates.Count; j += 2)
							{
								// The first pair removes from the first raw sample up to the first
								// start window. Each later pair removes what lies strictly between
								// the previous end and the next start window. With offset 10000,
								// firstTime 8500 and results (0,2000) and (5000,7000), this
								// removes [first, 8500) and (12000, 13500); a pause shorter than
								// offset minus firstTime removes nothing.
								start = coordinates[j] + firstTime;
								int end = coordinates[j + 1] + TimestampOffset;
								if (j == 0)
								{
									end = start;
									start = rawDataStart;
									Logger.InfoFormat("Removing data from: {0}, To: {1}", start, end);
									foreach (var kvp in sortedRawData.Where(
										 kvp => kvp.Key >= start && kvp.Key < end))
									{
										data.RawData.Remove(kvp.Key);
									}

									continue;
								}

								end = start;
								start = coordinates[j - 1] + TimestampOffset;
								Logger.InfoFormat("Removing data from: {0}, To: {1}", start, end);
								foreach (var kvp in sortedRawData.Where(
									 kvp => kvp.Key > start && kvp.Key < end))
								{
									data.RawData.Remove(kvp.Key);
								}
							}

							// Remove the data when the last coordinate is smaller than the test length
							start = coordinates[coordinates.Count - 1] + TimestampOffset;
							// Finally everything after the last result's end, up to and including
							// the last timestamp, is removed.
							Logger.InfoFormat("Removing data from: {0}, To: {1}", start, lastTimeStamp);
							foreach (var kvp in sortedRawData.Where(
								 kvp => kvp.Key > start && kvp.Key <= lastTimeStamp))
							{
								data.RawData.Remove(kvp.Key);
							}

							// An empty record is only logged and is still saved.
							if (data.RawData.Count == 0)
							{
								Logger.Info("Obs! All the data was removed!!!");
							}

							if (overrideDal)
							{
								data.SaveAll(overrideDal);
							}
							else if (!data.SaveAll())
							{
								return SaveFailed("Dynamic strength test data failed to save.");
							}
						}
					}
				}
			}

			// Results of dynamic tests are not persisted here, because SaveFvTest already saved
			// them under their per-side tests.
			if (ProtocolStep.Template.LoadType != TestLoadType.Dynamic)
			{
				foreach (var result in Results)
				{
					if (overrideDal)
					{
						NHibernateHelper.EmergencySave(result);
					}
					else if (!IoC.Get<IAppDataManager>().Persist(result))
					{
						return SaveFailed("Dynamic strength test result failed to save.");
					}
				}
			}

			// The instance returned by GetTemplate is flagged too, but only the protocol step's
			// template is persisted.
			ProtocolStep.Template.HasTests = true;
			var template2 = IoC.Get<IAppDataManager>().GetTemplate(ProtocolStep.Template.TemplateId);
			template2.HasTests = true;
			if (overrideDal)
			{
				NHibernateHelper.EmergencySave(ProtocolStep.Template);
			}
			else if (!IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template))
			{
				// A template save failure does not abort the save: Notify still runs and the
				// method then logs and returns false.
				dataSavedSuccessfully = false;
				failMessage = "Dynamic strength test template failed to save.";
			}
			
			ProtocolStep.Template.Notify();
			if (!dataSavedSuccessfully)
			{
				IoC.Get<ILogger>().Warn("Test save doesn't succeed. " + failMessage);
				ok = false;
			}

			return ok;

			// Logs the reason and returns false; callers return its value at once, so later steps
			// are skipped.
			bool SaveFailed(string message)
			{
				IoC.Get<ILogger>().Warn("Test save doesn't succeed. " + message);
				return false;
			}
		}
		
		/// <summary>
		/// Deletes this test's result rows with a raw SQL statement in its own committed
		/// transaction, then runs the base delete. TestId goes through LittleEndianGuidConverter
		/// and is passed as a string to CHAR_TO_UUID, so the rows are matched by UUID.
		/// </summary>
		public override void Delete()
		{
			LittleEndianGuidConverter gc = new LittleEndianGuidConverter();
			var guid = (Guid)gc.Convert(TestId, null, null, null);
			using (var session = NHibernateHelper.GetSession())
			{
				using (var transaction = session.BeginTransaction())
				{
					var query = "DELETE FROM DynamicStrengthTestResult WHERE TEST=CHAR_TO_UUID(:test)";
					session.CreateSQLQuery(query).SetParameter("test", guid.ToString()).ExecuteUpdate();
					transaction.Commit();
				}
			}
			base.Delete();
		}
		
		/// <summary>
		/// RemoveAll and SelectedItems/LastItem also drop the pending _result; KeepTheBest keeps
		/// it. Empty or null items make the last three cases do nothing.
		/// </summary>
		public override void Clear(ClearDataType clearData, List<ITestResult> items)
		{
			switch (clearData)
			{
				case ClearDataType.RemoveAll:
					base.Clear(clearData, null);
					_result = null;
					break;
				case ClearDataType.KeepTheBest:
					if (items == null || !items.Any())
					{
						return;
					}

					// The side is taken from the first item, so all items are looked up in that
					// side's point list; each removed result's point is found by reference.
					var side = items.First().Side;
					var list = _points.Single(t => t.Key == side).Value;
					foreach (var item in items)
					{
						Results.Remove(item);
						if (list.Any())
						{
							var elem = list.First(p => p.Item1 == item);
							list.Remove(elem);
						}
					}

					break;
				case ClearDataType.SelectedItems:
				case ClearDataType.LastItem:
					if (items == null || !items.Any())
					{
						return;
					}

					// The base receives the currently selected results rather than items. Each
					// item's point is then removed from its side's list by reference.
					base.Clear(clearData, Results.Where(t => t.IsSelected).ToList());
					foreach (var item in items)
					{
						_points.Single(t => t.Key == item.Side).Value.RemoveAll(p => p.Item1 == item);
					}

					_result = null;
					break;
			}
		}

		/// <summary>
		/// The calculate results.
		/// </summary>
		public override void CalculateResults()
		{
			// Sums over the valid results in start order are reset and recomputed on each call,
			// then divided by the rep counts. fitPoints pairs the elapsed time at the end of each
			// rep with that rep's mean concentric power, for the fatigue fit.
			var fitPoints = new List<Point>();
			float totalLoad = 1f;
			NumberOfReps = 0;
			var validReps = 0;

			TotalTime = 0;
			AvgAPcon = 0;
			AvgAFcon = 0;
			AvgAVcon = 0;
			AvgpVcon = 0;
			AvgtpVcon = 0;
			AvgPp = 0;
			AvgtPp = 0;
			AvgDcon = 0;
			Avgtcon = 0;
			AvgAPecc = 0;
			AvgAFecc = 0;
			AvgAVecc = 0;
			AvgDecc = 0;
			Avgtecc = 0;
			AvgAprVcon = 0;
			AvgAecon = 0;
            MaxDisplacement = 0;
			foreach (DynamicStrengthTestResult result in Results.Cast<DynamicStrengthTestResult>()
				.OrderBy(t => t.Start).Where(t => t.Valid))
			{
				NumberOfReps++;
				validReps++;

				// TotalTime is cumulative: reps of 0.8+0.6 s and 0.9+0.7 s put fit points at 1.4 s
				// and 3.0 s.
				TotalTime += (float)result.EccentricTime + (float)result.ConcentricTime;
				fitPoints.Add(new Point(TotalTime, result.ConcentricPowerAverage));
				AvgAPcon += (float)result.ConcentricPowerAverage;
				AvgAFcon += (float)result.ConcentricForceAverage;
				AvgAVcon += (float)result.ConcentricVelocityAverage;
				AvgpVcon += (float)result.ConcentricVelocityPeak;
				AvgtpVcon += result.ConcentricTimeToPeakVelocity;
				AvgPp += (float)result.PeakPower;
				AvgtPp += result.TimeToPeakPower;
				AvgDcon += result.ConcentricDisplacement;
				Avgtcon += result.ConcentricTime;
				AvgAPecc += (float)result.EccentricPowerAverage;
				AvgAFecc += (float)result.EccentricForceAverage;
				AvgAVecc += (float)result.EccentricVelocityAverage;
				AvgDecc += result.EccentricDisplacement;
				Avgtecc += result.EccentricTime;
				AvgAprVcon += (float)result.ConcentricMeanPropulsiveVelocity;
				AvgAecon += (float)result.ConcentricExplosiveAcceleration;

				// Get the displacement in cm
				var concentricDisplacement = (float)result.ConcentricDisplacement;
				// If max displacement is larger than already registered displacement replace.
				if (concentricDisplacement > MaxDisplacement)
				{
					MaxDisplacement = concentricDisplacement;
				}

				// The load used for total work comes from the last valid rep; a TotalLoad below
				// 0.01 falls back to that rep's external load.
				totalLoad = result.TotalLoad;
				if (totalLoad < 0.01)
				{
					totalLoad = result.ExternalLoad;
				}
			}

			// When an END test began with a concentric phase (ConcentricFirst stored by
			// CalculateVariables), the first result has no eccentric part, so the eccentric
			// averages are divided by one rep fewer.
			if (_conditionCode == "END" && _concentricStart)
			{
				var concentricFirst = GetProperty("ConcentricFirst");
				bool boolConcentricFirst = false;
				if (!string.IsNullOrEmpty(concentricFirst))
				{
					bool.TryParse(concentricFirst, out boolConcentricFirst);
				}

				if (boolConcentricFirst)
				{
					--validReps;
				}
			}

			// Frequency is reps per second of summed phase time, e.g. 10 reps in 15 s gives about
			// 0.67.
			Frequency = NumberOfReps / TotalTime;
			AvgAPcon /= NumberOfReps;
			AvgAFcon /= NumberOfReps;
			AvgAVcon /= NumberOfReps;
			AvgpVcon /= NumberOfReps;
			AvgtpVcon /= NumberOfReps;
			AvgPp /= NumberOfReps;
			AvgtPp /= NumberOfReps;
			AvgDcon /= NumberOfReps;
			Avgtcon /= NumberOfReps;
			AvgAprVcon /= NumberOfReps;
			AvgAecon /= NumberOfReps;
			AvgAPecc /= validReps;
			AvgAFecc /= validReps;
			AvgAVecc /= validReps;
			AvgDecc /= validReps;
			Avgtecc /= validReps;
			// ConcentricDisplacement is stored as position difference times 100, so /100 restores
			// it; 60 kg, 5 reps and an average of 50 give 9.81*60*5*0.5 = 1471.5 J.
			TotalWork = (float)(9.81 * totalLoad * NumberOfReps * AvgDcon / 100); // The distance is in percentage of displacement, which is instead of meters.
			TotalPower = TotalWork / TotalTime;
			// The per-second fatigue is the second fit coefficient and the percentages relate it
			// to the first. With res[0] 500, res[1] -10, TotalTime 15 and 10 reps: FatigueWs -10,
			// FatiguePs -2, FatigueWRep -15, FatiguePRep -3.
			var res = CurveFit.BestFit(fitPoints); // m,c,fatigue
			FatigueWs = (float)res[1];
			FatiguePs = (float)(100 * res[1] / res[0]);
			FatigueWRep = (float)(res[1] * TotalTime / NumberOfReps);
			FatiguePRep = (float)(100 * FatigueWRep / res[0]);
		}

		/// <summary>
		/// Moves one result and its raw samples from the test that owns it onto this test, placing
		/// the samples after this test's latest timestamp and persisting both tests.
		/// </summary>
		public override void MigrateResult(ITestResult result)
		{
			if (result is not DynamicStrengthTestResult newResult)
			{
				return;
			}

			// get the test that must be migrated
			var test = IoC.Get<IAppDataManager>().GetTest(newResult.Test.TestId) as DynamicStrengthTest;

			// The source test is loaded again from the data manager, and its data records are read
			// in a short-lived session.
			IList<TestData> ltestData = null;
			using (var session = NHibernateHelper.GetSession())
			{
				ltestData = session.CreateCriteria<TestData>().Add(Restrictions.Eq("Test", test)).List<TestData>();
			}

			var tmpResCoord = new List<int> { newResult.Start, newResult.End };
			// FirstTimeStamp on this test becomes the earliest raw key found across the source
			// records.
			FirstTimeStamp = 0;

			foreach (var data in ltestData.Where(t => t.RawData != null && t.RawData.Any()))
			{
				if (FirstTimeStamp == 0)
				{
					FirstTimeStamp = data.RawData.OrderBy(t => t.Key).FirstOrDefault().Key;
				}
				else
				{
					FirstTimeStamp = FirstTimeStamp > data.RawData.OrderBy(t => t.Key).FirstOrDefault().Key
										 ? data.RawData.OrderBy(t => t.Key).FirstOrDefault().Key : FirstTimeStamp;
				}
			}

			// The source window starts 1500 before the source offset, without the FirstTimeStamp
			// bound used elsewhere.
			var firstTime = test.TimestampOffset - 1500;
			var newOffset = 0;
			foreach (var data in Data.Where(testData => testData.RawData != null && testData.RawData.Any()).Select(testData => testData.RawData.OrderBy(t => t.Key)))
			{
				if (newOffset == 0)
				{
					newOffset = data.Max(t => t.Key);
				}
				else
				{
					newOffset = data.Max(t => t.Key) > newOffset ? data.Max(t => t.Key) : newOffset;
				}									
			}

			// Moved samples start 1000 after this test's largest raw key: a last key of 30000
			// gives 31000.
			newOffset = newOffset + 1000;
			// get the corresponding td
			var forRemoval = new List<int>();
			foreach (var data in ltestData.Where(t => t.RawData != null && t.RawData.Any()))
			{
				var tmpData = from t in data.RawData orderby t.Key select t;
				// Keeps each unit's lead over the earliest source sample, so units stay aligned
				// after the move.
				var firstDataTimeStamp = tmpData.Min(t => t.Key) - FirstTimeStamp;
				// Samples join this test's record for the same template unit, or a new record
				// copying the source metadata.
				var td = Data.FirstOrDefault(t => t.TemplateUnit.Id == data.TemplateUnit.Id);
				if (td != null)
				{
					// add data
					for (int i = 0; i < tmpResCoord.Count; i += 2)
					{
						var start = tmpResCoord[i] + firstTime;
						var end = tmpResCoord[i + 1] + test.TimestampOffset;
						// The earliest key inside the window is the rebasing anchor: window keys
						// 12000 to 14000 with newOffset 31000 and no lead become 31000 to 33000.
						var lastTimeStamp = tmpData.Where(k => k.Key >= start && k.Key <= end).Min(t => t.Key);
						foreach (var kvp in tmpData.Where(k =>
									 k.Key >= start && k.Key <= end))
						{
							// Column 0 of each copied row is replaced with the new timestamp so
							// that key and stored time match.
							var timeStamp = kvp.Key - lastTimeStamp + newOffset + firstDataTimeStamp;
							object[] value = new object[kvp.Value.Count()];
							value[0] = timeStamp;
							Array.Copy(kvp.Value, 1, value, 1, kvp.Value.Length - 1);
							td.RawData.Add(timeStamp, value);
							forRemoval.Add(kvp.Key);
						}
					}

					// Source samples are removed only after copying, so the query over tmpData is
					// not changed while it is enumerated.
					foreach (var v in forRemoval)
					{
						data.RawData.Remove(v);
					}

					// save
					data.SaveAll(false);
					td.RawData.IsExtended = false;
					td.SaveAll(false);
				}
				else
				{
					// create a new td
					var newData = new TestData(this, data.TemplateUnit)
					{
						Mvc = data.Mvc,
						NormSide = data.NormSide,
						NormValue = data.NormValue,
						RawData = new ObjectArrayDictionary2(),
						SampleRate = data.SampleRate,
						SensorName = data.SensorName,
						TestSide = data.TestSide,
						UnitType = data.UnitType
					};

					// add data
					for (int i = 0; i < tmpResCoord.Count; i += 2)
					{
						// Same window and rebasing as for an existing record.
						var start = tmpResCoord[i] + firstTime;
						var end = tmpResCoord[i + 1] + test.TimestampOffset;
						var lastTimeStamp = tmpData.Where(k => k.Key >= start && k.Key <= end).Min(t => t.Key);
						foreach (var kvp in tmpData.Where(k =>
									 k.Key >= start && k.Key <= end))
						{
							var timeStamp = kvp.Key - lastTimeStamp + newOffset + firstDataTimeStamp;
							object[] value = new object[kvp.Value.Count()];
							value[0] = timeStamp;
							Array.Copy(kvp.Value, 1, value, 1, kvp.Value.Length - 1);
							newData.RawData.Add(timeStamp, value);
							forRemoval.Add(kvp.Key);
						}

						foreach (var v in forRemoval)
						{
							data.RawData.Remove(v);
						}

						// save
						data.SaveAll(false);
						newData.SaveAll(false);
					}
				}

				// Cleared per source record so that keys from one record are never removed from
				// another.
				forRemoval.Clear();
			}

			newResult.ChangeOwner(this);
			// The window began 1500 before the old start, so the result now starts 1500 after
			// newOffset, relative to this offset: newOffset 31000 and offset 10000 give Start
			// 22500, and a 2000-long result ends at 24500.
			newResult.Start = newOffset + (test.TimestampOffset - firstTime) - TimestampOffset;
			newResult.End = newResult.Start + (tmpResCoord[1] - tmpResCoord[0]);

			Results.Add(newResult);

			// save them
			IoC.Get<IAppDataManager>().Persist(newResult);
			// The source keeps Skip set only once it has no results left.
			test.Results.Remove(result);
			test.Skip = !test.Results.Any();

			// save
			IoC.Get<IAppDataManager>().Persist(test);
			IoC.Get<IAppDataManager>().Persist(this);

			// refresh the evaluation interface - test list and other
			var lArgs = new List<object> { TestId };
			// a test is removed or updated, depending on the number of results
			if (!test.Results.Any())
			{
				// An emptied source test is removed from the list and all tests are reopened;
				// otherwise both test ids are sent in the list update.
				var delTestList = new GenericMessage(MessageActions.RemoveAndDeleteTestFromList, test);
				EventAggregator.PublishOnUIThreadAsync(delTestList);
				delTestList = new GenericMessage(MessageActions.UpdatingTestList, TestId);
				EventAggregator.PublishOnUIThreadAsync(delTestList);
				delTestList = new GenericMessage(MessageActions.ReopenAllTests);
				EventAggregator.PublishOnUIThreadAsync(delTestList);
			}
			else
			{
				lArgs.Add(test.TestId);
				// enable the opening of test results
			}

			var uTestList = new GenericMessage(MessageActions.UpdatingTestList, lArgs.ToArray());
			EventAggregator.PublishOnUIThreadAsync(uTestList);
		}

        /// <summary>
        /// Determines whether user can or can't change the load.
        /// </summary>
        /// <returns>True if user can change the load.</returns>
        public override bool CanChangeLoad()
        {
            // Only relevant when CanChangeDynaLoad is set: single load needs a body-weight share
            // and no results, multiple load needs no results, and dynamic load is always
            // changeable.
            var result = false;
			var template = ProtocolStep.Template;
            IoC.Get<ILogger>().Info($"Dyna load can be changed {CanChangeDynaLoad}");
            if (CanChangeDynaLoad)
            {
                switch (template.LoadType)
                {
                    case TestLoadType.Single:
                        if (template.BodyWeightPercentage > 0 || template.BodyWeightIncluded > 0)
                        {
                            if (!Results.Any())
                            {
                                result = true;
                            }
                        }

                        break;
                    case TestLoadType.Multiple:
                        if (!Results.Any())
                        {
                            result = true;
                        }

                        break;
                    case TestLoadType.Dynamic:
                        result = true;
                        break;
                }
            }
            else
            {
                // CanChangeDynaLoad is false on this path, so the result stays false.
                result = CanChangeDynaLoad;
            }

            return result;
        }

		public override TestStartResult StartTest()
		{
			// The status is set to Idle before the base start runs.
			ChangeTestStatus(TestStatuses.Idle);
			return base.StartTest();
		}

		public override async Task Stop(bool silentStop = false)
		{
			// Finished is set only after the base stop has completed.
			await base.Stop(silentStop);
			ChangeTestStatus(TestStatuses.Finished);
		}

		public override void Destroy()
		{
			// Removing a handler that was never added, as for non-END tests, has no effect.
			Results.CollectionChanged -= ResultsOnCollectionChanged;
			base.Destroy();
        }

        /// <summary>
        /// Rebases results so the earliest start becomes zero and moves that amount into
        /// TimestampOffset. Starts 500 and 2500 with offset 10000 become 0 and 2000 with offset
        /// 10500. Nothing changes when there are no results or when any start is already zero.
        /// </summary>
        public override void UpdateTimestampOffset()
        {
			if (!Results.Any())
			{
				return;
			}

            if (Results.Any(r => r.Start == 0))
            {
                return;
            }
            var newOffset = Results.MinBy(r => r.Start).Start;
            TimestampOffset += newOffset;
            var ordered = Results.OrderBy(r => r.Start);
            foreach (var result in ordered)
            {
                result.Start -= newOffset;
                result.End -= newOffset;
            }
        }

        public void UpdateDynaForceParameters(string parameterName, double value)
        {
            // Names are matched case-insensitively; other names are ignored. The load properties
            // are left unchanged.
            string param = parameterName.ToLower();
            switch (param) 
            {
                case "conforce":
                    _concentricForce = value;
                    SetProperty("ConcentricForce", value.ToString(CultureInfo.InvariantCulture));
                    break;
				case "eccforce":
					_eccentricForce = value;
					SetProperty("EccentricForce", value.ToString(CultureInfo.InvariantCulture));
					break;
                default:
                    return;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Resets the per-phase state before stored data is replayed. The load comes from the given
        /// result; without one, it is zeroed for every condition except END.
        /// </summary>
        protected override bool InitRecalculation(ITestResult initResult = null)
		{
			_condition = ProtocolStep.Template.Condition.TestConditionId;
			_data.Clear();
			if (initResult != null)
			{
				ExternalLoad = ((DynamicStrengthTestResult)initResult).ExternalLoad;
			}
			else if (_condition != TestConditionCode.End)
			{
				ExternalLoad = 0;
			}

			_result = null;
			// Zeroed so that the first replayed sample is compared against zero.
			_previousPosition = 0;

			// Reapplies the END settings from the constructor, because the condition may have
			// changed since then.
			if (_condition == TestConditionCode.End)
			{
				ContinuousRawData = true;
                
                var template = ProtocolStep.Template;
                var concentricStart = template.GetProperty("ConcentricStart");
                if (!string.IsNullOrEmpty(concentricStart))
                {
                    if (!bool.TryParse(concentricStart, out _concentricStart))
                    {
                        _concentricStart = false;
                    }
                }
			}

            return base.InitRecalculation(initResult);
        }

        protected override bool ProcessData(DataReceivedEventArgs e, ITestBase t, ITemplateUnit u)
        {
            // Offline processing goes to the base, which routes stored data through
            // ProcessOfflineData.
            if (Offline)
            {
                return base.ProcessData(e, t, u);
            }

            // Only the primary unit's samples drive the repetition detection.
            if (u.IsPrimary && u is TemplateUnit)
            {
                if (e.Sensor is EncoderSensor)
                {
                    return this.ProcessLinearEncoder(e, (TemplateUnit)u);
                }
                else if (e.Sensor is DynaSpeedSensor sensor)
                {
					if (sensor.Unit is DynaSpeedUnit dfgUnit)
					{
						// DynaSpeed samples count only while this status reads zero. Columns 1 and
						// 2 are swapped so that position sits at index 1 and velocity at index 2,
						// as in encoder rows.
						if (dfgUnit.DynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus, DfgStatus.Raspberry.TestStopedByDfg) == 0)
						{
                            e.Data = new object[]
                            {
                                e.Data[0], e.Data[2], e.Data[1],
                            };
                            return ProcessLinearEncoder(e, (TemplateUnit)u);
						}
					}
                }
            }

            return base.ProcessData(e, t, u);
        }

        protected override bool ProcessOfflineData(
            OfflineDataReceivedEventArgs eventArgs,
            ITestBase test,
            TemplateUnit templateUnit,
			CombinedTemplateUnit combinedTemplateUnit)
		{
			// Recalculation replays stored encoder or DynaSpeed rows in timestamp order. They are
			// plotted but not saved, and the final row is flagged as the last value.
			if (eventArgs.ShouldRecalculate)
			{
				if (eventArgs.Sensor is EncoderSensor || eventArgs.Sensor is DynaSpeedSensor)
				{
					var newEventArgs = eventArgs.Data.OrderBy(t => t[0]).ToList();

					if (eventArgs.Sensor is DynaSpeedSensor)
					{
						// Restores the forces saved by SaveAll; a failed parse sets the field to
						// 0.
						Double.TryParse(GetProperty("ConcentricForce"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _concentricForce);
						Double.TryParse(GetProperty("EccentricForce"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _eccentricForce);

						newEventArgs = newEventArgs
							.Select(d => new object[]
								{ d[0], d[2], d[1], }).ToList();
					}

					// Each row is wrapped in its own event so that ProcessLinearEncoder sees
					// live-like input.
					for (int i = 0; i < newEventArgs.Count(); i++)
					{
						var lastValue = i == newEventArgs.Count() - 1;
						var e = new DataReceivedEventArgs
						{
							Data = newEventArgs[i],
							Sensor = eventArgs.Sensor,
							ShouldPlot = true,
							ShouldSave = false,
							LastValue = lastValue,
						};

						ProcessLinearEncoder(e, templateUnit);
					}

					return true;
				}
			}

			return base.ProcessOfflineData(eventArgs, test, templateUnit, null);
		}

		protected override int[] GetUnitDataRange()
		{
			// Absolute range from 1500 before the first start to 500 after the last end: offset
			// 10000 with results from 0 to 9000 gives [8500, 19500].
			if (Results != null && Results.Any())
			{
				var min =
					Results.Min(t => ((DynamicStrengthTestResult)t).Start) +
					TimestampOffset - 1500;
				var max =
					Results.Max(t => ((DynamicStrengthTestResult)t).End) +
					TimestampOffset + 500;
				return new int[2] { min, max };
			}

			return base.GetUnitDataRange();
		}

		protected override void FinalizeRecalculation(ITestResult result)
		{
			// Constant and Overcoming write recalculated values into the stored results and
			// persist them. END leaves everything to the base and returns before Skip and the
			// persist below.
			switch (_condition)
			{
				case TestConditionCode.Constant:
				case TestConditionCode.Overcoming:
					if (result != null)
					{
						// A single result is updated from the first recalculated one; with nothing
						// recalculated, listeners are only notified.
						if (_recalculatedResults == null || !_recalculatedResults.Any())
						{
							OnTestResultsChanged();
							return;
						}

						result.Update(_recalculatedResults[0]);
						IoC.Get<IAppDataManager>().Persist(result);
					}
					else if (_recalculatedResults != null && Results != null && _recalculatedResults.Count == Results.Count)
					{
						// we need to compare the corresponding results
						var recalculated = _recalculatedResults.OrderBy(t => t.Start).ToList();
						// All results are updated only when the counts match, by pairing both
						// lists in start order.
						var current = Results.OrderBy(t => t.Start).ToList();

						for (int i = 0; i < recalculated.Count; i++)
						{
							current[i].Update(recalculated[i]);
							IoC.Get<IAppDataManager>().Persist(current[i]);
						}
					}

					// The load is cleared so that the next recalculation reloads each rep's stored
					// load.
					ExternalLoad = 0;
					Application.Current.Dispatcher.Invoke(() =>
						{
							OnTestResultsChanged();
						});

					break;
				case TestConditionCode.End:
					// The base is called with null and the method returns at once.
					base.FinalizeRecalculation(null);
					return;
			}

			// The test is persisted only while its status is still Recalculating.
			Skip = false;
			if (TestStatus == TestStatuses.Recalculating)
			{
				IoC.Get<IAppDataManager>().Persist(this);
			}
		}

		/// <summary>
		/// Invokes the position data available event.
		/// </summary>
		/// <param name="data">New data.</param>
		protected void OnPositionDataAvailable(Tuple<float, bool, bool> data)
		{
			// Subscribers run on the calling thread, which for live data is a pool task started by
			// ProcessLinearEncoder.
			if (PositionDataAvailable != null)
			{
				PositionDataAvailable(data);
			}
		}

		private bool VerifyFv()
		{
			var result = false;
			// The property pattern also rules out a null ProtocolStep or Template.
			if (ProtocolStep is { Template: { LoadType: TestLoadType.Dynamic, }, }) 
			{
				result = true;
			}

			return result;
		}

		/// <summary>
		/// The process data.
		/// </summary>
		/// <param name="eventArgs">The event arguments.</param>
		/// <param name="templateUnit"></param>
		/// <returns>
		/// The process data.
		/// </returns>
		private bool ProcessLinearEncoder(DataReceivedEventArgs eventArgs, ITemplateUnit templateUnit)
		{
			// The unboxing casts need an int in column 0 and a float in column 1.
			int timestamp = (int)eventArgs.Data[0]; // explicit conversion from int32 internally in rfd
			float position = (float)eventArgs.Data[1]; // explicit conversion from int32 internally in rfd
			string condCode = templateUnit.Template.Condition.Code;
			bool lastValue = eventArgs.LastValue;

			// sendPos and skipUpdate go to the chart with position*100 at the end of the method.
			bool sendPos = false;
			bool skipUpdate = false;

			// Calculates the variables of the movement in progress
			void CalculatePending()
			{
				// The timer condition is held at SkipOnTimerCompletion only while the phase is
				// evaluated. The phase runs from _start to this sample, with the direction it had
				// before this sample, and the buffer is cleared whatever the outcome.
				_testTimerCondition = TestTimerConditions.SkipOnTimerCompletion;
				CalculateVariables(_start, timestamp, eventArgs.Sensor, templateUnit, _direction);
				_testTimerCondition = TestTimerConditions.None;
				_data.Clear();
			}

			// Sends the pending position data to the chart and resets the check position
			void ReleaseCheckPos()
			{
				// The held concentric positions are released to the chart only if the last rise
				// stayed within the threshold; tracking then resets.
				if (_checkPosDiff <= _posThreshold)
				{
					sendPos = true;
				}

				_checkPosDiff = 0;
				_checkPos = null;
			}

			// Tracks the concentric position against the check position
			void TrackCheckPos()
			{
				// The first concentric sample fixes the reference at position*100. While the rise
				// from it is at most 5, the sample is sent with skipUpdate set: from 40, a value
				// of 43 is sent and 46 is not.
				if (_checkPos == null)
				{
					_checkPos = position * 100;
				}

				_checkPosDiff = (position * 100) - (float)_checkPos;
				if (_checkPosDiff <= _posThreshold)
				{
					sendPos = true;
					skipUpdate = true;
				}
			}

            // Determine the direction
			Direction d;
			switch (condCode)
			{
				// Under CON, a falling sample or any sample after a stop counts as eccentric, so
				// the first sample after a stop always opens an eccentric phase. Only concentric
				// samples are buffered.
				case "CON":
					if (position < _previousPosition || _direction == Direction.Stop)
					{
						d = Direction.Eccentric;
					}
					else if (position > _previousPosition)
					{
						d = Direction.Concentric;
					}
					else
					{
						d = Direction.Stop;
					}

					switch (d)
					{
						case Direction.Eccentric:
							// A fall after a rise closes the concentric phase.
							if (_direction == Direction.Concentric)
							{
								CalculatePending();
							}

							_direction = Direction.Eccentric;
							// _start moves with every eccentric sample, so a concentric phase
							// starts at the last non-rising sample.
							_start = timestamp;

							// set the start time for an ongoing test otherwise the extended test has offset error
							if (Results.Count == 0)
							{
								// Taken follows the live movement until the first result exists.
								Taken = DateTime.Now;
							}

							if (_checkPos != null)
							{
								ReleaseCheckPos();
							}
							else 
							{
								sendPos = true;
							}
							break;
						case Direction.Concentric:
							_direction = Direction.Concentric;
							_data.Add(eventArgs.Data);
							TrackCheckPos();
							break;
						case Direction.Stop:
							if (_direction == Direction.Concentric)
							{
								CalculatePending();

								// Send the pending data to chart before changing the direction
								if (_checkPos != null)
								{
									ReleaseCheckPos();
								}
							}

							// Set default values
							_direction = Direction.Stop;
							// A flat sample more than 20 after _start discards the buffer; a
							// shorter one keeps it. _start moves to this sample either way.
							if (timestamp - _start > 20)
							{
								_data.Clear();
							}
							else
							{
								sendPos = true;
							}

							_start = timestamp;
							if (Results.Count == 0)
							{
								Taken = DateTime.Now;
							}
							break;
					}
					break;
				case "ECC":
					// Under ECC and END, direction depends only on the comparison with the
					// previous position.
					if (position < _previousPosition)
					{
						d = Direction.Eccentric;
					}
					else if (position > _previousPosition)
					{
						d = Direction.Concentric;
					}
					else
					{
						d = Direction.Stop;
					}

					switch (d)
					{
						case Direction.Stop:
							// A stop closes the running phase only once more than 5 samples are
							// buffered, or on the last replayed sample.
							if ((_direction != Direction.Stop && _data.Count > 5) || lastValue)
							{
								CalculatePending();
								if (_checkPos != null)
								{
									ReleaseCheckPos();
								}
							}

							sendPos = true;
							_direction = Direction.Stop;
							break;
						case Direction.Concentric:
							// The first rise closes the eccentric phase or the stop. On the last
							// sample, an ongoing concentric phase is also closed before this
							// sample enters the cleared buffer.
							if (_direction == Direction.Eccentric || _direction == Direction.Stop || lastValue)
							{
								CalculatePending();
							}

							// A concentric phase starts at its first rising sample.
							if (_direction != Direction.Concentric)
							{
								_start = timestamp;
							}

							_direction = Direction.Concentric;
							_data.Add(eventArgs.Data);
							TrackCheckPos();
							break;
						case Direction.Eccentric:
							if (_direction == Direction.Concentric || _direction == Direction.Stop || lastValue)
							{
								CalculatePending();
							}

							if (_direction != Direction.Eccentric)
							{
								_start = timestamp;
								if (Results.Count == 0)
								{
									Taken = DateTime.Now;
								}
							}

							_direction = Direction.Eccentric;
							_data.Add(eventArgs.Data);
							// _eEnd marks the last eccentric sample; CalculateVariables rejects a
							// concentric start more than 50 after it.
							_eEnd = timestamp;
							if (_checkPos != null)
							{
								ReleaseCheckPos();
							}
							else
							{
								sendPos = true;
							}
							break;
					}
					break;
				// END differs from ECC in that any flat sample closes the running phase, whatever
				// the buffer size.
				case "END":
					if (position < _previousPosition)
					{
						d = Direction.Eccentric;
					}
					else if (position > _previousPosition) 
					{
						d = Direction.Concentric;
					}
					else
					{
						d = Direction.Stop;
					}

					switch (d)
					{
						case Direction.Stop:
							// CalculateVariables still ignores buffers of 20 samples or fewer.
							if (_direction != Direction.Stop)
							{
								CalculatePending();
								if (_checkPos != null)
								{
									ReleaseCheckPos();
								}
							}

							sendPos = true;
							_direction = Direction.Stop;
							break;
						case Direction.Concentric:
							if (_direction == Direction.Eccentric || lastValue)
							{
								CalculatePending();
							}

							// On the last sample, _start is also reset, so the final buffer holds
							// only this sample.
							if (_direction != Direction.Concentric || lastValue)
							{
								_start = timestamp;
							}

							_direction = Direction.Concentric;
							_data.Add(eventArgs.Data);
							TrackCheckPos();
							break;
						case Direction.Eccentric:
							if (_direction == Direction.Concentric || lastValue)
							{
								CalculatePending();
							}

							if (_direction != Direction.Eccentric)
							{
								_start = timestamp;
								if (Results.Count == 0)
								{
									Taken = DateTime.Now;
								}
							}

							_direction = Direction.Eccentric;
							_data.Add(eventArgs.Data);
							if (_checkPos != null)
							{
								ReleaseCheckPos();
							}
							else
							{
								sendPos = true;
							}
							break;
					}
					break;
			}

			// Each live sample raises the chart event on its own pool task, so delivery order is
			// not guaranteed.
			if (!Offline)
			{
				Task.Factory.StartNew(() => OnPositionDataAvailable(new Tuple<float, bool, bool>(position * 100, sendPos, skipUpdate)));
			}

			// Updated after every sample, including flat ones, so each comparison uses the
			// immediately preceding position.
			_previousPosition = position;
			return true;
		}

		/// <summary>
		/// Calculates test result variables based on data gathered since last call.
		/// </summary>
		/// <param name="start">The start time of an event.</param>
		/// <param name="end">The end time of an event.</param>
		/// <param name="sensor">The sensor.</param>
		/// <param name="templateUnit"></param>
		/// <param name="direction">The direction.</param>
		/// <returns>True if calculation was successful.</returns>
		private bool CalculateVariables(
			int start, int end, ISensor sensor, ITemplateUnit templateUnit, Direction direction)
		{
			// Returns true only when a concentric phase completes its result, or an offline phase
			// sets RecalculatedResult; false means the phase was rejected or only stored in the
			// pending _result.
			bool result = false;

			// Snapshot used to tell whether this is the first result, from the live or the
			// recalculated list.
			var unitResults = Offline ? _recalculatedResults.ToList() : Results.ToList();

			// During recalculation a zero load is refilled from the stored result at the index
			// equal to the number recalculated so far: after 2 recalculated results, Results[2]
			// supplies it.
			if (TestStatus == TestStatuses.Recalculating && _condition != TestConditionCode.End)
			{
				if (ExternalLoad == 0)
				{
					var resultsCount = _recalculatedResults.Any() ? _recalculatedResults.Count : 0;
					if (Results.Count > resultsCount)
					{
						ExternalLoad = ((DynamicStrengthTestResult)Results[resultsCount]).ExternalLoad;
					}
				}
			}

			// Phases of 20 samples or fewer are never evaluated.
			if (_data.Count <= 20)
			{
				return false;
			}

			string condCode = templateUnit.Template.Condition.Code;
			if (condCode == "ECC" || condCode == "END")
			{
				// A concentric phase after an eccentric is rejected when it rises less than half
				// the stored eccentric displacement, which is stored times 100: after an eccentric
				// of 40, a rise below 0.2 exits.
				if (_result != null && direction == Direction.Concentric)
				{
					if (Math.Abs((float)_data.ToList()
								.OrderBy(
									t => t[0])
								.ToList()
								.Last()[1]
							- (float)_data.ToList()
								.OrderBy(
									t => t[0])
								.ToList()
								.First()[1])
						< _result.EccentricDisplacement / 100 * 0.5)
					{
						IoC.Get<ILogger>().Info("DST EXIT 2");
						return false;
					}
				}
			}

			float bodyWeightLoad = 0;
			// ECC opens the result at the eccentric phase; the first live result sets
			// TimestampOffset so that its relative start is zero.
			if (condCode == "ECC" && direction == Direction.Eccentric)
			{
				if (!Offline && !unitResults.Any())
				{
					TimestampOffset = start;
				}

				if (!ValidateResultStart(start))
				{
					IoC.Get<ILogger>().Info("DST EXIT 3");
					return false;
				}

				// Start is kept relative to TimestampOffset.
				_result = new DynamicStrengthTestResult(this)
							  {
								  Side = TestSide,
								  Start = start - TimestampOffset,
								  Taken = DateTime.Now,
							  };
			}
			else if (condCode == "CON" && direction == Direction.Concentric)
			{
				if (!Offline && !unitResults.Any())
				{
					TimestampOffset = start;
				}

				if (!ValidateResultStart(start))
				{
					IoC.Get<ILogger>().Info("DST EXIT 4");
					return false;
				}

				_result = new DynamicStrengthTestResult(this)
							  {
								  Side = TestSide,
								  Start = start - TimestampOffset,
								  Taken = DateTime.Now,
							  };
			}
			else if (condCode == "END" && (direction == Direction.Eccentric && !_concentricStart ||
				direction == Direction.Concentric && _concentricStart))
			{
				// A result still open here has an eccentric phase without an accepted concentric
				// phase. A new eccentric replaces it only when it travels at least as far; in
				// every other case the phase is dropped and the old result kept.
				if (_result != null)
				{
					if (direction == Direction.Eccentric &&
						_result.EccentricDisplacement > 0)
					{
						if (Math.Abs((float)_data.ToList()
										 .OrderBy(
											 t => t[0])
										 .ToList()
										 .Last()[1]
								 - (float)_data.ToList()
										 .OrderBy(
											 t => t[0])
										 .ToList()
										 .First()[1]) * 100
							< _result.EccentricDisplacement)
						{
							IoC.Get<ILogger>().Info("DST EXIT 5");
							return false;
						}
					}
					else
					{
						IoC.Get<ILogger>().Info("DST EXIT 6");
						return false;
					}
				}
                
                // Marks the test when its very first result opens with a concentric phase;
                // CalculateResults reads this flag.
                if (condCode == "END" && direction == Direction.Concentric && _concentricStart)
                {
                    if (!unitResults.Any())
                    {
                        SetProperty("ConcentricFirst", "True");
                    }
                }

				if (!ValidateResultStart(start))
				{
					IoC.Get<ILogger>().Info("DST EXIT 7");
					return false;
				}

				// Offline, the first result moves TimestampOffset with CanChangeOffset briefly
				// set.
				if (Offline)
				{
					if (!unitResults.Any())
					{
						CanChangeOffset = true;
						TimestampOffset = start;
						CanChangeOffset = false;
					}
				}
				else if (!unitResults.Any())
				{
					TimestampOffset = start;
				}

				_result = new DynamicStrengthTestResult(this)
							  {
								  Side = TestSide,
								  Start = start - TimestampOffset,
								  Taken = DateTime.Now,
							  };
			}

			// A closing phase that arrives with no open result, such as an ECC rise before any
			// eccentric, is dropped.
			if (_result == null)
			{
				IoC.Get<ILogger>().Info("DST EXIT 8");
				return false;
			}

			// Check the validity of data
			float massFactor = UsedWeight == 0 ? 1.0f : UsedWeight;

			// The body-weight share uses UsedWeight, or 1 when it is zero: 80 kg at 50 percent
			// adds 40 to the load.
			if (ProtocolStep.Template.BodyWeightIncluded > 0)
			{
				bodyWeightLoad += (massFactor / 100) * ProtocolStep.Template.BodyWeightIncluded;
			}

			// Phase duration from the timestamps, and absolute displacement from the first to the
			// last position in timestamp order.
			int time = _data.Max(t => (int)t[0]) - _data.Min(t => (int)t[0]);
			float displacement = Math.Abs((float)_data.ToList().OrderBy(t => t[0]).ToList().Last()[1]
				- (float)_data.ToList().OrderBy(t => t[0]).ToList().First()[1]);

			// A concentric call overwrites the load on both the result and the test. An eccentric
			// call fills the result's eccentric load only while it is zero. Going through the test
			// setters also recomputes the stored forces.
			void UpdateExternalLoad(Direction forceDirection, float extLoad)
			{
				if (_result == null) return;
				switch (forceDirection)
				{
					case Direction.Concentric:
						if (_result.ExternalLoad != extLoad)
						{
							_result.ExternalLoad = extLoad;
						}

						if (ExternalLoad != extLoad)
						{
							ExternalLoad = extLoad;
						}

						break;
					case Direction.Eccentric:
						if (_result.ExternalLoadEcc == 0)
						{
							_result.ExternalLoadEcc = extLoad;
						}

						if (ExternalLoadEcc != extLoad)
						{
							ExternalLoadEcc = extLoad;
						}

						break;
                }
			}

			double v = 0;
			double accelerationMean = 0;
			double forceMean = 0;
			double loadMean = 0;
			float totalLoad;
			float velPeak = 0;
			int velPeakTime = 0;
			double powerPeak = 0;
			float tPowerPeak = 0;

			if (time > 0)
			{
				// Mean velocity per second from a millisecond duration: 0.5 over 800 gives 0.625.
				v = displacement / time * 1000;
			}

			if (v > 0 || v < 0)
			{
				// Mean acceleration as velocity over the same duration: 0.625 over 800 gives
				// 0.78125.
				accelerationMean = Math.Abs(v) / time * 1000;
			}

			// DynaSpeed supplies force directly, chosen by direction only under END. The mass is
			// that force over gravity rounded to 0.1, e.g. 490.33 N gives 50.0, and it is written
			// back as the load.
			if (sensor is DynaSpeedSensor)
			{
				if (_condition == TestConditionCode.End)
				{
					if (direction == Direction.Concentric)
					{
						forceMean = _concentricForce;
					}
					else if (direction == Direction.Eccentric)
					{
						forceMean = _eccentricForce;
					}
				}
				else
				{
					forceMean = _concentricForce;
				}

				var mass = (float)Math.Round(forceMean / Constants.GRAVITY, 1);
				totalLoad = bodyWeightLoad + mass;
				loadMean = Derivate.Force(totalLoad, 0);
				UpdateExternalLoad(direction, mass);
			}
			else
			{
				// The encoder force comes from the total load and mean acceleration, so it stays 0
				// when there is no acceleration.
				totalLoad = bodyWeightLoad + ExternalLoad;
				if (accelerationMean > 0)
				{
					forceMean = Derivate.Force(totalLoad, accelerationMean);
					loadMean = Derivate.Force(totalLoad, 0);
				}
				UpdateExternalLoad(Direction.Concentric, ExternalLoad);
			}

			// Any phase without positive force is rejected.
			if (forceMean <= 0)
			{
				IoC.Get<ILogger>().Info("DST EXIT 9");
				IoC.Get<ILogger>().Info($"Direction is: {_direction} , Force is: {forceMean} , Load is : {loadMean} , ConForce is: {_concentricForce} , EccForce is: {_eccentricForce}");
				return false;
			}

			// Template noise levels are minimums and apply only when Min is above zero.
			// Displacements are compared times 100 and velocities as mean velocity; the concentric
			// displacement check applies only to concentric phases.
			foreach (var nl in ProtocolStep.Template.NoiseLevels)
			{
				switch (nl.Variable)
				{
					case Variable.ConcentricDisplacement:
						if (nl.Min > 0 && nl.Min > displacement * 100 && direction == Direction.Concentric)
						{
							_result = null;
							IoC.Get<ILogger>().Info("DST EXIT 10");
							return false;
						}

						break;
					case Variable.EccentricDisplacement:
						float ed = Math.Abs(displacement) * 100;
						if (nl.Min > 0 && nl.Min > ed)
						{
							_result = null;
							return false;
						}

						break;
					case Variable.ConcentricVelocityAverage:
						if (nl.Min > 0 && nl.Min > v)
						{
							IoC.Get<ILogger>().Info("DST EXIT 12");
							return false;
						}

						break;
					case Variable.EccentricVelocityAverage:

						double eca = Math.Abs(v);
						if (nl.Min > 0 && nl.Min > eca)
						{
							IoC.Get<ILogger>().Info("DST EXIT 13");
							return false;
						}

						break;
				}
			}

			switch (direction)
			{
				case Direction.Concentric:
					// _conStartTime becomes the zero point for the time-to-peak values computed
					// below.
					_result.ConcentricTime = time / 1000.0f;
					_result.ConcentricDisplacement = displacement * 100;
					_result.ConcentricVelocityAverage = v;
					_result.ConcentricForceAverage = forceMean;
					_result.ConcentricForceAveragePerBw = forceMean / massFactor;
					_result.ConcentricLoadAverage = loadMean;
					_result.ConcentricPowerAverage = forceMean * v;
					_result.ConcentricPowerAveragePerBw = (forceMean * v) / massFactor;
					_conStartTime = start;
					break;
				case Direction.Eccentric:
					_result.EccentricTime = time / 1000.0f;
					_result.EccentricDisplacement = displacement * 100;
					_result.EccentricVelocityAverage = v;
					// Both peak values are still 0 here, because peaks are computed only for
					// concentric phases.
					_result.EccentricVelocityPeak = velPeak;
					_result.EccentricTimeToPeakVelocity = velPeakTime;
					_result.EccentricForceAverage = forceMean;
					_result.EccentricForceAveragePerBw = forceMean / massFactor;
					_result.EccentricLoadAverage = loadMean;
					_result.EccentricPowerAverage = forceMean * v;
					_result.EccentricPowerAveragePerBw = (forceMean * v) / massFactor;
					_eccDisplacement = displacement;
					break;
			}

			switch (condCode)
			{
				// Under END without concentric start, the eccentric phase only fills the open
				// result, which waits for its concentric phase.
				case "END":
					if (direction == Direction.Eccentric && !_concentricStart)
					{
						IoC.Get<ILogger>().Info("DST EXIT 15");
						return false;
					}
					break;
				case "ECC":
					// An ECC concentric phase starting more than 50 after the last eccentric
					// sample (e.g. 10480 after 10400) is reported as an invalid stretch-shortening
					// cycle, and the result is discarded.
					if (direction == Direction.Concentric && _result != null && start - _eEnd > 50)
					{
						var gInvalidStretchShortening = new GenericMessage(
							MessageActions.DstNotification, "Invalid stretch shortening cycle.");
						EventAggregator.PublishOnUIThreadAsync(gInvalidStretchShortening);
						_result = null;
						IoC.Get<ILogger>().Info("DST EXIT 14");
						return false;
					}
					break;
			}

			if (direction == Direction.Concentric)
			{
				try
				{
					// End is set before reading raw data, because the result's own window selects
					// the samples.
					_result.TotalLoad = totalLoad;
					_result.End = end - TimestampOffset;
					List<KeyValuePair<int, object[]>> dataCI;
					lock (_myLock)
					{
						// Read under the lock so that the primary unit's raw data is copied
						// consistently; DynaSpeed columns are swapped as in ProcessData.
						dataCI = Data.FirstOrDefault(dat => dat.TemplateUnit.IsPrimary).RawData.ToList();
                        
						if (sensor is DynaSpeedSensor)
						{
							// Reorder data because velocity is in the line 3 not 2
							dataCI = dataCI.Select(t => new KeyValuePair<int, object[]>(t.Key, 
                                                                                        new object[]
                                                                                        {
                                                                                            t.Value[0], t.Value[2], t.Value[1]
                                                                                        })).ToList();
						}
					}

					Dictionary<int, object[]> tempData = new Dictionary<int, object[]>();
					if (dataCI != null)
					{
						foreach (var kvp in dataCI.ToArray())
						{
							// Rows are cloned so that smoothing and the overrides below never
							// touch the stored raw data.
							if (kvp.Key >= _result.Start + TimestampOffset &&
								kvp.Key <= _result.End + TimestampOffset)
							{
								// 0 - time / 1 - position
								object[] valClone = new object[kvp.Value.Length];
								kvp.Value.CopyTo(valClone, 0);
								tempData.Add(kvp.Key, valClone);
							}
						}
					}

					// The filter window is 65, or the sample count made odd when there are fewer
					// samples: 40 gives 39 and 21 stays 21. Fewer than 21 samples rejects the
					// phase.
					int filter = 65;
					if (tempData.Count < 21)
					{
						_result = null;
						IoC.Get<ILogger>().Info("DST EXIT 16");
						return false;
					}

					if (tempData.Count < 65)
					{
						filter = tempData.Count;
						if (Math.IEEERemainder(tempData.Count, 2) == 0)
						{
							filter--;
						}
					}

                    float local = totalLoad;
					var firstRow = new object[] { 0, 0f, 0f };

					bool first = true;
					Matrix mResult = new Matrix(0, 0);
					Matrix soggimpulse = new Matrix(0, 0);
					Matrix data = new Matrix(0, 0);
					Matrix mResult2 = new Matrix(0, 0);
					Vector vVelocityY = new Vector(0);
					Vector vVelocityS = new Vector(0);
					Vector vForce = new Vector(0);
					// Savitzky-Golay impulse responses are built with arguments 15 and 2 for force
					// and 9 and 4 for velocity. Only the velocity column is filtered before the
					// write-back; positions are written back as read.
					SignalUtils.SavGolayImpulse(soggimpulse, mResult2, 15, 2, null);
					SignalUtils.SavGolayImpulse(data, mResult2, filter, 3, null);
					Vector vY = (Vector)tempData.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[1]).ToArray();
					vVelocityY.Copy(vY);
					SignalUtils.SavGolayImpulse(mResult, mResult2, 9, 4, null);
					Vector vS = (Vector)tempData.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[2]).ToArray();
					vVelocityS.Copy(vS);

					SignalUtils.SavGolayFilter(vS, mResult);
					int i = 0;

                    // Writes the series back in key order, matching the order of the vectors.
                    foreach (var kvp in tempData.OrderBy(t => t.Key))
					{
						kvp.Value[1] = (float)vY[i];
						kvp.Value[2] = (float)vS[i];
						i++;
					}

					// Override velocity force and power
					foreach (var kvp in tempData.OrderBy(t => t.Key))
					{
						// Each row is widened to five columns. Acceleration is the change in
						// velocity over the change in time times 1000 (0 on the first row), and
						// force comes from Derivate.Force; the power in column 4 is replaced after
						// force smoothing.
						object[] overrideValues = new object[5] { 0, 0f, 0f, 0d, 0d };
						double d1 = 0;
						double d2 = 0;

						for (int j=0; j < kvp.Value.Length; j++)
						{
							overrideValues[j] = kvp.Value[j];
						}

						// firstRow always holds the previous row, so d is the sample interval.
						var d = (int)kvp.Value[0] - (int)firstRow[0];
						if (first)
						{
							first = false;
						}
						else
						{
							d2 = (float)kvp.Value[2] - (float)firstRow[2];
							d1 = (d2 / d) * 1000;
						}

						var force = Derivate.Force(local, d1);

						var power = Math.Abs(force) * d2;

						overrideValues[3] = force;
						overrideValues[4] = power;
						firstRow = overrideValues;
						tempData[kvp.Key] = overrideValues;
					}

					// Peak velocity is the largest smoothed velocity, timed from the concentric
					// start: 1.2 reached after 300 gives an explosive acceleration of 4.0.
					var peakVelocityKvp = tempData.Aggregate((l, r) => (float)l.Value[2] > (float)r.Value[2] ? l : r);

					velPeakTime = peakVelocityKvp.Key - _conStartTime;
					velPeak = (float)peakVelocityKvp.Value[2];

					_result.ConcentricVelocityPeak = velPeak;
					_result.ConcentricTimeToPeakVelocity = velPeakTime;
					_result.ConcentricExplosiveAcceleration = 1000 * (velPeak / velPeakTime);

					// The force series is smoothed and power is taken as force times velocity.
					Vector vVel = (Vector)tempData.OrderBy(t => t.Key).Select(kvp => (double)kvp.Value[3]).ToArray();
					vForce.Copy(vVel);
					SignalUtils.SavGolayFilter(vVel, soggimpulse);
					i = 0;

					// Power is set to zero where the velocity is positive but the force is
					// negative.
					foreach (var kvp in tempData.OrderBy(t => t.Key))
					{
						kvp.Value[3] = vVel[i];
						double d5 = vVel[i] * vS[i];
						if (vS[i] > 0 && d5 < 0)
						{
							kvp.Value[4] = 0d;
						}
						else
						{
							kvp.Value[4] = d5;
						}

						i++;
					}

					// Peak power and its time are measured from the concentric start, like peak
					// velocity.
					var peakPowerKvp = tempData.Aggregate((l, r) => (double)l.Value[4] > (double)r.Value[4] ? l : r);
					tPowerPeak = peakPowerKvp.Key - _conStartTime;
					powerPeak = (double)peakPowerKvp.Value[4];
					_result.PeakPower = powerPeak;
					_result.TimeToPeakPower = tPowerPeak;

					// Calculate propulsive
					var propulsiveFrame = tempData.OrderBy(t => t.Key)
											  .Where(t => t.Key >= peakPowerKvp.Key).FirstOrDefault(t => (double)t.Value[3] <= 0);

					// The propulsive phase ends at the first row at or after peak power whose
					// force is not positive, or at the last row.
					if (propulsiveFrame.IsDefault())
					{
						propulsiveFrame = tempData.OrderBy(t => t.Key).Last();
					}

					// A raw sample must exist exactly at _conStartTime. Rising from 0.10 to 0.55
					// over 600 gives a mean propulsive velocity of 0.75.
					var propulsiveTime = (float)(propulsiveFrame.Key - _conStartTime) / 1000;
					float propulsiveDistance = (float)propulsiveFrame.Value[1] - (float)tempData.OrderBy(t => t.Key).First(t => t.Key == _conStartTime).Value[1];
					_result.ConcentricMeanPropulsiveVelocity = propulsiveDistance / propulsiveTime;
					DynamicStrengthTestResult newResult = null;
					if (!Offline)
					{
						// Live results are published at once, except with concentric start, where
						// publishing waits until the following eccentric phase closes the result.
						result = true;
						if (!_concentricStart)
						{
							OnDataAvailable(sensor, new object[] { _result }, templateUnit);
						}
						if (_feedbackEnabled)
						{
							if (_result == null)
							{
								IoC.Get<ILogger>().Info("DST EXIT 17");
								return false;
							}
							// Biofeedback messages are sent only for mean concentric power and
							// peak power.
							switch (_feedbackVariable)
							{
								case Variable.ConcentricPowerAverage:
									var feedbackMessage = new MessageForBiofeedback(
										MessageActions.Biofeedback,
										ProtocolStep.Template,
										_feedbackVariable,
										_result.ConcentricPowerAverage);
									EventAggregator.PublishOnUIThreadAsync(feedbackMessage);
									break;
								case Variable.PeakPower:
									feedbackMessage = new MessageForBiofeedback(
										MessageActions.Biofeedback,
										ProtocolStep.Template,
										_feedbackVariable,
										_result.PeakPower);
									EventAggregator.PublishOnUIThreadAsync(feedbackMessage);
									break;
							}
						}

						newResult = _result;
					}
					else
					{
						// Offline, the result is exposed through RecalculatedResult.
						RecalculatedResult = _result;
						result = true;
					}

					// Show Fv
					if (!Offline && newResult != null && ProtocolStep.Template.LoadType == TestLoadType.Dynamic)
					{
						// The side's list gains the point (mean velocity, mean force); from two
						// points on, ForceVelocity.CalculateCoeffsF fits the quadratic whose
						// coefficients are used below.
						var lst = _points.SingleOrDefault(t => t.Key == TestSide).Value;
						lst.Add((newResult, new Point(v, forceMean)));

						if (lst.Count >= 2)
						{
							var maxVelocity = ForceVelocity.CalculateCoeffsF(
								lst.Select(p => p.Item2).ToList(), out var coeffs, out var rs);

							List<Point> result1 = new List<Point>();

							// The curve is sampled every 0.1 below the returned maximum velocity,
							// with rounded x: a maximum of 0.35 gives x = 0, 0.1, 0.2, 0.3 and y =
							// c2·x² + c1·x + c0.
							for (double d = 0; d < maxVelocity; d += 0.1)
							{
								var preciseY = coeffs[2] * Math.Pow(d, 2) + coeffs[1] * d + coeffs[0];
								var betterY = Math.Round(d, 2);

								result1.Add(new Point(betterY, preciseY));
							}

							// Finally the chart is drawn
							OnDataAvailable(sensor, new object[] { TestSide, result1 }, templateUnit);
						}
					}
					else
					{									   
						if (Offline)
						{
							// Clearing the load offline makes CalculateVariables fetch the next
							// rep's stored load.
							if (condCode != "END")
							{
								ExternalLoad = 0;
							}
						}
						else
						{
							IoC.Get<ILogger>().Info("DST IS " + (Offline ? "OFFLINE" : "ONLINE") + " AND " + (newResult == null ? "RES IS NULL" : "RES IS NOT NULL"));
						}
					}
				}
				catch (Exception e)
				{
					// An exception before the result is complete drops it, as the rejections
					// above do; one thrown later (drawing the Fv curve) is only logged, and
					// execution continues to the add step below.
					IoC.Get<ILogger>().Info("DST EXIT 19");
					if (!result)
					{
						_result = null;
						return false;
					}
				}

				// END without concentric start adds the result once its concentric phase
				// completes; the other conditions always add it here. The first live result
				// switches the status to Recording.
				switch (_condition)
				{
					case TestConditionCode.End:

						// add the result when the eccentric takes place
						if (!_concentricStart)
						{
							// Live results are added to Results, and recalculated ones to the
							// recalculation list.
							if (!Offline)
							{
								Results.Add(_result);

								if (Results.Count == 1)
								{
									ChangeTestStatus(TestStatuses.Recording);
								}
							}
							else
							{
								_recalculatedResults.Add(_result);
							}

							_result = null;
						}

						break;
					default:
						if (!Offline)
						{
							Results.Add(_result);

							if (Results.Count == 1)
							{
								ChangeTestStatus(TestStatuses.Recording);
							}
						}
						else
						{
							_recalculatedResults.Add(_result);
						}

						_result = null;
						break;
				}
			}
			else if (direction == Direction.Eccentric && _concentricStart)
			{
				// With concentric start, the eccentric phase ends the repetition: End is set and
				// the result is added and published.
				_result.End = end - TimestampOffset;
				if (!Offline)
				{
					Results.Add(_result);
					OnDataAvailable(sensor, new object[] { _result }, templateUnit);
				}
				else
				{
					_recalculatedResults.Add(_result);
				}

				_result = null;
			}

			// Started is raised here but never cleared; ResultsOnCollectionChanged clears it for
			// END tests.
			if (Results.Any())
			{
				Started = true;
			}

			return result;
		}

		/// <summary>
		/// Saves the data and test results for a specific start and end time. 
		/// </summary>
		/// <param name="results">The results.</param>
		/// <param name="side">Test side.</param>
		/// <param name="mainTest"> In mainTest Test and Test Data will be created too. </param>
		/// <param name="overrideDal"></param>
		private void SaveFvTest(List<DynamicStrengthTestResult> results, TestSide side, bool mainTest = false, bool overrideDal = false)
		{
			// Stores one side's results. A secondary group gets copies of every data record under
			// a new test, while the main group keeps this test's records. The raw data is trimmed
			// between repetitions, and the results are rebased to start at zero before saving.
			List<ITestData> testData = new List<ITestData>();

			TestSide newTestSide = side;

			// Copies keep the source metadata and copy each raw dictionary, so trimming a copy
			// leaves this test's data intact.
			if (!mainTest)
			{
				foreach (var td in Data)
				{
					TestData trd1 = new TestData(this, td.TemplateUnit)
					{
						Mvc = td.Mvc,
						NormSide = td.NormSide,
						NormValue = td.NormValue,
						RawData = ObjectArrayDictionary2.AddData(td.RawData.ToDictionary(t => t.Key, t => t.Value)),
						SampleRate = td.SampleRate,
						SensorName = td.SensorName,
						TestSide = side,
						UnitType = td.UnitType
					};
					testData.Add(trd1);
				}
			}
			else
			{
				testData = new List<ITestData>(Data);
			}
			
			var coordinates = new List<int>();

			// Traverse the results
			foreach (DynamicStrengthTestResult result in results.OrderBy(t => t.Start))
			{
				coordinates.Add(result.Start);
				coordinates.Add(result.End);
			}

			// The new offset is the absolute start of the side's earliest result: offset 10000 and
			// a first start of 2000 give 12000.
			var realTimestamp = coordinates.Min() + TimestampOffset;
			var firstTime = (FirstTimeStamp > TimestampOffset - 1500) ? FirstTimeStamp : TimestampOffset - 1500;
			if (((TemplateUnit)ProtocolStep.Template.PrimaryUnitType).PreferredUnit is EncoderUnit)
			{
				foreach (var data in testData.Where(t => t.RawData.Count > 0))
				{
					// Every record saved for the group is forced to the group's side.
					if (data.TestSide != newTestSide)
					{
						data.TestSide = newTestSide;
					}

					var sortedRawData = data.RawData.ToList().OrderBy(t => t.Value[0]).ToList();
					var rawDataStart = sortedRawData.Select(t => (int)t.Value[0]).FirstOrDefault();
					var lastTimeStamp = sortedRawData.Select(t => (int)t.Value[0]).LastOrDefault();

					// Traverse the coordinates
					for (int j = 0; j < coordinates.Count; j += 2)
					{
						// Same cut pattern as in SaveAll, applied only for encoder units.
						int start = coordinates[j] + firstTime;
						int end = coordinates[j + 1] + TimestampOffset;

						if (j == 0)
						{
							end = start;
							start = rawDataStart;
							foreach (var kvp in sortedRawData.Where(
								 kvp => kvp.Key >= start && kvp.Key < end))
							{
								data.RawData.Remove(kvp.Key);
							}

							continue;
						}

						end = start;
						start = coordinates[j - 1] + TimestampOffset;
						foreach (var kvp in sortedRawData.Where(
							 kvp => kvp.Key > start && kvp.Key < end))
						{
							data.RawData.Remove(kvp.Key);
						}
					}

					// Remove the data when the last coordinate is smaller than the test length
					{
						// Samples after the last result's end are removed, up to and including the
						// last timestamp.
						int start = coordinates[coordinates.Count - 1] + TimestampOffset;
						foreach (var kvp in sortedRawData.Where(
							 kvp => kvp.Key > start && kvp.Key <= lastTimeStamp))
						{
							data.RawData.Remove(kvp.Key);
						}
					}

					if (data.RawData.Count == 0)
					{
						Logger.Info("Obs! All the data was removed!!!");
					}
				}
			}
            
			foreach (var result in results)
			{
                // Rebases against the new offset: (2000, 4000) and (5000, 7000) with offset 10000
                // become (0, 2000) and (3000, 5000).
                result.Start = result.Start + TimestampOffset - realTimestamp;
                result.End = result.End + TimestampOffset - realTimestamp;
			}

			// The new test's constructor re-points the results and data at it; the side, person,
			// comment and CollectionId are copied from this test.
			if (!mainTest)
			{
				// create the new test and save it under the test id
				DynamicStrengthTest lTest = new DynamicStrengthTest(
					TestType,
					ProtocolStep,
					testData,
					results)
				{
					TimestampOffset = realTimestamp,
					TestSide = newTestSide,
					Person = Person,
					UsedWeight = (float)Person.CurrentWeight,
					Comment = Comment,
					CollectionId = CollectionId,
				};

				if (overrideDal)
				{
					NHibernateHelper.EmergencySave(lTest);
				}
				else
				{
					IoC.Get<IAppDataManager>().Persist(lTest);
				}
			}
			else
			{
				// The results list passed in is separate from Results, so clearing Results here
				// does not lose the group being saved.
				Results.Clear();
				ExternalLoad = 0;
				TestSide = newTestSide;

				if (overrideDal)
				{
					NHibernateHelper.EmergencySave(this);
				}
				else
				{
					IoC.Get<IAppDataManager>().Persist(this);
				}
			}

			// Save the data
			foreach (var td in testData)
			{
				// The outcome of each data save is not checked.
				if (overrideDal)
				{
					td.SaveAll(overrideDal);
				}
				else
				{
					td.SaveAll();
				}
			}

			// Save the results
			foreach (DynamicStrengthTestResult result in results)
			{
				// Saved after the tests and data they refer to.
				if (overrideDal)
				{
					NHibernateHelper.EmergencySave(result);
				}
				else
				{
					IoC.Get<IAppDataManager>().Persist(result);
				}
			}
		}
		
		/// <summary>
		/// Started mirrors whether any result exists, on every change to the collection.
		/// </summary>
		private void ResultsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			if (Results.Any())
			{
				Started = true;
			}
			else
			{
				Started = false;
			}
		}
		#endregion
	}
}
