using System.Collections.Generic;
using System.Drawing;

namespace Privivia.ObdeRex.Controls
{
    public struct ChartControlTheme
    {
        public string Name { get; set; }
        public Color BackColor { get; set; }
        public Color AxisColor { get; set; }
    }

    internal class ChartControlThemes
    {
        private ChartControlThemes()
        {
            InitializeThemes();
        }

        private static Dictionary<string, ChartControlTheme> Themes { get; set; }

        private static readonly object Lock = new object();
        private static ChartControlThemes _namedInstance;

        /// <summary>
        /// Double-checked lock makes the private constructor, and with it InitializeThemes, run at
        /// most once. The static Themes dictionary is filled only there, so lookups must go through
        /// this instance.
        /// </summary>
        public static ChartControlThemes NamedInstance
        {
            get
            {
                if (_namedInstance == null)
                {
                    lock (Lock)
                    {
                        if (_namedInstance == null)
                            _namedInstance = new ChartControlThemes();
                    }
                }

                return _namedInstance;
            }
        }

        /// <summary>
        /// Lookup is case-sensitive, and an unknown name throws KeyNotFoundException.
        /// </summary>
        public ChartControlTheme this[string name]
        {
            get { return Themes[name]; }
        }

        private static void InitializeThemes()
        {
            Themes = new Dictionary<string, ChartControlTheme>();

            var light = new ChartControlTheme
            {
                AxisColor = Color.Black,
                BackColor = Color.White,
                Name = "Light"
            };
            var dark = new ChartControlTheme
            {
                AxisColor = Color.White,
                BackColor = Color.FromArgb(32, 32, 32),
                Name = "Dark"
            };

            // Keys must match each theme's Name so the Theme getter and setter round-trip.
            Themes.Add("Light", light);
            Themes.Add("Dark", dark);
        }
    }
}
