/*
 * Shows a timed hint balloon over a toggle button by means of the adorner layer. Each ToggleButton
 * builds a Balloon in its constructor; the balloon builds a dark rounded panel with a title, a
 * hint line and a close button. A 400 ms opacity storyboard fades it out, started by the close
 * button or by a one-shot 5 second timer. When the button renders, it copies its chosen balloon
 * alignment onto the adorner and adds that adorner to the adorner layer. ArrangeOverride then
 * turns the alignment into an offset from the button's top-left corner.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Path = System.Windows.Shapes.Path;

namespace Privivia.ObdeRex.Controls.Primitives
{
    /// <summary>
    /// The adorner hosts a single Grid as its only visual child, exposed through the
    /// VisualCollection overrides below.
    /// </summary>
    public class Balloon : Adorner
    {

        /// <summary>
        /// This holds only _grid; the count and indexer overrides read from it.
        /// </summary>
        private readonly VisualCollection _visualCollection;
        /// <summary>
        /// The fade-out animation. It is assigned late in the constructor, after the lambdas that
        /// use it are created, but they read it only when an event fires.
        /// </summary>
        private readonly Storyboard _storyBoard;
        private readonly Grid _grid;

        public Balloon(UIElement adornedElement)
            : base(adornedElement)
        {
            // The 10-unit margin spaces the balloon off the edge of the button.
            _grid = new Grid
            {
                Margin = new Thickness(10)
            };
            _grid.SetValue(NameProperty, "_balloon_grid");

            _grid.RowDefinitions.Add(new RowDefinition());
            _grid.RowDefinitions.Add(new RowDefinition());

            var markPath = new PathGeometry();
            var markPathFigure = new PathFigure
            {
                StartPoint = new Point(0, 5)
            };
            markPathFigure.Segments.Add(new LineSegment { Point = new Point(5, 5) });
            markPathFigure.Segments.Add(new LineSegment { Point = new Point(5, 0) });
            markPath.Figures.Add(markPathFigure);

            // The vertical gradient runs from a slightly more opaque dark grey at the top to a
            // slightly lighter, more transparent one at the bottom.
            var lgb = new LinearGradientBrush
            {
                EndPoint = new Point(0.5, 1),
                StartPoint = new Point(0.5, 0)
            };
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(0xCF, 0x18, 0x18, 0x18), 0.0));
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(0xBE, 0x1C, 0x1C, 0x1C), 1.0));

            var bgrid = new Grid();
            var mainDataTemplate = new Border
            {
                Background = lgb,
                CornerRadius = new CornerRadius(4),
                HorizontalAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(7),
                VerticalAlignment = VerticalAlignment.Center
            };
            // The panel sits in the second row of the outer grid, so the first row stays empty.
            Grid.SetRow(mainDataTemplate, 1);

            bgrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.1D,GridUnitType.Auto)
            });
            bgrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.9D, GridUnitType.Auto)
            });
            bgrid.RowDefinitions.Add(new RowDefinition());
            bgrid.RowDefinitions.Add(new RowDefinition());

            var queText = new TextBlock
            {
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 16,
                Foreground = new SolidColorBrush(
                    Color.FromRgb(0x55, 0xd6, 0xfc)),
                Text = "Graph control"
            };
            bgrid.Children.Add(queText);

            var showtext = new TextBlock
            {
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 12,
                Foreground = new SolidColorBrush(
                Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF)),
                Text = "Place markers by pressing key 1 and key 2"
            };
            Grid.SetRow(showtext, 1);
            bgrid.Children.Add(showtext);

            // The relative pack URI resolves the close icon from the Privivia.ObdeRex assembly's
            // Images folder, not from this assembly.
            var bitmap = new BitmapImage(new Uri(@"/Privivia.ObdeRex;component/Images/close.png", UriKind.Relative));
            var image = new Image
            {
                Height = 8,
                Source = bitmap,
                Width = 8
            };
            // TryFindResource returns null when ImageButtonStyle is not in scope, and the as-cast
            // keeps that null, so the button then uses its default look.
            var clickButton = new Button
            {
                Content = image,
                Height = 12,
                HorizontalAlignment = HorizontalAlignment.Right,
                Style = TryFindResource("ImageButtonStyle") as Style,
                Margin = new Thickness(3, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Width = 12
            };
            // Clicking the close button starts the same fade that the timer uses.
            clickButton.Click += (s, e) => { _storyBoard.Begin();  };

            // AutoReset false makes Elapsed fire once, 5000 ms after Start. The countdown begins
            // at construction, not when the balloon first appears.
            var timer = new Timer(5000){ AutoReset = false };
            timer.Elapsed += (s, e) =>
            {
                timer.Stop();
                timer.Dispose();

                // Elapsed runs on a thread-pool thread, and a Storyboard must start on the UI
                // thread, so the start is marshalled through the adorner's Dispatcher.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    _storyBoard.Begin();
                }));
            };
            timer.Start();

            Grid.SetColumn(clickButton, 1);
            Grid.SetRowSpan(clickButton, 2);
            bgrid.Children.Add(clickButton);

            mainDataTemplate.Child = bgrid;

            _storyBoard = new Storyboard();
            var ts = new TimeSpan(0, 0, 0, 0, 400);
            // Opacity goes from 1 to 0 over 400 ms and targets _grid, so the whole balloon fades
            // as one unit.
            var da = new DoubleAnimation(1, 0, new Duration(ts));

            Storyboard.SetTarget(da, _grid);
            Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));

            _storyBoard.Children.Add(da);
            _storyBoard.Completed += (s, e) => { Visibility = Visibility.Collapsed; };

            _grid.Children.Add(mainDataTemplate);

            _visualCollection = new VisualCollection(this) { _grid };
        }
        /// <summary>
        /// The offsets are relative to the adorned button's top-left corner. For example, with
        /// finalSize width 200 and a button 90 wide, Left gives x = -200 + 30 = -170, so the
        /// balloon ends 30 units into the button. Center gives x = -100. Right and Stretch keep x =
        /// 0. Bottom places the balloon just below the button, Top places it fully above, and
        /// Stretch keeps y = 0.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var x = 0.0;
            var y = 0.0;
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    x = -finalSize.Width + AdornedElement.RenderSize.Width / 3;
                    break;
                case HorizontalAlignment.Center:
                    x = -(finalSize.Width / 2);
                    break;
            }

            switch (VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    y = AdornedElement.RenderSize.Height;
                    break;
                case VerticalAlignment.Center:
                    y = -(finalSize.Height / 2);
                    break;
                case VerticalAlignment.Top:
                    y = -finalSize.Height;
                    break;
            }

            _grid.Arrange(new Rect(x, y, finalSize.Width, finalSize.Height));

            // The returned size is the grid's rendered size after arranging, not finalSize.
            return _grid.RenderSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visualCollection[index];
        }

        /// <summary>
        /// The adorner's desired size is exactly that of its single grid.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            _grid.Measure(constraint);
            return _grid.DesiredSize;
        }

        protected override int VisualChildrenCount
        {
            get { return _visualCollection.Count; }
        }
    }

    /// <summary>
    /// This shares the name of the WPF base class it extends; the fully qualified base name avoids
    /// resolving to itself.
    /// </summary>
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public Balloon Balloon { get; set; }

        public HorizontalAlignment BalloonHorizontalAlignment { get; set; }
        public VerticalAlignment BalloonVerticalAlignment { get; set; }

        /// <summary>
        /// A new balloon is created per button, and its timer starts immediately.
        /// </summary>
        public ToggleButton()
        {
            Balloon = new Balloon(this);
        }

        /// <summary>
        /// The alignments are copied at render time, so any values set before rendering take
        /// effect. The balloon can appear only once the button renders inside an adorner layer.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Balloon.HorizontalAlignment = BalloonHorizontalAlignment;
            Balloon.VerticalAlignment = BalloonVerticalAlignment;
            var layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null && VisualTreeHelper.GetParent(Balloon) == null)
                layer.Add(Balloon);
            base.OnRender(drawingContext);
        }
    }
}
