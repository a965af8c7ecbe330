using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Scales the content's desired size by Slide along the ExpandDirection axis and clips to the
    /// arranged bounds. The part beyond the shrunk size is hidden rather than drawn outside.
    /// </summary>
    public class SlidePanel : ContentControl
    {
        #region ExpandDirection
        public static readonly DependencyProperty ExpandDirectionProperty =
            DependencyProperty.Register("ExpandDirection", 
            typeof(ExpandDirection), 
            typeof(SlidePanel),
            new PropertyMetadata(ExpandDirection.Down, OnExpandDirectionPropertyChanged));

        public ExpandDirection ExpandDirection
        {
            get { return (ExpandDirection)GetValue(ExpandDirectionProperty); }
            set { SetValue(ExpandDirectionProperty, value); }
        }

        /// <summary>
        /// A new direction changes which axis is scaled, so measure must run again.
        /// </summary>
        private static void OnExpandDirectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as SlidePanel)).InvalidateMeasure();
        }
        #endregion ExpandDirection

        #region Slide
        /// <summary>
        /// Fraction of the content's size that is shown; the default of 1.0 is fully open. With
        /// Down and 0.5, content 200 high asks for 100.
        /// </summary>
        public static readonly DependencyProperty SlideProperty =
          DependencyProperty.Register("Slide",
          typeof(double),
          typeof(SlidePanel),
          new PropertyMetadata(1.0, OnSlidePropertyChanged));

        public double Slide
        {
            get { return (double)GetValue(SlideProperty); }
            set { SetValue(SlideProperty, value); }
        }

        /// <summary>
        /// Animating Slide triggers a remeasure on every change.
        /// </summary>
        private static void OnSlidePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as SlidePanel)).InvalidateMeasure();
        }
        #endregion Slide

        #region MeasureOverride
        protected override Size MeasureOverride(Size availableSize)
        {
            var size = base.MeasureOverride(availableSize);
            var width = size.Width * ((ExpandDirection == ExpandDirection.Left ||
                ExpandDirection == ExpandDirection.Right) ? Slide : 1.0);
            var height = size.Height * (ExpandDirection == ExpandDirection.Up ||
                ExpandDirection == ExpandDirection.Down ? Slide : 1.0);
            return new Size(width, height);
        }
        #endregion MeasureOverride

        #region ArangeOverride
        protected override Size ArrangeOverride(Size finalSize)
        {
            finalSize = base.ArrangeOverride(finalSize);
            // Without the clip, content measured larger than the final slot would draw past the
            // panel's edge.
            Clip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, finalSize.Width, finalSize.Height)
            };
            return finalSize;
        }
        #endregion ArangeOverride
    }
}
