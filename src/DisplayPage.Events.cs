/*
 * Reacts to changes in the display-selection combos and fills the resolution and scaling controls
 * for the display that is chosen. Each of the three selection handlers checks the chosen combo
 * entry and writes the target ID, ordinal and source ID into path 0, 1 or 2 of _selectedConfig.
 * Unless a reset or validation pass is running, the handler then passes control to
 * HandleDisplayTopologySelectionChange, which refreshes the mode data, the combos, the layout and
 * the buttons. _selectedConfig is the shared working copy that nearly every method reads or edits,
 * and _currentConfig is the active configuration it is compared against. Resolution entries come
 * from _graphicsModes, and scaling options come from GetCompensation. Flags such as
 * _isDisplaySelValInProgress, _isResetModeInProgress and bInternalUpdate let these methods skip
 * steps while another operation is changing the controls.
 */
namespace GfxUI.Display
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Resources;
    using System.Windows;
    using System.Windows.Controls;
    using igfxDHLib;
    using GfxUI.DataHandler;
    using MetroIntelGenericUIFramework.ViewModels;

    public partial class DisplayMainPage : MainPage
    {
        /// <summary>
        /// Handles a new selection in the first display combo. It returns at once when the topology
        /// has no path or the combo has nothing selected, so path 0 is only written when both
        /// exist.
        /// </summary>
        private void PrimaryDisplaySelectionChanged()
        {
            if (_selectedConfig.systemTopology.dwNumOfPaths < 1 || _deviceCombos[0].SelectedIndex == -1)
            {
                return;
            }

            bool conflictFound = false;
            // Validation runs only when no validation pass is already active.
            // MakeDisplaySelectionValid may clear the combo selection, which is why SelectedIndex
            // is checked again before it is used as an index.
            if (_isDisplaySelValInProgress == false)
            {
                conflictFound = MakeDisplaySelectionValid(0u);
                if (_deviceCombos[0].SelectedIndex == -1)
                {
                    return;
                }
            }
            // The combo index is mapped to a target ID through _deviceOptions[0]. Path 0 is set to
            // the primary ordinal with source 0 on every call.
            _selectedConfig.systemTopology.pathInfo[0].dwTargetId = _deviceOptions[0][_deviceCombos[0].SelectedIndex];
            _selectedConfig.systemTopology.pathInfo[0].eImpOrdinal = CUI_IMP_ORDINAL.CUI_IO_PRIMARY;
            _selectedConfig.systemTopology.pathInfo[0].dwSourceId = 0u;

            // The pinned state is recomputed from the path count before any early return, so it
            // stays in step even during reset or validation.
            UpdatePinnedState(_selectedConfig.systemTopology.dwNumOfPaths, false);
            // While a reset or a validation pass is running, only the config fields above are
            // updated. The portrait adjustment, the topology refresh and the button update are
            // skipped.
            if (_isResetModeInProgress || _isDisplaySelValInProgress)
            {
                return;
            }
            // On WinT or above in clone mode, the orientation of the new primary can differ from
            // the active one. In that case UpdateModeForPotraitClone swaps the resolution axes
            // before the mode data is refreshed.
            if (Utils.IsWinTOrAbove() && Utils.IsCloneMode(_selectedConfig.systemTopology.dwOpMode))
            {
                UpdateModeForPotraitClone();
            }
            HandleDisplayTopologySelectionChange(0u, conflictFound);
            // Passing true marks the page as having pending changes for Apply, Cancel and Save.
            UpdateApplyCancelSaveButtons(true);
        }

        /// <summary>
        /// Compares whether path 0's target is a portrait panel in the selected config versus the
        /// current config. Only when exactly one of the two is portrait does it act: it sets path
        /// 0's wRotation to 8 and swaps wSourceX and wSourceY on every path. For example, a path at
        /// 1920 by 1080 becomes 1080 by 1920. When both are portrait, or neither is, nothing
        /// changes.
        /// </summary>
        private void UpdateModeForPotraitClone()
        {
            bool isPotraitYouWant = GfxUI.DataHandler.DisplayConfig.IsPotraitPanel(_selectedConfig.systemTopology.pathInfo[0].dwTargetId);
            bool isCurrentModePotrait = GfxUI.DataHandler.DisplayConfig.IsPotraitPanel(_currentConfig.systemTopology.pathInfo[0].dwTargetId);
            // This condition is an exclusive or of the two portrait checks.
            if ((isPotraitYouWant && !isCurrentModePotrait) || (!isPotraitYouWant && isCurrentModePotrait))
            {
                _selectedConfig.systemTopology.pathInfo[0].modeInfo.wRotation = 8;
                // The swap covers all dwNumOfPaths paths, not only the primary, so every path in
                // the clone keeps matching dimensions.
                for (uint i = 0; i < _selectedConfig.systemTopology.dwNumOfPaths; ++i)
                {
                    ushort temp = _selectedConfig.systemTopology.pathInfo[i].modeInfo.wSourceX;
                    _selectedConfig.systemTopology.pathInfo[i].modeInfo.wSourceX = _selectedConfig.systemTopology.pathInfo[i].modeInfo.wSourceY;
                    _selectedConfig.systemTopology.pathInfo[i].modeInfo.wSourceY = temp;
                }
            }
        }

        /// <summary>
        /// Same flow as the primary handler, but for path 1. It requires at least two paths and
        /// gives path 1 the secondary ordinal.
        /// </summary>
        private void SecondaryDisplaySelectionChanged()
        {
            if (_selectedConfig.systemTopology.dwNumOfPaths < 2 || _deviceCombos[1].SelectedIndex == -1)
            {
                return;
            }

            bool conflictFound = false;
            if (_isDisplaySelValInProgress == false)
            {
                conflictFound = MakeDisplaySelectionValid(1u);
                if (_deviceCombos[1].SelectedIndex == -1)
                {
                    return;
                }
            }

            // _deviceOptions[1] holds the target IDs that match the entries of the second combo.
            _selectedConfig.systemTopology.pathInfo[1].dwTargetId = _deviceOptions[1][_deviceCombos[1].SelectedIndex];
            _selectedConfig.systemTopology.pathInfo[1].eImpOrdinal = CUI_IMP_ORDINAL.CUI_IO_SECONDARY;

            UpdatePinnedState(_selectedConfig.systemTopology.dwNumOfPaths, false);
            // In extended mode path 1 gets its own source 1. In any other op mode it shares source
            // 0 with the primary. Here the source ID is set after the pinned state update, unlike
            // in the primary handler.
            if (CurrentSelectedOpMode() == OPMODE.OPMODE_EXTENDED)
            {
                _selectedConfig.systemTopology.pathInfo[1].dwSourceId = 1u;
            }
            else
            {
                _selectedConfig.systemTopology.pathInfo[1].dwSourceId = 0u;
            }

            // As in the primary handler, reset and validation passes stop after the config fields
            // are written. There is no portrait step for the secondary path.
            if (_isResetModeInProgress || _isDisplaySelValInProgress)
            {
                return;
            }
            HandleDisplayTopologySelectionChange(1u, conflictFound);
            UpdateApplyCancelSaveButtons(true);
        }

        /// <summary>
        /// Handles the third combo, which also controls how many displays are active. It first adds
        /// or removes a path in _selectedConfig based on NumActiveDevices, so dwNumOfPaths may
        /// change before anything else is read.
        /// </summary>
        private void ThirdDisplaySelectionChanged()
        {
            if (_deviceCombos[2].SelectedIndex == -1)
            {
                return;
            }
            AddOrRemoveDisplayInfoInSelConfig((uint)MultipleDisplaysWindowInstance.NumActiveDevices);

            // After that adjustment, fewer than two paths leaves nothing for this handler to do.
            if (_selectedConfig.systemTopology.dwNumOfPaths < 2)
            {
                return;
            }
            // The collage layout is set before dwOpMode is derived, because the derivation reads
            // collageConfig.dwCollageLayout.
            SetCollageLayout(CurrentSelectedOpMode());

            // lastSelectedNumPaths keeps the path count as it stands after the add or remove step.
            lastSelectedNumPaths = _selectedConfig.systemTopology.dwNumOfPaths;
            // The op mode value is rebuilt from three inputs: the selected op mode, the new path
            // count and the collage layout. This keeps it consistent with the changed number of
            // paths.
            _selectedConfig.systemTopology.dwOpMode = IgfxDH.DataHandler.get_ModeTypeFromOpmode(CurrentSelectedOpMode(), _selectedConfig.systemTopology.dwNumOfPaths, (CUI_COLLAGE_TYPE)_selectedConfig.systemTopology.collageConfig.dwCollageLayout);

            UpdatePinnedState(_selectedConfig.systemTopology.dwNumOfPaths, false);
            // With exactly two paths there is no path 2 to fill. Every display is refreshed
            // instead, with updateSelectedConfigForAllDisplays set to true, and the layout and
            // buttons are updated here.
            if (_selectedConfig.systemTopology.dwNumOfPaths < 3)
            {
                HandleDisplayTopologySelectionChange(2u, false, true);
                UpdateMonitorLayout();
                UpdateApplyCancelSaveButtons(true);
                return;
            }

            bool conflictFound = false;
            if (_isDisplaySelValInProgress == false)
            {
                // Validation for index 2 only happens once a third path exists. It can clear the
                // combo, which the next check handles.
                conflictFound = MakeDisplaySelectionValid(2u);
                if (_deviceCombos[2].SelectedIndex == -1)
                {
                    return;
                }
            }
            _selectedConfig.systemTopology.pathInfo[2].dwTargetId = _deviceOptions[2][_deviceCombos[2].SelectedIndex];
            _selectedConfig.systemTopology.pathInfo[2].eImpOrdinal = CUI_IMP_ORDINAL.CUI_IO_TERTIARY;

            // Path 2 uses source 2 in extended mode and shares source 0 otherwise, in the same way
            // as path 1.
            if (CurrentSelectedOpMode() == OPMODE.OPMODE_EXTENDED)
            {
                _selectedConfig.systemTopology.pathInfo[2].dwSourceId = 2u;
            }
            else
            {
                _selectedConfig.systemTopology.pathInfo[2].dwSourceId = 0u;
            }
            if (_isResetModeInProgress || _isDisplaySelValInProgress)
            {
                return;
            }
            HandleDisplayTopologySelectionChange(2u, conflictFound);
            UpdateMonitorLayout();
            UpdateApplyCancelSaveButtons(true);
        }

        /// <summary>
        /// Common follow-up after a display selection changes. It may reset advanced settings,
        /// refresh the mode data of one path or all paths, and rebuild the dependent UI.
        /// conflictFound and updateSelectedConfigForAllDisplays choose between a single-path and an
        /// all-path update.
        /// </summary>
        private void HandleDisplayTopologySelectionChange(uint displayIndex, bool conflictFound, bool updateSelectedConfigForAllDisplays = false)
        {
            CUI_DISPLAY_TYPE displayType = IgfxDH.DataHandler.get_DisplayType(CurrentSelectedDisplayID());
            // In single mode, advanced display settings are reset unless the selected display is
            // an eDP or MIPI panel.
            if (OPMODE.OPMODE_SINGLE == CurrentSelectedOpMode() && displayType != CUI_DISPLAY_TYPE.CUI_EDP && displayType != CUI_DISPLAY_TYPE.CUI_MIPI)
            {
                ResetAdvancedDisplaySettings();
            }

            // When the data handler reports no mode list for the selected config, only the
            // selection combo is rebuilt. In collage mode the bezel values are also fetched (WinT
            // or above) and the multi-display window is notified. The method then returns before
            // any mode update.
            if (!GfxUI.DataHandler.DisplayConfig.IsModeListAvailableForConfig(ref _selectedConfig))
            {
                PopulateAndSelectDisplaySelectionCombo();
                if (OPMODE.OPMODE_COLLAGE == CurrentSelectedOpMode())
                {
                    if (Utils.IsWinTOrAbove())
                    {
                        IgfxDH.DataHandler.get_bezelValues(ref _selectedConfig);
                    }
                    MultipleDisplaysWindowInstance.OnConfigurationChanged();
                }
                return;
            }

            // While an op mode change is in progress, the whole refresh below is skipped.
            if (_isOpModeChangeInProgress == false)
            {
                // mIgnoreDisplaySwitching skips only the mode data update. The combo, layout and
                // scaling backup are still refreshed.
                if (mIgnoreDisplaySwitching == false)
                {
                    if (updateSelectedConfigForAllDisplays)
                    {
                        UpdateSelectedConfigForAllDisplays();
                    }
                    else
                    {
                        UpdateSelectedConfigForDisplay(conflictFound, displayIndex);
                    }
                }

                // Advanced settings are kept while an apply is running and reset otherwise.
                if (bApplyInProgress == false)
                {
                    ResetAdvancedDisplaySettings();
                }

                PopulateAndSelectDisplaySelectionCombo();
                MultipleDisplaysWindowInstance.OnConfigurationChanged();
                // The backup custom scaling data is reset because the mode of the paths may have
                // changed.
                ResetBackupCustomScalingData(true);
                UpdateMonitorLayout();
            }
        }

        /// <summary>
        /// Chooses how much of _selectedConfig to refresh. A conflict from validation, collage mode
        /// or T2 mode refreshes every path. Otherwise only the path at deviceIndex is updated.
        /// </summary>
        private void UpdateSelectedConfigForDisplay(bool conflictFound, uint deviceIndex)
        {
            if (conflictFound || CurrentSelectedOpMode() == OPMODE.OPMODE_COLLAGE || CurrentSelectedOpMode() == OPMODE.OPMODE_T2)
            {
                UpdateSelectedConfigForAllDisplays();
            }
            else
            {
                // The 0x1F is needed so that UpdateSelectedConfig() knows only the mode list needs to be updated.
                GfxUI.DataHandler.DisplayConfig.UpdateSelectedConfig(deviceIndex, ref _selectedConfig, 0x1F);
            }
        }

        /// <summary>
        /// Returns false as soon as any of the first dwNumOfPaths paths has target ID 0. With zero
        /// paths the loop does not run, so the result is true.
        /// </summary>
        private bool IsSelectedConfigValid()
        {
            for (int i = 0; i < _selectedConfig.systemTopology.dwNumOfPaths; ++i)
            {
                if (_selectedConfig.systemTopology.pathInfo[i].dwTargetId == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Maps the interlaced flag to the scan line order enum. false gives progressive and true
        /// gives interlaced.
        /// </summary>
        private static igfxDHLib._CUI_SCAN_LINE_ORDER GetScanLineOrder(bool isInterlaced)
        {
            if (isInterlaced == false)
            {
                return _CUI_SCAN_LINE_ORDER.CUI_IS_PROGRESSIVE;
            }
            else
            {
                return _CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED;
            }
        }

        /// <summary>
        /// Applies the same 0x1F update that UpdateSelectedConfigForDisplay uses for a single path,
        /// this time to each path in turn, from 0 to dwNumOfPaths - 1.
        /// </summary>
        private void UpdateSelectedConfigForAllDisplays()
        {
            for (uint i = 0; i < _selectedConfig.systemTopology.dwNumOfPaths; ++i)
            {
                GfxUI.DataHandler.DisplayConfig.UpdateSelectedConfig(i, ref _selectedConfig, 0x1F);
            }
        }

        /// <summary>
        /// Fills scalingOptions for the given device and mode, and reports whether scaling data was
        /// found. On WinT or above the data handler computes the options against _selectedConfig.
        /// On older systems the cached _graphicsModes list is searched for a matching mode and
        /// refresh entry. The ID, op mode and mode fields are written first in either case, so the
        /// caller receives them even when the result is false.
        /// </summary>
        private bool GetCompensation(uint deviceID, ushort hzRes, ushort vtRes, ushort refreshRate, ushort bPP, igfxDHLib._CUI_SCAN_LINE_ORDER scanLineOrder, uint opMode, ref igfxDHLib._CUI_ASPECT_OPTIONS scalingOptions, int displayIndex)
        {
            scalingOptions.dwDeviceID = deviceID;
            scalingOptions.dwOperatingMode = opMode;
            scalingOptions.mode.vmHzRes = hzRes;
            scalingOptions.mode.vmVtRes = vtRes;
            scalingOptions.mode.vmRefreshRate = refreshRate;
            scalingOptions.mode.vmPixelDepth = bPP;
            scalingOptions.mode.InterlaceFlag = (ushort)(scanLineOrder == igfxDHLib._CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED ? 1 : 0);
            bool isModeFound = false;
            if (Utils.IsWinTOrAbove())
            {
                // An exception from the data handler is swallowed. isModeFound then stays false
                // and the caller sees the failure only through the return value.
                try
                {
                    IgfxDH.DataHandler.get_GetScalingWithGivenConfig(ref scalingOptions, ref _selectedConfig);
                    isModeFound = true;
                }
                catch (Exception)
                {
                }
                return isModeFound;
            }

            // When the path at displayIndex currently uses custom scaling and deviceID is that
            // path's target, the current custom X and Y values are read into a temporary struct.
            // These values are then used in place of the mode list defaults, so a custom setting
            // survives a mode lookup.
            bool IsCompensationSetEarlier = false;
            igfxDHLib._CUI_ASPECT_OPTIONS tempscalingOptions = new igfxDHLib._CUI_ASPECT_OPTIONS();
            if ((int)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM == _selectedConfig.systemTopology.pathInfo[displayIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation
                && deviceID == _selectedConfig.systemTopology.pathInfo[displayIndex].dwTargetId)
            {
                tempscalingOptions.dwDeviceID = deviceID;
                tempscalingOptions.dwOperatingMode = opMode;
                tempscalingOptions.mode.vmHzRes = hzRes;
                tempscalingOptions.mode.vmVtRes = vtRes;
                tempscalingOptions.mode.vmRefreshRate = refreshRate;
                tempscalingOptions.mode.vmPixelDepth = bPP;
                try
                {
                    // A failure here is ignored, yet IsCompensationSetEarlier is still set. The
                    // custom values are then whatever the new temporary struct holds.
                    IgfxDH.DataHandler.get_ScalingData(ref tempscalingOptions);
                }
                catch (Exception)
                {
                }
                IsCompensationSetEarlier = true;
            }
            // This is the first match by width and height. Within that entry, a refresh entry must
            // match the refresh rate and the interlace state, and share at least one bit with bPP.
            // For example, bPP 0x8 against a pixel depth of 0xC gives 0x8 & 0xC = 0x8, which
            // counts as a match.
            for (int index = 0; index < _graphicsModes.GraphicsModeList.Count; index++)
            {
                if (_graphicsModes.GraphicsModeList[index].U16HzRes == hzRes
                    && _graphicsModes.GraphicsModeList[index].U16VtRes == vtRes)
                {
                    for (int refreshIndex = 0; refreshIndex < _graphicsModes.GraphicsModeList[index].ModeInfo.Count; refreshIndex++)
                    {
                        if (_graphicsModes.GraphicsModeList[index].ModeInfo[refreshIndex].SupportedRefreshRate.U16RefreshRate == refreshRate
                            && ((scanLineOrder == igfxDHLib._CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED) == _graphicsModes.GraphicsModeList[index].ModeInfo[refreshIndex].BIsInterlaced)
                            && ((bPP & _graphicsModes.GraphicsModeList[index].ModeInfo[refreshIndex].U16PixelDepth) != 0))
                        {
                            scalingOptions.mode.InterlaceFlag = (ushort)(scanLineOrder == igfxDHLib._CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED ? 1 : 0);
                            // The supported and preferred aspect masks come from the matched
                            // refresh entry. The custom X and Y values come from the mode list
                            // unless a custom setting was captured above.
                            scalingOptions.dwSupportedAspectOption = _graphicsModes.GraphicsModeList[index].ModeInfo[refreshIndex].SupportedAspectOptions.U16Compensation;
                            if (IsCompensationSetEarlier)
                            {
                                scalingOptions.customScalingX.dwCustomActionCurrent = tempscalingOptions.customScalingX.dwCustomActionCurrent;
                                scalingOptions.customScalingY.dwCustomActionCurrent = tempscalingOptions.customScalingY.dwCustomActionCurrent;
                            }
                            else
                            {
                                scalingOptions.customScalingX.dwCustomActionCurrent = _graphicsModes.GraphicsModeList[index].ModeInfo[refreshIndex].SupportedAspectOptions.U16CustomX;
                                scalingOptions.customScalingY.dwCustomActionCurrent = _graphicsModes.GraphicsModeList[index].ModeInfo[refreshIndex].SupportedAspectOptions.U16CustomY;
                            }
                            scalingOptions.dwPreferredAspectOption = _graphicsModes.GraphicsModeList[index].ModeInfo[refreshIndex].PreferredAspectOptions.U16Compensation;
                            isModeFound = true;
                            break;
                        }
                    }
                    // The outer loop stops only after a full match. If a resolution entry has no
                    // matching refresh entry, later entries with the same resolution are still
                    // checked.
                    if (isModeFound)
                    {
                        break;
                    }
                }
            }

            // false means no cached mode matched. In that case scalingOptions holds only the input
            // fields set at the top.
            return isModeFound;
        }

        /// <summary>
        /// Runs GetCompensation with the mode currently stored in path displayIndex of
        /// _selectedConfig. wColorBPP is shifted right by two before use; for example, 0x20 becomes
        /// 0x8. The bool result is discarded, so the caller receives only what was written into
        /// scalingOptions.
        /// </summary>
        private void GetSelectedDisplayCompensation(int displayIndex, ref _CUI_ASPECT_OPTIONS scalingOptions)
        {
            GetCompensation(_selectedConfig.systemTopology.pathInfo[displayIndex].dwTargetId, //DeviceID
                            _selectedConfig.systemTopology.pathInfo[displayIndex].modeInfo.wSourceX, //HZRes
                            _selectedConfig.systemTopology.pathInfo[displayIndex].modeInfo.wSourceY, //Vt Res
                            _selectedConfig.systemTopology.pathInfo[displayIndex].modeInfo.wRefreshRate, //RR
                            (ushort)(_selectedConfig.systemTopology.pathInfo[displayIndex].modeInfo.wColorBPP >> 2), //BPP
                            _selectedConfig.systemTopology.pathInfo[displayIndex].modeInfo.bIsProgressive, //scanlineOrder
                            _selectedConfig.systemTopology.dwOpMode, //opMode
                            ref scalingOptions,
                            displayIndex);
        }

        /// <summary>
        /// Loads the resolution-related settings for the path whose target ID equals DevId. A DevId
        /// of 0 does nothing. If no path matches, deviceIndex stays 0 and the primary path is used.
        /// Any exception while populating is swallowed.
        /// </summary>
        public void InitResolutionControls(int DevId)
        {
            if (DevId != 0)
            {
                int deviceIndex = 0;
                try
                {
                    for (int i = 0; i < _selectedConfig.systemTopology.dwNumOfPaths; i++)
                    {
                        if (DevId == _selectedConfig.systemTopology.pathInfo[i].dwTargetId)
                        {
                            deviceIndex = i;
                            break;
                        }
                    }
                    PopulateSettings(deviceIndex);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The mode list has to be loaded first. If it cannot be loaded, the tooltip, resolution
        /// list and advanced options are left as they were. The resolution list is built from the
        /// mode list that the first step just loaded.
        /// </summary>
        private void PopulateSettings(int deviceIndex)
        {
            if (!GetGraphicsModeList(deviceIndex))
            {
                return;
            }
            SetBandwidthRestrictionMsgInTooltip();
            PopulateAndSelectResolutionList(deviceIndex);
            PopulateAdvancedOptions();
        }

        /// <summary>
        /// On WinT or above, a shown inactive profile builds the mode list from _selectedConfig
        /// itself. A selected topology that differs from the current one, with no such profile
        /// shown, yields no list and returns false. In every other case the list is queried for the
        /// path.
        /// </summary>
        private bool GetGraphicsModeList(int deviceIndex)
        {
            if (Utils.IsWinTOrAbove())
            {
                if (GfxUI.DataHandler.DisplayConfig.IsInactiveConfigProfileShownInWinT())
                {
                    return _graphicsModes.CreateGraphicsModeListFromConfig(deviceIndex, ref _selectedConfig);
                }
                else if (IsInactiveConfigurationSelectedInWinT())
                {
                    return false;
                }
            }
            return _graphicsModes.GetGraphicsModeList(deviceIndex, ref _selectedConfig);
        }

        /// <summary>
        /// true when the selected topology is not the same as the active one.
        /// </summary>
        public bool IsInactiveConfigurationSelectedInWinT()
        {
            return !GfxUI.DataHandler.DisplayConfig.IsConfigTopologySameAsCurrentTopology(ref _selectedConfig);
        }

        /// <summary>
        /// Rebuilds the resolution combo for a path and selects the resolution stored in that path.
        /// The control is disabled and its items and selection are cleared while it is rebuilt, and
        /// it is enabled again at the end. With zero paths nothing is touched.
        /// </summary>
        private void PopulateAndSelectResolutionList(int selectedDeviceIndex)
        {
            if (_selectedConfig.systemTopology.dwNumOfPaths == 0)
                return;

            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.resolutionControl.IsEnabled = false;
            ResolutionViewModel.CurrentSelectedIndex = -1;
            ResolutionViewModel.Items.Clear();

            PopulateResolution(selectedDeviceIndex);
            // bInternalUpdate is raised only for profiles that are neither the current settings
            // nor a preset, and it is cleared again at the end of the method.
            if (!ProfileUtils.IsCurrentSettings(GetCurrentSelectedDisplayProfileName())
                && !ProfileUtils.IsPresetProfile(GetCurrentSelectedDisplayProfileName()))
            {
                bInternalUpdate = true;
            }

            // When a swap is required, the selected text is built with wSourceY before wSourceX.
            // This matches entries that PopulateResolution listed in rotated order.
            if (GfxUI.DataHandler.DisplayConfig.IsResolutionSwapRequired(selectedDeviceIndex, ref _selectedConfig, ref _currentConfig))
            {
                ResolutionViewModel.Select(string.Format(System.Globalization.CultureInfo.CurrentUICulture
                    , Utils.LoadResource("ResolutionFormat")
                    , _selectedConfig.systemTopology.pathInfo[selectedDeviceIndex].modeInfo.wSourceY
                    , _selectedConfig.systemTopology.pathInfo[selectedDeviceIndex].modeInfo.wSourceX));
            }
            else
            {
                ResolutionViewModel.Select(string.Format(System.Globalization.CultureInfo.CurrentUICulture
                    , Utils.LoadResource("ResolutionFormat")
                    , _selectedConfig.systemTopology.pathInfo[selectedDeviceIndex].modeInfo.wSourceX
                    , _selectedConfig.systemTopology.pathInfo[selectedDeviceIndex].modeInfo.wSourceY));
            }

            // If the built string is not in the list, the last list entry is selected as a
            // fallback. An empty list leaves the selection at -1.
            if (-1 == ResolutionViewModel.CurrentSelectedIndex && 0 < ResolutionViewModel.Items.Count)
            {
                ResolutionViewModel.Select(ResolutionViewModel.Items[ResolutionViewModel.Items.Count - 1]);
            }
            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.resolutionControl.IsEnabled = true;
            bInternalUpdate = false;
        }

        /// <summary>
        /// Builds the distinct resolution strings from _graphicsModes and replaces the view model
        /// items with them. _currentResolutionIndex is reset to -1 here and is not set again in
        /// this method.
        /// </summary>
        private void PopulateResolution(int selectedDeviceIndex)
        {
            List<string> resolutions = new List<string>();
            _currentResolutionIndex = -1;
            for (int index = 0; index < _graphicsModes.GraphicsModeList.Count; index++)
            {
                string resString;
                int curConfigDevIndx = -1;
                // Outside clone and collage modes, the rotation is looked up for the
                // current-config path of this display. In clone and collage modes it is looked up
                // for the primary's target.
                if (!Utils.IsCloneOrCollageMode(_selectedConfig.systemTopology.dwOpMode))
                {
                    curConfigDevIndx = Utils.GetDisplayIndexInCurrentConfig(_selectedConfig.systemTopology.pathInfo[selectedDeviceIndex].dwTargetId, _currentConfig);
                }
                else
                {
                    curConfigDevIndx = Utils.GetDisplayIndexInCurrentConfig(_selectedConfig.systemTopology.pathInfo[0].dwTargetId, _currentConfig);
                }

                if (Utils.IsWinTOrAbove() && Utils.IsCloneMode(_selectedConfig.systemTopology.dwOpMode))
                {
                    curConfigDevIndx = 0; //always fetch the 1st path as it would be HZRes x VtRes in portrait dsplay clone mode
                }
                // When any bit of mask 5 is set in the current path's wRotation, the string puts
                // the vertical resolution first. For example, a 1920 by 1080 mode is listed with
                // 1080 as its first value. A target that is absent from the current config (-1) is
                // never treated as rotated.
                if (curConfigDevIndx != -1 && (5 & _currentConfig.systemTopology.pathInfo[curConfigDevIndx].modeInfo.wRotation) != 0)
                {
                    resString = string.Format(System.Globalization.CultureInfo.CurrentUICulture
                                , Utils.LoadResource("ResolutionFormat")
                                , _graphicsModes.GraphicsModeList[index].U16VtRes
                                , _graphicsModes.GraphicsModeList[index].U16HzRes);
                }
                else
                {
                    resString = string.Format(System.Globalization.CultureInfo.CurrentUICulture
                                , Utils.LoadResource("ResolutionFormat")
                                , _graphicsModes.GraphicsModeList[index].U16HzRes
                                , _graphicsModes.GraphicsModeList[index].U16VtRes);
                }
                // Duplicate strings are dropped and the first occurrence is kept, so the list
                // order follows _graphicsModes.
                if (-1 == resolutions.IndexOf(resString))
                {
                    resolutions.Add(resString);
                }
            }
            ResolutionViewModel.Items = new System.Collections.ObjectModel.ObservableCollection<string>(resolutions);
        }

        /// <summary>
        /// The resolution and refresh rate view models are the DataContexts of their controls. The
        /// as cast gives null if the DataContext is not a CommonViewModel.
        /// </summary>
        private CommonViewModel ResolutionViewModel
        {
            get
            {
                return DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.resolutionControl.DataContext as CommonViewModel;
            }
        }

        private CommonViewModel RefreshRateViewModel
        {
            get
            {
                return DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.refreshRateControl.DataContext as CommonViewModel;
            }
        }

        /// <summary>
        /// Reads and writes the selected index of the choose-display combo. The scaling methods
        /// below use this index directly as a path index into _selectedConfig.
        /// </summary>
        public int DisplaySelectedIndex
        {
            get { return this.DisplaySettingsWindowInstance.comboBoxChooseDisplay.SelectedIndex; }
            set { this.DisplaySettingsWindowInstance.comboBoxChooseDisplay.SelectedIndex = value; }
        }

        /// <summary>
        /// Builds the scaling list for the selected display and mode, picks an entry and sets the
        /// custom sliders and the override checkbox. The scan order comes from the currently
        /// selected resolution and refresh entries, so both view model indexes must be valid before
        /// this runs. If no scaling data is found, the controls are left untouched.
        /// </summary>
        private void InitScaling()
        {
            _CUI_ASPECT_OPTIONS scalingOptions = new _CUI_ASPECT_OPTIONS();
            _CUI_SCAN_LINE_ORDER scanLineOrder = _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo[RefreshRateViewModel.CurrentSelectedIndex].SupportedRefreshRate.IsInterlaced == true ? igfxDHLib._CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED : igfxDHLib._CUI_SCAN_LINE_ORDER.CUI_IS_PROGRESSIVE;
            if (!GetSupportedScalings(ref scalingOptions, scanLineOrder))
            {
                return;
            }

            string currentScaling = "";
            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ScalingList.Clear();
            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingCheckBox.Content = Utils.LoadResource("OverrideApplicationSettings");
            // Only ScalingStrings entries supported by dwSupportedAspectOption are listed.
            // currentScaling ends up as the last listed entry whose value equals the path's
            // current compensation.
            foreach (Utils.CIntStringPair CustomElement in ScalingStrings)
            {
                if (CustomElement.IsSupported(scalingOptions.dwSupportedAspectOption))
                {
                    DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ScalingList.Add(CustomElement.ToString());
                    if (_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation == Utils.GetScalingValue(CustomElement.ToString()))
                    {
                        currentScaling = CustomElement.ToString();
                    }
                }
            }
            isOnlyOneGPUScalingSupported = IsOnlyOneGPUScalingSupported(scalingOptions);
            if (DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ScalingList.Count > 0)
            {
                // If no entry matched the current compensation, the preferred aspect option is
                // selected and written back to the path. If that also fails, the first list entry
                // is used, so a non-empty list always ends with a selection.
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.scalingControl.Init(Utils.LoadResource("DisplayScaling"), DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ScalingList, currentScaling, DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ScalingSelectionChanged);
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.scalingControl.SetMaxItems(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ScalingList.Count);
                if (DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.scalingControl.CurrentSelected() == null)
                {
                    foreach (string CustomElement in DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ScalingList)
                    {
                        if (scalingOptions.dwPreferredAspectOption == Utils.GetScalingValue(CustomElement))
                        {
                            _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation = Utils.GetScalingValue(CustomElement);
                            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.scalingControl.Select(CustomElement);
                        }
                    }
                }
                if (DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.scalingControl.CurrentSelected() == null)
                {
                    _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation = Utils.GetScalingValue(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ScalingList[0]);
                    DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.scalingControl.Select(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ScalingList[0]);
                }
            }

            // For custom scaling, both sliders run from 0 to 100 in steps of 1 and start at the
            // path's wCustomX and wCustomY.
            if ((int)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM == _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation)
            {
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider.Value = _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomX;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider.Minimum = 0;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider.Maximum = 100;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider.TickFrequency = 1;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider.Value = _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomY;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider.Minimum = 0;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider.Maximum = 100;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider.TickFrequency = 1;
            }
            // The override checkbox is checked when the path's overrideScaling is set to override.
            if (IsOverrideScalingApplicable(scalingOptions))
            {
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingGrid.Visibility = Visibility.Visible;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingCheckBox.Visibility = Visibility.Visible;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingCheckBox.IsChecked = (igfxDHLib._OVERRIDE_SCALING.OVERRIDE_OVERRIDE_SCALE == _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].overrideScaling);
            }
            else
            {
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingCheckBox.Visibility = Visibility.Collapsed;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingGrid.Visibility = Visibility.Collapsed;
            }
            DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.UpdateScalingControlHeight();
        }

        /// <summary>
        /// Gets the supported scaling options for the mode selected in the combos, and returns
        /// false when none are found.
        /// </summary>
        private bool GetSupportedScalings(ref _CUI_ASPECT_OPTIONS scalingOptions, igfxDHLib._CUI_SCAN_LINE_ORDER scanLineOrder)
        {
            // For WinT onwards, we will have proper mode list. We are bypassing the call made in GetCompensation() which gets the current mode list.
            if (Utils.IsWinTOrAbove() && GfxUI.DataHandler.DisplayConfig.IsInactiveConfigProfileShownInWinT())
            {
                // Current, preferred and supported options are all set to the path's stored
                // compensation, so only that one value passes the IsSupported filter in
                // InitScaling.
                scalingOptions.dwCurrentAspectOption = scalingOptions.dwPreferredAspectOption = scalingOptions.dwSupportedAspectOption = _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation;
            }
            else if (!GetCompensation(CurrentSelectedDisplayID()
                                    , _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].U16HzRes
                                    , _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].U16VtRes
                                    , _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo[RefreshRateViewModel.CurrentSelectedIndex].SupportedRefreshRate.U16RefreshRate
                                    , _graphicsModes.GraphicsModeList[ResolutionViewModel.CurrentSelectedIndex].ModeInfo[RefreshRateViewModel.CurrentSelectedIndex].U16PixelDepth
                                    , scanLineOrder
                                    , _selectedConfig.systemTopology.dwOpMode, ref scalingOptions, DisplaySelectedIndex))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Override scaling is offered only when three things hold: the platform supports it, the
        /// current compensation is neither custom nor MDS, and more than one GPU scaling type is
        /// available.
        /// </summary>
        private bool IsOverrideScalingApplicable(igfxDHLib._CUI_ASPECT_OPTIONS scalingOptions)
        {
            bool isOverrideScalingApplicable = false;
            if (Utils.isOverrideScalingSupported() && !IsCustomOrMDSSelected() && !isOnlyOneGPUScalingSupported)
            {
                isOverrideScalingApplicable = true;
            }
            return isOverrideScalingApplicable;
        }

        private bool IsCustomOrMDSSelected()
        {
            return ((int)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM == _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation
                || (ushort)(igfxDHLib._CUI_ASPECT_RATIO.CUI_CP_USE_MDS) == _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation);
        }
        /// <summary>
        /// Counts the supported ScalingStrings entries other than MDS and custom, and stops
        /// counting at two. A count of zero or one returns true. For example, a mask supporting
        /// MDS, custom and one other entry gives a count of 1, so the result is true.
        /// </summary>
        private bool IsOnlyOneGPUScalingSupported(igfxDHLib._CUI_ASPECT_OPTIONS scalingOptions)
        {
            int supportedGPUScalingTypesCnt = 0;
            bool isOnlyOneGPUScalingSupported = false;
            foreach (Utils.CIntStringPair CustomElement in ScalingStrings)
            {
                if ((uint)igfxDHLib._CUI_ASPECT_RATIO.CUI_CP_USE_MDS != CustomElement.u32Value && (uint)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM != CustomElement.u32Value && CustomElement.IsSupported(scalingOptions.dwSupportedAspectOption))
                {
                    supportedGPUScalingTypesCnt++;
                    if (supportedGPUScalingTypesCnt > 1)
                    {
                        break;
                    }
                }
            }
            if (supportedGPUScalingTypesCnt <= 1)
            {
                isOnlyOneGPUScalingSupported = true;
            }
            return isOnlyOneGPUScalingSupported;
        }

        /// <summary>
        /// An entry whose dwDeviceID is 0 counts as empty.
        /// </summary>
        private bool IsBackupCustomScalingDataEmpty(int displayIndex)
        {
            return backupCustomScalingData[displayIndex].dwDeviceID == 0;
        }

        // backup custom scaling data for using it later in applying like save profile functions
        private void FillBackupCustomScalingData(int displayIndex, igfxDHLib.CUI_GET_CURRCONFIG_ARGS topology, igfxDHLib._CUI_ASPECT_OPTIONS scalingOptions)
        {
            // Copies path displayIndex's mode from the given topology into the backup.
            // InterlaceFlag is 0 for progressive and 1 for anything else. wColorBPP is stored here
            // without the two-bit shift that GetSelectedDisplayCompensation applies.
            backupCustomScalingData[displayIndex].mode.vmHzRes = topology.systemTopology.pathInfo[displayIndex].modeInfo.wSourceX;
            backupCustomScalingData[displayIndex].mode.vmVtRes = topology.systemTopology.pathInfo[displayIndex].modeInfo.wSourceY;
            backupCustomScalingData[displayIndex].mode.vmPixelDepth = topology.systemTopology.pathInfo[displayIndex].modeInfo.wColorBPP;
            backupCustomScalingData[displayIndex].mode.vmRefreshRate = topology.systemTopology.pathInfo[displayIndex].modeInfo.wRefreshRate;
            backupCustomScalingData[displayIndex].mode.InterlaceFlag = (ushort)(topology.systemTopology.pathInfo[displayIndex].modeInfo.bIsProgressive == igfxDHLib._CUI_SCAN_LINE_ORDER.CUI_IS_PROGRESSIVE ? 0 : 1);
            // The backup always records custom as its current aspect option, whatever
            // scalingOptions held.
            backupCustomScalingData[displayIndex].dwCurrentAspectOption = (uint)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM;
            backupCustomScalingData[displayIndex].customScalingX.dwCustomActionCurrent = scalingOptions.customScalingX.dwCustomActionCurrent;
            backupCustomScalingData[displayIndex].customScalingY.dwCustomActionCurrent = scalingOptions.customScalingY.dwCustomActionCurrent;
            // Writing the target ID makes the entry count as non-empty for
            // IsBackupCustomScalingDataEmpty whenever that ID is nonzero.
            backupCustomScalingData[displayIndex].dwDeviceID = topology.systemTopology.pathInfo[displayIndex].dwTargetId;
            backupCustomScalingData[displayIndex].dwOperatingMode = topology.systemTopology.dwOpMode;
        }
    }
}
