/*
 * ShowPid and ShowFid are recomputed on every read from PID and FID using the SciChart
 * IsNullOrEmpty extension, so each turns false when its identifier is empty. They have no setters
 * of their own. Name is stored separately and is not built from FirstName and LastName.
 */
using SciChart.Core.Extensions;

namespace Privivia.ObdeRex.Reports.Model.Member;

/// <summary>
/// Represents information about a member, including personal details and associated identifiers.
/// </summary>
public class MemberInfo
{
    public string FirstName { get; set; }
    public string LastName  { get; set; }
    public string PID       { get; set; }
    public string FID       { get; set; }
    public string Name      { get; set; }
    public bool  ShowPid    => !PID.IsNullOrEmpty();
    public bool  ShowFid    => !FID.IsNullOrEmpty();
}
