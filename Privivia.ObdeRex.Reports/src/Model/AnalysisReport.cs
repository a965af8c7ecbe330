/*
 * The model of one analysis report: header texts and logos, the member, the test's property sets
 * and comment, and the content elements that MlReportBuilder lays out. ShowStartMode is read from
 * StartMode, as MemberInfo reads ShowPid from PID. The content flows as a container unless a
 * composer asks for the table layout (MlReportBuilder lays out only those two).
 */
using System.Collections.Generic;
using System.Drawing;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model.Member;
using Privivia.ObdeRex.Reports.Model.Property;
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;

namespace Privivia.ObdeRex.Reports.Model;

public class AnalysisReport
{
    public string Title { get; set; }
    public string SubTitle { get; set; }
    public string TestType { get; set; }
    public string Condition { get; set; }
    public string StartMode { get; set; }
    public string OrganizationName { get; set; }
    public Bitmap ReportLogo { get; set; }
    public Bitmap AnalysisLogo { get; set; }
    public Bitmap PoweredByLogo { get; set; }
    public MemberInfo Member { get; set; } = new MemberInfo();
    public List<PropertySet> PropertySets { get; set; } = new List<PropertySet>();
    public string Comment { get; set; }
    public bool HideMemberInfo { get; set; }
    public bool HideTestInfo { get; set; }
    public bool HideTestProperties { get; set; }
    public bool ShowStartMode => !string.IsNullOrEmpty(StartMode);
    public ContentLayoutType ContentLayoutType { get; set; } = ContentLayoutType.Container;
    public List<IReportElement> ContentElements { get; set; } = new List<IReportElement>();
}
