/*
 * Per-column width, background and alignment. Color here is System.Drawing.Color, unlike the
 * QuestPDF colours in the cell and row styles, and Alignment starts at Center.
 */
using System.Drawing;
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using HorizontalAlignment = Privivia.ObdeRex.Reports.Model.MlTable.Enums.HorizontalAlignment;


namespace Privivia.ObdeRex.Reports.Model.MlTable.Styles;

public class ColumnStyle
{
    public float?             Width           { get; set; }
    public Color?             BackgroundColor { get; set; }
    public HorizontalAlignment Alignment       { get; set; } = HorizontalAlignment.Center;
}
