using System;
using System.Windows;
using System.Windows.Controls;

namespace GfxUI.Display
{
    /// <summary>
    /// The general and colour display settings page: display and profile choosers above the
    /// general-settings or colour control. DisplayMainPage drives it.
    /// </summary>
    public partial class DisplaySettingsWindow : UserControl
    {
        // Target IDs of the selected configuration's paths OR-ed together, and the selected display's ID.
        public static uint uiDevices;
        public static uint uiDeviceID;

        public event Action DisplaySelectionChangedCallBack_ForGeneralSettings;

        public DisplaySettingsWindow()
        {
            InitializeComponent();
            DisplayGeneralSettingsControlInstance = new DisplayGeneralSettingsControl();
            DisplayColorControlInstance = new DisplayColorControl();
            selectDisplayLabel.Text = Utils.LoadResource("SelectDisplay");
            profileLabel.Text = Utils.LoadResource("ProfileSelect");
        }

        public DisplayColorControl DisplayColorControlInstance { get; private set; }

        public DisplayGeneralSettingsControl DisplayGeneralSettingsControlInstance { get; private set; }

        public void HideDisplaySettingsControl(string message, bool hide)
        {
            messageText.Text = message;
            messageText.Visibility = hide ? Visibility.Visible : Visibility.Collapsed;
            displayChooser.Visibility = settingsHost.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }

        public void LoadGeneralSettingsControls()
        {
            settingsHost.Content = DisplayGeneralSettingsControlInstance;
        }

        public void LoadColorSettingsControls()
        {
            settingsHost.Content = DisplayColorControlInstance;
        }

        // Wide screen: choosers side by side; tall screen: stacked.
        public void LandscapeUI()
        {
            headerPanel.Orientation = Orientation.Horizontal;
        }

        public void PortraitUI()
        {
            headerPanel.Orientation = Orientation.Vertical;
        }

        private void ComboBoxChooseDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DisplaySelectionChangedCallBack_ForGeneralSettings != null)
            {
                DisplaySelectionChangedCallBack_ForGeneralSettings();
            }
        }
    }
}
