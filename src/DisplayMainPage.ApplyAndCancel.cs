/*
 * Handles the display page's edit-then-commit cycle: the scaling, override-scaling, identify and
 * app-bar callbacks edit _selectedConfig, the pending topology, while _currentConfig mirrors what
 * was last sent to the driver. Apply sends _selectedConfig through DisplayConfig.SetConfig only
 * when CompareConfigs finds a difference, then shows a confirmation dialog. Depending on the
 * answer, it either refreshes the backups (custom scaling, advanced HDMI, bezel, color, audio,
 * wireless, profiles) or rolls everything back from copies taken at the start of the apply. Cancel
 * restores the same pieces from those backups without a dialog. Most entry points end by
 * refreshing the preview and the Apply, Cancel and Save buttons, and several catch and discard
 * exceptions so that the button update after them still runs.
 */
namespace GfxUI.Display
{
    using GfxUI.CustomControls;
    using GfxUI.DataHandler;
    using igfxDHLib;
    using MetroIntelGenericUIFramework;
    using MetroIntelGenericUIFramework.Common;
    using MetroIntelGenericUIFramework.CustomControls;
    using MetroIntelGenericUIFramework.UserControls;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;


        public partial class DisplayMainPage : MainPage
        {
            /// <summary>
            /// Scaling Selection Changed callback function 
            /// </summary>
            private void ScalingSelectionChanged()
            {
                // The returned string is the localized label of the selected scaling option;
                // Utils.GetScalingValue maps it to the numeric compensation mode stored below.
                string selectedScaling = DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.scalingControl.CurrentSelected();

                // With no selection there is nothing to map, so the pending config, preview and
                // buttons are left untouched.
                if (null == selectedScaling)
                    return;

                // Only the pending config for the selected display is changed here; the driver is
                // not touched until Apply.
                _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation = Utils.GetScalingValue(selectedScaling);

                if (_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation == (int)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM)
                {
                    //Custom Scaling selected -> Allow user to adjust X and Y
                    IntelSlider customScalingHorizontalSlider = DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider;
                    // The sliders start from the custom X and Y values already stored for this
                    // path, so switching to custom scaling shows the last stored values rather
                    // than a default.
                    customScalingHorizontalSlider.Value = Convert.ToDouble(_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomX);
                    // Both axes use a 0 to 100 range in whole steps; CancelCustomScaling later
                    // writes the backed-up values back into these same sliders.
                    customScalingHorizontalSlider.Minimum = 0;
                    customScalingHorizontalSlider.Maximum = 100;
                    customScalingHorizontalSlider.TickFrequency = 1;

                    IntelSlider customScalingVerticalSlider = DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider;
                    customScalingVerticalSlider.Value = Convert.ToDouble(_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomY);
                    customScalingVerticalSlider.Minimum = 0;
                    customScalingVerticalSlider.Maximum = 100;
                    customScalingVerticalSlider.TickFrequency = 1;
                }

                //Do not show OverrideScaling option for these scaling values or if only one GPU scaling is supported
                if (_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation == (int)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM || _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCompensation == (int)igfxDHLib._CUI_ASPECT_RATIO.CUI_CP_USE_MDS || isOnlyOneGPUScalingSupported)
                {
                    // Both the check box and its grid are collapsed together, so no override
                    // control stays on screen for custom scaling, for CUI_CP_USE_MDS, or when
                    // isOnlyOneGPUScalingSupported is set.
                    DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingCheckBox.Visibility = Visibility.Collapsed;
                    DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingGrid.Visibility = Visibility.Collapsed;
                }
                //Else show option to check for Override Scaling
                else
                {
                    // When override scaling is not supported, this branch leaves the two controls
                    // at whatever visibility they already had.
                    if(Utils.isOverrideScalingSupported())
                    {
                        DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingGrid.Visibility = Visibility.Visible;
                        DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingCheckBox.Visibility = Visibility.Visible;
                        // The check box reflects the pending path's overrideScaling, so switching
                        // scaling modes does not reset an override the user already chose.
                        DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingCheckBox.IsChecked = _OVERRIDE_SCALING.OVERRIDE_OVERRIDE_SCALE == _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].overrideScaling ? true : false;
                    }
                }

                // The preview is redrawn from the edited pending config, and the buttons are
                // enabled because the config now differs from what was applied.
                UpdatePreview();
                UpdateApplyCancelSaveButtons(true);
            }

            /// <summary>
            /// Override Scaling Selection callback 
            /// </summary>
            private void OverrideScalingSelectionChanged()
            {
                // IsChecked is a nullable bool, so a null state falls into the else branch and
                // counts as an override.
                if (DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingCheckBox.IsChecked == false)
                {
                    _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].overrideScaling = _OVERRIDE_SCALING.NO_OVERRIDE_SCALE;
                }
                else
                {
                    _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].overrideScaling = _OVERRIDE_SCALING.OVERRIDE_OVERRIDE_SCALE;
                }

                // The preview is not redrawn here; only the pending path's override flag and the
                // button state change.
                UpdateApplyCancelSaveButtons(true);
            }

            /// <summary>
            /// MainPage Loaded callback
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void DisplayMainPageLoaded(object sender, RoutedEventArgs e)
            {
                // Add effect images in this method. As if gets added to constructor, main window throws exception
                //landscape
                landscapeNavEffect.Source = global::Resources.GfxImages.GetImageSource("Navigation_Menu_effect");
                // Start-up menu choice: the multiple-displays flag takes priority over the
                // DP-topology flag, and each applies only when its page exists in menuoptions;
                // otherwise the first menu entry is shown.
                if (MainWindow.bMultipledisplayonly && menuoptions.Contains(multipleDisplaysString))
                {
                    MenuSelectionChanged(menuoptions.IndexOf(multipleDisplaysString));
                }
                else if (MainWindow.bDpTopologyonly && menuoptions.Contains(DPTopologyString))
                {
                    // The DP-topology page starts with Apply, Cancel and Save disabled before the
                    // page is selected.
                    UpdateApplyCancelSaveButtons(false);
                    MenuSelectionChanged(menuoptions.IndexOf(DPTopologyString));
                }
                else
                {
                    MenuSelectionChanged(0);
                }

                // The layout is set from the main window's orientation before the first-time
                // initialisation below, and again on every later load.
                RotationChanged(MainWindow.IsLandscape);

                // On a later load the callbacks are already registered, so only the profiles and
                // color page are reloaded and the buttons are reset to disabled.
                if (initializedFlag)
                {
                    InitDisplayProfiles();
                    //GfxDataHandler gets reinitialized, hence we need to reload the Color page
                    DisplaySettingsWindowInstance.DisplayColorControlInstance.ReloadColorControls(false);
                    UpdateApplyCancelSaveButtons(false);

                    return;
                }

                // Any exception from callback registration or profile loading is discarded, so the
                // button setup and initializedFlag below are reached even when initialisation
                // fails.
                try
                {
                    RegisterCallBacks();
                    InitDisplayProfiles();
                }
                catch (Exception)
                {
                }

                UpdateApplyCancelSaveButtons(false);
                // The restore-defaults button goes through appBar.EnableButton and then has
                // IsEnabled set false by UpdateButton, so it starts unclickable until something
                // turns it back on.
                appBar.EnableButton(restoreDefaultsButton);
                UpdateButton(restoreDefaultsButton, false);
                // Setting the flag last makes the next load take the short reload branch above.
                initializedFlag = true;
            }

            /// <summary>
            /// Overwrite Preview function for Display
            /// </summary>
            private void UpdatePreview()
            {
                // Make sure the page is here
                if (-1 == DisplaySelectedIndex)
                    return;

                //Getting Device Info to fill PPNDValues crtc resolution and preferred resolution values
                uint devId = _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].dwTargetId;

                // One-element arrays give ref targets for GetDeviceInfo; the first is filled for
                // the selected display, the second for the display on path 0.
                _CUI_DEVICE_INFO[] deviceInfo = new _CUI_DEVICE_INFO[1];
                DisplayConfig.GetDeviceInfo(devId, ref deviceInfo[0]);

                _CUI_DEVICE_INFO[] firstPathDevInfo = new _CUI_DEVICE_INFO[1];
                // The MIPI check below uses path 0's device, while the swap applies to the
                // selected path.
                DisplayConfig.GetDeviceInfo(_selectedConfig.systemTopology.pathInfo[0].dwTargetId, ref firstPathDevInfo[0]);

                // Changing NativeMode H and V values only for MIPI Monitor and WinT and above OS
                if (Utils.IsWinTOrAbove() && (1 == firstPathDevInfo[0].bIsMIPI) && (164u & _selectedConfig.systemTopology.dwOpMode) != 0 && deviceInfo[0].NativeMode.vmHzRes > deviceInfo[0].NativeMode.vmVtRes)
                { 
                    // All four conditions above must hold: OS at or above the WinT check, path 0's
                    // device reported as MIPI, a dwOpMode bit within the 164u mask, and a native
                    // mode wider than tall. Path 0's rotation must also equal 1 or 4.
                    if (1 == _selectedConfig.systemTopology.pathInfo[0].modeInfo.wRotation ||
                        4 == _selectedConfig.systemTopology.pathInfo[0].modeInfo.wRotation)
                    {
                        // The swap only happens while the source is narrower than tall, so running
                        // the preview again does not swap back. For example, 1080x1920 becomes
                        // 1920x1080, after which the condition is false.
                        if (_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wSourceX < _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wSourceY)
                        {
                            ushort temp = _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wSourceX;
                            _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wSourceX = _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wSourceY;
                            _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wSourceY = temp;
                            // The rotation is overwritten on the pending config itself, not a
                            // copy, so a later Apply sends the swapped size and this rotation.
                            _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.wRotation = 8;
                        }
                    }
                }
                // On older OSes the swap is applied to the native mode passed to the preview
                // instead of to the source size; connectorInfo is a shared field that this call
                // refills.
                if (!Utils.IsWinTOrAbove()) {
                    IgfxDH.DataHandler.get_ConnectorInfo(_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].dwTargetId,ref connectorInfo);
                    //  For non-WinT OSes, check only for Connector type CUI_CONNECTOR_TYPE_MIPI
                    if (Utils.CUI_CONNECTOR_TYPE_MIPI == connectorInfo.dwAttachedConnector && (164u & _selectedConfig.systemTopology.dwOpMode) != 0)
                    {
                        // For example, a native mode of 1080 horizontal by 1920 vertical is handed
                        // to the preview as 1920 by 1080. Only the local deviceInfo copy changes.
                        ushort tempHigh = deviceInfo[0].NativeMode.vmVtRes;
                        deviceInfo[0].NativeMode.vmVtRes = deviceInfo[0].NativeMode.vmHzRes;
                        deviceInfo[0].NativeMode.vmHzRes = tempHigh;
                    }
                }

                // The preview receives the pending path, the possibly swapped native mode, the
                // rotation currently applied for this device (from _currentConfig, not the pending
                // one) and whether the pending operating mode is collage.
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.UpdatePreviewForScaling(_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex], deviceInfo[0].NativeMode, true, GetCurrentAppliedRotationFor(devId), DisplayConfig.OpmodeFromModeType(_selectedConfig.systemTopology.dwOpMode) == OPMODE.OPMODE_COLLAGE);
            }

            /// <summary>
            /// Get current applied Rotation.
            /// </summary>
            /// <param name="u32DeviceId"> Device id</param>
            /// <returns>Valid Rotation</returns>
            private ushort GetCurrentAppliedRotationFor(uint u32DeviceId)
            {
                // Returns 8 when no applied path has this target id; if several paths match, the
                // last one in the array decides.
                ushort rotation = 8;
                foreach (CUI_PATH_INFO cuiPathInfo in _currentConfig.systemTopology.pathInfo)
                {
                    if (u32DeviceId == cuiPathInfo.dwTargetId)
                    {
                        rotation = cuiPathInfo.modeInfo.wRotation;
                    }
                }
                return rotation;
            }

            /// <summary>
            /// Close identity Windows
            /// </summary>
            private void CloseIdWindows()
            {
                // Only windows still loaded are closed, but the list is cleared in every case so
                // the next identify run starts empty.
                foreach (IdentityWindow idWindow in IdWindows)
                {
                    if (idWindow.IsLoaded)
                    {
                        idWindow.Close();
                    }
                }

                // Clearing after the loop avoids changing the collection while it is being
                // enumerated.
                IdWindows.Clear();
            }

            /// <summary>
            /// Show Idenitify's callback
            /// </summary>
            private void OnIdentifyButtonClick()
            {
                // Old identity windows are closed first so that repeated clicks do not stack
                // windows; any failure while building new ones is discarded.
                try
                {
                    CloseIdWindows();
                    // Every slot up to MAX_DISPLAYS is scanned, not only dwNumOfPaths, and a zero
                    // target id marks an empty slot. The id test uses the pending config, while
                    // the geometry comes from the applied config.
                    for (int i = 0; i < Constants.MAX_DISPLAYS; i++)
                    {
                        if (_selectedConfig.systemTopology.pathInfo[i].dwTargetId != 0)
                        {
                            IdentityWindow tempIdWindow = new IdentityWindow();

                            // Graphics.FromHwnd(IntPtr.Zero) gives the screen's DPI; pixel sizes
                            // are divided by it and multiplied by 96 to get WPF units. For
                            // example, 1920 px at 144 DPI gives 1920 / 144 * 96 = 1280.
                            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                            {
                                // For rotations 8 and 2 the source width and height map straight
                                // to the window; for other values they are swapped.
                                if (_currentConfig.systemTopology.pathInfo[i].modeInfo.wRotation == 8 ||
                                    _currentConfig.systemTopology.pathInfo[i].modeInfo.wRotation == 2)
                                {
                                    tempIdWindow.Height = Math.Round(((_currentConfig.systemTopology.pathInfo[i].modeInfo.wSourceY / g.DpiX) * 96f), 1);
                                    tempIdWindow.Width = Math.Round(((_currentConfig.systemTopology.pathInfo[i].modeInfo.wSourceX / g.DpiY) * 96f), 1);
                                }
                                else
                                {
                                    tempIdWindow.Width = Math.Round(((_currentConfig.systemTopology.pathInfo[i].modeInfo.wSourceY / g.DpiX) * 96f), 1);
                                    tempIdWindow.Height = Math.Round(((_currentConfig.systemTopology.pathInfo[i].modeInfo.wSourceX / g.DpiY) * 96f), 1);
                                }

                                // Position uses the path's desktop offsets, scaled by the same DPI
                                // factor, so each window sits on its own display.
                                tempIdWindow.Left = Math.Round(((_currentConfig.systemTopology.pathInfo[i].iLeft / g.DpiX) * 96f), 1);
                                tempIdWindow.Top = Math.Round(((_currentConfig.systemTopology.pathInfo[i].iTop / g.DpiY) * 96f), 1);
                                // The label is the one-based slot index, so slot 0 shows "1".
                                tempIdWindow.Identity = (i + 1).ToString();

                                if(Utils.IsRTL())
                                {
                                    tempIdWindow.Direction = FlowDirection.RightToLeft;
                                }

                                tempIdWindow.Title = "IDWindow" + (i + 1).ToString();

                                // The position, duration and preview calls come after all sizes
                                // and text are set, so the window opens with its final geometry.
                                tempIdWindow.SetPosition();
                                tempIdWindow.SetDuration(IdWindowDurationDefault);
                                tempIdWindow.PreviewId();
                            }

                            // Windows are tracked so CloseIdWindows can close them on the next
                            // click.
                            IdWindows.Add(tempIdWindow);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Update Identity Button status SC
            /// </summary>
            public void UpdateIdentifyButtonStatus()
            {
                // While a mode reset is in progress the button keeps its current visibility.
                if (_isResetModeInProgress)
                {
                    return;
                }

                try
                {
                    // Identify is offered only in extended mode, judged from the applied config.
                    igfxDHLib.OPMODE currentCUIOpMode = DisplayConfig.OpmodeFromModeType(_currentConfig.systemTopology.dwOpMode);
                    bool isIdentifyVisible = currentCUIOpMode == igfxDHLib.OPMODE.OPMODE_EXTENDED;

                    // Identify should be shown only if the selected paths match the current paths
                    if (_selectedConfig.systemTopology.dwNumOfPaths != _currentConfig.systemTopology.dwNumOfPaths)
                    {
                        // If the path counts differ, the pending layout does not match the screens
                        // being identified, so the button is hidden.
                        isIdentifyVisible = false;
                    }
                    else
                    {
                        // Paths are compared position by position. For example, pending [A, B]
                        // against applied [B, A] hides the button, even though the same displays
                        // are present.
                        for (int index = 0; index < _selectedConfig.systemTopology.dwNumOfPaths; index++)
                        {
                            if (_selectedConfig.systemTopology.pathInfo[index].dwTargetId != _currentConfig.systemTopology.pathInfo[index].dwTargetId)
                            {
                                isIdentifyVisible = false;
                            }
                        }
                    }

                    // Set Display Page's Identify
                    MultipleDisplaysWindowInstance.identifyButton.Visibility = isIdentifyVisible ? Visibility.Visible : Visibility.Collapsed;
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Common apply clicked callback
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void appBar_AppButtonClick(object sender, RoutedEventArgs e)
            {
                // Events from anything other than an AppBarButton are ignored.
                AppBarButton button = e.OriginalSource as AppBarButton;

                if (button != null)
                {
                    // Buttons are told apart by comparing Tag with localized resource strings, so
                    // each tag must be set from the same resource key for its branch to match.
                    if (button.Tag.Equals(Utils.LoadResource("Apply")))
                    {
                        // Apply is sent to the DP topology viewer while it is visible; otherwise
                        // the common display apply runs.
                        if (dpTopologyViewer != null && dpTopologyViewerInstance.IsVisible)
                        {
                            dpTopologyViewerInstance.ApplyChanges();
                        }
                        else
                        {
                            OnApplyClicked();
                        }
                    }
                    else if (button.Tag.Equals(Utils.LoadResource("RestoreDefault")))
                    {
                        OnRestoreDefaultsClicked();
                    }
                    else if (button.Tag.Equals(Utils.LoadResource("Cancel")))
                    {
                        OnCancelClicked();
                    }
                    else if (button.Tag.Equals(Utils.LoadResource("AppBarSaveProfile")))
                    {
                        SaveDisplayProfile_Clicked();
                    }
                    else if (button.Tag.Equals(Utils.LoadResource("CustomModeLabelRemove")))
                    {
                        // The custom-resolution add and remove buttons, and the DP topology zoom
                        // and name buttons, pass their tag on to the page that owns them.
                        customResInstance.appBar_AppButtonClick(button.Tag);
                    }
                    else if (button.Tag.Equals(Utils.LoadResource("CustomModeAdd")))
                    {
                        customResInstance.appBar_AppButtonClick(button.Tag);
                    }
                    else if (button.Tag.Equals(Utils.LoadResource("ZoomIn")))
                    {
                        dpTopologyViewerInstance.appBar_AppButtonClick(button.Tag);
                    }
                    else if (button.Tag.Equals(Utils.LoadResource("ZoomOut")))
                    {
                        dpTopologyViewerInstance.appBar_AppButtonClick(button.Tag);
                    }
                    else if (button.Tag.Equals(Utils.LoadResource("WizardDPTopologyDisplayNames")))
                    {
                        dpTopologyViewerInstance.appBar_AppButtonClick(button.Tag);
                    }
                }
            }

            /// <summary>
            /// Cancel's Callback
            /// </summary>
            public void OnCancelClicked()
            {
                try
                {                    
                    // Pending custom X and Y are restored first, then advanced settings and color,
                    // so the driver gets the backed-up values before InitDeviceControls reloads
                    // the controls.
                    CancelCustomScaling();
                    CancelAdvancedDisplaySettings();
                    DisplaySettingsWindowInstance.DisplayColorControlInstance.OnCancelClicked();
                    //Restoring Collage option
                    if (_selectedConfig.systemTopology.collageConfig.dwEnableCollageMode != _currentConfig.systemTopology.collageConfig.dwEnableCollageMode)
                    {
                        // The collage-enable flag is pushed to the driver only when the pending
                        // value differs from the applied one.
                        bool enableCollage = Convert.ToBoolean(_currentConfig.systemTopology.collageConfig.dwEnableCollageMode);
                        DisplayConfig.SetCollageEnableStatus(ref enableCollage);
                    }

                    if (Utils.IsCollageMode(_currentConfig.systemTopology.dwOpMode))
                    {
                        // In collage mode, bezel values and bezel-correction status come back from
                        // the copies kept at the last successful apply and are written to the
                        // driver.
                        _currentConfig.systemTopology.collageConfig.bezelValues = _backupCurrentConfigBezelValues;
                        _currentConfig.systemTopology.collageConfig.dwEnableBezelCorrection = _backupCurrentConfigBezelEnabledStatus;

                        CUI_GET_CURRCONFIG_ARGS bezelConfig = _currentConfig;
                        IgfxDH.DataHandler.set_bezelValues(ref bezelConfig, 0);
                    }
                    // InitDeviceControls(0, false) reloads the page's controls, and the profile
                    // cancel then resets the profile state.
                    InitDeviceControls(0, false);
                    OnDisplayProfilesCancel();

                    if (null != WirelessDisplaySettingsTab)
                    {
                        WirelessDisplaySettingsTabInstance.OnCancel();
                    }

                    if (IsAudioInitialized())
                    {
                        AudioSettingsTab.OnCancel();
                    }

                    //Update DP topology page
                    if(IsdpTopologyViewerInitialized())
                    {
                        dpTopologyViewer.UpdateDPTopologyStatus();
                    }

                    // IsCollageClose is set false only for this call so that
                    // CloseOrCancelCollageUI takes its cancel branch, then set back to true so
                    // other callers get the close branch.
                    IsCollageClose = false;
                    CloseOrCancelCollageUI();

                    IsCollageClose = true;
                }
                catch (Exception)
                {
                }

                // Buttons are disabled even if a step above threw, since the pending edits are
                // treated as discarded.
                UpdateApplyCancelSaveButtons(false);
            }

            /// <summary>
            /// Closes or Cancels the collage the WPF Ui
            /// </summary>
            public void CloseOrCancelCollageUI()
            {
                // Identity windows are closed in both extended and collage modes.
                if (Utils.IsExtendedOrCollageMode(_currentConfig.systemTopology.dwOpMode))
                {
                    MultipleDisplaysWindowInstance.CloseIdWindows();
                }

                if (Utils.IsCollageMode(_currentConfig.systemTopology.dwOpMode))
                {
                    // IsCollageClose picks between closing and cancelling the collage UI;
                    // OnCancelClicked clears it around its own call.
                    if (IsCollageClose)
                    {
                        MultipleDisplaysWindowInstance.OnCollageClose();
                    }
                    else
                    {
                        MultipleDisplaysWindowInstance.OnCollageCancel();
                    }
                }
            }

            /// <summary>
            /// Function to know whether any display parameter was changed SC
            /// </summary>
            /// <returns></returns>
            public bool IsDisplayParameterChanged()
            {
                // True when CompareConfigs (with its third argument true) reports that the pending
                // and applied configs differ.
                if(!Utils.CompareConfigs(_selectedConfig, _currentConfig, true))
                {
                    return true;
                }

                return false;
            }
            /// <summary>
            /// Common apply callback
            /// </summary>
            public void OnApplyClicked()
            {
                // Deep copies of the applied config and the custom scaling backup are taken before
                // anything changes, so a "No" answer can restore both.
                CUI_GET_CURRCONFIG_ARGS backupDisplayConfigSettings = new CUI_GET_CURRCONFIG_ARGS();
                Utils.CloneConfig(_currentConfig, ref backupDisplayConfigSettings);

                _CUI_ASPECT_OPTIONS[] backupCustomScalingDataBackup = new _CUI_ASPECT_OPTIONS[Constants.MAX_DISPLAYS];
                CloneCustomScalingData(backupCustomScalingData, ref backupCustomScalingDataBackup);

                // bApplyInProgress is cleared only at the end of the valid-audio path. If audio
                // validation fails or an exception is thrown first, the flag stays set and the
                // button update at the end is skipped.
                bApplyInProgress = true;

                try
                {
                    bool IsAudioSettingsValid = HandleAudiopageApply();
                    if (IsAudioSettingsValid)
                    {
                        // bCurrentSourceCUI is true for the whole apply and is reset together with
                        // bApplyInProgress.
                        bCurrentSourceCUI = true;

                        if (null != MultipleDisplaysWindowInstance)
                        {
                            MultipleDisplaysWindowInstance.UpdateSettingsBeforeApply();
                        }

                        SetAdvancedDisplaySettings(_advancedHDMISettings);

                        // Outside collage mode, a changed collage-enable flag is pushed back to
                        // the driver using the applied value, and the applied collage config is
                        // copied into the pending one, so the comparison below does not see a
                        // collage difference.
                        if (!Utils.IsCollageMode(_selectedConfig.systemTopology.dwOpMode))
                        {
                            if (_selectedConfig.systemTopology.collageConfig.dwEnableCollageMode != _currentConfig.systemTopology.collageConfig.dwEnableCollageMode)
                            {
                                bool enableCollage = Convert.ToBoolean(_currentConfig.systemTopology.collageConfig.dwEnableCollageMode);
                                DisplayConfig.SetCollageEnableStatus(ref enableCollage);
                                _selectedConfig.systemTopology.collageConfig = _currentConfig.systemTopology.collageConfig;
                            }
                        }

                        string queryToBeShown;
                        GfxMessageBoxButton fButtonChoice;
                        bool bNeglectEsc;
                        List<string> okList;
                        string headerMessage;
                        string applyButtonRevertheaderMessage;

                        // The default prompt joins the two generic confirmation strings; the
                        // branches below may replace it.
                        queryToBeShown = null;
                        queryToBeShown += Utils.LoadResource("ApplyButtonConfirmationMessage1") + Utils.LoadResource("ApplyButtonConfirmationMessage2");
                        // When collage mode is pending but its enable flag is 0, the prompt is
                        // replaced with a collage message and the multiple-displays page is
                        // switched to the applied mode: extended, clone, or single as the
                        // fallback.
                        if (Utils.IsCollageMode(_selectedConfig.systemTopology.dwOpMode) && _selectedConfig.systemTopology.collageConfig.dwEnableCollageMode == 0)
                        {
                            if (Utils.IsExtendedMode(_currentConfig.systemTopology.dwOpMode))
                            {
                                queryToBeShown = Utils.LoadResource("ApplyButtonConfirmationMessageCollage2")
                                    + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
                                MultipleDisplaysWindowInstance.SelectOpmode(Utils.LoadResource("ExtendedDisplayMode"));

                            }
                            else if (Utils.IsCloneMode(_currentConfig.systemTopology.dwOpMode))
                            {
                                queryToBeShown = Utils.LoadResource("ApplyButtonConfirmationMessageCollage2")
                                    + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
                                MultipleDisplaysWindowInstance.SelectOpmode(Utils.LoadResource("CloneDisplayMode"));

                            }
                            else
                            {
                                queryToBeShown = Utils.LoadResource("ApplyButtonConfirmationMessageCollage1")
                                    + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
                                MultipleDisplaysWindowInstance.SelectOpmode(Utils.LoadResource("SingleDisplayMode"));
                            }
                        }

                        fButtonChoice = GfxMessageBoxButton.YesNo;
                        bNeglectEsc = true;
                        okList = new List<string>(new string[] { Utils.LoadResource("Yes"), Utils.LoadResource("No") });

                        // Leaving hybrid mode gets a message with only an OK button, and Escape is
                        // not ignored for it.
                        if (Utils.IsHybridMode(_currentConfig.systemTopology.dwOpMode) && !Utils.IsHybridMode(_selectedConfig.systemTopology.dwOpMode))
                        {
                            queryToBeShown = Utils.LoadResource("ApplyButtonConfirmationMessage1");
                            fButtonChoice = GfxMessageBoxButton.OK;
                            okList = new List<string>(new string[] { Utils.LoadResource("OK") });
                            bNeglectEsc = false;
                        }


                        // The driver is written only when the configs differ, and _currentConfig
                        // is updated to match right away, before the user confirms.
                        if (!Utils.CompareConfigs(_selectedConfig, _currentConfig, true))
                        {
                            DisplayConfig.SetConfig(ref _selectedConfig, false);
                            Utils.CloneConfig(_selectedConfig, ref _currentConfig);
                        }
                        DisplaySettingsWindowInstance.DisplayColorControlInstance.OnApplyClicked();
                        

                        headerMessage = GfxUI.DataHandler.Settings.GetAppName();
                        applyButtonRevertheaderMessage = Utils.LoadResource("ApplyButtonRevertMessage");

                        if(null != WirelessDisplaySettingsTab)
                        {
                            WirelessDisplaySettingsTabInstance.OnApply();
                        }

                        // The dialog is raised after the new config is already active; its answer
                        // decides whether the change is kept or rolled back.
                        GfxMessageBoxResult result = GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, queryToBeShown, headerMessage, GfxMessageBoxImage.Question, fButtonChoice,
                                             okList, bNeglectEsc, 15, applyButtonRevertheaderMessage);
                        
                        // Yes and None both keep the change. Cancel keeps it only for the OK-only
                        // hybrid message, where it is the only way to close without pressing OK.
                        // Any other answer rolls back.
                        if (GfxMessageBoxResult.Yes == result || GfxMessageBoxResult.None == result || (GfxMessageBoxResult.Cancel == result && fButtonChoice == GfxMessageBoxButton.OK))
                        {
                            //Audio
                            if (IsAudioInitialized())
                            {
                                AudioSettingsTab.BackupCurrentSettings();
                                AudioSettingsTab.UpdateAudioPage();
                            }

                            // On acceptance the applied collage flag, bezel state, color, custom
                            // scaling and HDMI backups are refreshed, so a later Cancel returns to
                            // this state.
                            _currentConfig.systemTopology.collageConfig.dwEnableCollageMode = _selectedConfig.systemTopology.collageConfig.dwEnableCollageMode;
                            _backupCurrentConfigBezelEnabledStatus = _currentConfig.systemTopology.collageConfig.dwEnableBezelCorrection;
                            _backupCurrentConfigBezelValues = _currentConfig.systemTopology.collageConfig.bezelValues;
                            DisplaySettingsWindowInstance.DisplayColorControlInstance.UpdateBackup();
                            //Backup CuastomScaling Data
                            ResetBackupCustomScalingData(true);

                            // Update backup AdvancedHdmiSettings
                            CloneAdvancedDisplaySettings(_advancedHDMISettings, ref _backupAdvancedHDMISettings);

                            OnDisplayProfilesApply();

                            if (null != WirelessDisplaySettingsTab)
                            {
                                WirelessDisplaySettingsTabInstance.UpdateBackupValue();
                            }
                        }
                        else
                        {
                            // Rollback first undoes audio, color and advanced settings, then
                            // restores the collage flag to the value from before this apply.
                            if (IsAudioInitialized())
                            {
                                AudioSettingsTab.OnCancel();
                            }
                            DisplaySettingsWindowInstance.DisplayColorControlInstance.OnCancelClicked();
                            CancelAdvancedDisplaySettings();
                            if (_selectedConfig.systemTopology.collageConfig.dwEnableCollageMode != backupDisplayConfigSettings.systemTopology.collageConfig.dwEnableCollageMode)
                            {
                                bool enableCollage = Convert.ToBoolean(backupDisplayConfigSettings.systemTopology.collageConfig.dwEnableCollageMode);
                                DisplayConfig.SetCollageEnableStatus(ref enableCollage);
                            }

                            // The custom scaling backup from before this apply is restored, and
                            // CancelCustomScaling then writes those X and Y values into the
                            // pending config and the driver.
                            RestoreBackupCustomScalingData(backupCustomScalingDataBackup);
                            CancelCustomScaling();

                            // For each pending path that used custom scaling before the apply, and
                            // whose backup entry has the same device id, the saved X and Y are
                            // copied into the backup config, so the reverted config carries the
                            // old custom values.
                            for (uint i = 0; i < _selectedConfig.systemTopology.dwNumOfPaths; i++)
                            {
                                if ((int)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM == backupDisplayConfigSettings.systemTopology.pathInfo[i].modeInfo.systemCompensation.stCurrentCompensation.wCompensation &&
                                    backupCustomScalingData[i].dwDeviceID == backupDisplayConfigSettings.systemTopology.pathInfo[i].dwTargetId)
                                {
                                    backupDisplayConfigSettings.systemTopology.pathInfo[i].modeInfo.systemCompensation.stCurrentCompensation.wCustomX = (ushort)backupCustomScalingData[i].customScalingX.dwCustomActionCurrent;
                                    backupDisplayConfigSettings.systemTopology.pathInfo[i].modeInfo.systemCompensation.stCurrentCompensation.wCustomY = (ushort)backupCustomScalingData[i].customScalingY.dwCustomActionCurrent;
                                }
                            }

                            // The backup is written back to the driver, with true as SetConfig's
                            // second argument, only when it differs from the config applied above.
                            if (!Utils.CompareConfigs(backupDisplayConfigSettings, _currentConfig, true))
                            {
                                Utils.CloneConfig(backupDisplayConfigSettings, ref _currentConfig);
                                DisplayConfig.SetConfig(ref _currentConfig, true);
                            }

                            // The custom scaling backup is copied back again after
                            // CancelCustomScaling, so the stored backup matches the state from
                            // before this apply.
                            CloneCustomScalingData(backupCustomScalingDataBackup, ref backupCustomScalingData);
                            OnDisplayProfilesCancel();

                            if (null != WirelessDisplaySettingsTab)
                            {
                                WirelessDisplaySettingsTabInstance.OnCancel();
                            }
                        }

                        // The bezel control is refreshed whenever the resulting applied mode is
                        // collage, whether the change was kept or rolled back.
                        if (Utils.IsCollageMode(_currentConfig.systemTopology.dwOpMode))
                        {
                            MultipleDisplaysWindowInstance.UpdateBezelControl();
                        }

                        DisplaySettingsWindowInstance.DisplayColorControlInstance.ResetApplyGammaFlag();
                        bCurrentSourceCUI = false;
                        bApplyInProgress = false;
                    }
                }
                catch (Exception)
                {
                }

                // Buttons are refreshed only when the flag was cleared above, that is, when the
                // valid-audio path ran to its end.
                if(!bApplyInProgress)
                {
                    UpdateApplyCancelSaveButtons(false);
                }
            }

            /// <summary>
            /// Validates the audio page settings before apply
            /// </summary>
            /// <returns>true if the audio settings are valid</returns>
            private bool HandleAudiopageApply()
            {
                // Returns true when the audio page was never created, so apply is blocked only by
                // audio settings that exist and fail validation.
                bool IsAudioSettingsValid = true;
                if (IsAudioInitialized() && !AudioSettingsTab.ValidateAudioSettings())
                {
                    IsAudioSettingsValid = false;
                }

                return IsAudioSettingsValid;
            }

            /// <summary>
            /// CancelAdvancedDisplaySettings
            /// </summary>
            private void CancelAdvancedDisplaySettings()
            {
                // Copies the backup into the working settings, sends the backup to the driver and
                // refreshes the option controls, so the stored values, the driver and the UI all
                // match again.
                CloneAdvancedDisplaySettings(_backupAdvancedHDMISettings, ref _advancedHDMISettings);
                SetAdvancedDisplaySettings(_backupAdvancedHDMISettings);
                PopulateAdvancedOptions();
            }

            /// <summary>
            /// Common restore default's callback
            /// </summary>
            private void OnRestoreDefaultsClicked()
            {
                try
                {
                    // mIgnoreProfileSelection is set before the defaults are applied and is not
                    // cleared here.
                    mIgnoreProfileSelection = true;
                    // Only one page is reset: audio when its tab is visible, otherwise color;
                    // display profiles are reset in both cases.
                    if (IsAudioInitialized() && AudioSettingsTab.IsVisible)
                    {
                        AudioSettingsTab.RestoreAudioDefaults();
                    }
                    else
                    {
                        DisplaySettingsWindowInstance.DisplayColorControlInstance.OnRestoreDefaultsClicked();
                    }
                    OnDisplayProfilesRestoreDefaults();

                }
                catch (Exception)
                {
                }

                // The restore-defaults button is disabled even when a step above threw.
                UpdateButton(restoreDefaultsButton, false);
            }

            /// <summary>
            /// For each pending path, custom X and Y are reset from backupCustomScalingData at the
            /// same index. The driver is updated through FillAndSetCustomScaling only for paths
            /// whose applied scaling is custom. The backup entries must line up with path indexes,
            /// up to dwNumOfPaths.
            /// </summary>
            public void CancelCustomScaling()
            {
                //Retain the earlier custom scaling values of all display which was cancelled
                for (int i = 0; i < _selectedConfig.systemTopology.dwNumOfPaths; i++)
                {
                    _selectedConfig.systemTopology.pathInfo[i].modeInfo.systemCompensation.stCurrentCompensation.wCustomX = (ushort)backupCustomScalingData[i].customScalingX.dwCustomActionCurrent;
                    _selectedConfig.systemTopology.pathInfo[i].modeInfo.systemCompensation.stCurrentCompensation.wCustomY = (ushort)backupCustomScalingData[i].customScalingY.dwCustomActionCurrent;

                    if (_currentConfig.systemTopology.pathInfo[i].modeInfo.systemCompensation.stCurrentCompensation.wCompensation == (int)igfxDHLib._CUI_SCALING_MODE.CUI_SCALE_CUSTOM)
                    {
                        FillAndSetCustomScaling(i, backupCustomScalingData[i].customScalingX.dwCustomActionCurrent, backupCustomScalingData[i].customScalingY.dwCustomActionCurrent);
                    }
                }

                //Restore the slider values based on selected path earlier custom scaling values
                if (-1 != DisplaySelectedIndex)
                {
                    // For example, a backup of X 40 and Y 60 on the selected display sets the
                    // sliders to 40 and 60; with no display selected (-1) the sliders are left
                    // alone.
                    DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider.Value = Convert.ToDouble(_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomX);
                    DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider.Value = Convert.ToDouble(_selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomY);
                }

                // Buttons are disabled and the preview is redrawn from the restored pending
                // values.
                UpdateApplyCancelSaveButtons(false);
                UpdatePreview();
            }

            public override bool HomePageClicked()
            {
                // Returns true when leaving the page may go ahead: either nothing is pending,
                // because Apply is disabled, or the user agreed to discard the changes.
                bool cancelled = true;

                string query = Utils.LoadResource("SettingsNotApplied") + Utils.LoadResource("HomePageConfirmation");
                string whereFrom = GfxUI.DataHandler.Settings.GetAppName();
                GfxMessageBoxResult result = GfxMessageBoxResult.None;

                if (applyButton.IsEnabled)
                {
                    result = GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, query, whereFrom, GfxMessageBoxImage.Question, GfxMessageBoxButton.YesNo,
                        new List<string>() { Utils.LoadResource("Yes"), Utils.LoadResource("No") }, false, 0, string.Empty);
                    // No or Cancel keeps the user on the page with the edits intact.
                    if (GfxMessageBoxResult.No == result || GfxMessageBoxResult.Cancel == result)
                    {
                        cancelled = false;
                    }
                    else
                    {
                        // Agreeing discards the pending edits through the normal cancel path
                        // before leaving.
                        OnCancelClicked();
                        cancelled = true;
                    }
                }
                return cancelled;
            }

            /// <summary>
            /// Checks if Custom Resolution UI is initialized or not
            /// </summary>
            /// <returns></returns>
            private bool IscustomResInitialized()
            {
                // The custom-resolution page exists only once it has been opened, so layout
                // changes skip it until then.
                return (customRes != null ? true : false); 
            }

            /// <summary>
            /// Checks if Dp Topology UI is initialized or not
            /// </summary>
            /// <returns></returns>
            public bool IsdpTopologyViewerInitialized()
            {
                return (dpTopologyViewer != null ? true : false);
            }


            /// <summary>
            /// Checks if Wireless Display UI is initialized or not
            /// </summary>
            /// <returns></returns>
            private bool IsWirelessDisplaySettingsInitialized()
            {

                // Same null check for the wireless display tab.
                return (null != WirelessDisplaySettingsTab);
            }


            /// <summary>
            /// Rotation Change SC
            /// Response for orientation change
            /// </summary>
            /// <param name="isLandscape">isLandscape </param>
            public override void RotationChanged(bool isLandscape)
            {
                // In landscape the header gets an empty menu with no callback, because the side
                // menu list stays visible and handles navigation.
                ObservableCollection<string> options = new ObservableCollection<string>();
                if (isLandscape)
                {
                    headergrid.AddMenu(options, Utils.LoadResource("MainWindowDisplay"), null, 0);

                    DisplaySettingsWindowInstance.LandscapeUI();
                    MultipleDisplaysWindowInstance.LandscapeUI();
                    if (IsAudioInitialized())
                    {
                        AudioSettingsTab.LandscapeUI();
                    }
                    if (IscustomResInitialized())
                    {
                        customRes.LandscapeUI();
                    }

                    if(IsWirelessDisplaySettingsInitialized())
                    {
                        WirelessDisplaySettingsTab.LandscapeUI();
                    }

                    if (IsdpTopologyViewerInitialized())
                    {
                        dpTopologyViewer.LandscapeUI();
                    }

                    menuListControls.Visibility = Visibility.Visible;
                }
                else
                {
                    // In portrait the side list is collapsed, so its current selection is moved
                    // into the header menu; an option missing from menuoptions gives index -1.
                    string selectedOption = displayMenuList.CurrentSelected();
                    int selectedIndex = menuoptions.IndexOf(selectedOption);

                    // MenuSelectionChanged is passed as the header's callback so that portrait
                    // navigation reaches the same handler as the side list.
                    headergrid.AddMenu(menuoptions, Utils.LoadResource("MainWindowDisplay"), MenuSelectionChanged, selectedIndex);

                    DisplaySettingsWindowInstance.PortraitUI();
                    MultipleDisplaysWindowInstance.PortraitUI();
                    if (IsAudioInitialized())
                    {
                        AudioSettingsTab.PortraitUI();
                    }
                    if (IscustomResInitialized())
                    {
                        customRes.PortraitUI();
                    }

                    if(IsWirelessDisplaySettingsInitialized())
                    {
                        WirelessDisplaySettingsTab.PortraitUI();
                    }

                    if (IsdpTopologyViewerInitialized())
                    {
                        dpTopologyViewer.PortraitUI();
                    }

                    menuListControls.Visibility = Visibility.Collapsed;
                }
                // The preview is redrawn after the layout switch; UpdatePreview returns early when
                // no display is selected.
                UpdatePreview();
            }

            /// <summary>
            /// Update Button status
            /// </summary>
            /// <param name="appBarButton">button who's status needs to be updates.</param>
            /// <param name="bShow">decision to show or hide the button.</param>
            public static void UpdateButton(AppBarButton appBarButton, bool bShow)
            {
                // Only IsEnabled changes; the button stays visible either way.
                appBarButton.IsEnabled = bShow;
            }

            /// <summary>
            /// Updates status of Apply and Cancel button
            /// </summary>
            /// <param name="bShow"></param>
            public void UpdateApplyCancelSaveButtons(bool bShow)
            {
                // Apply, Cancel and Save are always set together from the same flag, so they are
                // enabled or disabled as one group.
                UpdateApplyAndCancelButtons(bShow);
                UpdateSaveButton(bShow);
            }
        }
    }
