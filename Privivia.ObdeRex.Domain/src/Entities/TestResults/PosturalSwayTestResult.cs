/*
 * Holds one standing-balance sway measurement, linked to the test that owns it. It covers
 * centre-of-pressure distance, area, path lengths, velocities, ranges and frequency values. Each
 * metric carries two attributes: a label with its unit and a reference to a Variable entry. Values
 * can be copied in from another result of the same kind and the owner can be swapped. Deletion
 * goes through the application data manager resolved from the IoC container.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
	[Serializable]
	public class PosturalSwayTestResult : ITestResult, IResultsSource, IReportDataContainer
	{
		private int _start;

		private int _end;

		[TestResultId]
		public int PosturalSwayTestResultId { get; private set; }

		public Guid UniversalId { get; set; }

		public float TotalLoad { get; set; }

		public ITestBase Test { get; private set; }

		public string SideUi => Side.ToString();

		public DateTime Taken { get; set; }

		public TestSide Side { get; set; }

		/// <summary>
		/// Start and End keep the value exactly as given, with no timestamp conversion or derived
		/// duration attached.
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
			}
		}

		public float ExternalLoad { get; set; }

		/// <summary>
		/// Each Description is a short code, then a comma, then its unit: mm, mmSqr, mmPerSec, deg
		/// or Hertz. The VariableReference names the matching Variable value.
		/// </summary>
		[Description("MeanCopD,mm")]
		[VariableReference(Variable.MeanCopDistance)]
		public double MeanCopDistance { get; set; }

		[Description("StdCopD,mm")]
		[VariableReference(Variable.StdCopDistance)]
		public double StdCopDistance { get; set; }

		[Description("Ar,mmSqr")]
		[VariableReference(Variable.Area)]
		public double Area { get; set; }

		[Description("Al,deg")]
		[VariableReference(Variable.Alignment)]
		public double Alignment { get; set; }

		[Description("Pl,mm")]
		[VariableReference(Variable.PathLength)]
		public double PathLength { get; set; }

		[Description("PAP,mm")]
		[VariableReference(Variable.PathAp)]
		public double PathAp { get; set; }

		[Description("PML,mm")]
		[VariableReference(Variable.PathMl)]
		public double PathMl { get; set; }

		[Description("MPVAP,mmPerSec")]
		[VariableReference(Variable.MeanPathVelocityAp)]
		public double MeanPathVelocityAp { get; set; }

		[Description("MPVML,mmPerSec")]
		[VariableReference(Variable.MeanPathVelocityMl)]
		public double MeanPathVelocityMl { get; set; }

		[Description("MPV,mmPerSec")]
		[VariableReference(Variable.MeanPathVelocity)]
		public double MeanPathVelocity { get; set; }

		[Description("RAP,mm")]
		[VariableReference(Variable.RangeAp)]
		public double RangeAp { get; set; }

		[Description("RML,mm")]
		[VariableReference(Variable.RangeMl)]
		public double RangeMl { get; set; }

		[Description("FPAP,Hertz")]
		[VariableReference(Variable.FftPathAp)]
		public double FftPathAp { get; set; }

		[Description("FPML,Hertz")]
		[VariableReference(Variable.FftPathMl)]
		public double FftPathMl { get; set; }

		/// <summary>
		/// The date and time strings use the current culture's short formats, so the same Taken
		/// value can render differently under another culture.
		/// </summary>
		public string TestDate => Taken.ToShortDateString();

		public string TestTime => Taken.ToShortTimeString();

		public bool IsSelected { get; set; }

		public Guid LinkId { get; set; }

		public bool SoftSensor { get; set; }

		public float UserWeight { get; set; }

		private PosturalSwayTestResult()
		{
		}

		public PosturalSwayTestResult(PosturalSwayTest test)
		{
			Test = test;
		}

		/// <summary>
		/// Copies side and every sway metric from another result of this type. Any other type, or
		/// null, fails the pattern test and leaves this object unchanged. Identity, owner, Start,
		/// End, Taken, loads and flags are not copied, so the target keeps its own record and
		/// owner.
		/// </summary>
		public void Update(ITestResult testResult)
		{
			if (testResult is not PosturalSwayTestResult posturalSwayTestResult)
			{
				return;
			}
			Side = posturalSwayTestResult.Side;
			MeanCopDistance = posturalSwayTestResult.MeanCopDistance;
			StdCopDistance = posturalSwayTestResult.StdCopDistance;
			Area = posturalSwayTestResult.Area;
			Alignment = posturalSwayTestResult.Alignment;
			PathLength = posturalSwayTestResult.PathLength;
			PathAp = posturalSwayTestResult.PathAp;
			PathMl = posturalSwayTestResult.PathMl;
			MeanPathVelocity = posturalSwayTestResult.MeanPathVelocity;
			MeanPathVelocityAp = posturalSwayTestResult.MeanPathVelocityAp;
			MeanPathVelocityMl = posturalSwayTestResult.MeanPathVelocityMl;
			RangeAp = posturalSwayTestResult.RangeAp;
			RangeMl = posturalSwayTestResult.RangeMl;
			FftPathAp = posturalSwayTestResult.FftPathAp;
			FftPathMl = posturalSwayTestResult.FftPathMl;
		}

		/// <summary>
		/// Assigns without a null check, so passing null leaves the result with no owner.
		/// </summary>
		public void ChangeOwner(ITestBase test)
		{
			Test = test;
		}

		/// <summary>
		/// Resolves the data manager from the IoC container at call time, so the container must be
		/// configured before this runs.
		/// </summary>
		public void DeleteFromDb()
		{
			IoC.Get<IAppDataManager>().Delete<PosturalSwayTestResult>(this);
		}
	}
}
