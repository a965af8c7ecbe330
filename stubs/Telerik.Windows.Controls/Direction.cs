// Stand-in for Telerik's Direction (Telerik.Windows.Controls): named by Privivia.ObdeRex.Domain's CalcBase.CodTestSegment; no member is used yet.
namespace Telerik.Windows.Controls
{
    public enum Direction
    {
    }
}
