/*
 * Holds user-wide choices of measurement system, mass unit, UI language, terminology and time
 * format, plus debug and upgrade flags and a version; only SharedSecret is read-only.
 */
using Privivia.Common;
using System;
namespace Privivia.ObdeRex
{
	public interface ISystemSettings
	{
		SystemOfMeasurement SystemOfMeasurement { get; set; }
		UnitOfMass UnitOfMass { get; set; }
		Language UiCulture { get; set; }
		Terminology Terminology { get; set; }
		TimeFormat TimeFormat { get; set; }
		string SharedSecret { get; }
		bool DebugMode { get; set; }
		bool UpdatedToGuid { get; set; }
		bool UpdatedUniversalId { get; set; }
		Version Version { get; set; }
	}
}
