// Stand-in for Telerik's Direction (Telerik.Windows.Controls): named by 005 CalcBase.CodTestSegment; no member is used yet.
namespace Telerik.Windows.Controls
{
    public enum Direction
    {
    }
}
