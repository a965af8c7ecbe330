/*
 * Turns an analysis-report model into a QuestPDF document description. Configure stores the model
 * in a field, and CreateDocument then registers one A4 page template whose header, content and
 * footer callbacks all read that field. The header is drawn on the first page only, and the footer
 * repeats on every page. The content stacks the left and right property sets, an optional comment
 * and then the content elements. Those elements are placed in one of two ways: as flowing rows of
 * relative-width items, or as grids whose column count comes from CalculateMaxColumns and whose
 * cells follow row and column spans. Each element is chosen by its runtime type: tables and charts
 * go to TableRenderer and ChartBuilder, and text gets the element's optional style on top of the
 * page defaults.
 */
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.Model.Property;
using Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;
using Privivia.ObdeRex.Reports.ReportComponents.Enums;
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportComponents.Styles;
using Privivia.ObdeRex.Reports.ReportServices.Chart;
using Privivia.ObdeRex.Reports.ReportServices.Table;
using QuestPDF;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SciChart.Core.Extensions;
using Extensions = Privivia.ObdeRex.Domain.Entities.Shared.Extensions;
using ReportTable = Privivia.ObdeRex.Reports.Model.MlTable.TableComponents.Table;


namespace Privivia.ObdeRex.Reports.ReportServices;

/// <summary>
/// Report builder for analysis reports.
/// Generates PDF reports with a header holding logos, member and test information,
/// followed by test properties, an optional comment and the report content elements.
/// </summary>
public class MlReportBuilder
{
    /// <summary>
    /// The document built by the last Configure call. CreateDocument replaces it on every call, and
    /// Configure hands it back to the caller.
    /// </summary>
    private Document? _document;
    /// <summary>
    /// The model that every layout callback reads. The callbacks reach it through this field, not
    /// through a captured local copy, so it must hold the intended report whenever those callbacks
    /// run.
    /// </summary>
    private AnalysisReport? _data;

    /// <summary>
    /// Initializes a new instance of the <see cref="MlReportBuilder"/> class.
    /// Sets QuestPDF license to Community edition.
    /// </summary>
    public MlReportBuilder()
    {
        // QuestPDF will not generate a document until a license type is chosen. Settings is
        // static, so this choice applies to every QuestPDF document in the process, not only to
        // the ones this builder makes.
        Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// Configures the report with the specified data.
    /// </summary>
    /// <param name="data">The analysis report data to be rendered in the PDF.</param>
    /// <returns>The configured QuestPDF document ready for generation.</returns>
    public Document Configure(AnalysisReport data)
    {
        // The field must be set before CreateDocument, because the page callbacks it registers
        // read _data rather than a parameter.
        _data = data;
        CreateDocument();
        
        // CreateDocument always assigns _document, so the null-forgiving operator holds at this
        // point.
        return _document!;
    }

    /// <summary>
    /// Creates the PDF document structure with header, content, and footer sections.
    /// </summary>
    private void CreateDocument()
    {
        // A single page template is enough. QuestPDF repeats it for as many A4 pages as the
        // content needs, and the header and footer settings decide what appears on each page.
        _document = QuestPDF.Fluent.Document.Create(docContainer =>
        {
            docContainer.Page(page =>
            {
                page.Size(PageSizes.A4.Portrait());
                // The margins are unequal, so the usable width is 210 mm minus 25 mm and 15 mm,
                // which is 170 mm. Every relative width below is a share of those 170 mm.
                page.MarginLeft(25, Unit.Millimetre);
                page.MarginRight(15, Unit.Millimetre);
                page.MarginTop(10, Unit.Millimetre);
                page.MarginBottom(15, Unit.Millimetre);
                // Arial is the base font for the whole page. The property styles and the element
                // text styles only change size, colour, slant or weight on top of it.
                page.DefaultTextStyle(style => style
                    .FontFamily("Arial"));
                
                // ShowOnce limits the whole header column to the first page. Later pages start
                // their content right below the top margin, while the footer still repeats on
                // every page.
                page.Header()
                    .ShowOnce()
                    .Column(mainColumn =>
                    {
                        // Header line
                        mainColumn.Item()
                            .PaddingVertical(5)
                            .LineHorizontal(1);
                        
                        // Header
                        mainColumn.Item().Row(row =>
                        {
                            // Logo
                            row.ConstantItem(75).Column(c =>
                            {
                                // The logo column is a constant 75 points wide (about 26.5 mm), so
                                // that column, not the 7 cm cap, bounds the width. ScaleToFit
                                // shrinks the image, keeping its proportions, until it also fits
                                // under the 25 mm height cap.
                                c.Item()
                                .MaxWidth(7, Unit.Centimetre)
                                .MaxHeight(25, Unit.Millimetre)
                                .ScaleToFit()
                                .Image(_data.ReportLogo?.ToMemoryStream());
                            });
                            
                            // The organization name takes all the width to the right of the logo
                            // column. Its top and left padding move it away from the logo edge.
                            row.RelativeItem().Column(c =>
                            {
                                c.Item()
                                    .PaddingTop(20)
                                    .PaddingLeft(10)
                                    .Text(_data.OrganizationName)
                                    .FontSize(14)
                                    .Bold();
                            });
                        });
                        
                        // Header line under Logo
                        mainColumn.Item()
                            .PaddingTop(5)
                            .LineHorizontal(1);
                                                
                        // Title
                        mainColumn.Item().Element(container =>
                        {
                            // A two-column grid lets the analysis logo sit beside both title
                            // lines. The logo occupies column 1 across rows 1 and 2, while the
                            // title and subtitle stack in column 2.
                            container.Table(table =>
                            {
                                table.ColumnsDefinition(columns =>
                                {
                                    columns.ConstantColumn(25, Unit.Millimetre);
                                    columns.RelativeColumn();
                                });

                                // Inside the 25 mm column, 10 points of padding and a 15 mm cap
                                // keep this logo small. ScaleToFit shrinks a larger image to the
                                // box instead of letting it overflow the cell.
                                table.Cell()
                                    .Row(1)
                                    .Column(1)
                                    .RowSpan(2)
                                    .AlignCenter()
                                    .Padding(10)
                                    .MaxWidth(15, Unit.Millimetre)
                                    .MaxHeight(15, Unit.Millimetre)
                                    .ScaleToFit()
                                    .Image(_data.AnalysisLogo?.ToMemoryStream());

                                // The title and subtitle are centred in the relative column, so
                                // they centre on the width left over after the 25 mm logo column,
                                // not on the full page width.
                                table.Cell()
                                    .Row(1)
                                    .Column(2)
                                    .Text(_data.Title)
                                    .FontSize(22)
                                    .Bold()
                                    .AlignCenter();

                                table.Cell()
                                    .Row(2)
                                    .Column(2)
                                    .PaddingTop(5)
                                    .PaddingBottom(5)
                                    .Text(_data.SubTitle)
                                    .FontSize(14)
                                    .Bold()
                                    .AlignCenter();
                            });
                        });

                        // Member info
                        if (!_data.HideMemberInfo)
                        {
                            // Labels sit in row 1 and values in row 2 of a three-column grid of 50
                            // mm, 30 mm and the rest, so each label stands directly above its
                            // value.
                            mainColumn.Item().Element(container =>
                            {
                                container.Table(table =>
                                {
                                    table.ColumnsDefinition(columns =>
                                    {
                                        columns.ConstantColumn(50, Unit.Millimetre);
                                        columns.ConstantColumn(30, Unit.Millimetre);
                                        
                                        columns.RelativeColumn();
                                    });
                                    
                                    table.Cell().Row(1).Column(1)
                                        .Element(ReportPropertyNameStyle)
                                        .Text("Name:");
                                    
                                    // ShowIf drops only the cell's content. The 30 mm column is
                                    // still defined, so FID keeps its horizontal position whether
                                    // or not PID is shown.
                                    table.Cell().Row(1).Column(2)
                                        .Element(ReportPropertyNameStyle)
                                        .ShowIf(_data.Member.ShowPid)
                                        .Text("PID:");
                                    
                                    table.Cell().Row(1).Column(3)
                                        .Element(ReportPropertyNameStyle)
                                        .ShowIf(_data.Member.ShowFid)
                                        .Text("FID:");
                                    
                                    table.Cell().Row(2).Column(1)
                                        .Element(ReportPropertyValueStyle)
                                        .Text(_data.Member.Name);
                                    
                                    // Each value cell uses the same flag as its label, so a label
                                    // and its value always appear or disappear together.
                                    table.Cell().Row(2).Column(2)
                                        .Element(ReportPropertyValueStyle)
                                        .ShowIf(_data.Member.ShowPid)
                                        .Text(_data.Member.PID);
                                    
                                    table.Cell().Row(2).Column(3)
                                        .Element(ReportPropertyValueStyle)
                                        .ShowIf(_data.Member.ShowFid)
                                        .Text(_data.Member.FID);
                                });
                            });
                        }

                        // Test info
                        if (!_data.HideTestInfo)
                        {
                            // This block uses the same label-above-value grid as the member block,
                            // with wider fixed columns of 50 mm and 65 mm. The 2 mm top padding
                            // separates it from the block above.
                            mainColumn.Item()
                                .PaddingTop(2, Unit.Millimetre)
                                .Element(container =>
                                {
                                    container.Table(table =>
                                    {
                                        table.ColumnsDefinition(columns =>
                                        {
                                            columns.ConstantColumn(50, Unit.Millimetre);
                                            columns.ConstantColumn(65, Unit.Millimetre);
                                                                                    
                                            columns.RelativeColumn();
                                        });

                                        table.Cell()
                                            .Row(1).Column(1)
                                            .Element(ReportPropertyNameStyle)
                                            .Text("TestType:");
                                        
                                        table.Cell()
                                            .Row(1).Column(2)
                                            .Element(ReportPropertyNameStyle)
                                            .Text("Condition:");
                                        
                                        // The start-mode label and value both depend on
                                        // ShowStartMode. The test type and condition are always
                                        // shown once this block is visible.
                                        table.Cell()
                                            .Row(1).Column(3)
                                            .Element(ReportPropertyNameStyle)
                                            .ShowIf(_data.ShowStartMode)
                                            .Text("Start Mode:");
                                        
                                        table.Cell()
                                            .Row(2).Column(1)
                                            .Element(ReportPropertyValueStyle)
                                            .Text(_data.TestType);
                                        
                                        table.Cell()
                                            .Row(2).Column(2)
                                            .Element(ReportPropertyValueStyle)
                                            .Text(_data.Condition);
                                        
                                        table.Cell()
                                            .Row(2).Column(3)
                                            .Element(ReportPropertyValueStyle)
                                            .ShowIf(_data.ShowStartMode)
                                            .Text(_data.StartMode);
                                    });
                                });;
                        }

                        // Header under line
                        mainColumn.Item()
                            .PaddingVertical(8)
                            .LineHorizontal(1);
                    });

                // Items added to this column stack top to bottom in the order they are added and
                // flow across pages. Because of that order, properties and the comment always come
                // before the content elements.
                page.Content()
                    .Column(column =>
                    {
                        // The comment block is nested inside this check, so hiding the test
                        // properties also hides the comment, even when the comment has text.
                        if (!_data.HideTestProperties)
                        {
                            // Test properties
                            column.Item()
                                .Border(1)
                                .BorderColor(Colors.Grey.Lighten2)
                                .Row(row =>
                                {
                                    // The left table has two equal columns. Cells are added
                                    // without explicit positions, so QuestPDF fills them left to
                                    // right and wraps to a new row. Each property adds a name cell
                                    // and then a value cell, which together make one table row.
                                    // All Left sets are joined in their list order.
                                    row.RelativeItem()
                                        .Padding(2)
                                        .Table(table =>
                                        {
                                            table.ColumnsDefinition(columns =>
                                            {
                                                columns.RelativeColumn();
                                                columns.RelativeColumn();
                                            });
                                            
                                            foreach (var propertySet in _data.PropertySets.Where(x => x.Placement == PropertyPlacement.Left))
                                            {
                                                foreach (var property in propertySet.Properties)
                                                {
                                                    // An empty key gives an empty name cell with no
                                                    // colon, and that cell still keeps the name and
                                                    // value pairing aligned. For example, key "Load"
                                                    // becomes "Load:", while an empty key stays empty.
                                                    var key = property.Key.IsNullOrEmpty() ? "" : property.Key + ":";
                                                    
                                                    table.Cell()
                                                        .Padding(2)
                                                        .Element(ReportPropertyNameStyle)
                                                        .Text(key);
                                                    
                                                    table.Cell()
                                                        .Element(ReportPropertyValueStyle)
                                                        .Padding(2)
                                                        .Text(property.Value);
                                            
                                                }
                                            }
                                        });

                                    // A 2-point column with a centred vertical line separates the
                                    // two halves. The two relative items on either side split the
                                    // remaining width equally.
                                    row.ConstantItem(2)
                                        .AlignCenter()
                                        .LineVertical(1)
                                        .LineColor(Colors.Grey.Lighten2);
                                    
                                    // This is the right-hand twin of the left table, filled only
                                    // from the Right sets. The two tables grow independently, and
                                    // the bordered row is as tall as the taller of the two.
                                    row.RelativeItem()
                                        .Padding(2)
                                        .Table(table =>
                                        {
                                            table.ColumnsDefinition(columns =>
                                            {
                                                columns.RelativeColumn();
                                                columns.RelativeColumn();
                                            });
                                            
                                            foreach (var propertySet in _data.PropertySets.Where(x => x.Placement == PropertyPlacement.Right))
                                            {
                                                foreach (var property in propertySet.Properties)
                                                {
                                                    // The key gets the same colon rule as on the left,
                                                    // so the two sides stay consistent.
                                                    var key = property.Key.IsNullOrEmpty() ? "" : property.Key + ":";
                                                    
                                                    table.Cell()
                                                        .Padding(2)
                                                        .Element(ReportPropertyNameStyle)
                                                        .Text(key);
                                                    
                                                    table.Cell()
                                                        .Element(ReportPropertyValueStyle)
                                                        .Padding(2)
                                                        .Text(property.Value);
                                            
                                                }
                                            }
                                        });
                                });
                            
                            // Comment
                            if (!_data.Comment.IsNullOrEmpty())
                            {
                                // The comment sits 3 points below the properties box and gets its
                                // own grey border, so the two read as separate boxes.
                                column.Item()
                                    .PaddingTop(3)
                                    .Border(1)
                                    .BorderColor(Colors.Grey.Lighten2)
                                    .Row(row =>
                                    {
                                        // The label column is fixed at 17 mm. The value item is
                                        // the only relative item, so its weight of 2 changes
                                        // nothing: it takes all the remaining width and wraps long
                                        // comments.
                                        row.ConstantItem(17, Unit.Millimetre)
                                            .Element(ReportPropertyNameStyle)
                                            .Padding(2)
                                            .AlignLeft()
                                            .Text("Comment: ");
                                        
                                        row.RelativeItem(2)
                                            .Element(ReportPropertyValueStyle)
                                            .Padding(2)
                                            .Text(_data.Comment);
                                    });
                            }
                        }
                        
                        // Only the two listed layout types produce elements. With any other value,
                        // the content ends after the properties and the comment.
                        switch (_data.ContentLayoutType)
                        {
                            case ContentLayoutType.Container:
                            {
                                // Group elements by Order
                                var groupedElements = _data.ContentElements.GroupBy(element => element.Order);
                                // GroupBy returns the groups in the order each Order value first
                                // appears in ContentElements; it does not sort them by value. For
                                // example, elements with Orders 2, 1, 2 produce the group for 2
                                // first. Inside a group, rows are sorted by their Row key.
                                foreach (var orderGroup in groupedElements)
                                {
                                    // Group by rows within the same order
                                    var rows = orderGroup.GroupBy(e => e.Row).OrderBy(g => g.Key).ToList();

                                    foreach (var rowGroup in rows)
                                    {
                                        // Column values only decide the left-to-right order here.
                                        // Gaps between them reserve no space, so elements at
                                        // columns 1 and 3 render side by side.
                                        var columns = rowGroup.OrderBy(r => r.Column);
                                        
                                        // Each row of a group becomes its own stacked Row item, 2
                                        // mm below the previous one. An element therefore never
                                        // reaches into another row in this layout, and RowSpan is
                                        // not used.
                                        column.Item().PaddingTop(2, Unit.Millimetre).Row(newRow =>
                                        {
                                            foreach (var columnElement in columns)
                                            {
                                                // A span of zero counts as 1, and each span becomes
                                                // the item's relative weight. For example, spans 0,
                                                // 2 and 1 give weights 1, 2 and 1, so the items get
                                                // 42.5 mm, 85 mm and 42.5 mm of the 170 mm width.
                                                var columnSpan = columnElement.ColumnSpan == 0 ? 1 : columnElement.ColumnSpan;

                                                newRow.RelativeItem(columnSpan)
                                                    .Element(container =>
                                                    {
                                                        switch (columnElement)
                                                        {
                                                            case PageBreakElement pageBreakElement:
                                                            {
                                                                // This forces the following content onto a new page
                                                                // at this point in the flow.
                                                                container.PageBreak();
                                                                break;
                                                            }

                                                            case TextElement textElement:
                                                            {
                                                                // The text is created first and styled afterwards.
                                                                // Only the style properties that are set are
                                                                // applied; the others keep the page defaults.
                                                                // RenderTextElement holds the same logic for grid
                                                                // cells.
                                                                var td = container.Text(textElement.Content);

                                                                if (textElement.Style is { } textStyle)
                                                                {
                                                                    if (textStyle.FontSize.HasValue)
                                                                    {
                                                                        td.FontSize(textStyle.FontSize.Value);
                                                                    }

                                                                    if (textStyle.FontColor is { } fontColor)
                                                                    {
                                                                        td.FontColor(fontColor);
                                                                    }

                                                                    if (textStyle.IsItalic.HasValue)
                                                                    {
                                                                        td.Italic(textStyle.IsItalic.Value);
                                                                    }

                                                                    if (textStyle.FontWeight is { } fontWeight)
                                                                    {
                                                                        // Any weight not listed here, normal weight
                                                                        // included, falls through to NormalWeight, which
                                                                        // resets the span to regular weight.
                                                                        switch (fontWeight)
                                                                        {
                                                                            case FontWeight.Bold:
                                                                                td.Bold();
                                                                                break;
                                                                            case FontWeight.SemiBold:
                                                                                td.SemiBold();
                                                                                break;
                                                                            case FontWeight.Medium:
                                                                                td.Medium();
                                                                                break;
                                                                            case FontWeight.Light:
                                                                                td.Light();
                                                                                break;
                                                                            case FontWeight.Thin:
                                                                                td.Thin();
                                                                                break;
                                                                            case FontWeight.ExtraBold:
                                                                                td.ExtraBold();
                                                                                break;
                                                                            default:
                                                                                td.NormalWeight();
                                                                                break;
                                                                        }
                                                                    }

                                                                    if (textStyle.Alignment is { } alignment)
                                                                    {
                                                                        // An alignment other than the three listed adds no
                                                                        // call here, so the text keeps the alignment it
                                                                        // already has.
                                                                        switch (alignment)
                                                                        {
                                                                            case TextAlignment.Left:
                                                                                td.AlignLeft();
                                                                                break;

                                                                            case TextAlignment.Right:
                                                                                td.AlignRight();
                                                                                break;

                                                                            case TextAlignment.Center:
                                                                                td.AlignCenter();
                                                                                break;
                                                                        }
                                                                    }
                                                                }

                                                                break;
                                                            }

                                                            case ImageElement imageElement:
                                                            {
                                                                // With no image data the item stays empty, but it
                                                                // still takes its relative share of the row width.
                                                                if (imageElement.ImageData != null)
                                                                {
                                                                    // With an aspect ratio of zero or less, the image is
                                                                    // fitted to whatever area the item receives, keeping
                                                                    // its own proportions.
                                                                    if (imageElement.AspectRatio <= 0)
                                                                    {
                                                                        container.Image(imageElement.ImageData).FitArea();
                                                                    }
                                                                    else
                                                                    {
                                                                        // Otherwise a box with the given width-to-height
                                                                        // ratio is fitted into the available area, and the
                                                                        // image fills that box. For example, a ratio of 2 in
                                                                        // an 85 mm item gives a box 85 mm wide and 42.5 mm
                                                                        // tall.
                                                                        container.AspectRatio(imageElement.AspectRatio, AspectRatioOption.FitArea).Image(imageElement.ImageData).FitArea();
                                                                    }
                                                                }
                                                                break;
                                                                }

                                                            case TableElement tableElement:
                                                            {
                                                                // The container is already sized by the relative
                                                                // item, so the table renderer draws into that width.
                                                                Tables(container, tableElement.Table);
                                                                break;
                                                            }

                                                            case GraphElement graphElement:
                                                            {
                                                                Graphs(container, graphElement);
                                                                break;
                                                            }
                                                        }
                                                    });
                                            }
                                        });
                                    }
                                }
                                break;
                            }
                            case ContentLayoutType.Table:
                            {
                                // In the grid layout, each Order group becomes a separate QuestPDF
                                // table. The groups follow first-appearance order, just as in the
                                // flowing layout.
                                foreach (var orderGroup in _data.ContentElements.GroupBy(element => element.Order))
                                {
                                    var rows = orderGroup.GroupBy(e => e.Row)
                                        .OrderBy(g => g.Key)
                                        .ToList();

                                    // The column count comes from the widest row, measured as the
                                    // sum of its spans, so every row's total span fits in the
                                    // grid.
                                    var maxColumns = CalculateMaxColumns(rows);

                                    // Each group's table starts 2 mm below the previous item in
                                    // the content column.
                                    column.Item()
                                        .PaddingTop(2, Unit.Millimetre)
                                        .Table(table =>
                                        {
                                            table.ColumnsDefinition(columns =>
                                            {
                                                // The first column gets double weight. For example,
                                                // with maxColumns of 3 the weights are 2, 1 and 1,
                                                // so the columns are 85 mm, 42.5 mm and 42.5 mm of
                                                // the 170 mm width.
                                                for (var ct = 0; ct < maxColumns; ct++)
                                                {
                                                    if (ct == 0)
                                                    {
                                                        columns.RelativeColumn(2);
                                                    }
                                                    else
                                                    {
                                                        columns.RelativeColumn();
                                                    }
                                                }
                                                
                                            });

                                            // This set records every grid position already taken,
                                            // including positions covered by row spans that start
                                            // in earlier rows, so that later elements skip them. A
                                            // new set is made for each group's table.
                                            var occupiedCells = new HashSet<(int row, int column)>();

                                            foreach (var rowGroup in rows)
                                            {
                                                // The Row key is used directly as the QuestPDF row
                                                // number. QuestPDF numbers rows from 1, and the
                                                // value is cast to uint.
                                                var currentRow = rowGroup.Key;
                                                var columns = rowGroup.OrderBy(r => r.Column).ToList();

                                                // Placement restarts at column 1 for every row. An
                                                // element's own Column value only sorts it; its real
                                                // position is the first free cell from the left.
                                                var currentColumn = 1;
                                                foreach (var columnElement in columns)
                                                {
                                                    // This loop moves right past occupied cells, at most
                                                    // to one past the last column. For example, if
                                                    // element A in row 1 has RowSpan 2 at column 1, it
                                                    // marks (1,1) and (2,1). The first element of row 2
                                                    // then starts at column 1, finds it occupied and
                                                    // moves to column 2.
                                                    while (occupiedCells.Contains((currentRow, currentColumn))
                                                        && currentColumn <= maxColumns)
                                                    {
                                                        currentColumn++;
                                                    }

                                                    // Once earlier elements or occupied cells have moved
                                                    // currentColumn past the last column, the remaining
                                                    // elements of this row are not placed.
                                                    if (currentColumn > maxColumns)
                                                    {
                                                        break;
                                                    }

                                                    // Zero spans count as 1 in both directions. This
                                                    // matches CalculateMaxColumns; a column span is cut
                                                    // to the columns left, since a row span from an
                                                    // earlier row can push the element right.
                                                    var columnSpan = Math.Min(columnElement.ColumnSpan == 0 ? 1 : columnElement.ColumnSpan, maxColumns - currentColumn + 1);
                                                    var rowSpan = columnElement.RowSpan == 0 ? 1 : columnElement.RowSpan;

                                                    // The cell gets an explicit row, column and spans,
                                                    // so QuestPDF places it exactly there instead of in
                                                    // the next free position.
                                                    var cell = table.Cell()
                                                        .Row((uint)currentRow)
                                                        .Column((uint)currentColumn)
                                                        .RowSpan((uint)rowSpan)
                                                        .ColumnSpan((uint)columnSpan);

                                                    // Mark cells as occupied if there's a span
                                                    for (var r = 0; r < rowSpan; r++)
                                                    {
                                                        for (var c = 0; c < columnSpan; c++)
                                                        {
                                                            occupiedCells.Add((currentRow + r, currentColumn + c));
                                                        }
                                                    }

                                                    // The positioned cell is handed over as a plain
                                                    // container. RenderElementInCell adds padding and
                                                    // draws the element into it.
                                                    RenderElementInCell(cell, columnElement);

                                                    // Move to the next position
                                                    currentColumn += columnSpan;
                                                }
                                            }
                                        });
                                }
                                break;
                            }
                        }
                    });

                // The footer repeats on every page. Its 5 points of top padding keep it away from
                // the content.
                page.Footer()
                    .PaddingTop(5)
                    .Layers(layers =>
                    {
                        // Layers draw on top of one another in the same area. The page-number
                        // layer is centred across the full width and laid over the powered-by
                        // table. That table is the primary layer and decides the footer's height.
                        layers.Layer()
                            .DefaultTextStyle(x => x
                                .FontColor(Colors.Grey.Medium)
                                .FontSize(10))
                            .AlignCenter()
                            .Text(text =>
                            {
                                // QuestPDF fills in the current page number and the total page
                                // count when it renders, for example "3 / 7".
                                text.CurrentPageNumber();
                                text.Span(" / ");
                                text.TotalPages();
                            });
                        

                        // The relative first column pushes the right-aligned "Powered by" text up
                        // against the 35 mm logo column, so the text and the logo sit together at
                        // the right margin.
                        layers.PrimaryLayer()
                            .AlignCenter()
                            .Table(table =>
                            {
                                table.ColumnsDefinition(columns =>
                                {
                                    columns.RelativeColumn();  // Text column for "Powered by"
                                    columns.ConstantColumn(35, Unit.Millimetre); // Logo column
                                });

                                // Powered by text
                                table
                                    .Cell().Column(1).Row(1)
                                    .AlignRight()
                                    .PaddingRight(1, Unit.Millimetre)
                                    .Text("Powered by")
                                    .FontColor(Colors.Grey.Lighten1);
                                
                                // Logo
                                table
                                    .Cell().Column(2).Row(1)
                                    .AlignRight()
                                    .Image(_data.PoweredByLogo?.ToMemoryStream());
                            });
                    });
            });
        });
    }

    /// <summary>
    /// Calculates the maximum number of columns needed for building the table.
    /// </summary>
    private int CalculateMaxColumns(List<IGrouping<int, IReportElement>> rows)
    {
        // The count starts at zero and is raised to the widest row's total span.
        var maxColumns = 0;
        
        foreach (var rowGroup in rows)
        {
            var totalSpan = 0;
            // Every element adds its span to the row total, so overlaps from row spans in earlier
            // rows are not counted here.
            foreach (var element in rowGroup.OrderBy(r => r.Column))
            {
                // A span of zero counts as 1. For example, spans 2, 0 and 1 give a total of 4.
                var elementSpan = element.ColumnSpan == 0 ? 1 : element.ColumnSpan;
                totalSpan += elementSpan;
            }
            maxColumns = Math.Max(maxColumns, totalSpan);
        }
        
        // If there are no rows, the result is 1, so the grid still defines at least one column.
        return maxColumns <= 0 ? 1 : maxColumns;
    }

    /// <summary>
    /// Renders an element inside a table cell.
    /// </summary>
    /// <param name="container">The container to render inside.</param>
    /// <param name="columnElement">The element to render.</param>
    private void RenderElementInCell(IContainer container, IReportElement columnElement)
    {
        // Grid cells get 5 points of padding on every side, which the flowing layout does not add.
        container.Padding(5)
            .Element(innerContainer =>
            {
                switch (columnElement)
                {
                    case PageBreakElement pageBreakElement:
                    {
                        // This breaks the page at this point in the flow, as in the flowing
                        // layout.
                        innerContainer.PageBreak();
                        break;
                    }

                    case ImageElement imageElement:
                    {
                        if (imageElement.ImageData != null)
                        {
                            // Unlike the flowing layout, an image here ignores AspectRatio and is
                            // simply fitted to the cell's padded area.
                            innerContainer.Image(imageElement.ImageData).FitArea();
                        }
                        break;
                    }

                    case TextElement textElement:
                    {
                        // Text styling lives in RenderTextElement, so grid cells and the flowing
                        // layout apply the same style rules.
                        RenderTextElement(innerContainer, textElement);
                        break;
                    }

                    case TableElement tableElement:
                    {
                        Tables(innerContainer, tableElement.Table);
                        break;
                    }

                    case GraphElement graphElement:
                    {
                        Graphs(innerContainer, graphElement);
                        break;
                    }
                }
            });
    }

    /// <summary>
    /// Renders a text element with applied styling.
    /// </summary>
    private void RenderTextElement(IContainer container, TextElement textElement)
    {
        // The text is created before the style check, so an element without a style still renders,
        // using the inherited Arial defaults.
        var td = container.Text(textElement.Content);
                                                                        
        // Without a style, nothing more is applied and the text keeps the page defaults.
        if(textElement.Style is not {} textStyle)
        {
            return;
        }
        
        // Each setting is applied only when it is present, so a partial style changes just those
        // properties and leaves the rest at their defaults.
        if (textStyle.FontSize.HasValue)
        {
            td.FontSize(textStyle.FontSize.Value);
        }

        if (textStyle.FontColor is {} fontColor)
        {
            td.FontColor(fontColor);
        }

        if (textStyle.IsItalic.HasValue)
        {
            td.Italic(textStyle.IsItalic.Value);
        }

        if (textStyle.FontWeight is { } fontWeight)
        {
            // Each listed weight maps to the QuestPDF method of the same name.
            switch (fontWeight)
            {
                case FontWeight.Bold:
                    td.Bold();
                    break;
                case FontWeight.SemiBold:
                    td.SemiBold();
                    break;
                case FontWeight.Medium:
                    td.Medium();
                    break;
                case FontWeight.Light:
                    td.Light();
                    break;
                case FontWeight.Thin:
                    td.Thin();
                    break;
                case FontWeight.ExtraBold:
                    td.ExtraBold();
                    break;
                default:
                    td.NormalWeight(); // Keep this for normal and default
                    break;
            }
        }
        
        if (textStyle.Alignment is {} alignment)
        {
            // An alignment other than the three listed adds no call here, so the text keeps the
            // alignment it already has.
            switch (alignment)
            {
                case TextAlignment.Left:
                    td.AlignLeft();
                    break;

                case TextAlignment.Right:
                    td.AlignRight();
                    break;

                case TextAlignment.Center:
                    td.AlignCenter();
                    break;
            }
        }
    }

    /// <summary>
    /// Renders a table element.
    /// </summary>
    private void Tables(IContainer container, ReportTable source)
    {
        // A new renderer is made for each table element. The container it receives is already
        // positioned and sized by the calling layout.
        var tableRenderer = new TableRenderer();
        tableRenderer.RenderTable(container, source);
    }

    /// <summary>
    /// Renders a graph element.
    /// </summary>
    private void Graphs(IContainer container, GraphElement graphElement)
    {
        // A new chart builder is made for each graph element and draws into the container it is
        // given, which the calling layout has already sized.
        var chartBuilder = new ChartBuilder();
        chartBuilder.BuildContainer(container, graphElement);
    }

    /// <summary>
    /// Header cell style for table headers.
    /// </summary>
    private static IContainer HeaderCellStyle(IContainer container) => container
        .Border(1)
        .BorderColor(Colors.Blue.Lighten2)
        .Background(Colors.Blue.Lighten5)
        .PaddingVertical(3)
        .PaddingHorizontal(2)
        .AlignCenter()
        .AlignMiddle()
        .DefaultTextStyle(style => style
            .FontSize(8)
            .FontFamily("Tahoma")
            .FontColor(Colors.Black));

    /// <summary>
    /// Value cell style for table values.
    /// </summary>
    private static IContainer ValueCellStyle(IContainer container) => container
        .Border(1)
        .BorderColor(Colors.Blue.Lighten2)
        .PaddingVertical(3)
        .PaddingHorizontal(2)
        .AlignCenter()
        .AlignMiddle()
        .DefaultTextStyle(style => style
            .FontSize(8)
            .FontFamily("Tahoma")
            .FontColor(Colors.Blue.Lighten1));

    /// <summary>
    /// Report property name style.
    /// </summary>
    private static IContainer ReportPropertyNameStyle(IContainer container) =>
        container.DefaultTextStyle(x => x.FontColor("#4F4F4F").FontSize(9).Italic());

    /// <summary>
    /// Report property value style.
    /// </summary>
    private static IContainer ReportPropertyValueStyle(IContainer container) =>
        container.DefaultTextStyle(x => x.FontColor("#00A9E0").FontSize(10).Bold());
    
}
