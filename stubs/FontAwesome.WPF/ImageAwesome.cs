// Stand-in for the FontAwesome.WPF package, which no registry here serves. It holds only what the
// program uses: ImageAwesome with Icon and Spin, and the icon Spinner. It draws a ring of dots
// that turns while Spin is true.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None,
        Spinner
    }

    /// <summary>
    /// Derives from Viewbox and draws a Canvas as its Child, whereas the package's ImageAwesome is
    /// an Image whose Source is the rendered icon glyph; Foreground is missing, so the dots are
    /// always gray.
    /// </summary>
    public class ImageAwesome : Viewbox
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(FontAwesomeIcon), typeof(ImageAwesome),
            new PropertyMetadata(FontAwesomeIcon.None, (d, e) => ((ImageAwesome)d).Draw()));

        public static readonly DependencyProperty SpinProperty = DependencyProperty.Register(
            nameof(Spin), typeof(bool), typeof(ImageAwesome),
            new PropertyMetadata(false, (d, e) => ((ImageAwesome)d).UpdateSpin()));

        private readonly RotateTransform rotation = new RotateTransform();

        public FontAwesomeIcon Icon
        {
            get => (FontAwesomeIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public bool Spin
        {
            get => (bool)GetValue(SpinProperty);
            set => SetValue(SpinProperty, value);
        }

        private void Draw()
        {
            var canvas = new Canvas { Width = 100, Height = 100, RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = rotation };
            if (Icon == FontAwesomeIcon.Spinner)
            {
                for (int i = 0; i < 8; i++)
                {
                    double angle = i * Math.PI / 4;
                    var dot = new Ellipse { Width = 18, Height = 18, Fill = Brushes.Gray, Opacity = 0.3 + i * 0.1 };
                    Canvas.SetLeft(dot, 41 + 38 * Math.Cos(angle));
                    Canvas.SetTop(dot, 41 + 38 * Math.Sin(angle));
                    canvas.Children.Add(dot);
                }
            }
            Child = canvas;
        }

        private void UpdateSpin()
        {
            if (Spin)
                rotation.BeginAnimation(RotateTransform.AngleProperty,
                    new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
            else
                rotation.BeginAnimation(RotateTransform.AngleProperty, null);
        }
    }
}
