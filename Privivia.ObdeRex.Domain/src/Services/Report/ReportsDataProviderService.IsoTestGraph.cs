/*
 * Builds force-over-time chart points for one isometric strength test. The code first works out
 * the template's sensor setup. It then picks the strongest attempt, either the single both-sides
 * attempt or the best attempt per side, and pairs each chosen attempt with the side(s) and test
 * data set to plot. Sample rows inside the attempt's key range are turned into seconds relative to
 * the attempt's timestamp offset. They are merged into one dictionary keyed by that time, so one
 * ForceDataContainer per instant can hold Both, Left and Right values. The column read from each
 * row depends on the unit type id and, for combined data, on the combined unit type and the data
 * structure.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Services.Report
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public partial class ReportsDataProviderService
	{
		#region Public methods

		/// <summary>
		/// Returns one container per distinct sample time across all plotted series. With bothGraph
		/// set, only attempts marked Both are used; otherwise only left and right attempts from
		/// test numbers that never recorded a Both attempt are used.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public static List<IReportDataContainer> GetIsoTestGraphData(TestBase test, object[] results, bool bothGraph)
		{
			// Single is kept unless the template checks below find a combined or extended primary
			// unit.
			SensorVariant mode = SensorVariant.Single;
			Dictionary<float, IReportDataContainer> graph = new Dictionary<float, IReportDataContainer>();
			// With no results, the empty dictionary gives an empty list.
			if (!results.Any())
			{
				return graph.Select(rl => rl.Value).ToList();
			}

			// Combined is checked first, so a template with a primary combined unit type is always
			// treated as Combined, even when it also has a primary unit type with id 16.
			if (test.ProtocolStep.Template.CombinedUnitTypes != null && test.ProtocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary))
			{
				mode = SensorVariant.Combined;
			}
			else if (test.ProtocolStep.Template.UnitTypes.Any(ut => ut.IsPrimary && ut.UnitTypeMseId == Constants.MSE_CFM_01))
			{
				mode = SensorVariant.SingleExtended;
			}

			test.ExtendRawData();
			List<IsometricStrengthTestResult> finalResults = new List<IsometricStrengthTestResult>();
			if (bothGraph)
			{
				// MaxBy returns null when no attempt is marked Both, and the null entry is then
				// skipped in the loop below.
				finalResults.Add(results.Cast<IsometricStrengthTestResult>().Where(r => r.Side == TestSide.Both).MaxBy(r => r.MaximumForce));
			}
			else
			{
				// Attempts are grouped by TestNumber, and any test number with at least one Both
				// attempt is dropped as a whole. The remaining attempts are then regrouped by
				// Side. For example, test 1 with Left and Right attempts is kept, while test 2
				// with Left and Both attempts is dropped entirely.
				IEnumerable<IGrouping<TestSide, IsometricStrengthTestResult>> rr = results.Cast<IsometricStrengthTestResult>().GroupBy(t => t.TestNumber).Where(g => g.All(e => e.Side != TestSide.Both)).SelectMany(t => t).GroupBy(r => r.Side);
				// Picks the attempt with the highest MaximumForce for each side; on a tie MaxBy
				// keeps the first one met.
				finalResults.AddRange(rr.Select(rGroup => rGroup.ToList().MaxBy(r => r.MaximumForce)));
				// Sorts by the underlying value of the Side enum, which fixes the order in which
				// the sides fill the shared graph.
				finalResults = finalResults.OrderBy(r => r.Side).ToList();
			}

			// Set while handling Combined mode and read later by the combined column mapping. It
			// is written before that mapping runs for the same result.
			bool combinedSingle = false;
			foreach (IsometricStrengthTestResult? result in finalResults)
			{
				if (result == null)
				{
					continue;
				}

				// Reassigned per data entry below, so one Both attempt can fill the Both, Left and
				// Right series from the same data set.
				TestSide side = result.Side;
				List<(TestSide Side, ITestData TestData)> data = new List<(TestSide Side, ITestData TestData)>();
				switch (mode)
				{
					case SensorVariant.Single:
						// Every primary unit's data is plotted under the attempt's own side.
						foreach (ITestData tData in test.Data.Where(t => t.TemplateUnit != null && t.TemplateUnit.IsPrimary))
						{
							data.Add((side, tData));
						}

						break;
					case SensorVariant.SingleExtended:
						// The extended sensor keeps all sides in one data set; a Both attempt
						// plots it three times, and the side picks the column later.
						ITestData td = test.Data.FirstOrDefault(t => t.TemplateUnit != null && t.TemplateUnit.IsPrimary);
						switch (side)
						{
							case TestSide.Both:
								data.Add((TestSide.Both, td));
								data.Add((TestSide.Left, td));
								data.Add((TestSide.Right, td));
								break;
							case TestSide.Left:
								data.Add((TestSide.Left, td));
								break;
							case TestSide.Right:
								data.Add((TestSide.Right, td));
								break;
						}

						break;
					case SensorVariant.Combined:
						// Combined data sets have no TemplateUnit; they are found through the
						// primary CombinedTemplateUnit instead.
						ITestData? combinedTestData = test.Data.FirstOrDefault(t => (t.TemplateUnit == null) && ((MultiTestData)t).CombinedTemplateUnit.IsPrimary);

						var firstArrayData = combinedTestData.RawData.FirstOrDefault();
						// Only the first raw row is checked. A row with fewer than 4 values, for
						// example 3, marks the data as single-combined; such data holds no
						// separate side columns, so per-side data comes from the individual
						// primary units.
						combinedSingle = firstArrayData.Value == null || firstArrayData.Value.Length < 4;
						if (combinedSingle)
						{
							// Collects both the primary individual units and the primary combined
							// data set.
							List<ITestData> testData = test.Data.Where(t => (t.TemplateUnit != null && t.TemplateUnit.IsPrimary) || ((t.TemplateUnit == null) && ((MultiTestData)t).CombinedTemplateUnit.IsPrimary)).ToList();
							switch (side)
							{
								case TestSide.Both:
									foreach (ITestData td1 in testData.Where(t => t is MultiTestData))
									{
										// The cast converts by underlying value, so BodySide and
										// TestSide values must line up for the side to land in the
										// right series.
										data.Add(((TestSide)td1.CommonTempUnit.Side, td1));
									}

									foreach (ITestData td2 in testData.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Left))
									{
										data.Add(((TestSide)td2.TemplateUnit.Side, td2));
									}

									foreach (ITestData td3 in testData.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Right))
									{
										data.Add(((TestSide)td3.TemplateUnit.Side, td3));
									}

									break;
								case TestSide.Left:
									foreach (ITestData td4 in testData.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Left))
									{
										data.Add(((TestSide)td4.TemplateUnit.Side, td4));
									}

									break;
								case TestSide.Right:
									foreach (ITestData td5 in testData.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Right))
									{
										data.Add(((TestSide)td5.TemplateUnit.Side, td5));
									}

									break;
							}
						}
						else
						{
							switch (side)
							{
								case TestSide.Both:
									// A full combined row carries every side, so a Both attempt
									// plots it under all three sides.
									data.Add((TestSide.Both, combinedTestData));
									data.Add((TestSide.Left, combinedTestData));
									data.Add((TestSide.Right, combinedTestData));
									break;
								case TestSide.Left:
									data.Add((TestSide.Left, combinedTestData));
									break;
								case TestSide.Right:
									data.Add((TestSide.Right, combinedTestData));
									break;
							}
						}

						break;
				}

				// Returns at once, so any later results in finalResults are not processed.
				if (!data.Any())
				{
					return graph.Select(t => t.Value).ToList();
				}

				foreach ((TestSide testSide, ITestData td) in data)
				{
					side = testSide;
					// Combined data has no TemplateUnit and maps to 0, which routes it to the
					// combined branch of the switch.
					int firstIndex = td.TemplateUnit != null ? td.TemplateUnit.UnitTypeMseId : 0;
					int first = result.Start;
					int last = result.End;
					int offset = result.TimestampOffset;
					// Keeps raw rows whose key lies in the inclusive Start..End range of the
					// attempt and orders them by key.
					List<object[]> testData = td.RawData.Where(t => t.Key >= first && t.Key <= last).OrderBy(t => t.Key).Select(t => t.Value).ToList();
					if (!testData.Any())
					{
						// A data set with no samples in range is skipped, and the remaining data
						// sets and attempts are still plotted.
						continue;
					}

					switch (firstIndex)
					{
						case 2:
						case 14:
							#region Warwick

							if (!testData.Any())
							{
								break;
							}

							switch (side)
							{
								case TestSide.Both:
									foreach (object[] tRow in testData)
									{
										// Column 1 is the force and column 0 the timestamp. The
										// unboxing casts need the boxed values to be exactly float
										// and int, or they throw.
										float force = (float)tRow[1];
										// Subtracts the attempt's offset and converts to seconds.
										// For example, timestamp 2500 with offset 500 gives (2500
										// - 500) / 1000 = 2.0.
										float time = ((int)tRow[0] - offset) / 1000f;
										// Finding a matching time is a linear scan with exact
										// float equality, so samples from different series merge
										// only when their times are identical.
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											// The first series to reach a time creates that time's
											// container; later series only set their own field on
											// it.
											graph.Add(time, new ForceDataContainer { Time = time, BothData = force });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.BothData = force;
											}
										}
									}

									break;
								case TestSide.Left:
									foreach (object[] tRow in testData)
									{
										float force = (float)tRow[1];
										float time = ((int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, LeftData = force });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.LeftData = force;
											}
										}
									}

									break;
								case TestSide.Right:
									foreach (object[] tRow in testData)
									{
										float force = (float)tRow[1];
										float time = ((int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, RightData = force });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.RightData = force;
											}
										}
									}

									break;
							}

							#endregion

							break;
						case 3:
							#region Mikroton

							switch (side)
							{
								case TestSide.Both:
									foreach (object[] tRow in testData)
									{
										// This unit type stores force in column 9 rather than
										// column 1.
										float force = (float)tRow[9];
										float time = ((int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, BothData = force });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.BothData = force;
											}
										}
									}

									break;
								case TestSide.Left:
									foreach (object[] tRow in testData)
									{
										float force = (float)tRow[9];
										float time = ((int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, LeftData = force });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.LeftData = force;
											}
										}
									}

									break;
								case TestSide.Right:
									foreach (object[] tRow in testData)
									{
										float force = (float)tRow[9];
										float time = ((float)(int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, RightData = force });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.RightData = force;
											}
										}
									}

									break;
							}

							#endregion

							break;
						case 16:
							#region Myrtus

							// The extended unit keeps one column per side: 5 for Both, 6 for Left
							// and 7 for Right.
							int posIndex = 0;

							switch (side)
							{
								case TestSide.Both:
									posIndex = 5;
									break;
								case TestSide.Left:
									posIndex = 6;
									break;
								case TestSide.Right:
									posIndex = 7;
									break;
							}

							switch (side)
							{
								case TestSide.Both:
									foreach (object[] tRow in testData)
									{
										float time = ((float)(int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, BothData = (float)tRow[posIndex] });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.BothData = (float)tRow[posIndex];
											}
										}
									}

									break;
								case TestSide.Left:
									foreach (object[] tRow in testData)
									{
										float time = ((float)(int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, LeftData = (float)tRow[posIndex] });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.LeftData = (float)tRow[posIndex];
											}
										}
									}

									break;
								case TestSide.Right:
									foreach (object[] tRow in testData)
									{
										float time = ((float)(int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, RightData = (float)tRow[posIndex] });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.RightData = (float)tRow[posIndex];
											}
										}
									}

									break;
							}

							#endregion

							break;
						case 0:
							#region Combined

							// Case 0 is reached only by combined data sets, which are
							// MultiTestData.
							MultiTestData mTest = td as MultiTestData;
							int posInd = 0;
							// In single-combined data the column depends only on the combined unit
							// type (1 gives column 1, 2 gives column 2). Only a Both side is
							// plotted here; any other side adds nothing.
							if (combinedSingle)
							{
								switch (mTest.CombinedTemplateUnit.CombinedUnitTypeId)
								{
									case Constants.DualForceSensor:
										posInd = 1;
										break;
									case Constants.DualForcePlate:
										posInd = 2;
										break;
								}

								switch (side)
								{
									case TestSide.Both:
										foreach (object[] tRow in testData)
										{
											float time = ((float)(int)tRow[0] - offset) / 1000f;
											KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
											if (res.IsDefault())
											{
												graph.Add(time, new ForceDataContainer { Time = time, BothData = (float)tRow[posInd] });
											}
											else
											{
												if (res.Value is ForceDataContainer v)
												{
													v.BothData = (float)tRow[posInd];
												}
											}
										}

										break;
								}

								// Leaves the combined case so the multi-column mapping below is
								// not applied to single-combined data.
								break;
							}

							switch (mTest.CombinedTemplateUnit.CombinedUnitTypeId)
							{
								case Constants.DualForceSensor:
									switch (side)
									{
										case TestSide.Both:
											posInd = 1;
											break;
										case TestSide.Left:
											// Column 3 is the fallback for Left. When a data
											// structure exists and the combined unit has a left
											// template unit, the column becomes that unit's Offset
											// from the structure.
											List<(int Id, int Offset)> structure = mTest.GetDataStructure();
											posInd = 3;
											if (structure != null)
											{
												ITemplateUnit unit = mTest.CombinedTemplateUnit.TemplateUnits.FirstOrDefault(t => t.Side == BodySide.Left);
												if (unit != null)
												{
													int id = unit.Id;
													posInd = structure.FirstOrDefault(t => t.Id == id).Offset;
												}
											}

											break;
										case TestSide.Right:
											List<(int Id, int Offset)> structureRight = mTest.GetDataStructure();
											// Mirrors the Left case, with fallback column 4 and
											// the right template unit.
											posInd = 4;
											if (structureRight != null)
											{
												ITemplateUnit unit = mTest.CombinedTemplateUnit.TemplateUnits.FirstOrDefault(t => t.Side == BodySide.Right);
												if (unit != null)
												{
													int id = unit.Id;
													posInd = structureRight.FirstOrDefault(t => t.Id == id).Offset;
												}
											}

											break;
									}

									break;
								case Constants.DualForcePlate:
									switch (side)
									{
										case TestSide.Both:
											// For combined unit type 2 the columns start three
											// higher: Both uses 4, and the side lookups add 3 to
											// the structure offset.
											posInd = 4;
											break;
										case TestSide.Left:
											List<(int Id, int Offset)> structure = mTest.GetDataStructure();
											posInd = 5;
											if (structure != null)
											{
												ITemplateUnit? unit = mTest.CombinedTemplateUnit.TemplateUnits.FirstOrDefault(t => t.Side == BodySide.Left);
												if (unit != null)
												{
													int id = unit.Id;
													// For example, a structure offset of 2 for the left
													// unit gives column 5, the same as the fallback.
													posInd = structure.FirstOrDefault(t => t.Id == id).Offset + 3;
												}
											}

											break;
										case TestSide.Right:
											List<(int Id, int Offset)> structureRight = mTest.GetDataStructure();
											posInd = 6;
											if (structureRight != null)
											{
												ITemplateUnit unit = mTest.CombinedTemplateUnit.TemplateUnits.FirstOrDefault(t => t.Side == BodySide.Right);
												if (unit != null)
												{
													int id = unit.Id;
													posInd = structureRight.FirstOrDefault(t => t.Id == id).Offset + 3;
												}
											}

											break;
									}

									break;
							}

							// Combined sides use the same time merge as the other sensors, reading
							// the column chosen above.
							switch (side)
							{
								case TestSide.Both:
									foreach (object[] tRow in testData)
									{
										float time = ((float)(int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, BothData = (float)tRow[posInd] });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.BothData = (float)tRow[posInd];
											}
										}
									}

									break;
								case TestSide.Left:
									foreach (object[] tRow in testData)
									{
										float time = ((float)(int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, LeftData = (float)tRow[posInd] });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.LeftData = (float)tRow[posInd];
											}
										}
									}

									break;
								case TestSide.Right:
									foreach (object[] tRow in testData)
									{
										float time = ((float)(int)tRow[0] - offset) / 1000f;
										KeyValuePair<float, IReportDataContainer> res = graph.FirstOrDefault(t => t.Key == time);
										if (res.IsDefault())
										{
											graph.Add(time, new ForceDataContainer { Time = time, RightData = (float)tRow[posInd] });
										}
										else
										{
											if (res.Value is ForceDataContainer v)
											{
												v.RightData = (float)tRow[posInd];
											}
										}
									}

									break;
							}

							#endregion

							break;
					}
				}
			}

			// Each container appears once, whichever series created it.
			return graph.Select(t => t.Value).ToList();
		}

		#endregion
	}
}
