/*
 * Default comes first, so it is the value an unset Terminology holds.
 */
namespace Privivia.ObdeRex
{
	public enum Terminology
	{
		Default,
		Medical,
		Sports,
		Research
	}
}
