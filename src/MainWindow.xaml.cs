using System;
using System.ComponentModel;
using System.Windows;

namespace GfxUI
{
    /// <summary>The program's window: it shows the display page and tracks the window's orientation.</summary>
    public partial class MainWindow : Window
    {
        /// <summary>True while the window is wider than tall.</summary>
        public static bool IsLandscape = true;
        /// <summary>Start on the Multiple Displays tab (switch /multipledisplay).</summary>
        public static bool bMultipledisplayonly;
        /// <summary>Start on the DP Topology tab (switch /dptopology).</summary>
        public static bool bDpTopologyonly;

        private readonly MainPage page;

        public MainWindow()
        {
            string[] args = Environment.GetCommandLineArgs();
            bMultipledisplayonly = Array.IndexOf(args, "/multipledisplay") > 0;
            bDpTopologyonly = Array.IndexOf(args, "/dptopology") > 0;
            InitializeComponent();
            IsLandscape = Width > Height;
            Title = GfxUI.DataHandler.Settings.GetAppName();
            GfxUI.Display.DisplayMainPage displayPage = new GfxUI.Display.DisplayMainPage();
            page = displayPage;
            Content = page;
            // The driver's display-change notice refreshes the page once the current work is done.
            GfxUI.DataHandler.IgfxDH.DataHandler.ConfigurationChanged += () => Dispatcher.BeginInvoke(new Action(() => displayPage.InitialiseDisplay()));
        }

        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            bool landscape = ActualWidth > ActualHeight;
            if (landscape != IsLandscape)
            {
                IsLandscape = landscape;
                page.RotationChanged(landscape);
            }
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = !page.HomePageClicked();
        }
    }
}
