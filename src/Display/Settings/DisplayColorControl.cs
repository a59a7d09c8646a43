/*
 * Edits the selected display's brightness, contrast and gamma with three snapped sliders and
 * writes each change straight to the driver. A slider move builds a colour from all three slider
 * values, writes it, records it in changed under its display ID and refreshes current. ShowCurrent
 * pushes current back into the sliders under the showing flag, so loading a colour is not taken as
 * an edit. Apply writes every recorded colour again, Cancel writes the driver's backup to every
 * available display, and profile load and save go through the same Read and Write helpers.
 * ReloadColorControls(true) takes a fresh backup and forgets recorded changes, which sets the
 * baseline Cancel returns to.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using igfxDHLib;
using MetroIntelGenericUIFramework.CustomControls;

namespace GfxUI.Display
{
    /// <summary>
    /// Brightness, contrast and gamma of the selected display (DisplaySettingsWindow.uiDeviceID).
    /// A change goes to the driver at once, so the user sees it; Apply keeps it, Cancel puts the
    /// backup back.
    /// </summary>
    public class DisplayColorControl : UserControl
    {
        /// <summary>
        /// The ranges are the slider limits in the driver's units, and values snap to whole steps,
        /// so the int casts in OnSliderChanged lose nothing.
        /// </summary>
        private readonly IntelSlider brightness = NewSlider(-100, 100);
        private readonly IntelSlider contrast = NewSlider(0, 100);
        private readonly IntelSlider gamma = NewSlider(30, 300);
        // Colours changed since the last Apply (to set again on Apply), by display ID.
        private readonly Dictionary<uint, _CUI_COLOR_INFO> changed = new Dictionary<uint, _CUI_COLOR_INFO>();
        /// <summary>
        /// Colour of the selected display as last read or written; ulDeviceID 0 means no display,
        /// which disables the control and blocks slider edits.
        /// </summary>
        private _CUI_COLOR_INFO current;
        /// <summary>
        /// True while ShowCurrent sets the sliders, so OnSliderChanged ignores those changes;
        /// without it each of the three assignments would write a half-updated colour to the driver
        /// and record it.
        /// </summary>
        private bool showing;

        public DisplayColorControl()
        {
            StackPanel root = new StackPanel { Margin = new Thickness(4) };
            root.Children.Add(new TextBlock { Text = Utils.LoadResource("ColorSettings"), FontSize = 16, Margin = new Thickness(0, 0, 0, 8) });
            AddRow(root, "Brightness", brightness);
            AddRow(root, "Contrast", contrast);
            AddRow(root, "Gamma", gamma);
            Content = root;
            // The Restore defaults state is only computed while visible, so it is refreshed when
            // the tab becomes visible.
            IsVisibleChanged += (s, e) => UpdateRestoreDefaultsButton();
        }

        private static DataHandlerClass Driver
        {
            get { return GfxUI.DataHandler.IgfxDH.DataHandler; }
        }

        public void InitializeColorControls()
        {
            ReloadColorControls(true);
        }

        /// <summary>Shows the selected display's colour; with resetBackup the driver's colours become the new backup.</summary>
        public void ReloadColorControls(bool resetBackup)
        {
            // Backup first, then clear: after this Cancel returns to the colours the driver has
            // now, and Apply has nothing to resend.
            if (resetBackup)
            {
                UpdateBackup();
                changed.Clear();
            }
            UpdateCurrentColor();
            ShowCurrent();
        }

        public void UpdateCurrentColor()
        {
            current = Read(DisplaySettingsWindow.uiDeviceID);
        }

        // The driver backs up every attached display's colour.
        public void UpdateBackup()
        {
            Driver.BackupColor();
        }

        public void OnApplyClicked()
        {
            // The dictionary holds one entry per display, the last change winning, and each is
            // written again as stored.
            foreach (_CUI_COLOR_INFO info in changed.Values)
            {
                Write(info);
            }
        }

        public void ResetApplyGammaFlag()
        {
            changed.Clear();
        }

        // Every attached display: Cancel also undoes a change on a display the applied configuration does not use.
        public void OnCancelClicked()
        {
            // Uses the driver's list of available displays, not the configuration mask, and reads
            // each display's backup by ID before writing it back.
            CUI_AVAILABLE_DISPLAYS displays = new CUI_AVAILABLE_DISPLAYS();
            GfxUI.DataHandler.DisplayConfig.GetAvailableDevices(ref displays);
            for (int i = 0; i < displays.dwTotalDisplays; i++)
            {
                _CUI_COLOR_INFO info = new _CUI_COLOR_INFO { ulDeviceID = displays.DisplayDevices[i].ulCUIID };
                Driver.get_BackupColorInfo(ref info);
                Write(info);
            }
            changed.Clear();
            UpdateCurrentColor();
            ShowCurrent();
        }

        public void OnRestoreDefaultsClicked()
        {
            uint id = DisplaySettingsWindow.uiDeviceID;
            if (id == 0)
            {
                return;
            }
            _CUI_COLOR_INFO defaults = new _CUI_COLOR_INFO { ulDeviceID = id };
            Driver.get_DefaultColorInfo(ref defaults);
            // Set again so the write and the changed entry use the selected display whatever the
            // driver call leaves in the field.
            defaults.ulDeviceID = id;
            Change(defaults);
        }

        public void UpdateColorControlsWithProfileData(_CUI_COLOR_INFO[] colorInfo)
        {
            if (colorInfo != null)
            {
                foreach (_CUI_COLOR_INFO info in colorInfo)
                {
                    // Takes only entries whose ID bits all lie in the configuration mask: with
                    // uiDevices 6, ID 4 passes while ID 8 and ID 0 are skipped, neither written
                    // nor recorded.
                    if (info.ulDeviceID != 0 && (DisplaySettingsWindow.uiDevices & info.ulDeviceID) == info.ulDeviceID)
                    {
                        Write(info);
                        changed[info.ulDeviceID] = info;
                    }
                }
            }
            // Runs for a null array too, so the control shows the driver's current value
            // afterwards.
            UpdateCurrentColor();
            ShowCurrent();
        }

        /// <summary>Fills the profile's three colour entries with the colours of the configuration's displays.</summary>
        public void UpdateColorInfoToProfile(ref _CUI_PROFILE_DATA profileData)
        {
            // A fresh array each call; slots past the configuration's displays stay zeroed, with
            // ulDeviceID 0.
            profileData.DisplayInfo.ColorInfo = new _CUI_COLOR_INFO[Constants.MAX_DISPLAYS];
            int index = 0;
            foreach (uint id in Devices())
            {
                if (index == Constants.MAX_DISPLAYS)
                {
                    break;
                }
                profileData.DisplayInfo.ColorInfo[index++] = Read(id);
            }
        }

        // Display IDs are single bits; uiDevices ORs those of the configuration's paths.
        private static IEnumerable<uint> Devices()
        {
            // Walks bits low to high, so uiDevices 10 yields 2 then 8, which is the order of the
            // profile entries.
            for (int bit = 0; bit < 32; bit++)
            {
                uint id = 1u << bit;
                if ((DisplaySettingsWindow.uiDevices & id) != 0)
                {
                    yield return id;
                }
            }
        }

        private static _CUI_COLOR_INFO Read(uint id)
        {
            _CUI_COLOR_INFO info = new _CUI_COLOR_INFO { ulDeviceID = id };
            // ID 0 skips the driver and returns all zeros, which ShowCurrent turns into a disabled
            // control.
            if (id != 0)
            {
                Driver.get_ColorInfo(ref info);
            }
            return info;
        }

        private static void Write(_CUI_COLOR_INFO info)
        {
            Driver.set_ColorInfo(ref info);
        }

        // Sends a colour of the selected display to the driver and tells the page there is something to apply.
        private void Change(_CUI_COLOR_INFO info)
        {
            Write(info);
            changed[info.ulDeviceID] = info;
            current = info;
            ShowCurrent();
            // Apply, Cancel and Save are enabled only when the driver reports the backup differs
            // from the current colour; when they match the buttons are left as they are.
            DisplayMainPage page = Utils.DisplayMainPageInstance();
            if (page != null && Driver.IsBackupColorSameAsCurrentColor == 0)
            {
                page.UpdateApplyCancelSaveButtons(true);
            }
        }

        private void ShowCurrent()
        {
            showing = true;
            brightness.Value = current.iBrightness;
            contrast.Value = current.iContrast;
            gamma.Value = current.iGamma;
            showing = false;
            // For ID 0 the sliders show the zeroed colour, with gamma held at its minimum of 30,
            // and cannot be moved.
            IsEnabled = current.ulDeviceID != 0;
            UpdateRestoreDefaultsButton();
        }

        // Restore defaults is offered on this tab while the selected display's colour is not the default.
        private void UpdateRestoreDefaultsButton()
        {
            if (!IsVisible || DisplayMainPage.restoreDefaultsButton == null || current.ulDeviceID == 0)
            {
                return;
            }
            _CUI_COLOR_INFO defaults = new _CUI_COLOR_INFO { ulDeviceID = current.ulDeviceID };
            Driver.get_DefaultColorInfo(ref defaults);
            // Default only when all three values match; one differing value enables the button.
            bool isDefault = defaults.iBrightness == current.iBrightness && defaults.iContrast == current.iContrast && defaults.iGamma == current.iGamma;
            DisplayMainPage.UpdateButton(DisplayMainPage.restoreDefaultsButton, !isDefault);
        }

        private void OnSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (showing || current.ulDeviceID == 0)
            {
                return;
            }
            // Starts from current so the ID and other fields are kept, then overwrites the three
            // slider values.
            _CUI_COLOR_INFO info = current;
            info.iBrightness = (int)brightness.Value;
            info.iContrast = (int)contrast.Value;
            info.iGamma = (int)gamma.Value;
            Change(info);
        }

        private void AddRow(Panel root, string label, IntelSlider slider)
        {
            root.Children.Add(new TextBlock { Text = label });
            TextBlock value = new TextBlock { Width = 40, Margin = new Thickness(8, 0, 0, 0) };
            // The number beside the slider is bound to its Value, so it follows both user moves
            // and ShowCurrent.
            value.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Value") { Source = slider });
            DockPanel row = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
            // Docked right and added first, so the slider, as the last child, fills the rest of
            // the row.
            DockPanel.SetDock(value, Dock.Right);
            row.Children.Add(value);
            row.Children.Add(slider);
            root.Children.Add(row);
            slider.ValueChanged += OnSliderChanged;
        }

        private static IntelSlider NewSlider(int minimum, int maximum)
        {
            return new IntelSlider { Minimum = minimum, Maximum = maximum, TickFrequency = 1, IsSnapToTickEnabled = true, MinWidth = 200 };
        }
    }
}
