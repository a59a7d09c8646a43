/*
 * Shows and edits display audio settings in a WPF tab, backed by one DisplayAudio object
 * (cuiDisplayAudio) that holds the live values and a backup copy. InitailizeControls copies the
 * live values into cached fields and builds the page from them: a warning when no audio display
 * exists, a display list or three checkboxes depending on display count and audio config, and the
 * audio-without-video choice. User changes flow back into cuiDisplayAudio through event handlers
 * that act only while bIsInitialized is true, so programmatic control updates are not written
 * back. The host DisplayMainPage drives Apply, Cancel, validation and restore-defaults, and this
 * tab updates that page's shared buttons in return.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GfxUI.CustomControls;
using GfxUI.DataHandler;
using MetroIntelGenericUIFramework.Common;
using MetroIntelGenericUIFramework.ViewModels;
using Resources;
using MetroIntelGenericUIFramework.CustomControls;
using igfxDHLib;

namespace GfxUI.Display
{
    /// <summary>
    /// Interaction logic for AudioSettingsTab.xaml
    /// </summary>
    public partial class AudioSettingsTab : UserControl
    {
        #region Private Members
        private const string AUDIOPOLICYFORCLONE = "DefaultAudioPolicyForClone";
        private const string AUDIOPOLICYFOREDS = "DefaultAudioPolicyForEDS";
        private const int AudioSupport = 1;
        /// <summary>
        /// Holds the current audio values plus a backup; every read, write, comparison and apply in
        /// this tab goes through this single instance.
        /// </summary>
        private DisplayAudio cuiDisplayAudio = new DisplayAudio();
        /// <summary>
        /// Running priority value for the three displays, tested bit by bit with &amp; in
        /// LoadCheckBoxButton and changed by += and -= in the checkbox handlers, so it must be in
        /// step with the checkbox states.
        /// </summary>
        private int AudioPriority;
        /// <summary>
        /// Number of audio-capable displays cached by InitailizeControls; 0 shows the warning page,
        /// 1 hides source selection, and more than 1 enables the source choice.
        /// </summary>
        private uint AudioDisplaysNum;
        private int AudioConfig;
        private int AudioWtVideo;
        /// <summary>
        /// Per-slot display identifiers read from cuiDisplayAudio; indexes 0 to 2 are read
        /// directly, so the array needs at least three entries, and a 0 entry means that slot has
        /// no display.
        /// </summary>
        private uint[] AudioDisplaysTopology;
        /// <summary>
        /// Guard read by every change handler: false while controls are being filled in code, so
        /// checkbox and radio updates made here do not write back into cuiDisplayAudio or flag the
        /// page as modified.
        /// </summary>
        public bool bIsInitialized = false;
        #endregion

        public AudioSettingsTab()
        {
            InitializeComponent();
            // Restricts touch panning on the profile combo box to vertical scrolling.
            comboBoxProfile.SetCurrentValue(ScrollViewer.PanningModeProperty, PanningMode.VerticalOnly);
            // Reads and backs up the audio state before the tab loads, so later modification
            // checks compare against the values present at construction.
            Reset();
        }
        /// <summary>
        /// Reset method to initialize structure members
        /// <summary>
        public void Reset()
        {
            // Reading first and then backing up makes the backup equal to the freshly read state,
            // so IsAudioSettingsModified reports false right after a Reset.
            cuiDisplayAudio.GetDisplayAudioinfo();
            cuiDisplayAudio.BackupDisplayAudioinfo();
        }

        /// <summary>
        /// Reloads the audio info and refreshes the page.
        /// <summary>
        public void UpdateAudioPage()
        {
            // Rereads the live audio state before rebuilding the controls, then hides the
            // display-changed warning and re-enables the controls it disables.
            cuiDisplayAudio.GetDisplayAudioinfo();
            InitailizeControls();
            ShowWarningMessage(false);
        }

        /// <summary>
        /// Whenever setting, modified checks both display connected and audio in config for any error message.
        /// <summary>
        public bool IsModifiedAudioSettingsValid()
        {
            // Only independent audio on exactly three displays is restricted; every other
            // configuration or display count is accepted without a check.
            bool bIsValid = false;
            // Reads the config from cuiDisplayAudio instead of the cached AudioConfig, so a change
            // made since the last InitailizeControls is taken into account.
            if (((int)DisplayAudio.AUDIO_CONFIG.INDEPENDENT == cuiDisplayAudio.GetDisplayAudioConfig()) && (3 == AudioDisplaysNum))
            {
                // A priority equal to one display alone, or to 0, means fewer than two displays
                // are chosen; for example, with only the first checkbox ticked AudioPriority
                // equals DISPLAY1, the warning is shown and false is returned, while any value
                // other than these four passes.
                if ((((int)(DisplayAudio.AUDIO_DISPLAY.DISPLAY1) == AudioPriority) || ((int)(DisplayAudio.AUDIO_DISPLAY.DISPLAY2) == AudioPriority)) ||
                    ((int)(DisplayAudio.AUDIO_DISPLAY.DISPLAY3) == AudioPriority) || (0 == AudioPriority))
                {
                    string msg = Utils.LoadResource("AudioSelectTwoDisplaysWarning");
                    string title = DataHandler.Settings.GetAppName();
                    GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, msg, title, GfxMessageBoxImage.Information, GfxMessageBoxButton.OK, new List<string>() { Utils.LoadResource("OK") });
                    bIsValid = false;
                }
                else
                {
                    bIsValid = true;
                }
            }
            else
            {
                bIsValid = true;
            }
            return bIsValid;
        }

        #region private methods
        /// <summary>
        /// Used when no display supports audio: shows the no-supported-display text and hides both
        /// radio groups and the display group.
        /// </summary>
        private void LoadWarningPage()
        {
            lblBlankPageWarning.Text = Utils.LoadResource("AudioNoSupportedDisplay");
            lblWarning.Visibility = Visibility.Visible;
            radioButtonSelectAudioInput.Visibility = Visibility.Hidden;
            grpDisplays.Visibility = Visibility.Hidden;
            radioButtonAudioWithoutVideo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// On page load
        /// </summary>
        private void AudioSettingsTabLoaded(object sender, RoutedEventArgs e)
        {
            // Loads images and the profile label, builds the controls, and then shows the warning
            // only when audio displays exist and the host page reports pending display changes.
            imgDisplay.Source = GfxImages.GetImageSource("Displays_icon");
            imgSettingChangedWarning.Source = GfxImages.GetImageSource("warning");
            txtProfile.Text = Utils.LoadResource("ProfileSelect");
            InitailizeControls();
            if (0 < AudioDisplaysNum)
            {
                DisplayMainPage displayPage = Utils.DisplayMainPageInstance();
                if (null != displayPage)
                {
                    ShowWarningMessage(displayPage.IsDisplayParameterChanged());
                }
            }
            #region Render horizontal mode in landscape
            // Chooses the grid layout from the main window orientation once per load.
            if (MainWindow.IsLandscape)
            {
                LandscapeUI();
            }
            else
            {
                PortraitUI();
            }
            #endregion
        }

        /// <summary>
        /// Handler left with an empty body; key presses on the profile combo box get no extra
        /// handling here.
        /// </summary>
        private void ComboBoxProfilePreviewKeyDown(object sender, KeyEventArgs e)
        {}

        /// <summary>
        /// Loading data from profiledata
        /// <summary>
        private void LoadData(ref igfxDHLib._CUI_PROFILE_DATA profileData)
        {
            // Copies only the display audio part of a profile into cuiDisplayAudio; the backup is
            // not touched here.
            cuiDisplayAudio.UpdateAudioInfo(ref profileData.AudioInfo.DisplayAudio);
        }
        /// <summary>
        /// Rebuilds the controls and then refreshes the restore-defaults button from the rebuilt
        /// state.
        /// </summary>
        public void AddAppBarButtons()
        {
            InitailizeControls();
            UpdateAudioDefaultButton();
        }

        public bool IsAudioSettingsModified()
        {
            // CompareWithBackUp returning true means no change since the last backup, so the
            // result is inverted to answer whether anything was modified.
            if (cuiDisplayAudio.CompareWithBackUp())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Updating the data from Centurion structure to igfxDHLib structure
        /// <summary>
        public void UpdateAudioInfoToProfile(ref igfxDHLib._CUI_PROFILE_DATA profileData)
        {
            // Writes the current audio values into the caller's profile structure, the counterpart
            // of LoadData.
            cuiDisplayAudio.UpdateAudioInfoToProfile(ref profileData);
        }
        /// <summary>
        /// Shown when display settings are pending: all audio inputs are locked and
        /// restore-defaults is disabled so audio is not edited against a display layout that may
        /// change.
        /// </summary>
        private void ShowWarningMessage(bool bShow)
        {
            if (bShow)
            {
                stkWarningMessage.Visibility = Visibility.Visible;
                lblWarningMessage.Text = Utils.LoadResource("AudioDisplaySettingsChanged");
                radioButtonAudioWithoutVideo.IsEnabled = false;
                radioButtonSelectAudioInput.IsEnabled = false;
                StkCheckBoxControls.IsEnabled = false;
                UpdateRestoreDefaultButton(false);
            }
            else
            {
                // Hiding the warning re-enables the inputs but leaves the restore-defaults button
                // as it is; callers refresh it separately when needed.
                stkWarningMessage.Visibility = Visibility.Hidden;
                radioButtonAudioWithoutVideo.IsEnabled = true;
                radioButtonSelectAudioInput.IsEnabled = true;
                StkCheckBoxControls.IsEnabled = true;
            }
        }

        /// <summary>
        /// Loading profile data and Initailizing controls of audio page
        /// <summary>
        public void LoadAndIntializeControls(ref igfxDHLib._CUI_PROFILE_DATA profileData)
        {
            // Profile data replaces the live audio values first, so InitailizeControls builds the
            // page from the loaded profile rather than from the driver state.
            LoadData(ref profileData);
            InitailizeControls();
            if (0 < AudioDisplaysNum)
            {
                DisplayMainPage displayPage = Utils.DisplayMainPageInstance();
                if (null != displayPage)
                {
                    ShowWarningMessage(displayPage.IsDisplayParameterChanged());
                }
            }
        }

        /// <summary>
        /// Initializing all the cuiDisplayAudio
        /// <summary>
        private void InitailizeControls()
        {
            // Caches every value the later branches and handlers use; these fields go stale until
            // the next call, apart from AudioPriority, which the checkbox handlers keep updating.
            AudioPriority = cuiDisplayAudio.GetAudiopriority();
            AudioDisplaysNum = cuiDisplayAudio.GetAudioDisplayNum();
            AudioConfig = cuiDisplayAudio.GetDisplayAudioConfig();
            AudioWtVideo = cuiDisplayAudio.GetAudioWtVideo();
            AudioDisplaysTopology = cuiDisplayAudio.GetAudioDisplayTopology();
            DisplayMainPage displayPage = Utils.DisplayMainPageInstance();
            // Without a host display page, only the cached fields are refreshed; no control is
            // touched and bIsInitialized stays as it was.
            if (null != displayPage)
            {
                // Cleared so that Select and IsChecked changes made below reach the handlers but
                // do not write back into cuiDisplayAudio.
                bIsInitialized = false;
                lblWarning.Visibility = Visibility.Hidden;
                // With no audio display the page shows only the warning; returning early also
                // skips the audio-without-video setup and the default-button check below.
                if (AudioDisplaysNum == 0)
                {
                    LoadWarningPage(); 
                    bIsInitialized = true;
                    UpdateRestoreDefaultButton(false);
                    return;
                }

                // A single display has no source choice, so the display group and source selection
                // are hidden; if audio without video is also unsupported, a text explaining that
                // audio follows video is shown instead.
                if (1 == AudioDisplaysNum)
                {
                    grpDisplays.Visibility = Visibility.Hidden;
                    radioButtonSelectAudioInput.Visibility = Visibility.Hidden;
                    if (0 == cuiDisplayAudio.GetAudioWoVideoSupport())
                    {
                        lblWarning.Visibility = Visibility.Visible;
                        lblBlankPageWarning.Text = Utils.LoadResource("AudioWtVideo");
                    }
                    SetAudioWoVideoSupportVisibilty();
                }
                else if (1 < AudioDisplaysNum)
                {
                    SetAudioWoVideoSupportVisibilty();

                    // Source selection is shown only when the AudioSource resource text is not
                    // empty and the chipset check returns false; otherwise the source radio group
                    // stays hidden.
                    if (!Utils.LoadResource("AudioSource").Equals("") && 
                        !Utils.IsChipsetFamilyAboveBDW()) // For.DAZ:Setting the state of audio controls based on audio source of the profile being loaded
                    {
                        // The stored audio config decides first; the current op mode is used only
                        // when the config is neither CLONE nor INDEPENDENT, and any other op mode
                        // leaves the controls as they are.
                        if ((int)DisplayAudio.AUDIO_CONFIG.CLONE == AudioConfig)
                        {
                            loadAudioControls(true);
                            LoadRadioButtonSelectAudioInput(true);
                        }
                        else if ((int)DisplayAudio.AUDIO_CONFIG.INDEPENDENT == AudioConfig)
                        {
                            loadAudioControls(false);
                            LoadRadioButtonSelectAudioInput(false);
                        }
                        else if (OPMODE.OPMODE_EXTENDED == displayPage.CurrentSelectedOpMode() ||
                                 OPMODE.OPMODE_HYBRID == displayPage.CurrentSelectedOpMode()) //Hybrid,IEdis
                        {
                            loadAudioControls(false);
                            LoadRadioButtonSelectAudioInput(false);
                        }
                        else if (displayPage.CurrentSelectedOpMode() == OPMODE.OPMODE_CLONE) //ds /CM
                        {
                            loadAudioControls(true);
                            LoadRadioButtonSelectAudioInput(true);
                        }
                    }
                    else // For AS and possibly DAZ
                    {
                        radioButtonSelectAudioInput.Visibility = Visibility.Hidden;
                    }
                }
                #region Audio WithOut Video
                // Uses the same resource and support test as SetAudioWoVideoSupportVisibilty, so
                // the radio group is filled exactly when it is made visible.
                if (!Utils.LoadResource("AudioWithoutVideo").Equals("") &&
                    (1 == cuiDisplayAudio.GetAudioWoVideoSupport())) // For.AS&DAZ:To check enable or disable state of AWV
                {
                    // Two fixed choices, Enable first, so the Init default is Enable before the
                    // stored value is selected below.
                    ObservableCollection<string> collection = new ObservableCollection<string>() { Utils.LoadResource("Enable"), Utils.LoadResource("Disable") };

                    radioButtonAudioWithoutVideo.Init(Utils.LoadResource("AudioWithoutVideo"), collection, collection.Count, collection[0], 
                        new MetroIntelGenericUIFramework.Common.Utils.MouseDownDelegate(radioButtonAudioWithoutVideoChanged));
                    radioButtonAudioWithoutVideo.ResizeToColumnWidth();
                    ToolTipManager.SetToolTip(radioButtonAudioWithoutVideo, Utils.LoadResource("TT_Display_Audio_AudioWithoutVideo"));
                    // Any nonzero stored value selects Enable; only 0 selects Disable, for example
                    // a stored 1 shows Enable.
                    if (AudioWtVideo == 0)
                    {
                        radioButtonAudioWithoutVideo.Select(Utils.LoadResource("Disable"));
                    }
                    else
                    {
                        radioButtonAudioWithoutVideo.Select(Utils.LoadResource("Enable"));
                    }
                }
                #endregion
                // Refreshes restore-defaults while bIsInitialized is still false, using the state
                // just loaded.
                UpdateAudioDefaultButton();
                bIsInitialized = true; //Setting the flag false till here as the controls are getting intialized
            }
        }

        /// <summary>
        /// Makes the current values the new baseline for IsAudioSettingsModified and for the
        /// restore done by OnCancel.
        /// </summary>
        public void BackupCurrentSettings()
        {
            cuiDisplayAudio.BackupDisplayAudioinfo();
        }

        /// <summary>
        /// Event called when the state of Select Audio input radio button is changed
        /// <summary>
        private void radioButtonSelectAudioInputSelectionChanged(string selctedItem)
        {
            if (bIsInitialized)
            {
                // Cleared while loadAudioControls runs, because LoadCheckBoxButton sets IsChecked
                // on the checkboxes and their handlers would otherwise change AudioPriority.
                bIsInitialized = false;
                // The selected item is compared with the localized AudioClone text; every other
                // item, including AudioIndependent, sets the independent config.
                if (selctedItem.Equals(Utils.LoadResource("AudioClone")))
                {
                    loadAudioControls(true);
                    cuiDisplayAudio.SetAudioConfig((int)DisplayAudio.AUDIO_CONFIG.CLONE);//Single source
                }
                else
                {
                    loadAudioControls(false);
                    cuiDisplayAudio.SetAudioConfig((int)DisplayAudio.AUDIO_CONFIG.INDEPENDENT);//independent
                }
                // Set back before enabling Apply and Cancel so later user clicks are handled
                // again.
                bIsInitialized = true;
                EnableApplyCancelButton();
                UpdateAudioDefaultButton();
            }
        }

        /// <summary>
        /// Event called when the state of Audio Without Video radio button is changed
        /// <summary>
        private void radioButtonAudioWithoutVideoChanged(string selctedItem)
        {
            if (bIsInitialized)
            {
                // Matches the localized Enable text; any other item stores 0.
                if (selctedItem.Equals(Utils.LoadResource("Enable")))
                {
                    cuiDisplayAudio.SetAudioWtVideo(1);
                }
                else
                {
                    cuiDisplayAudio.SetAudioWtVideo(0);
                }
                EnableApplyCancelButton();
                UpdateAudioDefaultButton();
            }
        }

        /// <summary>
        /// Check box value change
        /// <summary>
        private void CheckBoxDisplay1_Checked(object sender, RoutedEventArgs e)
        {
            // Checking adds this display's value to the running priority, then ValidateCheckBoxes
            // may reject a third selection.
            if (bIsInitialized)
            {
                //First and third checkbox all these cases handled in function ValidateCheckBoxes
                cuiDisplayAudio.SetAudioPriority(AudioPriority += (int)DisplayAudio.AUDIO_DISPLAY.DISPLAY1);
                // If three boxes are now checked, ValidateCheckBoxes unchecks all of them; each
                // uncheck raises an Unchecked handler that subtracts its display value, so
                // DISPLAY1 plus DISPLAY2 plus DISPLAY3 drops back to 0.
                ValidateCheckBoxes();
                EnableApplyCancelButton();
                UpdateAudioDefaultButton();
            }
        }

        /// <summary>
        /// Check box value change
        /// <summary>
        private void CheckBoxDisplay1_UnChecked(object sender, RoutedEventArgs e)
        {
            // Unchecking removes this display's value again; no validation is needed because
            // unchecking cannot raise the count above two.
            if (bIsInitialized)//Unchecking first checkbox
            {
                cuiDisplayAudio.SetAudioPriority(AudioPriority -= (int)DisplayAudio.AUDIO_DISPLAY.DISPLAY1);
                EnableApplyCancelButton();
                UpdateAudioDefaultButton();
            }
        }

        /// <summary>
        /// Check box value change
        /// <summary>
        private void CheckBoxDisplay2_Checked(object sender, RoutedEventArgs e)
        {
            if (bIsInitialized)//Checking second checkbox
            {
                // Same flow as the first checkbox: add the DISPLAY2 value, then validate the
                // count.
                cuiDisplayAudio.SetAudioPriority(AudioPriority += (int)DisplayAudio.AUDIO_DISPLAY.DISPLAY2);
                ValidateCheckBoxes();
                EnableApplyCancelButton();
                UpdateAudioDefaultButton();
            }
        }

        /// <summary>
        /// Check box value change
        /// <summary>
        private void CheckBoxDisplay2_UnChecked(object sender, RoutedEventArgs e)
        {
            if (bIsInitialized)//unChecking Second checkbox
            {
                // Subtracts DISPLAY2 so AudioPriority again matches the checked boxes.
                cuiDisplayAudio.SetAudioPriority(AudioPriority -= (int)DisplayAudio.AUDIO_DISPLAY.DISPLAY2);
                EnableApplyCancelButton();
                UpdateAudioDefaultButton();
            }
        }

        /// <summary>
        /// Check box value change
        /// <summary>
        private void CheckBoxDisplay3_Checked(object sender, RoutedEventArgs e)
        {
            if (bIsInitialized)//Checking Third checkbox
            {
                // Same flow as the first checkbox for DISPLAY3.
                cuiDisplayAudio.SetAudioPriority(AudioPriority += (int)DisplayAudio.AUDIO_DISPLAY.DISPLAY3);
                ValidateCheckBoxes();
                EnableApplyCancelButton();
                UpdateAudioDefaultButton();
            }
        }

        /// <summary>
        /// Check box value change
        /// <summary>
        private void CheckBoxDisplay3_UnChecked(object sender, RoutedEventArgs e)
        {
            if (bIsInitialized)//Unchecking Third checkbox
            {
                // Subtracts DISPLAY3 so AudioPriority again matches the checked boxes.
                cuiDisplayAudio.SetAudioPriority(AudioPriority -= (int)DisplayAudio.AUDIO_DISPLAY.DISPLAY3);
                EnableApplyCancelButton();
                UpdateAudioDefaultButton();
            }
        }

        /// <summary>
        /// method to load the controls based on the incoming OP MODE
        /// <summary>
        private void loadAudioControls(bool isSingleSource)
        {
            // Single-source audio always lists the displays; independent audio lists them when
            // fewer than three displays exist and switches to checkboxes from three upward, for
            // example 2 displays list and 3 displays show checkboxes.
            if (isSingleSource)
            {
                lblAudioTitletext.Text = Utils.LoadResource("CloneAudioText");
                // An empty resource text hides the title label instead of showing a blank line.
                if (lblAudioTitletext.Text.Equals(""))
                {
                    lblAudioTitletext.Visibility = Visibility.Hidden;
                }
                LoadDisplays();
            }
            else // LDC Audio and multi-displays 
            {
                lblAudioTitletext.Text = Utils.LoadResource("IndependentAudio2DisplaysText");
                if (lblAudioTitletext.Text.Equals(""))
                {
                    lblAudioTitletext.Visibility = Visibility.Hidden;
                }
                if (3 > AudioDisplaysNum)
                {
                    LoadDisplays(); // Multi-Displays
                }
                else
                {
                    LoadCheckBoxButton(); // LDCAudio
                }
            }
        }

        /// <summary>
        /// Loading the displays in the page when Display >1
        /// <summary>
        private void LoadDisplays()
        {
            // Starts from a hidden state so labels from a previous load do not remain on screen.
            lblDisplayName1.Visibility = Visibility.Hidden;
            lblDisplayName2.Visibility = Visibility.Hidden;
            lblDisplayName3.Visibility = Visibility.Hidden;
            StkCheckBoxControls.Visibility = Visibility.Hidden;
            // A slot is shown only when its topology entry is nonzero; the group box becomes
            // visible as soon as any slot has a display.
            if (0 != AudioDisplaysTopology[0])
            {
                lblDisplayName1.Text = Utils.GetDeviceDisplayStrings(AudioDisplaysTopology[0]);
                lblDisplayName1.Visibility = Visibility.Visible;
                grpDisplays.Visibility = Visibility.Visible;

                #region Check for each display which is valid
                // A display whose name text comes back empty is hidden again even though its slot
                // is occupied.
                if (lblDisplayName1.Text.Equals(""))
                {
                    lblDisplayName1.Visibility = Visibility.Hidden;
                }
                #endregion
            }
            // Same handling as the first slot for the second topology entry.
            if (0 != AudioDisplaysTopology[1])
            {
                lblDisplayName2.Text = Utils.GetDeviceDisplayStrings(AudioDisplaysTopology[1]);
                lblDisplayName2.Visibility = Visibility.Visible;
                grpDisplays.Visibility = Visibility.Visible;

                #region Check for each display which is valid
                if (lblDisplayName2.Text.Equals(""))
                {
                    lblDisplayName2.Visibility = Visibility.Hidden;
                }
                #endregion
            }
            // Same handling as the first slot for the third topology entry.
            if (0 != AudioDisplaysTopology[2])
            {
                lblDisplayName3.Text = Utils.GetDeviceDisplayStrings(AudioDisplaysTopology[2]);
                lblDisplayName3.Visibility = Visibility.Visible;
                grpDisplays.Visibility = Visibility.Visible;

                #region Check for each display which is valid
                if (lblDisplayName3.Text.Equals(""))
                {
                    lblDisplayName3.Visibility = Visibility.Hidden;
                }
                #endregion
            }
        }

        /// <summary>
        /// Setting the visibilty to Triplebuttons
        /// <summary>
        private void LoadCheckBoxButton()
        {
            // Hides the plain display labels and shows the checkbox panel with its limitation text
            // and tooltip instead.
            lblDisplayName1.Visibility = Visibility.Hidden;
            lblDisplayName2.Visibility = Visibility.Hidden;
            lblDisplayName3.Visibility = Visibility.Hidden;
            StkCheckBoxControls.Visibility = Visibility.Visible;

            lblSelectDisplays.DataContext = new IntelLabelControlViewModel(Utils.LoadResource("AsymmetricAudioLimitationText"));
            lblSelectDisplays.Visibility = Visibility.Visible;
            ToolTipManager.SetToolTip(lblSelectDisplays, Utils.LoadResource("TT_Display_Audio_SelectTwoDisplay"));

            // Each occupied slot gets a checkbox named after its display and checked when its bit
            // is set in AudioPriority; these IsChecked changes fire handlers, which is why callers
            // clear bIsInitialized first.
            if (0 != AudioDisplaysTopology[0])
            {
                CheckBoxDisplay1.Content = Utils.GetDeviceDisplayStrings(AudioDisplaysTopology[0]);
                CheckBoxDisplay1.Visibility = Visibility.Visible;
                grpDisplays.Visibility = Visibility.Visible;
                #region Check for each display which is valid
                if (Convert.ToBoolean(AudioPriority & (int)DisplayAudio.AUDIO_DISPLAY.DISPLAY1))
                {
                    CheckBoxDisplay1.IsChecked = true;
                }
                else
                {
                    CheckBoxDisplay1.IsChecked = false;
                }
                #endregion
            }
            // Second slot, tested against the DISPLAY2 bit.
            if (0 != AudioDisplaysTopology[1])
            {
                CheckBoxDisplay2.Content = Utils.GetDeviceDisplayStrings(AudioDisplaysTopology[1]);
                CheckBoxDisplay2.Visibility = Visibility.Visible;
                grpDisplays.Visibility = Visibility.Visible;
                #region Check for each display which is valid
                if (Convert.ToBoolean(AudioPriority & (int)DisplayAudio.AUDIO_DISPLAY.DISPLAY2))
                {
                    CheckBoxDisplay2.IsChecked = true;
                }
                else
                {
                    CheckBoxDisplay2.IsChecked = false;
                }
                #endregion
            }
            // Third slot, tested against the DISPLAY3 bit.
            if (0 != AudioDisplaysTopology[2])
            {
                CheckBoxDisplay3.Content = Utils.GetDeviceDisplayStrings(AudioDisplaysTopology[2]);
                CheckBoxDisplay3.Visibility = Visibility.Visible;
                grpDisplays.Visibility = Visibility.Visible;
                #region Check for each display which is valid
                if (Convert.ToBoolean(AudioPriority & (int)DisplayAudio.AUDIO_DISPLAY.DISPLAY3))
                {
                    CheckBoxDisplay3.IsChecked = true;
                }
                else
                {
                    CheckBoxDisplay3.IsChecked = false;
                }
                #endregion
            }
        }

        /// <summary>
        /// If audio feature is supported , the radio button would be displayed based on audio input configuration
        /// </summary>
        /// 
        private void LoadRadioButtonSelectAudioInput(bool IsSingleSource)
        {
            // The source group is set up only when all three resource texts are non-empty;
            // otherwise it keeps whatever state it already had.
            if (!Utils.LoadResource("AudioSource").Equals("") &&
                !Utils.LoadResource("AudioClone").Equals("") &&
                !Utils.LoadResource("AudioIndependent").Equals(""))
            {
                ObservableCollection<string> collection = new ObservableCollection<string>() {
                                        Utils.LoadResource("AudioClone"),
                                        Utils.LoadResource("AudioIndependent") 
                                         };

                // Init makes AudioClone the default, and the Select below then picks the item
                // matching IsSingleSource.
                radioButtonSelectAudioInput.Init(Utils.LoadResource("AudioSource"), collection, collection.Count, collection[0],
                    new MetroIntelGenericUIFramework.Common.Utils.MouseDownDelegate(radioButtonSelectAudioInputSelectionChanged));
                // The tooltip joins three resource parts in order with nothing between them.
                string tooltip = Utils.LoadResource("TT_Display_Audio_AudioInput1") +
                                Utils.LoadResource("TT_Display_Audio_AudioInput2") +
                                Utils.LoadResource("TT_Display_Audio_AudioInput3");
                radioButtonSelectAudioInput.ResizeToColumnWidth();
                ToolTipManager.SetToolTip(radioButtonSelectAudioInput, tooltip);
                radioButtonSelectAudioInput.Visibility = Visibility.Visible;
                radioButtonSelectAudioInput.Select(IsSingleSource ? Utils.LoadResource("AudioClone") : Utils.LoadResource("AudioIndependent"));
            }
        }
        /// <summary>
        /// function to validate the checkboxes checked so that only 2 displays can selected
        /// <summary>
        private void ValidateCheckBoxes()
        {
            // Counts checked boxes from the controls, not from AudioPriority, so the count
            // reflects the click that was just made.
            int ChkBoxSelected = 0;
            if (CheckBoxDisplay1.IsChecked == true)
            {
                ChkBoxSelected++;
            }
            if (CheckBoxDisplay2.IsChecked == true)
            {
                ChkBoxSelected++;
            }
            if (CheckBoxDisplay3.IsChecked == true)
            {
                ChkBoxSelected++;
            }
            // Three checked boxes exceed the limit: the user is told, and all boxes are cleared
            // rather than only the last one.
            if (2 < ChkBoxSelected)
            {
                string msg = Utils.LoadResource("AudioSelectTwoDisplaysWarning");
                string title = DataHandler.Settings.GetAppName();
                GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, msg, title, GfxMessageBoxImage.Information, GfxMessageBoxButton.OK, new List<string>() { Utils.LoadResource("OK") });
                CheckBoxDisplay1.IsChecked = false;
                CheckBoxDisplay2.IsChecked = false;
                CheckBoxDisplay3.IsChecked = false;
            }
        }

        #endregion

        /// <summary>
        /// Selects default radio items for the current op mode and audio-without-video default; it
        /// writes nothing to cuiDisplayAudio directly and finally disables restore-defaults.
        /// </summary>
        public void RestoreAudioDefaults()
        {
            int audPolicyRetVal = 0;
            DisplayMainPage displayPage = Utils.DisplayMainPageInstance();
            if (null != displayPage)
            {
                // Clone mode, or collage mode with more than one audio display, uses the clone
                // policy; for example, a clone policy returning INDEPENDENT selects
                // AudioIndependent.
                if (displayPage.CurrentSelectedOpMode() == OPMODE.OPMODE_CLONE ||
                    (displayPage.CurrentSelectedOpMode() == OPMODE.OPMODE_COLLAGE && 1 < AudioDisplaysNum)) // CDS / MCD / collagemode
                {
                    audPolicyRetVal = cuiDisplayAudio.GetAudioPolicyforClone(); // Clone - as single source

                    if (null != radioButtonSelectAudioInput && (int)DisplayAudio.AUDIO_CONFIG.CLONE == audPolicyRetVal)
                    {
                        radioButtonSelectAudioInput.Select(Utils.LoadResource("AudioClone"));
                    }
                    else if (null != radioButtonSelectAudioInput && (int)DisplayAudio.AUDIO_CONFIG.INDEPENDENT == audPolicyRetVal)
                    {
                        radioButtonSelectAudioInput.Select(Utils.LoadResource("AudioIndependent"));
                    }
                }
                else if ((displayPage.CurrentSelectedOpMode() == OPMODE.OPMODE_EXTENDED
                    || displayPage.CurrentSelectedOpMode() == OPMODE.OPMODE_HYBRID))// Hybrid , EDS
                {
                    // Extended and hybrid modes use the EDS policy, but only with more than one
                    // audio display; other op modes change no source selection.
                    if (1 < AudioDisplaysNum) // Setting it to Independent as default
                    {
                        audPolicyRetVal = cuiDisplayAudio.GetAudioPolicyforEDS(); // Clone

                        if (null != radioButtonSelectAudioInput && (int)DisplayAudio.AUDIO_CONFIG.CLONE == audPolicyRetVal)
                        {
                            radioButtonSelectAudioInput.Select(Utils.LoadResource("AudioClone"));
                        }
                        else if (null != radioButtonSelectAudioInput && (int)DisplayAudio.AUDIO_CONFIG.INDEPENDENT == audPolicyRetVal)
                        {
                            radioButtonSelectAudioInput.Select(Utils.LoadResource("AudioIndependent"));
                        }
                    }
                }
                // Default 0 selects Disable and 1 selects Enable; any other value leaves the
                // selection unchanged.
                if (cuiDisplayAudio.GetAudioWoVideoDefault() == 0)
                {
                    radioButtonAudioWithoutVideo.Select(Utils.LoadResource("Disable"));
                }
                else if (cuiDisplayAudio.GetAudioWoVideoDefault() == 1)
                {
                    radioButtonAudioWithoutVideo.Select(Utils.LoadResource("Enable"));
                }
                UpdateRestoreDefaultButton(false);
            }
        }
        /// <summary>
        /// Function to update Restore Default button status
        /// </summary>
        public void UpdateAudioDefaultButton()
        {
            // Starts disabled and turns true at the first difference from defaults: the audio
            // config against the op-mode policy, or else audio-without-video against its default.
            bool bDefaultsUpdateStatus = false;

            if (1 < AudioDisplaysNum)
            {
                DisplayMainPage displayPage = Utils.DisplayMainPageInstance();

                // The config comparison is skipped when the chipset check returns true, so then
                // only the audio-without-video difference can enable the button.
                if ((null != displayPage) && (!Utils.IsChipsetFamilyAboveBDW()))
                {
                    if (displayPage.CurrentSelectedOpMode() == OPMODE.OPMODE_CLONE ||
                        (displayPage.CurrentSelectedOpMode() == OPMODE.OPMODE_COLLAGE && 1 < AudioDisplaysNum)) // CDS / MCD / collagemode
                    {
                        // For example, in clone mode with config INDEPENDENT and clone policy
                        // CLONE the values differ and the button is enabled.
                        if (null != radioButtonSelectAudioInput && cuiDisplayAudio.GetDisplayAudioConfig() != cuiDisplayAudio.GetAudioPolicyforClone())
                        {
                            bDefaultsUpdateStatus = true;
                        }
                    }
                    else if ((displayPage.CurrentSelectedOpMode() == OPMODE.OPMODE_EXTENDED
                        || displayPage.CurrentSelectedOpMode() == OPMODE.OPMODE_HYBRID))// Hybrid , EDS
                    {
                        if (null != radioButtonSelectAudioInput && cuiDisplayAudio.GetDisplayAudioConfig() != cuiDisplayAudio.GetAudioPolicyforEDS())
                        {
                            bDefaultsUpdateStatus = true;
                        }
                    }
                }
            }

            // Check WoVideo changes
            if ((!bDefaultsUpdateStatus) && (0 < AudioDisplaysNum)
                && (null != radioButtonAudioWithoutVideo) && (null != radioButtonAudioWithoutVideo.Items)
                && (cuiDisplayAudio.GetAudioWtVideo() != cuiDisplayAudio.GetAudioWoVideoDefault()))
            {
                bDefaultsUpdateStatus = true;
            }

            UpdateRestoreDefaultButton(bDefaultsUpdateStatus);
        }


        /// <summary>
        /// Returns false only when modified audio settings fail IsModifiedAudioSettingsValid;
        /// unmodified settings, and modified ones blocked by pending display changes, both return
        /// true.
        /// </summary>
        public bool ValidateAudioSettings()
        {
            var isValid = true;
            var isModifiedSettings = IsAudioSettingsModified();
            bool bModifiedDisplaySettings = false;
            var displayPage = Utils.DisplayMainPageInstance();
            if (displayPage != null)
            {
                bModifiedDisplaySettings = displayPage.IsDisplayParameterChanged();
            }
            // Audio is applied only when it changed and the display settings did not; pending
            // display changes take precedence.
            if (isModifiedSettings && !bModifiedDisplaySettings)
            {
                if (IsModifiedAudioSettingsValid())
                {
                    // Clone config has no per-display priority, so it is reset to 0 before Apply
                    // writes the values.
                    if (cuiDisplayAudio.GetDisplayAudioConfig() == (int)DisplayAudio.AUDIO_CONFIG.CLONE)
                    {
                        cuiDisplayAudio.SetAudioPriority(0);
                    }
                    Apply();
                }
                else
                {
                    isValid = false;
                }
            }
            else if (isModifiedSettings && bModifiedDisplaySettings)
            {
                //show message audio settings can't be modified
                string msg = Utils.LoadResource("AudioDisplayChangedWarning");
                string title = DataHandler.Settings.GetAppName();
                GfxMessageBoxControl.ShowDialogMe(Application.Current.MainWindow, WindowStartupLocation.CenterOwner, msg, title, GfxMessageBoxImage.Warning, GfxMessageBoxButton.OK, new List<string>() { Utils.LoadResource("OK") });
            }
            return isValid;
        }

        //Method to disable AWV when hardware does not support
        private void SetAudioWoVideoSupportVisibilty()
        {
            // Visible only when the resource text exists and cuiDisplayAudio reports support value
            // 1; any other support value hides the choice.
            if (!Utils.LoadResource("AudioWithoutVideo").Equals("") &&
                (1 == cuiDisplayAudio.GetAudioWoVideoSupport())) // For.AS&DAZ:To check enable or disable state of AWV
            {
                radioButtonAudioWithoutVideo.Visibility = Visibility.Visible;
            }
            else
            {
                radioButtonAudioWithoutVideo.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Writes the current values of cuiDisplayAudio out; it neither refreshes the backup nor
        /// the controls.
        /// </summary>
        public void Apply()
        {
            cuiDisplayAudio.SetDisplayAudioinfo();
        }
        public void OnCancel()
        {
            // Refreshes restore-defaults from the still-edited state before any restore takes
            // place.
            UpdateAudioDefaultButton();
            // Only a modified state is rolled back: the backup is applied through
            // SetBackUpDisplayAudioinfo, the live values are reread, and the controls are rebuilt
            // from them.
            if (IsAudioSettingsModified())
            {
                cuiDisplayAudio.SetBackUpDisplayAudioinfo();
                cuiDisplayAudio.GetDisplayAudioinfo();
                InitailizeControls();
            }
            DisplayMainPage displayPage = Utils.DisplayMainPageInstance();
            if (null != displayPage)
            {
                // After cancel, the audio controls stay locked while display changes are still
                // pending on the host page.
                if (displayPage.IsDisplayParameterChanged())
                {
                    ShowWarningMessage(true);
                }
                else
                {
                    ShowWarningMessage(false);
                }
                DisableApplyCancelButton();
            }
        }

        /// <summary>
        /// Function to update SaveButton status
        /// </summary>
        public void UpdateSaveButton(bool bEnable)
        {
            // Delegates to the host page's shared save button.
            DisplayMainPage.UpdateButton(DisplayMainPage.saveButton, bEnable);
        }

        /// <summary>
        /// Function to update Restore Default button status
        /// </summary>
        public void UpdateRestoreDefaultButton(bool bEnable)
        {
            // An invisible tab never touches the shared restore-defaults button, so calls made
            // during construction or while another tab is shown have no effect.
            if (this.IsVisible == false)
                return;

            DisplayMainPage.UpdateButton(DisplayMainPage.restoreDefaultsButton, bEnable);
        }

        /// <summary>
        /// Sets the bEnableHighlight for Apply and Cancel Buttons
        /// </summary>
        public void EnableApplyCancelButton()
        {
            // The host page instance is fetched twice; each call only forwards the request when a
            // host page exists.
            if (Utils.DisplayMainPageInstance() != null)
            {
                Utils.DisplayMainPageInstance().UpdateApplyCancelSaveButtons(true);
            }
        }

        /// <summary>
        /// tells the mainpage to disable the apply cancel button.
        /// </summary>
        public void DisableApplyCancelButton()
        {
            if (Utils.DisplayMainPageInstance() != null)
            {
                // Clears the host page's Apply, Cancel and Save highlight, as done after a cancel.
                Utils.DisplayMainPageInstance().UpdateApplyCancelSaveButtons(false);
            }
        }
        #region Render - Horizontal Mode
        /// <summary>
        /// Resizes the UI in horizontal mode.
        /// </summary>
        public void LandscapeUI()
        {
            // Landscape shows the image column and sizes columns 0 and 2 in a 1 to 1.5 ratio and
            // rows in a 4.5 to 3 to 2.5 ratio; spColumn1 moves to row 0, column 1.
            gridImage.Visibility = Visibility.Visible;
            contentGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            contentGrid.ColumnDefinitions[2].Width = new GridLength(1.5, GridUnitType.Star);
            contentGrid.RowDefinitions[0].Height = new GridLength(4.5, GridUnitType.Star);
            contentGrid.RowDefinitions[1].Height = new GridLength(3, GridUnitType.Star);
            contentGrid.RowDefinitions[2].Height = new GridLength(2.5, GridUnitType.Star);
            Grid.SetRow(spColumn1, 0);
            Grid.SetColumn(spColumn1, 1);
            Grid.SetRow(spColumn0Controls, 1);
        }

        /// <summary>
        /// Resizes the UI in vertical mode.
        /// </summary>
        public void PortraitUI()
        {
            // Portrait hides the image, collapses column 2 to zero width and sets rows to 0.5 to
            // 1.5 to 1; spColumn1 moves under the controls into row 1, column 0.
            gridImage.Visibility = Visibility.Hidden;
            contentGrid.ColumnDefinitions[0].Width = new GridLength(1.5, GridUnitType.Star);
            contentGrid.ColumnDefinitions[2].Width = new GridLength(0);
            contentGrid.RowDefinitions[0].Height = new GridLength(0.5, GridUnitType.Star);
            contentGrid.RowDefinitions[1].Height = new GridLength(1.5, GridUnitType.Star);
            contentGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
            Grid.SetRow(spColumn1, 1);
            Grid.SetColumn(spColumn1, 0);
            Grid.SetRow(spColumn0Controls, 0);
        }
        #endregion

        private void AudioSettingsTabUnLoaded(object sender, RoutedEventArgs e)
        {
            // Leaving the tab shows the shared save button again on the host page.
            DisplayMainPage.saveButton.Visibility = System.Windows.Visibility.Visible;
        }

        private void AudioSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the content grid sized to the whole control whenever it resizes.
            contentGrid.Width = e.NewSize.Width;
            contentGrid.Height = e.NewSize.Height;
        }
        /// <summary>
        /// Handler left with an empty body; a profile selection change does nothing in this tab.
        /// </summary>
        private void ProfileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
