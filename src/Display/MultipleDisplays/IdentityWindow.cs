using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace GfxUI.Display
{
    /// <summary>
    /// A borderless, see-through window laid over one display that shows the display's number in
    /// its top corner for a set time. The caller sets Left, Top, Width and Height to the display's area.
    /// </summary>
    public class IdentityWindow : Window
    {
        private readonly TextBlock number = new TextBlock { FontSize = 120, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        public IdentityWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(200, 0, 113, 197)),
                Padding = new Thickness(32, 0, 32, 8),
                Margin = new Thickness(40),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Child = number
            };
            timer.Tick += (sender, e) => Close();
        }

        public string Identity
        {
            get { return number.Text; }
            set { number.Text = value; }
        }

        public FlowDirection Direction { get; set; }

        /// <summary>Keeps the window at the Left/Top the caller set; right-to-left puts the number in the top-right corner.</summary>
        public void SetPosition()
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            FlowDirection = Direction;
        }

        public void SetDuration(uint milliseconds)
        {
            timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
        }

        /// <summary>Shows the window and closes it when the duration has passed.</summary>
        public void PreviewId()
        {
            Show();
            timer.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            timer.Stop();
            base.OnClosed(e);
        }
    }
}
