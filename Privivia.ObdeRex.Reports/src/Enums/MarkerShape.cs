/*
 * Lists the marker shapes a chart series can use. The values are numbered so that each filled
 * shape has an odd value and its hollow twin has the next even one.
 */
namespace Privivia.ObdeRex.Reports.Enums;

public enum MarkerShape
{
    None,              // No marker

    // Filled Shapes
    FilledCircle = 1,      // Circle Marker
    FilledSquare = 3,      // Square Marker
    FilledTriangleUp = 5,  // Triangle Up Marker
    FilledTriangleDown = 7,// Triangle Down Marker
    FilledDiamond = 9,     // Diamond Marker

    // Open or Hollow Shapes
    OpenCircle = 2,        // Open Circle Marker
    OpenSquare = 4,        // Open Square Marker
    OpenTriangleUp = 6,    // Open Triangle Up Marker
    OpenTriangleDown = 8,  // Open Triangle Down Marker
    OpenDiamond = 10,      // Open Diamond Marker

    // Special Markers
    Eks,               // EKS Marker (X-shape)
    Cross,             // Cross Marker
    VerticalBar,       // Vertical Bar Marker
    HorizontalBar,     // Horizontal Bar Marker
    TriUp,             // Triangle Up Indicator
    TriDown,           // Triangle Down Indicator
    Asterisk,          // Asterisk Marker
    HashTag,           // Hashtag Marker
}
