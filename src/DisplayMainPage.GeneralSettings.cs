/*
 * Handles the general settings part of the display page: it reacts to changes of the selected
 * display, resolution, refresh rate, HDMI AVI options and custom scaling sliders, and keeps
 * per-display backups of custom scaling and HDMI settings. User edits are written into
 * _selectedConfig, while _currentConfig is used to turn a target ID into its slot in the current
 * configuration and, for custom scaling, to hold values already sent to the driver. A resolution
 * change rewrites source sizes, may refresh the driver-side mode data, then rebuilds the refresh
 * rate list through InitRefreshRate before updating the preview. The per-display arrays are
 * indexed by slot from 0 up to MAX_SUPPORTED_DISPLAYS - 1. Most handlers end by enabling the
 * apply, cancel and save buttons.
 */
namespace GfxUI.Display
{
    using GfxUI.DataHandler;
    using igfxDHLib;
    using MetroIntelGenericUIFramework.Common.Utils;
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;

    public partial class DisplayMainPage : MainPage
    {
        /// <summary>
        /// Returns one backup slot to its empty state: mode, device ID, custom X/Y and operating
        /// mode become 0, and the aspect option becomes full screen. A zero dwOperatingMode is one
        /// of the conditions ResetBackupCustomScalingData tests to decide that a slot needs
        /// refilling.
        /// </summary>
        private void ClearBackupCustomScalingData(int displayIndex)
        {
            backupCustomScalingData[displayIndex].mode.vmHzRes = 0;
            backupCustomScalingData[displayIndex].mode.vmVtRes = 0;
            backupCustomScalingData[displayIndex].mode.vmPixelDepth = 0;
            backupCustomScalingData[displayIndex].mode.vmRefreshRate = 0;
            backupCustomScalingData[displayIndex].mode.InterlaceFlag = 0;

            backupCustomScalingData[displayIndex].dwDeviceID = 0;
            // The empty state still carries a full-screen aspect option rather than 0.
            backupCustomScalingData[displayIndex].dwCurrentAspectOption = (uint)igfxDHLib._CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_FULLSCREEN;
            backupCustomScalingData[displayIndex].customScalingX.dwCustomActionCurrent = 0;
            backupCustomScalingData[displayIndex].customScalingY.dwCustomActionCurrent = 0;
            backupCustomScalingData[displayIndex].dwOperatingMode = 0;
        }

        /// <summary>
        /// Copies the scaling fields of every slot from source into destination, field by field.
        /// Only the fields listed here are copied; any other field of a destination element keeps
        /// its old value. Both arrays must hold at least MAX_SUPPORTED_DISPLAYS elements.
        /// </summary>
        private void CloneCustomScalingData(igfxDHLib._CUI_ASPECT_OPTIONS[] source, ref igfxDHLib._CUI_ASPECT_OPTIONS[] destination)
        {
            for (int i = 0; i < (int)igfxDHLib._CUI_DISPLAY_INDEX.MAX_SUPPORTED_DISPLAYS; i++)
            {
                destination[i].mode.vmHzRes = source[i].mode.vmHzRes;
                destination[i].mode.vmVtRes = source[i].mode.vmVtRes;
                destination[i].mode.vmPixelDepth = source[i].mode.vmPixelDepth;
                destination[i].mode.vmRefreshRate = source[i].mode.vmRefreshRate;
                destination[i].mode.InterlaceFlag = source[i].mode.InterlaceFlag;

                destination[i].dwDeviceID = source[i].dwDeviceID;
                destination[i].dwCurrentAspectOption = source[i].dwCurrentAspectOption;
                destination[i].customScalingX.dwCustomActionCurrent = source[i].customScalingX.dwCustomActionCurrent;
                destination[i].customScalingY.dwCustomActionCurrent = source[i].customScalingY.dwCustomActionCurrent;
                destination[i].dwOperatingMode = source[i].dwOperatingMode;
            }
        }

        /// <summary>
        /// Copies saved scaling data back into backupCustomScalingData, placing each source entry
        /// at the slot its device ID occupies in _currentConfig rather than at its own index.
        /// Entries whose device is not in the current configuration are skipped, and if two entries
        /// map to the same slot the later one wins.
        /// </summary>
        private void RestoreBackupCustomScalingData(igfxDHLib._CUI_ASPECT_OPTIONS[] source)
        {
            for (int i = 0; (i < (int)igfxDHLib._CUI_DISPLAY_INDEX.MAX_SUPPORTED_DISPLAYS); ++i)
            {
                // A result of -1 means the device is not part of the current configuration.
                int displayIndex = Utils.GetDisplayIndexInCurrentConfig(source[i].dwDeviceID, _currentConfig);

                if (displayIndex != -1)
                {
                    backupCustomScalingData[displayIndex].mode.vmHzRes = source[i].mode.vmHzRes;
                    backupCustomScalingData[displayIndex].mode.vmVtRes = source[i].mode.vmVtRes;
                    backupCustomScalingData[displayIndex].mode.vmPixelDepth = source[i].mode.vmPixelDepth;
                    backupCustomScalingData[displayIndex].mode.vmRefreshRate = source[i].mode.vmRefreshRate;
                    backupCustomScalingData[displayIndex].mode.InterlaceFlag = source[i].mode.InterlaceFlag;

                    // The device ID is taken from the current configuration's path at the matched
                    // slot, not from the source entry.
                    backupCustomScalingData[displayIndex].dwDeviceID = _currentConfig.systemTopology.pathInfo[displayIndex].dwTargetId;
                    backupCustomScalingData[displayIndex].dwCurrentAspectOption = source[i].dwCurrentAspectOption;
                    backupCustomScalingData[displayIndex].customScalingX.dwCustomActionCurrent = source[i].customScalingX.dwCustomActionCurrent;
                    backupCustomScalingData[displayIndex].customScalingY.dwCustomActionCurrent = source[i].customScalingY.dwCustomActionCurrent;
                    backupCustomScalingData[displayIndex].dwOperatingMode = source[i].dwOperatingMode;
                }
            }
        }

        /// <summary>
        /// Rebuilds backup scaling data from _selectedConfig, but only when no display profile is
        /// selected or the default profile is shown; with any other profile nothing changes.
        /// </summary>
        private void ResetBackupCustomScalingData(bool isForceReset)
        {
            string selectedDisplayProfile = GetCurrentSelectedDisplayProfileName();
            if ((selectedDisplayProfile == string.Empty) || (selectedDisplayProfile == Utils.LoadResource("ProfileComboDefault")))
            {
                for (int i = 0; (i < (int)igfxDHLib._CUI_DISPLAY_INDEX.MAX_SUPPORTED_DISPLAYS); ++i)
                {
                    // A slot is rebuilt when it is empty (operating mode 0), when a reset is
                    // forced, or when the selected configuration uses custom scaling for that
                    // path; otherwise its backup is kept.
                    if ((backupCustomScalingData[i].dwOperatingMode == 0) || (isForceReset)
                        || ((int)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM ==
                        _selectedConfig.systemTopology.pathInfo[i].modeInfo.systemCompensation.stCurrentCompensation.wCompensation))
                    {
                        ClearBackupCustomScalingData(i);
                        // A target ID of 0 marks an unused path, so that slot stays cleared.
                        if (_selectedConfig.systemTopology.pathInfo[i].dwTargetId != 0)
                        {
                            igfxDHLib._CUI_ASPECT_OPTIONS selectedAspectInfo = new igfxDHLib._CUI_ASPECT_OPTIONS();
                            // The aspect data is filled using the display's slot in the current
                            // configuration, while the compensation and backup use slot i of the
                            // selected configuration.
                            int currentDisplayIndex = Utils.GetDisplayIndexInCurrentConfig(_selectedConfig.systemTopology.pathInfo[i].dwTargetId, _currentConfig);
                            Utils.FillAspectOptionsDisplayIndex(currentDisplayIndex, ref selectedAspectInfo);
                            GetSelectedDisplayCompensation(i, ref selectedAspectInfo);
                            FillBackupCustomScalingData(i, _selectedConfig, selectedAspectInfo);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Rebuilds the refresh rate list for the resolution at
        /// ResolutionViewModel.CurrentSelectedIndex, which must be a valid index into the mode
        /// list, and selects the entry matching the selected display's current rate and scan order.
        /// </summary>
        private void InitRefreshRate()
        {
            // Both indices are reset to -1 so that the next selection is seen as a change by
            // RefreshRateSelectionChanged.
            RefreshRateViewModel.CurrentSelectedIndex = -1;
            _currentRefreshRateIndex = -1;
            RefreshRateViewModel.Items.Clear();
            RefreshRateViewModel.RRValue.Clear();
            RefreshRateViewModel.InterlacedFlag.Clear();

            // Items, InterlacedFlag and RRValue are filled in step, so one index addresses the
            // label, scan type and rate of the same entry. Duplicate labels are skipped, so a rate
            // listed twice appears once.
            for (var i = 0; i < _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo.Count; ++i)
            {
                string tempRefreshRate = _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo[i].SupportedRefreshRate.ToString();
                if (!(RefreshRateViewModel.Items.Contains(tempRefreshRate)))
                {
                    RefreshRateViewModel.Items.Add(tempRefreshRate);
                    RefreshRateViewModel.InterlacedFlag.Add(_graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo[i].SupportedRefreshRate.IsInterlaced);
                    RefreshRateViewModel.RRValue.Add(_graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo[i].SupportedRefreshRate.U16RefreshRate);
                }
            }

            for (var i = 0; i < _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo.Count; ++i)
            {
                // GetScanLineOrder turns the mode's interlaced flag into the form stored in
                // bIsProgressive so the two can be compared. If several modes match, the last one
                // found is selected.
                if (_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wRefreshRate ==
                        _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo[i].SupportedRefreshRate.U16RefreshRate &&
                        GetScanLineOrder(_graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo[i].BIsInterlaced) ==
                        _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.bIsProgressive)
                {
                    RefreshRateViewModel.CurrentSelectedIndex = i;
                }
            }

            // When nothing matches, for example the display ran at 75 Hz and the new resolution
            // only offers 60 Hz, the first supported rate is written into the selected
            // configuration and index 0 is selected.
            if (RefreshRateViewModel.CurrentSelectedIndex == -1 && _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo.Count > 0)
            {
                //Selecting the 1st supported refreshed incase the existing has no match
                _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wRefreshRate =
                    _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo[0].SupportedRefreshRate.U16RefreshRate;
                _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.bIsProgressive
                    = GetScanLineOrder(_graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo[0].SupportedRefreshRate.IsInterlaced);
                RefreshRateViewModel.CurrentSelectedIndex = 0;
            }
        }

        /// <summary>
        /// Builds DisplaySettingsWindow.uiDevices by OR-ing together the target IDs of all slots of
        /// the selected configuration. Unused slots have ID 0 and add nothing; for example IDs 0x4
        /// and 0x8 give 0xC.
        /// </summary>
        public void PopulateDevicesForColorBackup()
        {
            DisplaySettingsWindow.uiDevices = 0;
            for (uint displayIndex = 0; displayIndex < (uint)igfxDHLib._CUI_DISPLAY_INDEX.MAX_SUPPORTED_DISPLAYS; ++displayIndex)
            {
                DisplaySettingsWindow.uiDevices |= _selectedConfig.systemTopology.pathInfo[displayIndex].dwTargetId;
            }
        }

        /// <summary>
        /// Runs when another display is chosen: it marks the display as pinned, reloads its
        /// settings and color controls, and refreshes the preview.
        /// </summary>
        private void DisplaySelectorSelectionChanged()
        {
            if (DisplaySelectedIndex != -1)
            {
                // Sets the bit for the selected slot; slot 2 sets bit 0x4. Bits set earlier stay
                // set.
                _selectedConfig.systemTopology.pinnedDisplayIndexMask |= 1U << DisplaySelectedIndex;

                // The apply button state is read before PopulateSettings so that it can be
                // restored if loading the display's settings enables the button.
                bool applyButtonStatus = applyButton.IsEnabled;
                PopulateSettings(DisplaySelectedIndex);
                DisplaySettingsWindow.uiDeviceID = _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].dwTargetId;
                PopulateDevicesForColorBackup();
                DisplaySettingsWindowInstance.DisplayColorControlInstance.UpdateCurrentColor();
                DisplaySettingsWindowInstance.DisplayColorControlInstance.ReloadColorControls(false);

                if (applyButtonStatus == false)
                {
                    UpdateApplyCancelSaveButtons(false); // do not enable
                }

                // The preview is refreshed on older systems always, and on WinT or above only when
                // the selected configuration is not inactive.
                if (Utils.IsWinTOrAbove() == false || (Utils.IsWinTOrAbove() && (IsInactiveConfigurationSelectedInWinT() == false)))
                {
                    UpdatePreview();
                }
            }
        }

        /// <summary>
        /// Reports whether the selected configuration's source size for the given path differs from
        /// the resolution at _currentResolutionIndex, and stores the same answer in
        /// IsResolutionChange. That index must already hold the new selection before this is
        /// called.
        /// </summary>
        private bool CheckForResolutionChange(int iDeviceIndex)
        {
            bool isResolutionChanged = true;

            IsResolutionChange = true;

            // Both width and height must match for the resolution to count as unchanged; for
            // example 1920x1080 against 1920x1200 counts as changed.
            if ((_selectedConfig.systemTopology.pathInfo[iDeviceIndex].modeInfo.wSourceX == _graphicsModes.GraphicsModeList[_currentResolutionIndex].U16HzRes) &&
                (_selectedConfig.systemTopology.pathInfo[iDeviceIndex].modeInfo.wSourceY == _graphicsModes.GraphicsModeList[_currentResolutionIndex].U16VtRes))
            {
                isResolutionChanged = false;
                IsResolutionChange = false;
            }

            return isResolutionChanged;
        }

        /// <summary>
        /// Applies a newly chosen resolution to the selected configuration and rebuilds everything
        /// that depends on it. Nothing happens when there is no selection or the same index is
        /// chosen again.
        /// </summary>
        private void ResolutionSelectionChanged()
        {
            if (ResolutionViewModel.CurrentSelectedIndex != -1 && _currentResolutionIndex != ResolutionViewModel.CurrentSelectedIndex)
            {
                // Updated first because CheckForResolutionChange reads _currentResolutionIndex.
                _currentResolutionIndex = ResolutionViewModel.CurrentSelectedIndex;

                if (CheckForResolutionChange(DisplaySelectedIndex) == false)
                {
                    // This method only sets the flag to true; while it is true the driver update
                    // and mode list reload below are skipped.
                    bInternalUpdate = true; // resolution not changed
                }
                // In clone or collage mode every active path gets the same source size, so the
                // resolution is written to all paths; otherwise only the selected display changes.
                if (Utils.IsCloneOrCollageMode(CurrentSelectedOpMode()) == false)
                {
                    _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wSourceX = _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].U16HzRes;
                    _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wSourceY = _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].U16VtRes;
                }
                else
                {
                    for (int i = 0; i < _selectedConfig.systemTopology.dwNumOfPaths; i++)
                    {
                        _selectedConfig.systemTopology.pathInfo[i].modeInfo.wSourceX = _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].U16HzRes;
                        _selectedConfig.systemTopology.pathInfo[i].modeInfo.wSourceY = _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].U16VtRes;
                    }
                }

                if (!bInternalUpdate)
                {
                    if (Utils.IsCloneOrCollageMode(CurrentSelectedOpMode()))
                    {
                        for (uint displayIndex = 0; displayIndex < _selectedConfig.systemTopology.dwNumOfPaths; displayIndex++)
                        {
                            // Each path is updated with the mode change flag so that the
                            // driver-side data matches the new source size.
                            DataHandler.DisplayConfig.UpdateSelectedConfig(displayIndex, ref _selectedConfig, (uint)igfxDHLib._CUI_CHANGE_FLAGS.CUI_CHANGE_MODE);
                        }
                    }
                    else
                    {
                        DataHandler.DisplayConfig.UpdateSelectedConfig((uint)DisplaySelectedIndex, ref _selectedConfig, (uint)igfxDHLib._CUI_CHANGE_FLAGS.CUI_CHANGE_MODE);
                    }
                    // The mode list is reloaded after the update, so later reads of _graphicsModes
                    // see the modes of the updated configuration.
                    _graphicsModes.GetGraphicsModeList(DisplaySelectedIndex, ref _selectedConfig);
                }

                // The refresh list is rebuilt only after the source sizes are written, because
                // InitRefreshRate may write a fallback rate into the selected path.
                InitRefreshRate();
                UpdatePreview();
                UpdateMonitorLayout();
                UpdateApplyCancelSaveButtons(true);
            }
        }

        /// <summary>
        /// Applies a newly chosen refresh rate and scan type to the selected configuration. Nothing
        /// happens when there is no selection or the same index is chosen again, for example during
        /// InitRefreshRate's own selection.
        /// </summary>
        private void RefreshRateSelectionChanged()
        {
            if (RefreshRateViewModel.CurrentSelectedIndex != -1 && _currentRefreshRateIndex != RefreshRateViewModel.CurrentSelectedIndex)
            {
                _currentRefreshRateIndex = RefreshRateViewModel.CurrentSelectedIndex;
                // The rate and interlaced flag come from the parallel lists filled by
                // InitRefreshRate at the same index as the selected label.
                var itemToBeSelected = new DataHandler.DisplayConfig.ScanRate(RefreshRateViewModel.RRValue[RefreshRateViewModel.CurrentSelectedIndex], RefreshRateViewModel.InterlacedFlag[RefreshRateViewModel.CurrentSelectedIndex]);

                // In maximize mode only paths that have no refresh rate yet (value 0) receive the
                // chosen one; paths that already have a rate keep it.
                if (CurrentSelectedOpMode() == igfxDHLib.OPMODE.VIRTUAL_DISPLAY_MODE_MAXIMIZE)
                {
                    for (int i = 0; i < _selectedConfig.systemTopology.dwNumOfPaths; i++)
                    {
                        if (_selectedConfig.systemTopology.pathInfo[i].modeInfo.wRefreshRate == 0)
                        {
                            _selectedConfig.systemTopology.pathInfo[i].modeInfo.wRefreshRate = itemToBeSelected.U16RefreshRate;
                            _selectedConfig.systemTopology.pathInfo[i].modeInfo.bIsProgressive = GetScanLineOrder(itemToBeSelected.IsInterlaced);
                        }
                    }
                }

                // In collage mode every active path is set to the chosen rate.
                if (Utils.IsCollageMode(_selectedConfig.systemTopology.dwOpMode))
                {
                    for (int i = 0; i < _selectedConfig.systemTopology.dwNumOfPaths; i++)
                    {
                        _selectedConfig.systemTopology.pathInfo[i].modeInfo.wRefreshRate = itemToBeSelected.U16RefreshRate;
                        _selectedConfig.systemTopology.pathInfo[i].modeInfo.bIsProgressive = GetScanLineOrder(RefreshRateViewModel.InterlacedFlag[RefreshRateViewModel.CurrentSelectedIndex]);
                    }
                }
                // The selected display always receives the chosen rate, whatever the mode.
                _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wRefreshRate = itemToBeSelected.U16RefreshRate;
                _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.bIsProgressive = GetScanLineOrder(itemToBeSelected.IsInterlaced);

                // Scaling is reinitialised because the available scaling options are read again
                // after the mode change.
                InitScaling();
                UpdateApplyCancelSaveButtons(true);
            }
        }

        /// <summary>
        /// Reloads HDMI AVI settings for every slot and copies them into
        /// _backupAdvancedHDMISettings so later edits can be compared or undone.
        /// </summary>
        private void ResetAdvancedDisplaySettings()
        {
            for (int i = 0; (i < (int)igfxDHLib._CUI_DISPLAY_INDEX.MAX_SUPPORTED_DISPLAYS); ++i)
            {
                _advancedHDMISettings[i].dwDeviceID = 0;
                _advancedHDMISettings[i].bITContent = 0;
                _advancedHDMISettings[i].dwAspectRatio = 0;
                _advancedHDMISettings[i].dwQuantRange = 0;
                _advancedHDMISettings[i].dwFlags = 0;
                _advancedHDMISettings[i].dwSupportedAspectRatios = 0;
                // Each slot gets a new zeroed 8-byte barInfo buffer before the driver is queried.
                _advancedHDMISettings[i].barInfo = new byte[8];
                // The driver is queried only for displays that have a target ID and are present in
                // the current configuration; other slots stay zeroed.
                if ((_selectedConfig.systemTopology.pathInfo[i].dwTargetId != 0) &&
                    (Utils.GetDisplayIndexInCurrentConfig(_selectedConfig.systemTopology.pathInfo[i].dwTargetId, _currentConfig) != -1))
                {
                    DataHandler.DisplayConfig.AdvancedHDMISettings.GetAdvancedHDMISettings(_selectedConfig.systemTopology.pathInfo[i].dwTargetId, ref _advancedHDMISettings[i]);
                }
            }
            // The backup copy leaves barInfo out, as CloneAdvancedDisplaySettings copies only the
            // scalar fields.
            CloneAdvancedDisplaySettings(_advancedHDMISettings, ref _backupAdvancedHDMISettings);
        }

        /// <summary>
        /// Sends every slot to the driver, including slots left zeroed for absent displays.
        /// </summary>
        private void SetAdvancedDisplaySettings(igfxDHLib.CUI_AVI_INFOFRAME[] advancedDisplaySettings)
        {
            for (int i = 0; (i < (int)igfxDHLib._CUI_DISPLAY_INDEX.MAX_SUPPORTED_DISPLAYS); ++i)
            {
                DataHandler.DisplayConfig.AdvancedHDMISettings.SetAdvancedHDMISettings(advancedDisplaySettings[i]);
            }
        }

        /// <summary>
        /// Copies the six scalar AVI fields of each slot; barInfo is not copied. Both arrays must
        /// hold at least MAX_SUPPORTED_DISPLAYS elements.
        /// </summary>
        private void CloneAdvancedDisplaySettings(igfxDHLib.CUI_AVI_INFOFRAME[] source, ref igfxDHLib.CUI_AVI_INFOFRAME[] dest)
        {
            for (int i = 0; i < (int)igfxDHLib._CUI_DISPLAY_INDEX.MAX_SUPPORTED_DISPLAYS; ++i)
            {
                dest[i].dwFlags = source[i].dwFlags;
                dest[i].dwAspectRatio = source[i].dwAspectRatio;
                dest[i].bITContent = source[i].bITContent;
                dest[i].dwQuantRange = source[i].dwQuantRange;
                dest[i].dwDeviceID = source[i].dwDeviceID;
                dest[i].dwSupportedAspectRatios = source[i].dwSupportedAspectRatios;
            }
        }

        /// <summary>
        /// Rebuilds the HDMI controls for the selected display: all are hidden first, then shown
        /// again by ResetAdvancedDisplayControls where the display supports them.
        /// </summary>
        private void PopulateAdvancedOptions()
        {
            uint displayID = CurrentSelectedDisplayID();
            igfxDHLib.CUI_DISPLAY_TYPE displayType = IgfxDH.DataHandler.get_DisplayType(displayID);

            // The apply button state is saved before the controls are rebuilt and written back
            // afterwards, so loading the controls does not count as a user edit.
            bool applyButtonStatus = applyButton.IsEnabled;
            HideAdvancedDisplayControls();
            ResetAdvancedDisplayControls();
            UpdateApplyCancelSaveButtons(applyButtonStatus);
        }

        /// <summary>
        /// Collapses the picture aspect, IT content and quantization range controls.
        /// </summary>
        private void HideAdvancedDisplayControls()
        {
            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIPAR.Visibility = Visibility.Collapsed;
            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIITContent.Visibility = Visibility.Collapsed;
            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIQRange.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows and fills the HDMI controls that the selected display's AVI flags include.
        /// </summary>
        private void ResetAdvancedDisplayControls()
        {
            // Returns with the controls still hidden when no display is selected, the index is
            // past the active paths, or the display reports no AVI flags.
            if ((DisplaySelectedIndex == -1) ||
                (DisplaySelectedIndex >= _selectedConfig.systemTopology.dwNumOfPaths) ||
                (0 == _advancedHDMISettings[DisplaySelectedIndex].dwFlags))
            {
                return;
            }

            // Each control is offered only when its label resource is not empty and its list
            // exists.
            if (!Utils.LoadResource("HDMIPAR").Equals(""))
            {
                if ((DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList != null) &&
                    ((int)igfxDHLib.DisplayConfig.HDMI_AVI_FLAGS.HAF_PAR_INFO_INCLUDED ==
                    (_advancedHDMISettings[DisplaySelectedIndex].dwFlags & (int)igfxDHLib.DisplayConfig.HDMI_AVI_FLAGS.HAF_PAR_INFO_INCLUDED)))
                {
                    // With no supported aspect ratios the PAR control stays collapsed.
                    if (_advancedHDMISettings[DisplaySelectedIndex].dwSupportedAspectRatios != 0)
                    {
                        DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIPAR.Visibility = Visibility.Visible;
                        // The supported ratios, masked with CUI_ASPECT_OPTION_ALL, must equal
                        // exactly one of three options to build a list; any other combination
                        // leaves the control visible with its previous list.
                        if ((uint)igfxDHLib._CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_STRETCHED ==
                            ((uint)igfxDHLib._CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_ALL & _advancedHDMISettings[DisplaySelectedIndex].dwSupportedAspectRatios))
                        {
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList.Clear();
                            // Stretched support yields both choices, 4:3 and 16:9, and the list is
                            // replaced with a new collection after clearing the old one.
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList = new ObservableCollection<string>() { Utils.LoadResource("HDMIPAR43"), Utils.LoadResource("HDMIPAR169") };
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIPAR.Init(Utils.LoadResource("HDMIPAR"), DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList, 2, "", new MouseDownDelegate(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.HDMI_PAR_SelectionChanged));
                            // dwAspectRatio is used as a 1-based position: 1 selects the 4:3 entry
                            // and 2 selects the 16:9 entry.
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIPAR.Select(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList[(int)(_advancedHDMISettings[DisplaySelectedIndex].dwAspectRatio - 1)]);
                        }
                        else if ((uint)igfxDHLib._CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_PROPORTIONAL ==
                            ((uint)igfxDHLib._CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_ALL & _advancedHDMISettings[DisplaySelectedIndex].dwSupportedAspectRatios))
                        {
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList.Clear();
                            // Proportional support yields only the 4:3 choice, which is selected.
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList = new ObservableCollection<string>() { Utils.LoadResource("HDMIPAR43") };
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIPAR.Init(Utils.LoadResource("HDMIPAR"), DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList, 1, "", new MouseDownDelegate(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.HDMI_PAR_SelectionChanged));
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIPAR.Select(Utils.LoadResource("HDMIPAR43"));
                        }
                        else if ((uint)igfxDHLib._CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_PROPORTIONAL_16_9 ==
                            ((uint)igfxDHLib._CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_ALL & _advancedHDMISettings[DisplaySelectedIndex].dwSupportedAspectRatios))
                        {
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList.Clear();
                            // Proportional 16:9 support yields only the 16:9 choice, which is
                            // selected.
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList = new ObservableCollection<string>() { Utils.LoadResource("HDMIPAR169") };
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIPAR.Init(Utils.LoadResource("HDMIPAR"), DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList, 1, "", new MouseDownDelegate(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.HDMI_PAR_SelectionChanged));
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIPAR.Select(Utils.LoadResource("HDMIPAR169"));
                        }
                    }
                    else
                    {
                        DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIPAR.Visibility = Visibility.Collapsed;
                    }
                }
            }

            if ((!Utils.LoadResource("HDMIQRange").Equals("")) &&
                (DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.QRangeList != null) &&
                ((int)igfxDHLib.DisplayConfig.HDMI_AVI_FLAGS.HAF_Q_RANGE_INFO_INCLUDED ==
                (_advancedHDMISettings[DisplaySelectedIndex].dwFlags & (int)igfxDHLib.DisplayConfig.HDMI_AVI_FLAGS.HAF_Q_RANGE_INFO_INCLUDED)))
            {
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIQRange.Visibility = Visibility.Visible;
                // dwQuantRange is used directly as a 0-based position in QRangeList, so it must be
                // smaller than the list's count.
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIQRange.Select(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.QRangeList[(int)_advancedHDMISettings[DisplaySelectedIndex].dwQuantRange]);
            }
            else
            {
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIQRange.Visibility = Visibility.Collapsed;
            }

            if ((!Utils.LoadResource("HDMIITContent").Equals("")) &&
                (DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ITContentList != null) &&
                ((int)igfxDHLib.DisplayConfig.HDMI_AVI_FLAGS.HAF_ITCONTENT_INCLUDED ==
                (_advancedHDMISettings[DisplaySelectedIndex].dwFlags & (int)igfxDHLib.DisplayConfig.HDMI_AVI_FLAGS.HAF_ITCONTENT_INCLUDED)))
            {
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIITContent.Visibility = Visibility.Visible;
                // Only the value 1 checks the IT content box; any other value leaves it unchecked.
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.SetITContent((_advancedHDMISettings[DisplaySelectedIndex].bITContent == 1) ? true : false);
            }
            else
            {
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIITContent.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Records that IT content is checked for the selected display and enables apply; ignored
        /// when no display is selected.
        /// </summary>
        private void ITCheckedCallBack()
        {
            if (DisplaySelectedIndex == -1)
            {
                return;
            }
            _advancedHDMISettings[DisplaySelectedIndex].bITContent = 1;
            UpdateApplyCancelSaveButtons(true);
        }

        /// <summary>
        /// Records that IT content is unchecked for the selected display and enables apply; ignored
        /// when no display is selected.
        /// </summary>
        private void ITUncheckedCallBack()
        {
            if (DisplaySelectedIndex == -1)
            {
                return;
            }
            _advancedHDMISettings[DisplaySelectedIndex].bITContent = 0;
            UpdateApplyCancelSaveButtons(true);
        }

        /// <summary>
        /// Maps the chosen PAR label back to an aspect ratio option for the selected display.
        /// </summary>
        private void PARSelectionChangedCallBack()
        {
            if (DisplaySelectedIndex == -1)
            {
                return;
            }

            // The position is found by matching the control's current text against the list, so a
            // text not in the list gives -1 and nothing changes.
            int selectedPARIndex = DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList.IndexOf(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIPAR.CurrentSelected());

            if (selectedPARIndex != -1)
            {
                string selectedPAR = DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARList[selectedPARIndex].ToString();

                // Labels are compared with the loaded resource strings; a label matching neither
                // leaves dwAspectRatio unchanged but still enables apply.
                if (selectedPAR == Utils.LoadResource("HDMIPAR43"))
                {
                    _advancedHDMISettings[DisplaySelectedIndex].dwAspectRatio = (uint)igfxDHLib._CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_PROPORTIONAL;
                }
                else if (selectedPAR == Utils.LoadResource("HDMIPAR169"))
                {
                    _advancedHDMISettings[DisplaySelectedIndex].dwAspectRatio = (uint)igfxDHLib._CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_PROPORTIONAL_16_9;
                }
                UpdateApplyCancelSaveButtons(true);
            }
            else
            {
                return;
            }

            UpdateApplyCancelSaveButtons(true);
        }

        /// <summary>
        /// Stores the position of the chosen range in QRangeList as the display's quantization
        /// range, the same 0-based position ResetAdvancedDisplayControls reads back.
        /// </summary>
        private void QRangeSelectionChangedCallBack()
        {
            if (DisplaySelectedIndex == -1)
            {
                return;
            }
            // If the current text is not in the list, IndexOf gives -1, which becomes 4294967295
            // after the cast to uint.
            _advancedHDMISettings[DisplaySelectedIndex].dwQuantRange = (uint)
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.QRangeList.IndexOf(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.AdvancedHDMIQRange.CurrentSelected());
            UpdateApplyCancelSaveButtons(true);
        }

        /// <summary>
        /// Handles a move of the horizontal slider: it stores the new X value, sends both X and Y
        /// to the driver, and refreshes the preview.
        /// </summary>
        private void HorizontalScalingValueChanged()
        {
            // Proceed only if user has actually changed the scaling options.
            if (_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomX ==
                    Convert.ToUInt16(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider.Value))
            {
                // Convert.ToUInt16 rounds to the nearest whole number (ties to even), so 50.4 and
                // 50 both count as 50 and cause no update.
                return;
            }

            // While a custom scaling update is in progress the value is not stored or sent, but
            // the preview is still refreshed.
            if (IsCustomScalingUpdateInProgress == false)
            {
                // Both sliders are read because the driver call takes X and Y together.
                uint customX = (uint)DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider.Value;
                uint customY = (uint)DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider.Value;

                _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomX =
                    Convert.ToUInt16(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider.Value);

                FillAndSetCustomScaling(DisplaySelectedIndex, customX, customY);
                UpdateApplyCancelSaveButtons(true);
            }
            UpdatePreview();
        }

        /// <summary>
        /// Handles a move of the vertical slider in the same way, storing the new Y value and
        /// sending both X and Y.
        /// </summary>
        private void VerticalScalingValueChanged()
        {
            // Proceed only if user has actually changed the scaling options.
            if (_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomY ==
                    Convert.ToUInt16(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider.Value))
            {
                // Same early exit as for the horizontal slider, using the rounded vertical value.
                return;
            }

            if (IsCustomScalingUpdateInProgress == false)
            {
                // X is read as well because FillAndSetCustomScaling sends both axes together.
                uint customX = (uint)DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider.Value;
                uint customY = (uint)DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider.Value;

                _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomY =
                    Convert.ToUInt16(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider.Value);

                FillAndSetCustomScaling(DisplaySelectedIndex, customX, customY);
                UpdateApplyCancelSaveButtons(true);
            }
            UpdatePreview();
        }

        /// <summary>
        /// Sends custom X/Y scaling for a display to the driver right away and mirrors the values
        /// into _currentConfig. It acts only when the display is in the current configuration and
        /// that configuration already uses custom scaling.
        /// </summary>
        private void FillAndSetCustomScaling(int displayIndex, uint customX, uint customY)
        {
            int currentDisplayIndex = Utils.GetDisplayIndexInCurrentConfig(_selectedConfig.systemTopology.pathInfo[displayIndex].dwTargetId, _currentConfig);
            // The check uses the current configuration's compensation, not the selected one, so a
            // custom mode that is not yet applied sends nothing.
            if (currentDisplayIndex != -1 &&
                (int)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM ==
                _currentConfig.systemTopology.pathInfo[currentDisplayIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation)
            {
                igfxDHLib._CUI_ASPECT_OPTIONS selectedAspectInfo = new igfxDHLib._CUI_ASPECT_OPTIONS();

                selectedAspectInfo.customScalingX.dwCustomActionCurrent = customX;
                selectedAspectInfo.customScalingY.dwCustomActionCurrent = customY;

                //Fill other attributes.
                Utils.FillAspectOptions(displayIndex, currentDisplayIndex, _selectedConfig, ref selectedAspectInfo);

                // The aspect option is forced to full screen after FillAspectOptions, overriding
                // whatever it filled in.
                selectedAspectInfo.dwCurrentAspectOption = (uint)igfxDHLib._CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_FULLSCREEN;

                //Set data.
                try
                {
                    // Any exception from the driver call is swallowed; in that case _currentConfig
                    // is not updated.
                    IgfxDH.DataHandler.set_ScalingData(ref selectedAspectInfo, 0);

                    // Casting to ushort keeps only the low 16 bits, so values above 65535 wrap.
                    _currentConfig.systemTopology.pathInfo[currentDisplayIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomX = (ushort)customX;
                    _currentConfig.systemTopology.pathInfo[currentDisplayIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomY = (ushort)customY;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
