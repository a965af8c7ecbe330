/*
 * Value type holding a theme name with its background and axis colours.
 */
using System.CodeDom.Compiler;
using System.Drawing;

namespace Privivia.ObdeRex.Controls;

public struct ChartControlTheme
{
	public string Name { get; set; }

	public Color BackColor { get; set; }

	public Color AxisColor { get; set; }
}
