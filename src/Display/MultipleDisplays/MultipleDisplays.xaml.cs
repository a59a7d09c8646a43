using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using igfxDHLib;

namespace GfxUI.Display
{
    /// <summary>
    /// The multiple-displays page: profile, op mode, the display of each slot, the monitor layout
    /// and, in collage mode, bezel correction. DisplayMainPage drives it and keeps the configuration.
    /// </summary>
    public partial class MultipleDisplays : UserControl
    {
        private int numActiveDevices;
        private bool fillingBezel;

        public event Action OpModeSelectionChangedCallBack;
        public event Action PrimaryDisplaySelectionChangedCallBack;
        public event Action SecondaryDisplaySelectionChangedCallBack;
        public event Action ThirdDisplaySelectionChangedCallBack;

        public MultipleDisplays()
        {
            InitializeComponent();
            OpModeCollection = new ObservableCollection<string>();
            profileLabel.Text = Utils.LoadResource("ProfileSelect");
            horizontalLabel.Text = Utils.LoadResource("Horizontal");
            verticalLabel.Text = Utils.LoadResource("Vertical");
            hybridMessage.Text = Utils.LoadResource("HybridWarning");
            Utils.LoadResource("DisplayPrimaryDevice", primaryDisplayGrid);
            Utils.LoadResource("Display2ndDevice", secondaryDisplayGrid);
            Utils.LoadResource("Display3rdDevice", thirdDisplayGrid);
        }

        public int NumConnectedDevices { get; set; }

        /// <summary>Number of displays in use; never more than are connected (once that count is known).</summary>
        public int NumActiveDevices
        {
            get { return numActiveDevices; }
            set { numActiveDevices = NumConnectedDevices > 0 ? Math.Min(value, NumConnectedDevices) : value; }
        }

        public ObservableCollection<string> OpModeCollection { get; private set; }

        public void InitOpmodeList()
        {
            opModeList.Init(OpModeCollection, mode => Raise(OpModeSelectionChangedCallBack));
        }

        /// <summary>Checks the mode and reports it like a user's choice.</summary>
        public void SelectOpmode(string mode)
        {
            opModeList.Select(mode);
        }

        /// <summary>Shows the selected configuration's bezel settings, then refreshes the page.</summary>
        public void InitCollageControls()
        {
            DisplayMainPage page = Utils.DisplayMainPageInstance();
            if (page != null)
            {
                ShowBezel(page._selectedConfig.systemTopology.collageConfig.dwEnableBezelCorrection, page._selectedConfig.systemTopology.collageConfig.bezelValues);
            }
            OnConfigurationChanged();
        }

        /// <summary>Shows the controls that fit the page's selected configuration.</summary>
        public void OnConfigurationChanged()
        {
            DisplayMainPage page = Utils.DisplayMainPageInstance();
            if (page == null)
            {
                return;
            }
            uint opMode = page._selectedConfig.systemTopology.dwOpMode;
            bool hybrid = Utils.IsHybridMode(opMode);
            // The settings page shows only the hybrid warning while hybrid mode is selected, and its controls again after.
            page.DisplaySettingsWindowInstance.HideDisplaySettingsControl(hybridMessage.Text, hybrid);
            if (hybrid)
            {
                ShowOnlyHybridRelatedControls();
                return;
            }
            hybridMessage.Visibility = Visibility.Collapsed;
            displaysPanel.Visibility = Visibility.Visible;
            extraDisplaysPanel.Visibility = NumActiveDevices > 1 ? Visibility.Visible : Visibility.Collapsed;
            layoutPanel.Visibility = Utils.IsExtendedOrCollageMode(opMode) ? Visibility.Visible : Visibility.Collapsed;
            collagePanel.Visibility = Utils.IsCollageMode(opMode) ? Visibility.Visible : Visibility.Collapsed;
            // Deferred: the page skips this while a mode reset runs, and a reset calls here before it ends.
            Dispatcher.BeginInvoke(new Action(page.UpdateIdentifyButtonStatus));
        }

        /// <summary>Hybrid mode keeps the paths as they are: only the profile, the op modes and a warning stay.</summary>
        public void ShowOnlyHybridRelatedControls()
        {
            hybridMessage.Visibility = Visibility.Visible;
            displaysPanel.Visibility = layoutPanel.Visibility = collagePanel.Visibility = Visibility.Collapsed;
        }

        public void CloseIdWindows()
        {
            foreach (IdentityWindow window in Application.Current.Windows.OfType<IdentityWindow>().ToList())
            {
                window.Close();
            }
        }

        public void SetIDWindowsVisibility(bool visible)
        {
            foreach (IdentityWindow window in Application.Current.Windows.OfType<IdentityWindow>())
            {
                window.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>After Apply: the applied bezel settings stay on show.</summary>
        public void OnCollageClose()
        {
            CloseIdWindows();
            UpdateBezelControl();
        }

        /// <summary>After Cancel: the bezel settings return to those saved when the configuration was read.</summary>
        public void OnCollageCancel()
        {
            CloseIdWindows();
            DisplayMainPage page = Utils.DisplayMainPageInstance();
            if (page != null)
            {
                ShowBezel(page._backupCurrentConfigBezelEnabledStatus, page._backupCurrentConfigBezelValues);
            }
        }

        /// <summary>In collage mode, writes the bezel controls into the selected configuration.</summary>
        public void UpdateSettingsBeforeApply()
        {
            DisplayMainPage page = Utils.DisplayMainPageInstance();
            if (page == null || !Utils.IsCollageMode(page._selectedConfig.systemTopology.dwOpMode))
            {
                return;
            }
            _CUI_BEZEL_VALUES bezel = new _CUI_BEZEL_VALUES { dwHorizontal = (uint)horizontalBezelSlider.Value, dwVertical = (uint)verticalBezelSlider.Value };
            page._selectedConfig.systemTopology.collageConfig.dwEnableBezelCorrection = bezelCheckBox.IsChecked == true ? 1u : 0u;
            page._selectedConfig.systemTopology.collageConfig.bezelValues = new[] { bezel, bezel };
        }

        /// <summary>Shows the applied configuration's bezel settings.</summary>
        public void UpdateBezelControl()
        {
            DisplayMainPage page = Utils.DisplayMainPageInstance();
            if (page != null)
            {
                ShowBezel(page._currentConfig.systemTopology.collageConfig.dwEnableBezelCorrection, page._currentConfig.systemTopology.collageConfig.bezelValues);
            }
        }

        // Wide screen: layout beside the settings; tall screen: below them.
        public void LandscapeUI()
        {
            DockPanel.SetDock(layoutPanel, Dock.Right);
            layoutPanel.Margin = new Thickness(16, 0, 0, 0);
        }

        public void PortraitUI()
        {
            DockPanel.SetDock(layoutPanel, Dock.Bottom);
            layoutPanel.Margin = new Thickness(0, 16, 0, 0);
        }

        private void ShowBezel(uint enabled, _CUI_BEZEL_VALUES[] values)
        {
            fillingBezel = true;
            bezelCheckBox.IsChecked = enabled != 0;
            horizontalBezelSlider.Value = values != null && values.Length > 0 ? values[0].dwHorizontal : 0;
            verticalBezelSlider.Value = values != null && values.Length > 0 ? values[0].dwVertical : 0;
            horizontalBezelSlider.IsEnabled = verticalBezelSlider.IsEnabled = enabled != 0;
            fillingBezel = false;
        }

        private void Bezel_Changed(object sender, RoutedEventArgs e)
        {
            horizontalBezelSlider.IsEnabled = verticalBezelSlider.IsEnabled = bezelCheckBox.IsChecked == true;
            DisplayMainPage page = Utils.DisplayMainPageInstance();
            if (!fillingBezel && page != null)
            {
                // Bezel edits on an applied collage are live; Cancel pushes the backup values back.
                UpdateSettingsBeforeApply();
                if (Utils.IsCollageMode(page._selectedConfig.systemTopology.dwOpMode) && Utils.IsCollageMode(page._currentConfig.systemTopology.dwOpMode))
                {
                    GfxUI.DataHandler.IgfxDH.DataHandler.set_bezelValues(ref page._selectedConfig, 0);
                }
                page.UpdateApplyCancelSaveButtons(true);
            }
        }

        private void ComboBoxPrimary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Raise(PrimaryDisplaySelectionChangedCallBack);
        }

        private void ComboBoxSecondary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Raise(SecondaryDisplaySelectionChangedCallBack);
        }

        // The page sizes the paths from NumActiveDevices here: single mode means one display; otherwise
        // None in the third slot means two displays and a display there means three.
        private void ComboBoxThird_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxThird.SelectedIndex != -1)
            {
                NumActiveDevices = Utils.GetOpModeValue(opModeList.CurrentSelected()) == OPMODE.OPMODE_SINGLE ? 1
                    : Equals(comboBoxThird.SelectedItem, Utils.LoadResource("NoneDisplay")) ? 2 : 3;
            }
            Raise(ThirdDisplaySelectionChangedCallBack);
        }

        private static void Raise(Action callback)
        {
            if (callback != null)
            {
                callback();
            }
        }
    }
}
