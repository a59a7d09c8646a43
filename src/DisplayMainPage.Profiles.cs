/*
 * Runs the display page's profile workflow. It fills the profile combo boxes in the display
 * settings, multiple displays and audio views, loads a chosen profile into _selectedConfig and the
 * color and audio controls, and saves the current UI state as a profile. It also keeps the apply,
 * cancel and save buttons and the pinned-display mask in step with what is pending. Combo
 * selection changes go to displayProfileCombo_SelectionChanged, which reads the profile through
 * GetProfileData, fills any missing parts from current settings, and hands the result to the
 * user-profile or system-profile loader. mIgnoreProfileSelection and mProfileLoad stop selections
 * made by code from being handled as user choices, and mIgnoreSaveButtonUpdate blocks
 * UpdateSaveButton while a profile is being pushed into the controls. _currentConfig holds the
 * applied topology and _selectedConfig the pending one; most methods compare or copy between these
 * two.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using GfxUI.DataHandler;
using IgfxDH = GfxUI.DataHandler.IgfxDH;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Linq;
using System.Management;
using MetroIntelGenericUIFramework.UserControls;
using MetroIntelGenericUIFramework.CustomControls;

namespace GfxUI.Display
{
    public partial class DisplayMainPage : MainPage
    {
        /// <summary>
        /// Pairs each rotation flag value with its localized label. The resources are loaded once,
        /// when the class is first initialized.
        /// </summary>
        public static Utils.CIntStringPair[] RotationStrings = 
        {
            new Utils.CIntStringPair(8u,Utils.LoadResource("ZeroRotation")),
            new Utils.CIntStringPair(1u,Utils.LoadResource("90Rotation")),
            new Utils.CIntStringPair(2u,Utils.LoadResource("180Rotation")),
            new Utils.CIntStringPair(4u,Utils.LoadResource("270Rotation"))
        };

        public delegate void MenuItemSelectionDelegate();

        public static bool bIsMiracastSingleDisplay = false;
       
        /// <summary>
        /// Pairs each scaling flag value with its localized label, in the order given here, loaded
        /// once at class initialization like RotationStrings.
        /// </summary>
        public static Utils.CIntStringPair[] ScalingStrings =
        {
            new Utils.CIntStringPair(64u,Utils.LoadResource("MaintainDisplayScaling")),
            new Utils.CIntStringPair(4u,Utils.LoadResource("MaintainAspectRatio")),
            new Utils.CIntStringPair(2u,Utils.LoadResource("FullScreenScaling")),
            new Utils.CIntStringPair(1u,Utils.LoadResource("CenterImage")),
            new Utils.CIntStringPair(8u,Utils.LoadResource("CustomizeAspectRatio")),
        };

        // flag used to indicate when the app is openning to prevent
        // an apply after making a mode change
        public static bool settingsAppliedExternally = false;
       
        /// <summary>
        /// Shows or hides apply and cancel together, so the two always share one state.
        /// </summary>
        public static void UpdateApplyAndCancelButtons(bool bShow)
        {
            UpdateButton(applyButton, bShow);
            UpdateButton(cancelButton, bShow);
        }

        /// <summary>
        /// Sets the save button for the profile selected in the visible combo. For current settings
        /// or any non-user profile, bShow is inverted: save is enabled only when bShow is false.
        /// For a user profile, save is enabled only when the profile stored on disk differs from
        /// what the UI now holds, compared over DisplayFeaturesMask. The hybrid-mode check comes
        /// last, so it overrides both branches.
        /// </summary>
        public void UpdateSaveButton(bool bShow)
        {

            // Set while a profile is being loaded into the controls, so the many intermediate
            // control changes do not toggle the button.
            if(mIgnoreSaveButtonUpdate)
            {
                return;
            }

            if (ProfileUtils.IsCurrentSettings(GetCurrentSelectedDisplayProfileName())
                || (!ProfileUtils.IsUserProfile(GetCurrentSelectedDisplayProfileName())))
            {
                saveButton.IsEnabled = !bShow;
            }
            else //User profile
            {
                // An empty name means no combo was visible or nothing was selected, so the button
                // keeps its previous state.
                if (!GetCurrentSelectedDisplayProfileName().Equals(""))
                {
                    // Reads the stored profile and builds a second profile from the live UI, then
                    // compares the two.
                    igfxDHLib._CUI_PROFILE_DATA profileData = new igfxDHLib._CUI_PROFILE_DATA();
                    Profiles.GetProfileData(GetCurrentSelectedDisplayProfileName(), ref profileData);

                    igfxDHLib._CUI_PROFILE_DATA newProfileData = new igfxDHLib._CUI_PROFILE_DATA();
                    UpdateDisplayInfoToProfile(ref newProfileData);

                    bool isSameAsCurrent = Profiles.CompareProfileData(ref newProfileData, ref profileData, DisplayFeaturesMask());

                    if (isSameAsCurrent)
                    {
                        saveButton.IsEnabled = false;
                    }
                    else
                    {
                        saveButton.IsEnabled = true;
                    }
                }
            }

            //if in hybrid mode, disable "Save Profile" button
            if (Utils.IsHybridMode(_selectedConfig.systemTopology.dwOpMode))
            {
                saveButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears initializedFlag when the page leaves the visual tree.
        /// </summary>
        private void MainPage_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            initializedFlag = false;
        }

        // Called from the Display Settings windows to update Custom Scaling for the selectdisplay
        // in case of cross resolutions.
        public void UpdateCustomScalingSliders(int deviceID, int scaling)
        {
            // Finds the path whose target id matches deviceID and stores the packed value there.
            // The low 16 bits become wCustomX and the high 16 bits become wCustomY; for example,
            // 0x00500064 gives X = 100 and Y = 80.
            for (int nIndex = 0; nIndex < _selectedConfig.systemTopology.dwNumOfPaths; nIndex++)
            {
                if (deviceID == _selectedConfig.systemTopology.pathInfo[nIndex].dwTargetId)
                {
                    // We will update hz slider by updating the curr scaling mode of selectedConfig
                    _selectedConfig.systemTopology.pathInfo[nIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomX = (ushort)(scaling & 0xFFFF);
                    _selectedConfig.systemTopology.pathInfo[nIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomY = (ushort)((scaling >> 16) & 0xFFFF);

                    // Backup custom scaling data is used to preserve custom scale data across restore Defaults
                    // So we need to update the scaling mode for restore defaults.
                    backupCustomScalingData[nIndex].customScalingX.dwCustomActionCurrent = _selectedConfig.systemTopology.pathInfo[nIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomX;
                    backupCustomScalingData[nIndex].customScalingY.dwCustomActionCurrent = _selectedConfig.systemTopology.pathInfo[nIndex].modeInfo.systemCompensation.stCurrentCompensation.wCustomY;

                    break;
                }
            }

            // The flag stays raised only while the two slider values are assigned, and is lowered
            // straight after.
            IsCustomScalingUpdateInProgress = true;

            // The sliders are moved only when the updated device is the one selected on the page;
            // otherwise only the config changes.
            if (deviceID == _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].dwTargetId)
            {
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.hzSlider.Value = scaling & 0xFFFF;
                DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.vtSlider.Value = (scaling >> 16) & 0xFFFF;
            }

            IsCustomScalingUpdateInProgress = false;


        }

        /// <summary>
        /// Resets both path trackers to the first path.
        /// </summary>
        private void ResetCurrAndPrevSelectedPaths()
        {
            _currentSelectedPath = 0;
            _previouseSelectedPath = 0;
        }

        /// <summary>
        /// This method API tak care the bandwidth restriction message in tooltip
        /// </summary>
        private void SetBandwidthRestrictionMsgInTooltip()
        {

            // Appends the bandwidth restriction text to the resolution tooltip only when the mode
            // flags equal exactly 2u; any other value shows the plain tooltip.
            if (2u == _graphicsModes.flags)
            {
                ToolTipManager.SetToolTip(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.resolutionControl, Utils.LoadResource("TT_Display_General_Resolution_Menu") + Utils.LoadResource("BandwidthRestrictionsMessage"));
            }
            else
            {
                ToolTipManager.SetToolTip(DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.resolutionControl, Utils.LoadResource("TT_Display_General_Resolution_Menu"));
            }

            // Records the current path as the previous one, so later code can tell whether the
            // selection has moved since the tooltip was last set.
            _previouseSelectedPath = _currentSelectedPath;
        }

        /// <summary>
        /// Copies the mode fields of one path from the applied config into the pending config. The
        /// two indexes are separate because the same display can sit at different path positions in
        /// each config.
        /// </summary>
        private void UpdateSelectedConfigwithCurrentConfig(int selectedindex, int currentindex)
        {
            _selectedConfig.systemTopology.pathInfo[selectedindex].modeInfo.wSourceX = _currentConfig.systemTopology.pathInfo[currentindex].modeInfo.wSourceX;
            _selectedConfig.systemTopology.pathInfo[selectedindex].modeInfo.wSourceY = _currentConfig.systemTopology.pathInfo[currentindex].modeInfo.wSourceY;
            _selectedConfig.systemTopology.pathInfo[selectedindex].modeInfo.wColorBPP = _currentConfig.systemTopology.pathInfo[currentindex].modeInfo.wColorBPP;
            _selectedConfig.systemTopology.pathInfo[selectedindex].modeInfo.wRefreshRate = _currentConfig.systemTopology.pathInfo[currentindex].modeInfo.wRefreshRate;
            _selectedConfig.systemTopology.pathInfo[selectedindex].modeInfo.stPreferredCompensation = _currentConfig.systemTopology.pathInfo[currentindex].modeInfo.stPreferredCompensation;
            // Only wCompensation, wCustomX and wCustomY of the compensation caps are copied, while
            // the preferred and current compensation structures are copied whole.
            _selectedConfig.systemTopology.pathInfo[selectedindex].modeInfo.systemCompensation.stCompensationCaps.wCompensation = _currentConfig.systemTopology.pathInfo[currentindex].modeInfo.systemCompensation.stCompensationCaps.wCompensation;
            _selectedConfig.systemTopology.pathInfo[selectedindex].modeInfo.systemCompensation.stCompensationCaps.wCustomX = _currentConfig.systemTopology.pathInfo[currentindex].modeInfo.systemCompensation.stCompensationCaps.wCustomX;
            _selectedConfig.systemTopology.pathInfo[selectedindex].modeInfo.systemCompensation.stCompensationCaps.wCustomY = _currentConfig.systemTopology.pathInfo[currentindex].modeInfo.systemCompensation.stCompensationCaps.wCustomY;
            _selectedConfig.systemTopology.pathInfo[selectedindex].modeInfo.systemCompensation.stCurrentCompensation = _currentConfig.systemTopology.pathInfo[currentindex].modeInfo.systemCompensation.stCurrentCompensation;
            _selectedConfig.systemTopology.pathInfo[selectedindex].modeInfo.wRotation = _currentConfig.systemTopology.pathInfo[currentindex].modeInfo.wRotation;
        }

        /// <summary>
        /// Runs for display indices 0 to selectedNoOfDisplays - 1. With bCheckMode true it only
        /// adds pin bits for displays whose mode is unchanged and never removes any; with false it
        /// clears every one of those bits. A mode reset in progress skips the whole update.
        /// </summary>
        public void UpdatePinnedState(uint selectedNoOfDisplays, bool bCheckMode = true)
        {
            if (!_isResetModeInProgress)
            {
                for (int dispIndex = 0; dispIndex < selectedNoOfDisplays; dispIndex++)
                {
                    if (bCheckMode)
                    {
                        PinSelectedDisplayIfActive(dispIndex, false);
                    }
                    else
                    {
                        UnPinSelectedDisplay(dispIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Pin on apply and unpin on cancel
        /// </summary>
        /// <param name="index"></param>
        /// <param name="UnpinIfPinned"></param>
        private void PinSelectedDisplayIfActive(int index, bool UnpinIfPinned = true)
        {
            // The pin bit for a display is 1 shifted by its index; for example, index 2 gives mask
            // 0b100.
            int deviceMask = 1 << index;

            // Leaves the mask untouched while the operating mode is changing.
            if (_isOpModeChangeInProgress)
            {
                return;
            }

            // if Device is in active then pin it by OR'ing with mask else unpin by excluding with mask 
            int pathIndex;
            for (pathIndex = 0; pathIndex < _currentConfig.systemTopology.dwNumOfPaths; pathIndex++)
            {
                // Matches the target id chosen in this display's combo against the paths that are
                // currently applied.
                if (_deviceOptions[index][_deviceCombos[index].SelectedIndex] == _currentConfig.systemTopology.pathInfo[pathIndex].dwTargetId)
                {

                    // Pins the display when its pending mode equals the applied mode; otherwise it
                    // unpins only if UnpinIfPinned is set.
                    if (isModeInfoSame(_selectedConfig.systemTopology.pathInfo[index].modeInfo, _currentConfig.systemTopology.pathInfo[pathIndex].modeInfo))
                    {
                        _selectedConfig.systemTopology.pinnedDisplayIndexMask |= (uint)deviceMask;
                    }
                    else
                    {
                        if (true == UnpinIfPinned)
                        {
                            _selectedConfig.systemTopology.pinnedDisplayIndexMask &= ~((uint)deviceMask);
                            return;
                        }
                    }
                    break;
                }
            }

            // The loop ran to the end, so the chosen device has no applied path; it is unpinned
            // only when UnpinIfPinned is set.
            if (pathIndex == _currentConfig.systemTopology.dwNumOfPaths)
            {
                if (true == UnpinIfPinned)
                {
                    _selectedConfig.systemTopology.pinnedDisplayIndexMask &= ~((uint)deviceMask);
                }
            }

        }

        /// <summary>
        /// Clears only this display's bit in the pinned mask and leaves all the others as they are.
        /// </summary>
        private void UnPinSelectedDisplay(int index)
        {
            int mask = ~(1 << index);
            _selectedConfig.systemTopology.pinnedDisplayIndexMask &= (uint)mask;
        }

    #region display profiles

        /// <summary>
        /// Rebuilds the device controls and color controls, resets audio when its tab exists, and
        /// reselects current settings in the combos. It ends with apply, cancel and save turned
        /// off, so the page shows no pending change.
        /// </summary>
        public void Reload(int settingsBitMask = 0)
        {
            InitDeviceControls(settingsBitMask, false);
            DisplaySettingsWindowInstance.DisplayColorControlInstance.ReloadColorControls(true);

            if(IsAudioInitialized())
            {
                AudioSettingsTabInstance.Reset();
            }
           
            ResetProfileComboBox();
            UpdateApplyCancelSaveButtons(false);
        }

        /// <summary>
        /// Uses the apply button's enabled state as the only sign of pending, unapplied changes.
        /// </summary>
        public bool PageHasUnsavedSettings()
        {
            return applyButton.IsEnabled;
        }

        /// <summary>
        /// On the first call it wires the combo handlers once, builds the device controls before
        /// the profile combos, and then sets up color. Later calls only repopulate and reselect the
        /// combos. Clearing mFirstUpdate at the end also lets later system-profile selections
        /// reload the UI.
        /// </summary>
        public void InitDisplayProfiles()
        {
            if (mFirstUpdate)
            {
                UpdateEventHandlersForProfileCombos();
                InitDeviceControls(0, false);   //First initialize pages, then profiles
                ResetProfileComboBox();
                DisplaySettingsWindowInstance.DisplayColorControlInstance.InitializeColorControls();
            }
            else
            {
                ResetProfileComboBox();
            }

            mFirstUpdate = false;
        }

        /// <summary>
        /// The audio combo is wired only when Utils.IsAudioSupported is true, while other methods
        /// check IsAudioInitialized before touching that combo.
        /// </summary>
        private void UpdateEventHandlersForProfileCombos()
        {
            DisplaySettingsWindowInstance.comboBoxProfile.SelectionChanged += new SelectionChangedEventHandler(displayProfileCombo_SelectionChanged);
            MultipleDisplaysWindowInstance.comboBoxProfile.SelectionChanged += new SelectionChangedEventHandler(displayProfileCombo_SelectionChanged);
            if (Utils.IsAudioSupported())
            {
                AudioSettingsTabInstance.comboBoxProfile.SelectionChanged += new SelectionChangedEventHandler(displayProfileCombo_SelectionChanged);
            }
        }

        /// <summary>
        /// Repopulates every profile combo with the selection handler suppressed, so filling the
        /// lists does not load a profile.
        /// </summary>
        private void UpdateDisplayProfilesCombo()
        {
            mIgnoreProfileSelection = true;
            ProfileUtils.InitializeProfileCombobox(ref DisplaySettingsWindowInstance.comboBoxProfile, false);
            ProfileUtils.InitializeProfileCombobox(ref MultipleDisplaysWindowInstance.comboBoxProfile, false);
            if (IsAudioInitialized())
            {
                ProfileUtils.InitializeProfileCombobox(ref AudioSettingsTabInstance.comboBoxProfile, false);
            }
            mIgnoreProfileSelection = false;
        }

        /// <summary>
        /// The combos are refilled first so the current settings entry exists before it is
        /// selected.
        /// </summary>
        private void ResetProfileComboBox()
        {
            UpdateDisplayProfilesCombo();
            mIgnoreProfileSelection = true;
            UpdateProfileComboSelectedItem(ProfileUtils.CurrentSettingsName);
            mIgnoreProfileSelection = false;
        }

        /// <summary>
        /// An empty name returns at once and leaves every combo as it was.
        /// </summary>
        private void UpdateProfileComboSelectedItem(string strProfileName)
        {
            if ("" == strProfileName)
            {
                return; //No combobox selection event triggered
            }


            // The visible view's combo is set before the flag is raised, so that first assignment
            // reaches the handler unless the caller already suppressed it. The other combos are
            // then synced with the handler blocked. Each branch lowers mIgnoreProfileSelection
            // when it is done, even if the caller had raised it.
            if (MultipleDisplaysWindowInstance.IsVisible)
            {
                MultipleDisplaysWindowInstance.comboBoxProfile.SelectedItem = strProfileName;
                mIgnoreProfileSelection = true;
                SelectProfileInAllCombos(strProfileName);
                mIgnoreProfileSelection = false;
            }

            else if (IsAudioInitialized() && AudioSettingsTabInstance.IsVisible)
            {
                AudioSettingsTabInstance.comboBoxProfile.SelectedItem = strProfileName;
                mIgnoreProfileSelection = true;
                SelectProfileInAllCombos(strProfileName);
                mIgnoreProfileSelection = false;
            }
            else if (null != customRes && customResInstance.IsVisible)
            {
                mIgnoreProfileSelection = true;
                SelectProfileInAllCombos(strProfileName);
                mIgnoreProfileSelection = false;
            }
            else
            {
                DisplaySettingsWindowInstance.comboBoxProfile.SelectedItem = strProfileName;
                mIgnoreProfileSelection = true;
                SelectProfileInAllCombos(strProfileName);
                mIgnoreProfileSelection = false;
            }
        }

        /// <summary>
        /// Assigns the same name to every combo; the audio combo is skipped when the audio tab does
        /// not exist.
        /// </summary>
        private void SelectProfileInAllCombos(string strProfileName)
        {
            DisplaySettingsWindowInstance.comboBoxProfile.SelectedItem = strProfileName;
            MultipleDisplaysWindowInstance.comboBoxProfile.SelectedItem = strProfileName;
            if (IsAudioInitialized())
            {
                AudioSettingsTabInstance.comboBoxProfile.SelectedItem = strProfileName;
            }
        }

        /// <summary>
        /// Reads the selection from the first visible combo, checked in the order display settings,
        /// multiple displays, audio. Returns an empty string when none is visible or the visible
        /// one has no selection.
        /// </summary>
        public string GetCurrentSelectedDisplayProfileName()
        {
            string strProfileName = string.Empty;

            if (DisplaySettingsWindowInstance.comboBoxProfile.IsVisible)
            {
                if (DisplaySettingsWindowInstance.comboBoxProfile.SelectedItem != null)
                {
                    strProfileName = DisplaySettingsWindowInstance.comboBoxProfile.SelectedItem.ToString();
                }
            }
            else if (MultipleDisplaysWindowInstance.comboBoxProfile.IsVisible)
            {
                if (MultipleDisplaysWindowInstance.comboBoxProfile.SelectedItem != null)
                {
                    strProfileName = MultipleDisplaysWindowInstance.comboBoxProfile.SelectedItem.ToString();
                }
            }
            else if (IsAudioInitialized() && AudioSettingsTabInstance.comboBoxProfile.IsVisible)
            {
                if (AudioSettingsTabInstance.comboBoxProfile.SelectedItem != null)
                {
                    strProfileName = AudioSettingsTabInstance.comboBoxProfile.SelectedItem.ToString();
                }
            }
            return strProfileName;
        }

        /// <summary>
        /// Builds profile data from the live UI and passes it to ProfileUtils.Save together with
        /// the visible combo. A non-empty returned name means a profile was stored, so the combos
        /// are refreshed, the new name is selected without loading it, and save is turned off.
        /// </summary>
        public void SaveDisplayProfile_Clicked()
        {
            ComboBox visibleComboBox = new ComboBox();
            GetVisibleProfileCombo(ref visibleComboBox);

            if (null == visibleComboBox)
            {
                return;     //No visible ComboBox happens to save Display Profile config
            }

            igfxDHLib._CUI_PROFILE_DATA profileData = new igfxDHLib._CUI_PROFILE_DATA();
            UpdateDisplayInfoToProfile(ref profileData);
            string strProfileName = ProfileUtils.Save(ref visibleComboBox,
                                               ref profileData,
                                               this,
                                               DisplayFeaturesMask(),
                                               true,
                                               false);

            if ("" != strProfileName)
            {
                UpdateDisplayProfilesCombo();
                mIgnoreProfileSelection = true;
                UpdateProfileComboSelectedItem(strProfileName);
                mIgnoreProfileSelection = false;
                DisableSaveButton(strProfileName);
            }

        }

        /// <summary>
        /// Uses the same visibility order as GetCurrentSelectedDisplayProfileName. If no combo is
        /// visible, the reference keeps whatever the caller passed in.
        /// </summary>
        private void GetVisibleProfileCombo(ref ComboBox profileCombobox)
        {
            if (DisplaySettingsWindowInstance.comboBoxProfile.IsVisible)
            {
                profileCombobox = DisplaySettingsWindowInstance.comboBoxProfile;
            }
            else if (MultipleDisplaysWindowInstance.comboBoxProfile.IsVisible)
            {
                profileCombobox = MultipleDisplaysWindowInstance.comboBoxProfile;
            }
            else if (IsAudioInitialized() && AudioSettingsTabInstance.comboBoxProfile.IsVisible)
            {
                profileCombobox = AudioSettingsTabInstance.comboBoxProfile;
            }
        }

        /// <summary>
        /// Audio counts as initialized only once the AudioSettingsTab reference is set.
        /// </summary>
        private bool IsAudioInitialized()
        {
            return null != AudioSettingsTab;
        }

        /// <summary>
        /// Turns save off only for user profiles; current settings and presets leave the button
        /// alone.
        /// </summary>
        private void DisableSaveButton(string profileName)
        {
            if (!ProfileUtils.IsCurrentSettings(profileName)
                && (!ProfileUtils.IsPresetProfile(profileName)))
            {
                saveButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Builds the feature bits used to save and compare profiles. Bits 1 and 2 (value 3) are
        /// always included, and bit 8 is added when the audio tab exists, giving 11.
        /// </summary>
        private uint DisplayFeaturesMask()
        {
            uint featuresMask = 3u;

            if (IsAudioInitialized())
            {
                featuresMask |= 8u;
            }

            return featuresMask;
        }

        /// <summary>
        /// Handles a profile choice in any combo. It runs only when no load is in progress,
        /// selection is not suppressed and a name is selected. Current settings and presets are
        /// loaded through UpdateSystemProfileDataToUIElements, but only after first initialization;
        /// user profiles are loaded through UpdateUserProfileDataToUIElements.
        /// </summary>
        public void displayProfileCombo_SelectionChanged(object sender, RoutedEventArgs e)
        {
            string strProfileName = GetCurrentSelectedDisplayProfileName();
            if((false == mProfileLoad)
                && (false == mIgnoreProfileSelection)
                && (string.Empty != strProfileName))
            {
                igfxDHLib._CUI_PROFILE_DATA profileData = new igfxDHLib._CUI_PROFILE_DATA();
                GetProfileData(strProfileName, ref profileData);

                // 11 is bits 1, 2 and 8, the same set GetProfileData checks.
                uint featureMask = 11u;

                // For a user profile that cannot be matched closely enough, and where
                // CanProceedWithApproximatedData returns false, the combo goes back to current
                // settings and nothing is loaded.
                if(!ProfileUtils.IsCurrentSettings(strProfileName)
                    && !ProfileUtils.IsPresetProfile(strProfileName)
                    && !ProfileUtils.CanProceedWithApproximatedData(ref profileData.Settings, featureMask, this))
                {
                    UpdateProfileComboSelectedItem(ProfileUtils.CurrentSettingsName);
                    return;
                }

                if (ProfileUtils.IsCurrentSettings(strProfileName)
                    || ProfileUtils.IsPresetProfile(strProfileName))
                {
                    if (false == mFirstUpdate)
                    {
                        UpdateSystemProfileDataToUIElements(ref profileData);
                    }
                }
                else
                {
                    UpdateUserProfileDataToUIElements(ref profileData, strProfileName);
                }

                // mProfileLoad stops this handler from running again when the combos are resynced
                // to the loaded name.
                mProfileLoad = true;
                UpdateProfileComboSelectedItem(strProfileName);
                mProfileLoad = false;

                // Sets bits 0 to 2, which pins display indices 0, 1 and 2 under the 1 << index
                // layout used by PinSelectedDisplayIfActive.
                _selectedConfig.systemTopology.pinnedDisplayIndexMask = 0x7;
            }
        }

        /// <summary>
        /// Reads a stored profile and fills in any missing part from the current settings profile.
        /// Bit 1 is treated as display topology, bit 2 as per-display color and bit 8 as audio.
        /// Current settings itself is never supplemented, and audio is copied only when audio is
        /// supported.
        /// </summary>
        private static void GetProfileData(string strProfileName, ref igfxDHLib._CUI_PROFILE_DATA profileData)
        {
            GfxUI.DataHandler.Profiles.GetProfileData(strProfileName, ref profileData);

            //If feature data is missing supplement with backup data (current settings)
            bool isDisplayFeatureDataPresent = ProfileUtils.IsFeatureDataPresentInProfile(ref profileData, 1u);
            bool isColorFeatureDataPresent = ProfileUtils.IsFeatureDataPresentInProfile(ref profileData, 2u);
            bool isAudioFeatureDataPresent = ProfileUtils.IsFeatureDataPresentInProfile(ref profileData, 8u);

            if (!ProfileUtils.IsCurrentSettings(strProfileName)
                && (!isDisplayFeatureDataPresent || !isColorFeatureDataPresent || !isAudioFeatureDataPresent))
            {
                igfxDHLib._CUI_PROFILE_DATA backupData = new igfxDHLib._CUI_PROFILE_DATA();
                GfxUI.DataHandler.Profiles.GetProfileData(ProfileUtils.CurrentSettingsName, ref backupData);

                if (!isDisplayFeatureDataPresent)
                {
                    Utils.CloneTopology(backupData.DisplayInfo.Topology, ref profileData.DisplayInfo.Topology);
                }
                if (!isColorFeatureDataPresent)
                {
                    // Copies all MAX_DISPLAYS color slots by position, not by device id.
                    for (uint ulDeviceIndex = 0; ulDeviceIndex < Constants.MAX_DISPLAYS; ulDeviceIndex++)
                    {
                        profileData.DisplayInfo.ColorInfo[ulDeviceIndex] = backupData.DisplayInfo.ColorInfo[ulDeviceIndex];
                    }
                }
                if (Utils.IsAudioSupported() && !isAudioFeatureDataPresent)
                {
                    profileData.AudioInfo = backupData.AudioInfo;
                }
            }
        }

        /// <summary>
        /// After apply, the combos show current settings again.
        /// </summary>
        public void OnDisplayProfilesApply()
        {
            UpdateProfileComboSelectedItem(ProfileUtils.CurrentSettingsName);
        }

        public void OnDisplayProfilesRestoreDefaults()
        {
            UpdateProfileComboSelectedItem(ProfileUtils.CurrentSettingsName);
        }

        public void OnDisplayProfilesCancel()
        {
           
            UpdateProfileComboSelectedItem(ProfileUtils.CurrentSettingsName);
        }

        /// <summary>
        /// Returns true only when the profile topology matches the applied one, backup color equals
        /// current color, and, if the audio tab exists, no audio setting has changed. Any mismatch
        /// returns false.
        /// </summary>
        private bool IsProfileDataEqualToCurrentValues(ref igfxDHLib._CUI_DISPLAY_PROFILE_INFO dispProfile)
        {
            bool retVal = false;
            
            //If current config is same, apply button should be disabled.
            if (DataHandler.Utils.CompareTopology(dispProfile.Topology, _currentConfig.systemTopology, true, false))
            {
                retVal = IsBackupColorAndCurrentColorSame();

                if (IsAudioInitialized() && retVal)
                {
                    retVal = !AudioSettingsTabInstance.IsAudioSettingsModified();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Any exception from the data handler is treated as not equal, which makes callers show
        /// apply and cancel.
        /// </summary>
        private static bool IsBackupColorAndCurrentColorSame()
        {
            bool retVal = false;
            try
            {
                retVal = (1 == IgfxDH.DataHandler.IsBackupColorSameAsCurrentColor);
            }
            catch (Exception)
            {
            }
           
            return retVal;
        }

        /// <summary>
        /// Scans every color slot and copies the first one whose ulDeviceID matches. When nothing
        /// matches it returns false and leaves colorInfo as it was.
        /// </summary>
        private static bool GetColorInfoForDevice(igfxDHLib._CUI_PROFILE_DATA currrentSettings, ref igfxDHLib._CUI_COLOR_INFO colorInfo, uint deviceID)
        {
            for (int index = 0; index < Constants.MAX_DISPLAYS; index++)
            {
                if (currrentSettings.DisplayInfo.ColorInfo[index].ulDeviceID == deviceID)
                {
                    colorInfo = currrentSettings.DisplayInfo.ColorInfo[index];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads a user profile as if it were applied. The steps are: copy its topology into the
        /// pending config, make the collage enable state match the profile, set bezel values,
        /// rebuild the mode controls, load audio and color, then set the buttons by comparing
        /// against the applied state. The return value is always true.
        /// </summary>
        private bool UpdateUserProfileDataToUIElements(ref igfxDHLib._CUI_PROFILE_DATA profileData,
                                                        string strProfileName)
        {
            bool restoreAdvanced = true;
            // Blocks UpdateSaveButton until every control has been loaded, so intermediate states
            // do not enable save.
            mIgnoreSaveButtonUpdate = true;

            Utils.CloneTopology(profileData.DisplayInfo.Topology, ref _selectedConfig.systemTopology);

            //Preserve Collage state only & clear topological collage information.
            bool bCurrentCollageState = false;
            DataHandler.DisplayConfig.GetCollageEnableStatus(ref bCurrentCollageState);
            bool bProfileCollageState = (_selectedConfig.systemTopology.collageConfig.dwEnableCollageMode != 0) ? true : false;

            // Only the collage on/off state is written to the system, and only when it differs
            // from the profile.
            if (bCurrentCollageState != bProfileCollageState)
            {
                DataHandler.DisplayConfig.SetCollageEnableStatus(ref bProfileCollageState);
            }

            bool bIsSameAsCurrent;
            if (Utils.IsCollageMode(_selectedConfig.systemTopology.dwOpMode))
            {
                IgfxDH.DataHandler.set_bezelValues(ref _selectedConfig, 0);
            }


            //Apply settings same way as if apply button clicked
            if (!ProfileUtils.IsFeatureDataPresentInProfile(ref profileData, 1u))
            {
                SetBezelValuesFromCurrentConfig();
            }
            // ResetMode(true) runs with display switching suppressed, so the rebuild does not
            // trigger a display switch.
            mIgnoreDisplaySwitching = true;
            ResetMode(true);
            mIgnoreDisplaySwitching = false;

            if (IsAudioInitialized())
            {
                AudioSettingsTabInstance.LoadAndIntializeControls(ref profileData);
            
            }
            
            DisplaySettingsWindowInstance.DisplayColorControlInstance.UpdateColorControlsWithProfileData(profileData.DisplayInfo.ColorInfo);
            
            bIsSameAsCurrent = IsProfileDataEqualToCurrentValues(ref profileData.DisplayInfo);
            mIgnoreSaveButtonUpdate = false;

            // Apply, cancel and save are shown only when the loaded profile differs from what is
            // applied.
            if (!bIsSameAsCurrent)
            {
                UpdateApplyCancelSaveButtons(true);
            }
            else
            {
                UpdateApplyCancelSaveButtons(false);
            }
            
            return restoreAdvanced;     //Conveying system/user profile to subsequent functions
        }

        /// <summary>
        /// Disables only save button by checking all the feature data in a profile.
        /// Subsequent functions can enable the save button if any feature changes.
        /// </summary>
        /// <param name="profileData"></param>
        /// <returns></returns>
        private static void DisableSaveBtnIfAllFeaturesArePresentInProfile(ref igfxDHLib._CUI_PROFILE_DATA profileData)
        {
            if (Utils.IsAudioSupported())
            {
                if (ProfileUtils.IsFeatureDataPresentInProfile(ref profileData, 1u)
                && ProfileUtils.IsFeatureDataPresentInProfile(ref profileData, 2u)
                && ProfileUtils.IsFeatureDataPresentInProfile(ref profileData, 8u))
                {
                    UpdateButton(saveButton, false);
                }
            }
            else if(ProfileUtils.IsFeatureDataPresentInProfile(ref profileData, 1u)
                    && ProfileUtils.IsFeatureDataPresentInProfile(ref profileData, 2u))
            {
                UpdateButton(saveButton, false);
            }
        }

        /// <summary>
        /// Fills a profile from the pending topology, the color controls and, when the audio tab
        /// exists, the audio controls. Both the save-button comparison and saving rely on this.
        /// </summary>
        public void UpdateDisplayInfoToProfile(ref igfxDHLib._CUI_PROFILE_DATA profileData)
        {
            profileData.DisplayInfo.Topology = _selectedConfig.systemTopology;
            DisplaySettingsWindowInstance.DisplayColorControlInstance.UpdateColorInfoToProfile(ref profileData);
            if (IsAudioInitialized())
            {
                AudioSettingsTabInstance.UpdateAudioInfoToProfile(ref profileData);
            }
        }
        
        /// <summary>
        /// Bezel values are set on the applied config only when it is in collage mode.
        /// </summary>
        private void SetBezelValuesFromCurrentConfig()
        {
            if (Utils.IsCollageMode(_currentConfig.systemTopology.dwOpMode))
            {
                IgfxDH.DataHandler.set_bezelValues(ref _currentConfig, 0);
            }
        }

        /// <summary>
        /// Loads current settings or a preset. The pending topology is reset to the applied config,
        /// and color and audio come from the profile.
        /// </summary>
        private void UpdateSystemProfileDataToUIElements(ref igfxDHLib._CUI_PROFILE_DATA profileData)
        {
            mIgnoreSaveButtonUpdate = true;
            // Collage difference must be measured before CloneConfig overwrites _selectedConfig;
            // afterwards the two would always match.
            bool bCollageModeChanged = ((_currentConfig.systemTopology.collageConfig.dwEnableCollageMode !=
                                         _selectedConfig.systemTopology.collageConfig.dwEnableCollageMode) == true);

            SetBezelValuesFromCurrentConfig();
            Utils.CloneConfig(_currentConfig, ref _selectedConfig);
   
            mIgnoreDisplaySwitching = true;
            MultipleDisplaysWindowInstance.SetIDWindowsVisibility(false);
            ResetMode(false);
            mIgnoreDisplaySwitching = false;

            DisplaySettingsWindowInstance.DisplayColorControlInstance.UpdateColorControlsWithProfileData(profileData.DisplayInfo.ColorInfo);

            if (IsAudioInitialized())
            {
                AudioSettingsTabInstance.LoadAndIntializeControls(ref profileData);
            
            }


            mIgnoreSaveButtonUpdate = false;
            // Apply, cancel and save are shown when backup color differs from current color, or
            // when the collage state had changed before the reset.
            if (IsBackupColorAndCurrentColorSame())
            {
                UpdateApplyCancelSaveButtons(false);   
            }
            else
            {
                UpdateApplyCancelSaveButtons(true);
            }
            if (bCollageModeChanged)
            {
                UpdateApplyCancelSaveButtons(true);
            }
        }

#endregion display profiles
    }
}
