/*
 * Lets the user drag the display boxes of a layout canvas. Each box draws itself from a template
 * built in code, a border with its Identity text. A drag moves the box through Canvas.Left/Top,
 * snaps each axis to the edges of the other MonitorControls in the same parent Panel, then raises
 * PositionChanged with the position it ended at. Primary and ScaleFactor are static, so every box
 * shares them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace GfxUI.Display
{
    public class MonitorPositionChangedEventArgs : EventArgs
    {
        /// <summary>The proposed top-left corner on the layout canvas (canvas units, not real ones).</summary>
        public Point NewPosition { get; set; }
    }

    /// <summary>
    /// One display on the layout canvas: a box showing its number that the user drags. Size and
    /// canvas position are set by the page; RealRect holds the desktop rectangle the page computes.
    /// </summary>
    public class MonitorControl : Thumb
    {
        public static readonly DependencyProperty IdentityProperty =
            DependencyProperty.Register("Identity", typeof(string), typeof(MonitorControl));

        public static MonitorControl Primary;
        public static double ScaleFactor = 1;

        public Rect RealRect;

        public event EventHandler<MonitorPositionChangedEventArgs> PositionChanged;

        public MonitorControl()
        {
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            // The TemplatedParent binding makes the text follow the Identity dependency property,
            // so the label changes whenever Identity is set.
            text.SetBinding(TextBlock.TextProperty, new Binding("Identity") { RelativeSource = RelativeSource.TemplatedParent });
            text.SetValue(TextBlock.ForegroundProperty, Brushes.White);
            text.SetValue(TextBlock.FontSizeProperty, 16.0);
            text.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            text.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, Brushes.SteelBlue);
            border.SetValue(Border.BorderBrushProperty, Brushes.White);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(text);
            Template = new ControlTemplate(typeof(MonitorControl)) { VisualTree = border };
            DragDelta += OnDragDelta;
        }

        public bool Draggable { get; set; }

        public uint OrderIndex { get; set; }

        public string Identity
        {
            get { return (string)GetValue(IdentityProperty); }
            set { SetValue(IdentityProperty, value); }
        }

        /// <summary>Distance in canvas units within which a dragged edge snaps to a neighbour's edge.</summary>
        public int SnapTolerance { get; set; }

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // When dragging is off, the box stays put and no PositionChanged is raised.
            if (!Draggable)
            {
                return;
            }
            // Each axis is snapped on its own, and the box's position on the other axis is not
            // considered.
            double left = Snap(Canvas.GetLeft(this) + e.HorizontalChange, Width, true);
            double top = Snap(Canvas.GetTop(this) + e.VerticalChange, Height, false);
            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, top);
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate.
            EventHandler<MonitorPositionChangedEventArgs> handler = PositionChanged;
            if (handler != null)
            {
                // The reported point is the snapped one, which the box has already taken on the
                // canvas.
                handler(this, new MonitorPositionChangedEventArgs { NewPosition = new Point(left, top) });
            }
        }

        // Moves the box so that one of its edges lies on an edge of another monitor, when within SnapTolerance.
        private double Snap(double pos, double size, bool horizontal)
        {
            // Snapping needs a Panel parent, since the other boxes are found among its children;
            // without one, the position passes through unchanged.
            Panel canvas = Parent as Panel;
            if (canvas == null)
            {
                return pos;
            }
            foreach (UIElement child in canvas.Children)
            {
                MonitorControl other = child as MonitorControl;
                if (other == null || other == this)
                {
                    continue;
                }
                double start = horizontal ? Canvas.GetLeft(other) : Canvas.GetTop(other);
                double end = start + (horizontal ? other.Width : other.Height);
                foreach (double edge in new[] { start, end })
                {
                    // The first match wins, in child order. Example: tolerance 10, pos 95, another
                    // box spanning 0–100. Its end edge gives |95-100| = 5, so 100 is returned and
                    // this box's leading edge meets the other's far edge.
                    if (Math.Abs(pos - edge) <= SnapTolerance)
                    {
                        return edge;
                    }
                    if (Math.Abs(pos + size - edge) <= SnapTolerance)
                    {
                        // Here the far edge is aligned instead. With pos 48, size 50 and an edge
                        // at 100, |98-100| = 2, so 50 is returned.
                        return edge - size;
                    }
                }
            }
            return pos;
        }
    }
}
