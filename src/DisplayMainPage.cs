/*
 * Drives a display-configuration page. It reads the live configuration through
 * DataHandler.DisplayConfig into _currentConfig and copies it into _selectedConfig, which the user
 * edits. It fills the operation-mode and per-slot device combo boxes from
 * SupportedConfig.OpModeDeviceConfigMap, keeps device choices consistent with supported
 * combinations, and positions monitor controls on a canvas. Start-up and refresh run
 * InitialiseDisplay, then InitDeviceControls, then ResetMode, which calls the populate and select
 * helpers in a fixed order. An op-mode change goes through OpModeSelectionChangedHandler, which
 * resizes the path list and repeats the same helpers. _deviceOptions[slot][i] always holds the
 * device id shown as item i of _deviceCombos[slot], and every selection lookup depends on that
 * pairing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GfxUI.DataHandler;

namespace GfxUI.Display {
    public partial class DisplayMainPage {
        /// <summary>
        /// Centres the bounding box of all monitors on the canvas, working in real coordinates
        /// (canvas units times ScaleFactor). Each shifted monitor is then written back through
        /// UpdateMonitorPosition, so RealRect ends up rounded the same way a dragged monitor's is.
        /// </summary>
        private void AlignMonitors() {
            // Before the canvas has been measured its size is zero and the centring maths would be
            // meaningless, so nothing is moved until a real size exists.
            if (CanvasMonitorLayout.ActualWidth == 0 || CanvasMonitorLayout.ActualHeight == 0) {
                return;
            }

            // ResizeMonitors runs first so the rectangles unioned below reflect its result.
            ResizeMonitors();
            // The box starts from the primary monitor's rectangle and grows to cover every monitor
            // in adap1Monitors.
            Rect boundingBox = new Rect(MonitorControl.Primary.RealRect.X, MonitorControl.Primary.RealRect.Y, MonitorControl.Primary.RealRect.Width, MonitorControl.Primary.RealRect.Height);
            MonitorPositionChangedEventArgs arg = new MonitorPositionChangedEventArgs();

            foreach (var monitor in adap1Monitors) {
                boundingBox = Rect.Union(boundingBox, monitor.RealRect);
            }
            // The shift is the canvas centre minus the box centre. For example, with a canvas 400
            // wide, ScaleFactor 10 and a box from Left 0 to Right 3000, the shift is (4000 - 3000)
            // / 2 = 500, so the box then spans 500 to 3500.
            double alignShiftX = (CanvasMonitorLayout.ActualWidth * ScaleFactor - (boundingBox.Right + boundingBox.Left)) / 2.0;
            double alignShiftY = (CanvasMonitorLayout.ActualHeight * ScaleFactor - (boundingBox.Bottom + boundingBox.Top)) / 2.0;
            // When the layout is already centred, no monitor is moved and no position update is
            // pushed.
            if (alignShiftX != 0 || alignShiftY != 0) {
                foreach (MonitorControl monitor in adap1Monitors) {
                    monitor.RealRect.X += alignShiftX;
                    monitor.RealRect.Y += alignShiftY;
                    Canvas.SetLeft(monitor, monitor.RealRect.X / ScaleFactor);
                    Canvas.SetTop(monitor, monitor.RealRect.Y / ScaleFactor);
                    // One event-args object is reused for every monitor; this works because
                    // UpdateMonitorPosition reads NewPosition immediately.
                    arg.NewPosition = new System.Windows.Point(Canvas.GetLeft(monitor), Canvas.GetTop(monitor));
                    UpdateMonitorPosition(monitor, arg);
                }
            }
        }

        /// <summary>
        /// Handles a monitor being moved on the canvas. Senders that aren't a MonitorControl are
        /// ignored. _positionData, indexed by OrderIndex, stores each monitor's offset from the
        /// primary monitor in real coordinates. For example, a primary monitor at (1920, 0) and
        /// another at (0, 0) give an offset of (-1920, 0).
        /// </summary>
        private void MonitorPositionChanged(Object sender, MonitorPositionChangedEventArgs e) {
            var monitor = sender as MonitorControl;
            if (monitor != null) {
                var pos = UpdateMonitorPosition(monitor, e);

                UInt32 mIndex = monitor.OrderIndex;
                _positionData[(int)mIndex].X = pos.X - MonitorControl.Primary.RealRect.X;
                _positionData[(int)mIndex].Y = pos.Y - MonitorControl.Primary.RealRect.Y;
                // All offsets are relative to the primary monitor, so they are refreshed for every
                // monitor in adap1Monitors, not only the one that moved.
                foreach (var m in adap1Monitors) {
                    mIndex = m.OrderIndex;
                    _positionData[(int)mIndex].X = m.RealRect.X - MonitorControl.Primary.RealRect.X;
                    _positionData[(int)mIndex].Y = m.RealRect.Y - MonitorControl.Primary.RealRect.Y;
                }
            }
        }

        /// <summary>
        /// Converts a canvas point to real coordinates as (point - origin) * ScaleFactor, rounded
        /// by Convert.ToInt32, which rounds halves to even. For example, X 50, origin X 10 and
        /// ScaleFactor 12 give 480.
        /// </summary>
        private System.Windows.Point UpdateMonitorPosition(MonitorControl monitor, MonitorPositionChangedEventArgs e) {
            System.Windows.Point adjustedPos = new System.Windows.Point();

            // Convert.ToInt32 throws OverflowException for NaN or out-of-range values. RealRect is
            // assigned only after both conversions succeed, so a failure leaves it unchanged. The
            // returned point may then still hold zero, or only a converted X.
            try {
                adjustedPos.X = Convert.ToInt32((e.NewPosition.X - origin.X) * ScaleFactor);
                adjustedPos.Y = Convert.ToInt32((e.NewPosition.Y - origin.Y) * ScaleFactor);

                monitor.RealRect.X = adjustedPos.X;
                monitor.RealRect.Y = adjustedPos.Y;
            } catch (Exception) {
            }

            return adjustedPos;
        }

        /// <summary>
        /// AlignMonitors dereferences MonitorControl.Primary, so realignment waits until a primary
        /// monitor exists.
        /// </summary>
        private void PositionWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            if (MonitorControl.Primary != null) {
                AlignMonitors();
            }
        }

        /// <summary>
        /// Refreshes every dependent page after the device configuration is reloaded.
        /// InitDeviceControls must run first because it sets bIsMiracastSingleDisplay, which gates
        /// everything else here.
        /// </summary>
        public void InitialiseDisplay(bool IsResumedFromS4orS3 = false) {
            InitDeviceControls(0, IsResumedFromS4orS3);

            if (!bIsMiracastSingleDisplay) {
                // Colour controls are not reloaded while an apply is in progress.
                if (bApplyInProgress == false) {
                    DisplaySettingsWindowInstance.DisplayColorControlInstance.ReloadColorControls(true);
                }

                if (IsAudioInitialized()) {
                    // The audio tab is reset only when the current source isn't CUI, and its page
                    // is updated only while it is visible.
                    if (!bCurrentSourceCUI) {
                        AudioSettingsTabInstance.Reset();
                    }
                    if (AudioSettingsTabInstance.IsVisible == true) {
                        AudioSettingsTabInstance.UpdateAudioPage();
                    }
                }

                //After reboot and istant "Applying changes" prompt, persisted scalar customized value was not showing because was being applied before persisted value visible
                if (IscustomResInitialized() && customResInstance.IsVisible == true) {
                    customResInstance.Init();
                }
            }
        }

        /// <summary>
        /// Reloads all configuration state from the data handler and rebuilds the UI through
        /// ResetMode. Any exception is swallowed, so a failure partway through leaves the earlier
        /// assignments in place and skips everything after them.
        /// </summary>
        public void InitDeviceControls(int settingsBitMask = 0, bool IsResumedFromS4orS3 = false) {
            try {
                igfxDHLib.CUI_GET_CURRCONFIG_ARGS devInfo = new igfxDHLib.CUI_GET_CURRCONFIG_ARGS();

                DataHandler.DisplayConfig.GetCurrentConfig(ref devInfo);

                if (Utils.IsWinTOrAbove()) {
                    // The Miracast-only case is recognised when no physical paths are reported and
                    // the op mode is a single-display Miracast mode.
                    if (devInfo.systemTopology.dwNumOfPaths == 0 && Utils.IsSingleDisplayMiracastActive(devInfo.systemTopology.dwOpMode)) {
                        bIsMiracastSingleDisplay = true;
                    } else {
                        bIsMiracastSingleDisplay = false;
                    }
                    if (!Utils.IsMiracastFeatureSupported() && WirelessDisplaySettingsTab != null) {
                        WirelessDisplaySettingsTabInstance.ValueChanged = false;
                    }
                }

                // the CUI API may not be ready with the current config after resume, therefore retry
                if (IsResumedFromS4orS3) {
                    // After a resume, the configuration is re-read once a second until paths
                    // appear. This gives at most 10 extra reads, so the calling thread can block
                    // for about ten seconds.
                    if (0 == devInfo.systemTopology.dwNumOfPaths) {
                        UInt32 retryCountOfCurrConfig = 0;
                        do {
                            System.Threading.Thread.Sleep(1000);
                            DataHandler.DisplayConfig.GetCurrentConfig(ref devInfo);
                            retryCountOfCurrConfig++;
                        } while (0 == devInfo.systemTopology.dwNumOfPaths && 10 > retryCountOfCurrConfig);
                    }
                }

                // #If the settings changed externally, no need to refresh the Display UI
                if (WirelessDisplaySettingsTab != null && Utils.IsWinTOrAbove() && Utils.IsMiracastFeatureSupported()
                    && WirelessDisplaySettingsTabInstance.ValueChanged) {
                    return;
                }

                // The old collage flag is captured before CloneConfig overwrites _currentConfig,
                // so it can be restored below.
                UInt32 prevCollageSetting = this._currentConfig.systemTopology.collageConfig.dwEnableCollageMode;
                Utils.CloneConfig(devInfo, ref this._currentConfig);

                // When settings were applied externally and bit 0 of settingsBitMask is clear, the
                // collage flag from before the reload is kept. With bit 0 set, the newly read flag
                // stays. Either way the resulting flag is pushed back through
                // SetCollageEnableStatus, and any non-zero value counts as enabled.
                if (settingsAppliedExternally == true) {
                    // not only display source, collage related config params will also be set in such case.
                    if ((settingsBitMask & 1) == 0) {
                        this._currentConfig.systemTopology.collageConfig.dwEnableCollageMode = prevCollageSetting;
                    }
                    Boolean bCollageMode = Convert.ToBoolean(this._currentConfig.systemTopology.collageConfig.dwEnableCollageMode);
                    DataHandler.DisplayConfig.SetCollageEnableStatus(ref bCollageMode);
                }

                DataHandler.DisplayConfig.GetSupportedConfig(ref this.SupportedConfig);

                // _selectedConfig starts as an exact copy of the current configuration, so the
                // Apply, Cancel and Save buttons compare against identical data until the user
                // edits something.
                Utils.CloneConfig(this._currentConfig, ref this._selectedConfig);
                this._selectedConfig.systemTopology.pinnedDisplayIndexMask = 7;   // pin all displays if any

                // The bezel state and values are backed up from the freshly loaded configuration.
                _backupCurrentConfigBezelEnabledStatus = _currentConfig.systemTopology.collageConfig.dwEnableBezelCorrection;
                _backupCurrentConfigBezelValues = _currentConfig.systemTopology.collageConfig.bezelValues;  // padding values if any

                // _appliedDeviceOptions lists the target ids of the live paths in path order.
                // AddOrRemoveDisplayInfoInSelConfig prefers these ids when paths are added.
                _appliedDeviceOptions.Clear();
                for (int i = 0;i < this._currentConfig.systemTopology.dwNumOfPaths;i++)
                    this._appliedDeviceOptions.Add(this._currentConfig.systemTopology.pathInfo[i].dwTargetId);

                MultipleDisplaysWindowInstance.InitCollageControls();

                if (WirelessDisplaySettingsTab != null) {
                    WirelessDisplaySettingsTabInstance.InitializePictureSizeControl();
                }

                // ResetMode(true) raises _isResetModeInProgress, so OpModeSelectionChangedHandler
                // ignores the selection events raised while the lists are rebuilt.
                ResetMode(true);

                // # Update Profile combobox
                if (!ProfileUtils.IsCurrentSettings(GetCurrentSelectedDisplayProfileName())) {
                    UpdateProfileComboSelectedItem(ProfileUtils.CurrentSettingsName);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Rebuilds the op-mode list, the device combos and the display chooser from
        /// _selectedConfig, in that order. Each step reads what the one before it filled in.
        /// </summary>
        private void ResetMode(bool resetModeProgress) {
            this._isResetModeInProgress = resetModeProgress;

            // The connected-device count comes from SupportedConfig, so it must be loaded before
            // this runs.
            MultipleDisplaysWindowInstance.NumConnectedDevices = (int)SupportedConfig.dwAvailDev;
            PopulateOpModesList();
            lastSelectedNumPaths = _currentConfig.systemTopology.dwNumOfPaths;  //to handle clone mode selected on single display configuration
            SelectOpMode(DataHandler.DisplayConfig.OpmodeFromModeType(_selectedConfig.systemTopology.dwOpMode));

            PopulateDisplayComboBoxes();

            MultipleDisplaysWindowInstance.NumActiveDevices = (int)this._selectedConfig.systemTopology.dwNumOfPaths;

            // In a collage mode with collage disabled in the data handler, only the
            // configuration-changed notification runs. Combo selection, the advanced-settings
            // reset and the button update are all skipped, and the reset flag is cleared here
            // because the normal end isn't reached.
            if (Utils.IsCollageMode(_selectedConfig.systemTopology.dwOpMode)) {
                bool enableCollageMode = false;
                DataHandler.DisplayConfig.GetCollageEnableStatus(ref enableCollageMode);
                if (!enableCollageMode) {
                    MultipleDisplaysWindowInstance.OnConfigurationChanged();
                    this._isResetModeInProgress = false;
                    return;
                }
            }

            MakeDisplaycomboBoxesSelection();

            // Collage monitor controls are initialised only when the op mode now selected in the
            // UI is collage.
            if (igfxDHLib.OPMODE.OPMODE_COLLAGE == CurrentSelectedOpMode()) {   // Initialize collage related controls
                InitMonitors(true);
            }

            bool isAdvanceSettingsValueChanged = false;
            // After an apply, each slot's HDMI settings are compared with the backup on
            // bITContent, dwQuantRange and dwAspectRatio. The first difference in any slot is
            // enough to set the flag.
            if (bApplyInProgress) { // after apply button press need to maintain previous values otherwise default ones
                for (int devCount = 0; devCount < Constants.MAX_DISPLAYS; devCount++) {
                    if (this._advancedHDMISettings[devCount].bITContent != this._backupAdvancedHDMISettings[devCount].bITContent
                        || this._advancedHDMISettings[devCount].dwQuantRange != this._backupAdvancedHDMISettings[devCount].dwQuantRange
                        || this._advancedHDMISettings[devCount].dwAspectRatio != this._backupAdvancedHDMISettings[devCount].dwAspectRatio) {
                        isAdvanceSettingsValueChanged = true;
                        break;
                    }
                }
            }

            UInt32 selectedDisplayID = CurrentSelectedDisplayID();
            igfxDHLib.CUI_DISPLAY_TYPE currentSelectedDisplayType = IgfxDH.DataHandler.get_DisplayType(selectedDisplayID);

            // Advanced settings are reset unless they changed during the apply. Even then they are
            // reset when the mode is single and the selected display isn't Miracast.
            if (!isAdvanceSettingsValueChanged) {
                this.ResetAdvancedDisplaySettings();
            } else {
                if (igfxDHLib.OPMODE.OPMODE_SINGLE == CurrentSelectedOpMode() && igfxDHLib.CUI_DISPLAY_TYPE.CUI_DISPLAY_TYPE_MIRACAST != currentSelectedDisplayType) {
                    this.ResetAdvancedDisplaySettings();
                }
            }

            this.PopulateAndSelectDisplaySelectionCombo();

            //Reset backup custom scaling values. Will be set when custom scale test resolution applied
            ResetBackupCustomScalingData(false);
            MultipleDisplaysWindowInstance.InitCollageControls();

            // The reset flag is cleared before the buttons are updated, so the button update runs
            // as a normal state change.
            this._isResetModeInProgress = false;

            UpdateApplyCancelSaveButtons(false);
        }

        /// <summary>
        /// Builds the op-mode combo from the supported mode types. Several mode types can map to
        /// one op mode, which gets a single entry. A mapping of 0 is dropped, and the list is
        /// sorted by numeric value, so the combo order follows the enum values.
        /// </summary>
        private void PopulateOpModesList() {
            List<uint> opModes = new List<uint>();
            foreach (var modeType in this.SupportedConfig.OpModeDeviceConfigMap.Keys) {
                uint opMode = (uint)GfxUI.DataHandler.DisplayConfig.OpmodeFromModeType(modeType);
                if (0 != opMode && -1 == opModes.IndexOf(opMode)) {
                    opModes.Add(opMode);
                }
            }
            opModes.Sort();

            // The combo stays disabled while it is rebuilt and is enabled and initialised only if
            // at least one op mode remains.
            this.MultipleDisplaysWindowInstance.opModeList.IsEnabled = false;
            this.MultipleDisplaysWindowInstance.OpModeCollection.Clear();
            foreach (uint opMode in opModes) {
                this.MultipleDisplaysWindowInstance.OpModeCollection.Add(Utils.GetOpModeDisplayString(opMode));
            }
            if (MultipleDisplaysWindowInstance.OpModeCollection.Count > 0) {
                this.MultipleDisplaysWindowInstance.opModeList.IsEnabled = true;
                this.MultipleDisplaysWindowInstance.InitOpmodeList();
            }
        }

        /// <summary>
        /// Selects the combo entry whose text maps back to opmode. If no entry matches, the
        /// selection is left as it was.
        /// </summary>
        private void SelectOpMode(igfxDHLib.OPMODE opmode) {
            foreach (string mode in MultipleDisplaysWindowInstance.OpModeCollection) {
                if (opmode == Utils.GetOpModeValue(mode)) {
                    MultipleDisplaysWindowInstance.SelectOpmode(mode);
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds each slot's device list. It takes the distinct devices that slot holds across
        /// all supported configurations of the selected mode type, and stops reading a
        /// configuration at its first zero entry.
        /// </summary>
        private void PopulateDisplayComboBoxes() {
            for (int deviceCount = 0;deviceCount < Constants.MAX_DISPLAYS;deviceCount++) {
                this._deviceOptions[deviceCount].Clear();
                this._deviceCombos[deviceCount].Items.Clear();
                this._deviceCombos[deviceCount].SelectedIndex = -1;
            }

            //Fill first device combo with options for selected display layout
            List<igfxDHLib.CUI_DEVICE_CONFIG> ModeOfCurrOpmode = new List<igfxDHLib.CUI_DEVICE_CONFIG>();
            if (this.SupportedConfig.OpModeDeviceConfigMap.ContainsKey(this._selectedConfig.systemTopology.dwOpMode)) {
                ModeOfCurrOpmode = this.SupportedConfig.OpModeDeviceConfigMap[this._selectedConfig.systemTopology.dwOpMode];
                foreach (igfxDHLib.CUI_DEVICE_CONFIG umodeConfig in ModeOfCurrOpmode) {
                    // The zero test also stops the scan at the first empty slot of a
                    // configuration, so a two-display configuration adds nothing to slot 2.
                    for (int devCount = 0;devCount < Constants.MAX_DISPLAYS && umodeConfig.DispDev[devCount] != 0;devCount++) {
                        if (!this._deviceOptions[devCount].Contains((uint)umodeConfig.DispDev[devCount])) {
                            this._deviceOptions[devCount].Add((uint)umodeConfig.DispDev[devCount]);
                        }
                    }
                }
            }

            // With two active paths, slot 2 also receives the third devices of the matching
            // three-display mode type, so the user can grow the configuration from that combo.
            // SetCollageLayout runs first so a collage mode is looked up with a non-zero layout.
            if (2 == this._selectedConfig.systemTopology.dwNumOfPaths) {
                igfxDHLib.OPMODE opMode = GfxUI.DataHandler.DisplayConfig.OpmodeFromModeType(this._selectedConfig.systemTopology.dwOpMode);
                SetCollageLayout(opMode);
                UInt32 threeDevsModeTypeOfCurOpmode = GfxUI.DataHandler.DisplayConfig.ModeTypeFromOpmode(opMode, Constants.MAX_DISPLAYS, (igfxDHLib.CUI_COLLAGE_TYPE)this._selectedConfig.systemTopology.collageConfig.dwCollageLayout);
                if (this.SupportedConfig.OpModeDeviceConfigMap.ContainsKey(threeDevsModeTypeOfCurOpmode)) {
                    List<igfxDHLib.CUI_DEVICE_CONFIG> threeDevsModeOfCurrOpmode = this.SupportedConfig.OpModeDeviceConfigMap[threeDevsModeTypeOfCurOpmode];
                    foreach (igfxDHLib.CUI_DEVICE_CONFIG umodeConfig in threeDevsModeOfCurrOpmode) {
                        if (0 != umodeConfig.DispDev[2] && !this._deviceOptions[2].Contains((uint)umodeConfig.DispDev[2])) {
                            this._deviceOptions[2].Add((uint)umodeConfig.DispDev[2]);
                        }
                    }
                }
            }

            for (int deviceCount = 0;deviceCount < Constants.MAX_DISPLAYS;deviceCount++) {
                // Sorting by id fixes the item order, and combo item i must stay paired with
                // _deviceOptions[slot][i].
                this._deviceOptions[deviceCount].Sort();

                this._deviceCombos[deviceCount].IsEnabled = false;
                for (int Count = 0;Count < this._deviceOptions[deviceCount].Count;Count++) {
                    this._deviceCombos[deviceCount].Items.Add(Utils.GetDeviceDisplayStrings(this._deviceOptions[deviceCount][Count]));
                }

                //Add empty entry to the 3rd display combo to indicate none
                if (deviceCount == 2) {
                    this._deviceCombos[deviceCount].Items.Add(Utils.LoadResource("NoneDisplay"));
                }

                this._deviceCombos[deviceCount].IsEnabled = true;
            }
        }

        /// <summary>
        /// For each active slot, selects the item matching the path's target id, searching only the
        /// first dwAvailDev options. When the id isn't listed, a fallback device is chosen, and its
        /// index can be -1 if the fallback isn't in the slot's options. Inactive slots are set to
        /// the None item.
        /// </summary>
        private void MakeDisplaycomboBoxesSelection() {
            for (UInt32 index = 0;index < Constants.MAX_DISPLAYS;index++) {
                _deviceCombos[(int)index].SelectedIndex = -1;
                if (index < this._selectedConfig.systemTopology.dwNumOfPaths) {
                    for (int DevCount = 0;DevCount < this.SupportedConfig.dwAvailDev && DevCount < _deviceOptions[(int)index].Count;DevCount++) {
                        if (_deviceOptions[(int)index][DevCount] == _selectedConfig.systemTopology.pathInfo[(int)index].dwTargetId) {
                            _deviceCombos[(int)index].SelectedIndex = DevCount;
                            break;
                        }
                    }

                    if (-1 == _deviceCombos[(int)index].SelectedIndex) {
                        UInt32 deviceID = GetAvailableDeviceIdFromCurrConfig(index, this._selectedConfig.systemTopology.pathInfo[(int)index].dwTargetId, _deviceOptions[(int)index]);
                        _deviceCombos[(int)index].SelectedIndex = this.DeviceIndexInDeviceIDList(deviceID, index);
                    }
                    switch (index) {
                        case 0:
                            Utils.LoadResource("DisplayPrimaryDevice", _deviceGroupBoxes[(int)index]);
                            break;
                        case 1:
                            Utils.LoadResource("Display2ndDevice", _deviceGroupBoxes[(int)index]);
                            break;
                        case 2:
                            Utils.LoadResource("Display3rdDevice", _deviceGroupBoxes[(int)index]);
                            break;
                        default:
                            break;
                    }
                } else {
                    if (_deviceCombos[(int)index].Items.Count > 0) {
                        _deviceCombos[(int)index].SelectedItem = Utils.LoadResource("NoneDisplay");
                    }
                }
            }

            // The third slot's group box is shown only when SupportedConfig reports three-display
            // support.
            if (this.SupportedConfig.ThreeDisplaysSupported == false) {
                _deviceGroupBoxes[(int)(Constants.MAX_DISPLAYS - 1)].Visibility = System.Windows.Visibility.Collapsed;
            } else {
                _deviceGroupBoxes[(int)(Constants.MAX_DISPLAYS - 1)].Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Linear search returning the combo index of deviceID in the slot's option list, or -1 if
        /// it is absent.
        /// </summary>
        private int DeviceIndexInDeviceIDList(UInt32 deviceID, UInt32 comboBoxIndex) {
            for (int Count = 0;Count < this._deviceOptions[(int)comboBoxIndex].Count;Count++) {
                if (this._deviceOptions[(int)comboBoxIndex][Count] == deviceID) {
                    return Count;
                }
            }
            return -1;
        }

        /// <summary>
        /// Picks a replacement device for a slot. Candidates are the current paths' targets, then
        /// the available displays, without duplicates and without excludeDevId. Devices already
        /// selected in earlier slots are removed. The first remaining candidate found in
        /// ComboDevIds is returned, otherwise the first candidate. If nothing remains, indexing
        /// element 0 throws ArgumentOutOfRangeException to the caller.
        /// </summary>
        private UInt32 GetAvailableDeviceIdFromCurrConfig(UInt32 index, UInt32 excludeDevId, List<UInt32> ComboDevIds) {
            List<UInt32> availableDevIds = new List<UInt32>();
            for (int Count = 0;Count < this._currentConfig.systemTopology.dwNumOfPaths;Count++) {
                if (!availableDevIds.Contains(this._currentConfig.systemTopology.pathInfo[Count].dwTargetId)
                    && excludeDevId != this._currentConfig.systemTopology.pathInfo[Count].dwTargetId) {
                    availableDevIds.Add(this._currentConfig.systemTopology.pathInfo[Count].dwTargetId);
                }
            }

            igfxDHLib.CUI_AVAILABLE_DISPLAYS availDisplays = new igfxDHLib.CUI_AVAILABLE_DISPLAYS();
            DataHandler.DisplayConfig.GetAvailableDevices(ref availDisplays);

            for (int Count = 0;Count < availDisplays.dwTotalDisplays;Count++) {
                if (!availableDevIds.Contains(availDisplays.DisplayDevices[Count].ulCUIID)
                    && excludeDevId != availDisplays.DisplayDevices[Count].ulCUIID) {
                    availableDevIds.Add(availDisplays.DisplayDevices[Count].ulCUIID);
                }
            }

            // Only slots before index are checked, matching the top-down order in which
            // MakeDisplaycomboBoxesSelection fills them. For example, with candidates [A, C] and
            // slot 0 already on A, C is returned.
            for (int Count = 0;Count < index;Count++) {
                if (-1 != _deviceCombos[Count].SelectedIndex && _deviceCombos[Count].SelectedIndex < _deviceOptions[Count].Count) {
                    availableDevIds.Remove(_deviceOptions[Count][_deviceCombos[Count].SelectedIndex]);
                }
            }
            int selIndex = 0;
            for (int Count = 0;Count < availableDevIds.Count;Count++) {
                if (ComboDevIds.Contains(availableDevIds[Count])) {
                    selIndex = Count;
                    break;
                }
            }
            return availableDevIds[selIndex];
        }

        /// <summary>
        /// Rebuilds the display chooser from the selected paths, stopping at the first zero target
        /// id. It keeps the previous choice if that text is still listed, otherwise it selects the
        /// first entry.
        /// </summary>
        private void PopulateAndSelectDisplaySelectionCombo() {
            String prevSelValue = String.Empty;
            if (-1 != DisplaySelectedIndex) {
                prevSelValue = DisplaySettingsWindowInstance.comboBoxChooseDisplay.SelectedValue.ToString();
            }
            DisplaySettingsWindowInstance.comboBoxChooseDisplay.Items.Clear();
            for (int Count = 0;Count < _selectedConfig.systemTopology.dwNumOfPaths && _selectedConfig.systemTopology.pathInfo[Count].dwTargetId != 0;Count++) {
                DisplaySettingsWindowInstance.comboBoxChooseDisplay.Items.Add(Utils.GetDeviceDisplayStrings(_selectedConfig.systemTopology.pathInfo[Count].dwTargetId));
            }

            if (String.Empty == prevSelValue || -1 == DisplaySettingsWindowInstance.comboBoxChooseDisplay.Items.IndexOf(prevSelValue)) {
                DisplaySettingsWindowInstance.comboBoxChooseDisplay.SelectedIndex = 0;
            } else {
                DisplaySettingsWindowInstance.comboBoxChooseDisplay.SelectedValue = prevSelValue;
            }
        }

        /// <summary>
        /// Applies a new op mode to _selectedConfig. It works out the display count and mode type,
        /// resizes the path list, and repopulates the combos. Changes made during ResetMode are
        /// ignored.
        /// </summary>
        private void OpModeSelectionChangedHandler() {
            if (this._isResetModeInProgress) {
                return;
            }

            ResetCurrAndPrevSelectedPaths();

            igfxDHLib.OPMODE opMode = this.CurrentSelectedOpMode();
            UInt32 noOfDisplays = this.GetSelectedNumberOfDisplays();
            UpdatePinnedState(noOfDisplays, false);

            try {
                SetCollageLayout(opMode);

                // update selected config
                _selectedConfig.systemTopology.dwOpMode = IgfxDH.DataHandler.get_ModeTypeFromOpmode(opMode, noOfDisplays,
                                                                                                           (igfxDHLib.CUI_COLLAGE_TYPE)_selectedConfig.systemTopology.collageConfig.dwCollageLayout);

                // Hybrid mode only hides the settings and shows the hybrid controls. Paths, combos
                // and the buttons are left untouched.
                if (Utils.IsHybridMode(_selectedConfig.systemTopology.dwOpMode)) {
                    DisplaySettingsWindowInstance.HideDisplaySettingsControl(Utils.LoadResource("HybridWarning"), true);
                    if (Utils.IsHybridMode(_selectedConfig.systemTopology.dwOpMode)) {
                        MultipleDisplaysWindowInstance.ShowOnlyHybridRelatedControls();
                    }
                } else {
                    AddOrRemoveDisplayInfoInSelConfig(noOfDisplays);

                    PopulateDisplayComboBoxes();

                    if (Utils.IsCollageMode(_selectedConfig.systemTopology.dwOpMode)) {
                        bool enableCollageMode = false;
                        DataHandler.DisplayConfig.GetCollageEnableStatus(ref enableCollageMode);
                        // With collage disabled, the handler returns after notifying, before
                        // _isOpModeChangeInProgress is raised and before the buttons are updated.
                        if (!enableCollageMode) {
                            MultipleDisplaysWindowInstance.OnConfigurationChanged();
                            return;
                        }
                    }

                    this._isOpModeChangeInProgress = true;
                    MakeDisplaycomboBoxesSelection();

                    MultipleDisplaysWindowInstance.NumActiveDevices = (int)GetSelectedNumberOfDisplays();

                    // When the computed mode type is missing from the supported map, is one of the
                    // two values tested, and either of the other two keys exists, the active count
                    // is forced to 2.
                    if (!this.SupportedConfig.OpModeDeviceConfigMap.ContainsKey(this._selectedConfig.systemTopology.dwOpMode)) {
                        if (1024 == this._selectedConfig.systemTopology.dwOpMode || 2048 == this._selectedConfig.systemTopology.dwOpMode) {
                            if (this.SupportedConfig.OpModeDeviceConfigMap.ContainsKey(256) ||
                                this.SupportedConfig.OpModeDeviceConfigMap.ContainsKey(512)) {
                                MultipleDisplaysWindowInstance.NumActiveDevices = 2; // while maintaining 3 displals does not exist pass as default 2.1 scenario
                            }
                        }
                    }
                    // Whenever the count read back from NumActiveDevices differs from the
                    // requested one, the mode type, paths and combos are rebuilt for that count.
                    if (MultipleDisplaysWindowInstance.NumActiveDevices != noOfDisplays) {
                        noOfDisplays = (uint)MultipleDisplaysWindowInstance.NumActiveDevices;

                        // update selected config
                        _selectedConfig.systemTopology.dwOpMode = IgfxDH.DataHandler.get_ModeTypeFromOpmode(opMode, noOfDisplays,
                                                                                                                   (igfxDHLib.CUI_COLLAGE_TYPE)_selectedConfig.systemTopology.collageConfig.dwCollageLayout);
                        AddOrRemoveDisplayInfoInSelConfig(noOfDisplays);

                        PopulateDisplayComboBoxes();
                        MakeDisplaycomboBoxesSelection();
                    }

                    this._isOpModeChangeInProgress = false;
                    UpdateSelectedConfigForAllDisplays();
                    this.ResetAdvancedDisplaySettings();
                    PopulateAndSelectDisplaySelectionCombo();

                    UpdateMonitorLayout();
                    MultipleDisplaysWindowInstance.OnConfigurationChanged();

                    //  set default rotation state to Landscape for a display when switched to a multiple display mode from single
                    if (0 != (_selectedConfig.systemTopology.dwOpMode & 3840) && 0 == (_currentConfig.systemTopology.dwOpMode & 3840)) {
                        for (UInt32 Count = 0;Count < Constants.MAX_DISPLAYS;Count++) {
                            _selectedConfig.systemTopology.pathInfo[Count].modeInfo.wRotation = 8;
                        }
                    }
                    UpdateApplyCancelSaveButtons(true);
                }
            } catch (Exception) {
                this._isOpModeChangeInProgress = false;
            }
        }

        /// <summary>
        /// In a collage mode, a layout of 0 becomes horizontal and any existing non-zero layout is
        /// kept.
        /// </summary>
        void SetCollageLayout(igfxDHLib.OPMODE opmode) {
            if (!Utils.IsCollageMode(opmode)) {
                // this is required to avoid unecessary restart
                this._selectedConfig.systemTopology.collageConfig.dwCollageLayout = 0;
                return;
            }

            if (this._selectedConfig.systemTopology.collageConfig.dwCollageLayout == 0) {
                this._selectedConfig.systemTopology.collageConfig.dwCollageLayout = (uint)igfxDHLib.CUI_COLLAGE_TYPE.CUI_COLLAGE_HORIZONTAL;
            }
        }

        /// <summary>
        /// Resizes the selected path list to selectedNoOfDisplays. Shrinking clears the target ids
        /// past the new count. Growing keeps each existing path's combo choice, then fills new
        /// paths from candidates, taking devices present in the current configuration first.
        /// dwNumOfPaths is always set to the new count at the end.
        /// </summary>
        private void AddOrRemoveDisplayInfoInSelConfig(UInt32 selectedNoOfDisplays) {
            if (selectedNoOfDisplays > this._selectedConfig.systemTopology.dwNumOfPaths) {
                List<UInt32> availableDiplayIds = new List<UInt32>();

                int Count = 0;// when changing combination from two to three diasplay so collecting first devices of created two sets
                for (Count = 0;Count < Constants.MAX_DISPLAYS && Count < this._appliedDeviceOptions.Count;Count++) {
                    if (!availableDiplayIds.Contains(this._appliedDeviceOptions[Count])) {
                        availableDiplayIds.Add(this._appliedDeviceOptions[Count]);
                    }
                }

                // Every slot's options are added as candidates only when fewer than MAX_DISPLAYS
                // devices were applied.
                if (this._appliedDeviceOptions.Count < Constants.MAX_DISPLAYS) {
                    for (Count = 0;Count < Constants.MAX_DISPLAYS;Count++) {
                        for (int DevCount = 0;DevCount < Constants.MAX_DISPLAYS && DevCount < this._deviceOptions[Count].Count;DevCount++) {
                            if (!availableDiplayIds.Contains(this._deviceOptions[Count][DevCount])) {
                                availableDiplayIds.Add(this._deviceOptions[Count][DevCount]);
                            }
                        }
                    }
                }

                // The loop stops at the first slot with no valid combo selection. Count then marks
                // the first path to fill.
                for (Count = 0;Count < this._selectedConfig.systemTopology.dwNumOfPaths &&
                (this._deviceCombos[Count].SelectedIndex < this._deviceOptions[Count].Count && this._deviceCombos[Count].SelectedIndex != -1);Count++) {
                    this._selectedConfig.systemTopology.pathInfo[Count].dwTargetId = this._deviceOptions[Count][_deviceCombos[Count].SelectedIndex];
                    availableDiplayIds.Remove(this._selectedConfig.systemTopology.pathInfo[Count].dwTargetId);
                }

                int totalAdditionalDisplays = availableDiplayIds.Count;
                int currConfigDevIndex = 0;

                // A device found in the current configuration is removed from the list, so the
                // next candidate slides into the same index and the index doesn't advance.
                // totalAdditionalDisplays tracks the shrinking size. For example, candidates [X,
                // Y] with only Y in the current configuration give X skipped, then Y placed and
                // removed.
                while (Count < selectedNoOfDisplays && currConfigDevIndex < totalAdditionalDisplays) {
                    if (-1 != Utils.GetDisplayIndexInCurrentConfig(availableDiplayIds[currConfigDevIndex], this._currentConfig)) {
                        this._selectedConfig.systemTopology.pathInfo[Count].dwTargetId = availableDiplayIds[currConfigDevIndex];
                        UpdateSelectedConfigwithCurrentConfig(Count, Utils.GetDisplayIndexInCurrentConfig(availableDiplayIds[currConfigDevIndex], this._currentConfig));
                        availableDiplayIds.Remove(availableDiplayIds[currConfigDevIndex]);
                        Count++;
                        totalAdditionalDisplays--;
                    } else {
                        currConfigDevIndex++;
                    }
                }

                //Add the devices not available in current config
                for (int AddDevCount = 0;Count < selectedNoOfDisplays && AddDevCount < availableDiplayIds.Count;AddDevCount++, Count++) {
                    this._selectedConfig.systemTopology.pathInfo[Count].dwTargetId = availableDiplayIds[AddDevCount];
                    UpdateSelectedConfigwithCurrentConfig(Count, AddDevCount);
                }
            } else if (selectedNoOfDisplays < this._selectedConfig.systemTopology.dwNumOfPaths) {
                for (uint Count = selectedNoOfDisplays;Count < this._selectedConfig.systemTopology.dwNumOfPaths;Count++) {
                    this._selectedConfig.systemTopology.pathInfo[Count].dwTargetId = 0;
                }
            }

            this._selectedConfig.systemTopology.dwNumOfPaths = selectedNoOfDisplays;
        }

        /// <summary>
        /// Single maps to 1 and clone to 2. Multi-display modes use lastSelectedNumPaths, which is
        /// raised to MIN_MULTIPLE_DISP if it is lower, changing the field itself. Any other op mode
        /// gives 0.
        /// </summary>
        private UInt32 GetSelectedNumberOfDisplays() {
            uint noOfDisplays = 0;
            switch (this.CurrentSelectedOpMode()) {
                case igfxDHLib.OPMODE.OPMODE_SINGLE:
                    noOfDisplays = 1;
                    break;
                case igfxDHLib.OPMODE.OPMODE_CLONE:
                    noOfDisplays = 2;
                    break;
                case igfxDHLib.OPMODE.OPMODE_EXTENDED:
                case igfxDHLib.OPMODE.OPMODE_CUSTOM:
                case igfxDHLib.OPMODE.OPMODE_COLLAGE:
                case igfxDHLib.OPMODE.OPMODE_HYBRID:
                    if (Constants.MIN_MULTIPLE_DISP > lastSelectedNumPaths) {
                        lastSelectedNumPaths = Constants.MIN_MULTIPLE_DISP;
                    }
                    noOfDisplays = lastSelectedNumPaths;
                    break;
            }

            return noOfDisplays;
        }

        /// <summary>
        /// Enforces a unique, supported device combination after the choice in slot comboBoxIndex.
        /// It returns true when it changed other selections or no exact supported match existed.
        /// Single mode returns false at once.
        /// </summary>
        private Boolean MakeDisplaySelectionValid(UInt32 comboBoxIndex) {
            Boolean conflictFound = false;
            if (igfxDHLib.OPMODE.OPMODE_SINGLE == CurrentSelectedOpMode())  // single mode: no need of further processing
            {
                return conflictFound;
            }

            //Create array for numDisplays populated with selected displays
            UInt32[] devs = new UInt32[Constants.MAX_DISPLAYS];
            int dupDevice = -1;
            int numSelectedDevs = 0;

            // Slots with no selection, the None item or an index past the options count as device
            // 0. Any other slot holding the same device as comboBoxIndex is recorded as the
            // duplicate, and the last such slot wins.
            for (UInt32 i = 0;i < Constants.MAX_DISPLAYS;i++) {
                if (-1 == _deviceCombos[(int)i].SelectedIndex
                    || _deviceCombos[(int)i].SelectedItem.Equals(Utils.LoadResource("NoneDisplay"))
                    || _deviceCombos[(int)i].SelectedIndex >= this.SupportedConfig.dwAvailDev
                    || _deviceCombos[(int)i].SelectedIndex >= _deviceOptions[(int)i].Count) {
                    devs[i] = 0;
                } else {
                    devs[i] = _deviceOptions[(int)i][_deviceCombos[(int)i].SelectedIndex];
                    numSelectedDevs++;

                    if (i != comboBoxIndex && _deviceCombos[(int)comboBoxIndex].SelectedIndex >= 0 && _deviceCombos[(int)comboBoxIndex].SelectedIndex < this._deviceOptions[(int)comboBoxIndex].Count &&
                        devs[i] == _deviceOptions[(int)comboBoxIndex][_deviceCombos[(int)comboBoxIndex].SelectedIndex]) {
                        dupDevice = (int)i;
                    }
                }
            }

            // The duplicate slot takes the target id that _selectedConfig holds for comboBoxIndex.
            // For example, with slot 0 on A and slot 1 on B, choosing A in slot 1 moves slot 0 to
            // B if the config still holds B there.
            if (-1 != dupDevice) {
                this._isDisplaySelValInProgress = true;
                _deviceCombos[dupDevice].SelectedIndex =
                    _deviceOptions[dupDevice].IndexOf(_selectedConfig.systemTopology.pathInfo[comboBoxIndex].dwTargetId);
                devs[dupDevice] = _selectedConfig.systemTopology.pathInfo[comboBoxIndex].dwTargetId;
                this._isDisplaySelValInProgress = false;
                conflictFound = true;
            }

            // After a valid pass, the search is skipped when the mode's supported-configuration
            // count equals MathUtils.NumberOfPermutations of the available devices over the paths,
            // or when the number of selected devices differs from the path count.
            if (_isValidConfigs) {    // check if na to na and current till at least one configuration is active is not required
                if (SupportedConfig.OpModeDeviceConfigMap.ContainsKey(_selectedConfig.systemTopology.dwOpMode) && SupportedConfig.OpModeDeviceConfigMap[_selectedConfig.systemTopology.dwOpMode].Count
                    == MathUtils.NumberOfPermutations(SupportedConfig.dwAvailDev, _selectedConfig.systemTopology.dwNumOfPaths)) {
                    return conflictFound;
                } else if (numSelectedDevs != _selectedConfig.systemTopology.dwNumOfPaths) {
                    return conflictFound;
                }
            }

            bool applyCurrentSettings = false;
            List<igfxDHLib.CUI_DEVICE_CONFIG> tempDevConfigs = new List<igfxDHLib.CUI_DEVICE_CONFIG>();
            if (this.SupportedConfig.OpModeDeviceConfigMap.ContainsKey(this._selectedConfig.systemTopology.dwOpMode)) {
                tempDevConfigs.AddRange(this.SupportedConfig.OpModeDeviceConfigMap[this._selectedConfig.systemTopology.dwOpMode]);
                // An exact match on every slot, with zeros included, means the selection is
                // already supported. Otherwise, configurations with a different device at
                // comboBoxIndex are dropped, and Count-- re-tests the entry that shifts into the
                // removed position.
                for (int Count = 0;Count < tempDevConfigs.Count;Count++) {
                    int DevCount = 0;

                    // Check if a device configuration is selectable. A device configuration is selectable wrt display at index
                    // comboBoxIndex when the device at index comboBoxIndex is same as selected device at that index and other
                    // valid devices are unique.
                    for (DevCount = 0;DevCount < Constants.MAX_DISPLAYS;DevCount++) {
                        if (devs[DevCount] != tempDevConfigs[Count].DispDev[DevCount]) {
                            break;
                        }
                    }
                    // If all the devices match, the selected configuration is already a supported one.
                    if (Constants.MAX_DISPLAYS == DevCount) {
                        applyCurrentSettings = true;
                        break;
                    }

                    if (tempDevConfigs[Count].DispDev[comboBoxIndex] != devs[comboBoxIndex])  // Device at comboBoxIndex is not same; not selectable
                    {
                        tempDevConfigs.RemoveAt(Count);
                        Count--;
                    }

                }
            }

            if (applyCurrentSettings) {
                return conflictFound;
            }
            conflictFound = true;
            int defaultRecConfig = 0;   // default applicable configuration index
            // Only after a failed pass does this pick a preferred configuration. It is the first
            // remaining one matching _selectedConfig at a slot other than comboBoxIndex, and
            // tempConfigCount isn't reset between slots, so the scan resumes where it stopped.
            if (!_isValidConfigs) {
                int tempConfigCount = 0;
                for (int devCount = 0;devCount < Constants.MAX_DISPLAYS - 1;devCount++) {
                    if (devCount != comboBoxIndex) {
                        for (;tempConfigCount < tempDevConfigs.Count;tempConfigCount++) {
                            if (_selectedConfig.systemTopology.pathInfo[devCount].dwTargetId == tempDevConfigs[tempConfigCount].DispDev[devCount]) {
                                defaultRecConfig = tempConfigCount;
                                break;
                            }
                        }
                    }
                }
            }

            this._isDisplaySelValInProgress = true;
            // Each combo is set from the chosen configuration. A slot whose device isn't in its
            // options gets index Count, which in slot 2 is the None item.
            for (int Count = 0;Count < Constants.MAX_DISPLAYS && tempDevConfigs.Count > 0;Count++) {
                if (_deviceOptions[Count].IndexOf((uint)tempDevConfigs[0].DispDev[Count]) != -1) {
                    _deviceCombos[Count].SelectedIndex = _deviceOptions[Count].IndexOf((uint)tempDevConfigs[defaultRecConfig].DispDev[Count]);
                } else {
                    _deviceCombos[Count].SelectedIndex = _deviceOptions[Count].Count;
                }
            }

            // After a failed pass, a single-path configuration takes slot 0's device and switches
            // the UI to single mode.
            if (_selectedConfig.systemTopology.dwNumOfPaths == 1 && !_isValidConfigs) // reset mode exceptional case
            {
                _selectedConfig.systemTopology.pathInfo[0].dwTargetId = _deviceOptions[0][_deviceCombos[0].SelectedIndex];
                SelectOpMode(igfxDHLib.OPMODE.OPMODE_SINGLE);
            }

            // check if no configuration found for the given preferred user choice
            if (tempDevConfigs.Count == 0) {
                // #In order to remove an item from cui_dispaly_flags we need to update its dwNumOfPaths
                _isValidConfigs = false;
                this._selectedConfig.systemTopology.dwNumOfPaths--;
                if (this._selectedConfig.systemTopology.dwNumOfPaths == 1) {// single mode
                    this._selectedConfig.systemTopology.dwOpMode = 1;
                } else {
                    this._selectedConfig.systemTopology.dwOpMode = IgfxDH.DataHandler.get_ModeTypeFromOpmode(CurrentSelectedOpMode(), _selectedConfig.systemTopology.dwNumOfPaths,
                                                                                                                  (igfxDHLib.CUI_COLLAGE_TYPE)this._selectedConfig.systemTopology.collageConfig.dwCollageLayout);
                }
                MakeDisplaySelectionValid(comboBoxIndex);
            } else {
                _isValidConfigs = true;
            }
            this._isDisplaySelValInProgress = false;

            return conflictFound;
        }

        /// <summary>
        /// Two modes count as equal when their source width and height, refresh rate, rotation and
        /// progressive flag match. Other fields of CUI_MODE_INFO are ignored.
        /// </summary>
        private bool isModeInfoSame(igfxDHLib.CUI_MODE_INFO sourceMode, igfxDHLib.CUI_MODE_INFO targetMode) {
            return (sourceMode.wSourceX == targetMode.wSourceX)
                && (sourceMode.wSourceY == targetMode.wSourceY)
                && (sourceMode.wRefreshRate == targetMode.wRefreshRate)
                && (sourceMode.wRotation == targetMode.wRotation)
                && (sourceMode.bIsProgressive == targetMode.bIsProgressive);
        }
    }
}
