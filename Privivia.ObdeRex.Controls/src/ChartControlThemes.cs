/*
 * Keeps one shared instance that builds a fixed table of two chart themes, light and dark, on
 * first access, then returns a theme by its name.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;

namespace Privivia.ObdeRex.Controls;

internal class ChartControlThemes
{
	private static readonly object Lock = new object();

	private static ChartControlThemes _namedInstance;

	private static Dictionary<string, ChartControlTheme> Themes { get; set; }

	public static ChartControlThemes NamedInstance
	{
		get
		{
			if (_namedInstance == null)
			{
				lock (Lock)
				{
					// Checked again inside the lock so that two threads passing the outer check
					// together still create only one instance.
					if (_namedInstance == null)
					{
						_namedInstance = new ChartControlThemes();
					}
				}
			}
			return _namedInstance;
		}
	}

	/// <summary>
	/// Lookup is exact and case-sensitive; any name other than "Light" or "Dark" throws
	/// KeyNotFoundException.
	/// </summary>
	public ChartControlTheme this[string name] => Themes[name];

	private ChartControlThemes()
	{
		InitializeThemes();
	}

	private static void InitializeThemes()
	{
		Themes = new Dictionary<string, ChartControlTheme>();
		ChartControlTheme light = new ChartControlTheme
		{
			AxisColor = Color.Black,
			BackColor = Color.White,
			Name = "Light"
		};
		ChartControlTheme dark = new ChartControlTheme
		{
			AxisColor = Color.White,
			BackColor = Color.FromArgb(32, 32, 32),
			Name = "Dark"
		};
		Themes.Add("Light", light);
		Themes.Add("Dark", dark);
	}
}
