/*
 * Handles two jobs for the display main page. First, it checks tab changes in the side menu and
 * opens the chosen tab's content, blocking moves away from a changed configuration or to settings
 * that cannot be opened. Second, it builds and keeps the draggable monitor layout on the
 * multiple-displays canvas. After a drag or a resolution change, Recalculate pushes apart
 * overlapping monitors, pulls detached groups back against the primary, and realigns them. The
 * canvas uses real pixels divided by ScaleFactor, and ApplyPositionDataToSelConfig writes the
 * final rectangles back into _selectedConfig.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using GfxUI.CustomControls;
using GfxUI.DataHandler;
using igfxDHLib;
using MetroIntelGenericUIFramework.UserControls;
using MetroIntelGenericUIFramework.Common;

namespace GfxUI.Display
{
    /// <summary>
    /// Interaction logic for DisplayMainPage.xaml
    /// </summary>
    public partial class DisplayMainPage : MainPage
    {
        /// <summary>
        /// Returns false to refuse the tab change. There are two guards. One is the profile-based
        /// check. The other is a rule that leaving Custom Resolutions for Wireless Display while
        /// Apply is enabled shows the message and queues a return to the previous tab. Otherwise
        /// the list itself decides whether the selection takes.
        /// </summary>
        public bool MenuSelectionChanged(int selectedIndex)
        {
            if (IsNavigationToDisplaySettingsNotAllowed(menuoptions[selectedIndex]))
            {
                return false;
            }

            if (-1 != previousMenuSelectionIndex && previousMenuSelectionIndex < menuoptions.Count && menuoptions[selectedIndex].Equals(Utils.LoadResource("WirelessDisplay")) && applyButton.IsEnabled && menuoptions[previousMenuSelectionIndex].Equals(Utils.LoadResource("CustomResolutions")))
            {
                ShowInactiveConfigurationMessage();
                // BeginInvoke queues the revert on the dispatcher, so it runs only after the
                // current selection handling has finished, rather than re-entering it.
                this.Dispatcher.BeginInvoke(new MenuItemSelectionDelegate(MoveToPreviousMenuSelection));
                return false;
            }
            // The previous index is not set here: MenuListSelectionChanged updates it once
            // UpdatePage accepts the tab, so a later revert always returns to the last tab that
            // actually opened.
            return displayMenuList.Select(menuoptions[selectedIndex]);
        }

        /// <summary>
        /// Returns true when navigation must be blocked. Restrictions apply only when the topology
        /// has at least one path and the selected profile is either the current settings or a
        /// preset. All other cases fall through as allowed.
        /// </summary>
        private bool IsNavigationToDisplaySettingsNotAllowed(string menuItem)
        {
            if (_selectedConfig.systemTopology.dwNumOfPaths > 0)
            {
                if(ProfileUtils.IsCurrentSettings(GetCurrentSelectedDisplayProfileName()) || ProfileUtils.IsPresetProfile(GetCurrentSelectedDisplayProfileName()))
                {
                    return HandleInvalidNavigation(menuItem);
                }
            }        
            return false;
        }

        /// <summary>
        /// Re-runs the whole selection check for the stored previous index, so the reverted tab
        /// goes through the same guards as a user click.
        /// </summary>
        public void MoveToPreviousMenuSelection()
        {
            MenuSelectionChanged(previousMenuSelectionIndex);
        }

        /// <summary>
        /// Returns true to block. Wireless Display is blocked while Apply is enabled, whatever mode
        /// list exists. The other restrictions hold only when the config has no mode list. Even
        /// then they cover only General and Audio settings, and re-selecting the tab already shown
        /// stays allowed.
        /// </summary>
        private bool HandleInvalidNavigation(string menuItem)
        {
            if (menuItem.Equals(Utils.LoadResource("WirelessDisplay")) && applyButton.IsEnabled)
            {       
                return ShowInactiveConfigurationMessage();
            }

            // Navigation is only restricted when there is no mode list available.
            if (DisplayConfig.IsModeListAvailableForConfig(ref _selectedConfig))
            {
                return false;
            }

            // Without a mode list, general and audio settings cannot be opened for an inactive configuration.
            if (menuItem.Equals(Utils.LoadResource("GeneralSettings")) || menuItem.Equals(Utils.LoadResource("MainWindowAudioSettings")))
            {
                // previousMenuSelectionIndex equal to this item's index means the user is
                // re-selecting the open tab, which must not raise the message again.
                if ((previousMenuSelectionIndex == menuoptions.IndexOf(menuItem)))
                {
                    return false;
                }
                return ShowInactiveConfigurationMessage();
            }
            return false;
        }

        /// <summary>
        /// Shows a modal OK box built from two joined resources. It always returns true, so callers
        /// can return its result directly as "navigation blocked".
        /// </summary>
        private bool ShowInactiveConfigurationMessage()
        {
            string msgcaption = GfxUI.DataHandler.Settings.GetAppName();
            GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, Utils.LoadResource("InactiveConfigMessage") + Utils.LoadResource("InactiveConfigNavigationMessage"), msgcaption, GfxMessageBoxImage.None, GfxMessageBoxButton.OK, new List<string> { Utils.LoadResource("OK")});
            return true;
        }
        /// <summary>
        /// Swaps contentGrid to the control for the chosen tab and rebuilds the app bar. It returns
        /// false when the page must stay where it is, and true otherwise, including when no branch
        /// matched. The display, color and multiple-displays tabs open only when pending audio
        /// edits pass validation, or when no audio tab exists yet.
        /// </summary>
        private bool UpdatePage(string menuItem)
        {
            bool rt = true;

            // On Windows T or above, an open Wireless Display tab with pending changes (Apply
            // enabled) pins the user there until they apply or cancel.
            if (Utils.IsWinTOrAbove() && WirelessDisplaySettingsTab != null && WirelessDisplaySettingsTab.IsLoaded && (applyButton.IsEnabled && wirelessDisplaySettingsString != menuItem))
            {
                ShowInactiveConfigurationMessage();
                return false;
            }

            // This check stands alone and is not part of the else-if chain below. So a match here
            // still lets the color and later comparisons run, which is harmless only while the tab
            // strings differ.
            if (displaySettingsString == menuItem)
            {
                // Navigate to the desired screen if the audio data is valid.
                if ((IsAudioInitialized() && AudioSettingsTab.IsModifiedAudioSettingsValid()) || (AudioSettingsTab == null))
                {
                    contentGrid.Children.Clear();
                    contentGrid.Children.Add(DisplaySettingsWindowInstance);
                    DisplaySettingsWindowInstance.LoadGeneralSettingsControls();
                    AddAppBarButtons();
                }
                else
                {
                    // If the audio data is not valid then do not navigate, audio module will take care of providing the appropriate validation messages.
                    rt = false;
                }
            }

            if (colorSettingsString == menuItem)
            {
                // Navigate to the desired screen if the audio data is valid.
                if ((IsAudioInitialized() && AudioSettingsTab.IsModifiedAudioSettingsValid()) || (AudioSettingsTab == null ))
                {
                    contentGrid.Children.Clear();
                    contentGrid.Children.Add(DisplaySettingsWindowInstance);
                    DisplaySettingsWindowInstance.LoadColorSettingsControls();
                    AddAppBarButtons();
                }
                else
                {
                    // If the audio data is not valid then do not navigate, audio module will take care of providing the appropriate validation messages.
                    rt = false;
                }
            }
            else if (multipleDisplaysString == menuItem)
            {
                // Navigate to the desired screen if the audio data is valid.
                if ((IsAudioInitialized() && AudioSettingsTab.IsModifiedAudioSettingsValid()) || (AudioSettingsTab == null))
                {                    
                    contentGrid.Children.Clear();
                    contentGrid.Children.Add(MultipleDisplaysWindowInstance);
                    AddAppBarButtons();
                }
                else
                {
                    // If the audio data is not valid then do not navigate, audio module will take care of providing the appropriate validation messages.
                    rt = false;
                }
            }
            else if (audioSettingsString == menuItem)
            {
                
                // Opening the audio tab creates it through AudioSettingsTabInstance. The page's
                // own app bar buttons are added first, and then the audio tab adds its own.
                contentGrid.Children.Clear();
                contentGrid.Children.Add(AudioSettingsTabInstance);
                AddAppBarButtons();
                AudioSettingsTabInstance.AddAppBarButtons();
            }
            else if (CustomResolutionsString == menuItem)
            {
                
                // Identity windows are closed first, because the count check below needs the main
                // window to be the only one open.
                foreach (Window window in Application.Current.Windows.OfType<IdentityWindow>())
                {
                    window.Close();
                }
                // The tab opens only if it is not already visible and no other application window
                // remains. When either test fails, nothing changes but rt stays true.
                if (!customResInstance.IsVisible && 1 == Application.Current.Windows.Count)
                {
                    // LoadDisclaimerMsg returns true when the user declines, so any answer other
                    // than Yes refuses the tab change.
                    if (LoadDisclaimerMsg())
                    {
                        return false;
                    }
                    contentGrid.Children.Clear();
                    contentGrid.Children.Add(customResInstance);
                    // The custom resolutions tab replaces the whole app bar with just Add and
                    // Remove.
                    appBar.ClearAppBar();
                    appBar.AddButton(addButton);
                    appBar.AddButton(removeButton);


                }
            }
            else if (wirelessDisplaySettingsString == menuItem)
            {
               
                contentGrid.Children.Clear();
                contentGrid.Children.Add(WirelessDisplaySettingsTabInstance);
                appBar.ClearAppBar();
                appBar.AddButton(applyButton);
                appBar.AddButton(cancelButton);
            }
            else if (DPTopologyString == menuItem)
            {
                // Pending edits are discarded rather than carried into the topology viewer, so
                // that view always reflects the applied state.
                if(applyButton.IsEnabled)
                {
                    OnCancelClicked(); // On tab change, undo all the changes made, except the audio settings.
                }
                contentGrid.Children.Clear();
                contentGrid.Children.Add(dpTopologyViewerInstance);
                appBar.ClearAppBar();

                List<AppBarButton> dpTopologyButtons = new List<AppBarButton>()
                {
                    applyButton,
                    zoomInButton,
                    zoomOutButton,
                    getDisplayNamesButton
                };

                appBar.AddButtons(new ObservableCollection<AppBarButton>(dpTopologyButtons));

            }
            return rt;
        }
        /// <summary>
        /// The return value is inverted: true means the disclaimer was not accepted. No, closing
        /// the box, or any other non-Yes result all return true, and only Yes returns false.
        /// </summary>
        private bool LoadDisclaimerMsg()
        {
            string msgcaption = GfxUI.DataHandler.Settings.GetAppName();

            string msgToShow = Utils.LoadResource("CustomModeDisclaimerMessage") + Utils.LoadResource("CustomModeDisclaimerMessage2") + Utils.LoadResource("CustomModeDisclaimerMessage3") + Utils.LoadResource("CustomModeDisclaimerMessage4") + Utils.LoadResource("CustomModeDisclaimerMessage5") + Utils.LoadResource("CustomModeDisclaimerMessage6") + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");

            GfxMessageBoxResult result = GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, msgToShow, msgcaption, GfxMessageBoxImage.Warning, GfxMessageBoxButton.YesNo, new List<string> { Utils.LoadResource("Yes"), Utils.LoadResource("No") });

            if (GfxMessageBoxResult.Yes != result)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each of these properties creates its control on first access and caches it in the
        /// backing member. Every later read returns the same instance, so tab switching reuses
        /// controls and keeps their state.
        /// </summary>
        public DisplaySettingsWindow DisplaySettingsWindowInstance => _displaySettingsWindow ?? (_displaySettingsWindow = new DisplaySettingsWindow());
        private MultipleDisplays MultipleDisplaysWindowInstance => _multipleDisplaysWindow ?? (_multipleDisplaysWindow = new MultipleDisplays());
        /// <summary>
        /// The backing member here is AudioSettingsTab itself, which is why UpdatePage can test it
        /// for null to see whether the audio tab has been created.
        /// </summary>
        private AudioSettingsTab AudioSettingsTabInstance => AudioSettingsTab ?? (AudioSettingsTab = new AudioSettingsTab());
        private CustomResolutions customResInstance => customRes ?? (customRes = new CustomResolutions());
        private WirelessDisplay WirelessDisplaySettingsTabInstance => WirelessDisplaySettingsTab ?? (WirelessDisplaySettingsTab = new WirelessDisplay());

        private DPTopologyViewer dpTopologyViewerInstance => dpTopologyViewer ?? (dpTopologyViewer = new DPTopologyViewer());
        /// <summary>
        /// Returns the target id of the path at DisplaySelectedIndex. It returns 0 when nothing is
        /// selected (-1) or the index is not below dwNumOfPaths.
        /// </summary>
        public uint CurrentSelectedDisplayID()
        {
            if (DisplaySelectedIndex != -1 && DisplaySelectedIndex < _selectedConfig.systemTopology.dwNumOfPaths)
            {
                return _selectedConfig.systemTopology.pathInfo[DisplaySelectedIndex].dwTargetId;
            }
            return 0;
        }

        /// <summary>
        /// Reading MultipleDisplaysWindowInstance creates the multiple-displays control if needed.
        /// The op mode comes from whatever that control's list has selected.
        /// </summary>
        public OPMODE CurrentSelectedOpMode()
        {
            return Utils.GetOpModeValue(MultipleDisplaysWindowInstance.opModeList.CurrentSelected());
        }

        //---------------Monitor Layout Canvas update functions

        private void InitMonitors(bool updateSizeFromSelConfig = true)
        {
            // This count sizes every array and loop below. It is read once, so _positionData must
            // already hold at least this many entries.
            int monitorCount = (int)_selectedConfig.systemTopology.dwNumOfPaths;

            uint Index = 1;
            
            try
            {
                CanvasMonitorLayout.Children.Clear(); 
                adap1Monitors = new MonitorControl[monitorCount];

                MonitorControl.ScaleFactor = ScaleFactor;

                for (int i = 0; i < monitorCount; i++)
                {
                    // When false, the existing _positionData is kept as is, so the canvas redraws
                    // the user's unsaved arrangement instead of the one stored in the config.
                    if(updateSizeFromSelConfig)
                    {
                        _positionData[i].X = _selectedConfig.systemTopology.pathInfo[i].iLeft;
                        _positionData[i].Y = _selectedConfig.systemTopology.pathInfo[i].iTop;

                        // For wRotation 2 or 8, wSourceX and wSourceY become width and height
                        // directly. Any other value swaps them, so the rectangle is drawn with the
                        // sides exchanged.
                        if ((_selectedConfig.systemTopology.pathInfo[i].modeInfo.wRotation == 8) || (_selectedConfig.systemTopology.pathInfo[i].modeInfo.wRotation == 2))
                        {
                            _positionData[i].Width = _selectedConfig.systemTopology.pathInfo[i].modeInfo.wSourceX;
                            _positionData[i].Height = _selectedConfig.systemTopology.pathInfo[i].modeInfo.wSourceY;
                        }
                        else
                        {
                            _positionData[i].Width = _selectedConfig.systemTopology.pathInfo[i].modeInfo.wSourceY;
                            _positionData[i].Height = _selectedConfig.systemTopology.pathInfo[i].modeInfo.wSourceX;
                        }
                    }
                    
                    // Zero sizes fall back to 1024 wide and 720 high, so every monitor has a
                    // visible, draggable rectangle.
                    if (_positionData[i].Width == 0)
                    {
                        _positionData[i].Width = 1024;
                    }
                    if (_positionData[i].Height == 0)
                    {
                        _positionData[i].Height = 720;
                    }
                }

                // Any monitor whose origin equals monitor 0's is moved to the right of the ones
                // before it. Example with widths 1920, 1280 and 1024, all at monitor 0's origin:
                // monitor 1 goes to X=1920, Y=0, offset grows to 3200, and monitor 2 goes to
                // X=3200. Y is set to 0, not to monitor 0's Y.
                double offset = _positionData[0].Width;

                //Dos't make sense to have in the same pos as it breaks the order of monitor wrt to the index
                //That is monitor adapters and monitors
                for (Index = 1; Index < monitorCount; Index++)
                {
                    if ((_positionData[Index].X == _positionData[0].X) && (_positionData[Index].Y == _positionData[0].Y))
                    {
                        _positionData[Index].X = offset;
                        _positionData[Index].Y = 0;
                    }
                    offset += _positionData[Index].Width;
                }

                // Index is a uint, and these controls are placed in adap1Monitors by that same
                // index, so control i always matches path i of the topology.
                for (Index = 0; Index < monitorCount; Index++)
                {
                    adap1Monitors[Index] = new MonitorControl();
                    Rect rect = _positionData[Index];
                    // RealRect holds real pixel coordinates, while Width, Height, Left and Top on
                    // the canvas are those values divided by ScaleFactor. For example, 1920 real
                    // pixels at ScaleFactor 10 become 192 canvas units.
                    adap1Monitors[Index].RealRect = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
                    adap1Monitors[Index].Draggable = true;

                    adap1Monitors[Index].OrderIndex = Index;
                    // Identity is the one-based index as an invariant string. It also serves as
                    // the automation id, and GetAttachments uses it to tell a monitor from itself.
                    adap1Monitors[Index].Identity = (Index + 1).ToString(CultureInfo.InvariantCulture);
                    AutomationProperties.SetAutomationId(adap1Monitors[Index], adap1Monitors[Index].Identity);
                    adap1Monitors[Index].SnapTolerance = 3;

                    //Display monitor tooltip text, which will have the display metadata available by hovering the mouse over it.
                    adap1Monitors[Index].ToolTip = Utils.GetDeviceDisplayStrings(_selectedConfig.systemTopology.pathInfo[Index].dwTargetId);

                    adap1Monitors[Index].Width = adap1Monitors[Index].RealRect.Width / ScaleFactor;
                    adap1Monitors[Index].Height = adap1Monitors[Index].RealRect.Height / ScaleFactor;
                    Canvas.SetLeft(adap1Monitors[Index], adap1Monitors[Index].RealRect.Left / ScaleFactor);
                    Canvas.SetTop(adap1Monitors[Index], adap1Monitors[Index].RealRect.Top / ScaleFactor);
                    adap1Monitors[Index].PositionChanged += MonitorPositionChanged;
                    adap1Monitors[Index].DragCompleted += MonitorDragCompleted;

                    // The first path's monitor always becomes the static Primary, which is the
                    // anchor that GetAttachments floods from.
                    if (Index == 0)
                    {
                        MonitorControl.Primary = adap1Monitors[Index];
                    }
                    CanvasMonitorLayout.Children.Add(adap1Monitors[Index]);
                }


                // The Recalculate pass resolves any overlaps that remain between the loaded
                // rectangles before the user sees the layout.
                if (MonitorControl.Primary != null)
                {
                    bIsMonitorControlInit = true;
                    Recalculate(MonitorControl.Primary);
                    //The MonitorPositionChanged Event is causing infinite loop so disabling it while Normalizing the points to all +ve values.
                    bIsMonitorControlInit = false;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The canvas belongs to the multiple-displays control, so reading this property creates
        /// that control if it does not exist yet.
        /// </summary>
        public Canvas CanvasMonitorLayout => MultipleDisplaysWindowInstance.canvasMonitorLayout;
        /// <summary>
        /// The layout is rebuilt only in extended mode, and the result is then copied straight into
        /// _selectedConfig. On Windows T or above, an inactive configuration keeps the current
        /// position data rather than the config's, and the canvas is disabled so it cannot be
        /// dragged.
        /// </summary>
        private void UpdateMonitorLayout()
        {
            try
            {
                if (OPMODE.OPMODE_EXTENDED == CurrentSelectedOpMode())
                {
                    bool bShouldUpdateSizeFromSelConfig = !Utils.IsWinTOrAbove() || (Utils.IsWinTOrAbove() && !IsInactiveConfigurationSelectedInWinT());
                    InitMonitors(bShouldUpdateSizeFromSelConfig);
                    ApplyPositionDataToSelConfig();
                }

                if (Utils.IsWinTOrAbove())
                {
                    if (IsInactiveConfigurationSelectedInWinT())
                    {
                        CanvasMonitorLayout.IsEnabled = false;
                    }
                    else
                    {
                        CanvasMonitorLayout.IsEnabled = true;
                    }
                }
                
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Runs when a drag ends. Clearing IsResolutionChange makes Recalculate use overlap removal
        /// instead of the resolution rules. The result is then committed to the config, and Apply,
        /// Cancel and Save are enabled.
        /// </summary>
        private void MonitorDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            MonitorControl movedMonitor = sender as MonitorControl;

            if (movedMonitor != null)
            {
                IsResolutionChange = false;
                Recalculate(movedMonitor);

                ApplyPositionDataToSelConfig();
                UpdateApplyCancelSaveButtons(true);
            }
        }

        /// <summary>
        /// The casts to int truncate toward zero, so a left edge of 1919.7 is stored as 1919. Right
        /// and Bottom come from the Rect, that is, position plus size.
        /// </summary>
        private void ApplyPositionDataToSelConfig()
        {
            int nmons = (int)_selectedConfig.systemTopology.dwNumOfPaths;
            for (int i = 0; i < nmons; i++)
            {
                _selectedConfig.systemTopology.pathInfo[i].iTop = (int)_positionData[i].Top;
                _selectedConfig.systemTopology.pathInfo[i].iLeft = (int)_positionData[i].Left;
                _selectedConfig.systemTopology.pathInfo[i].iRight = (int)_positionData[i].Right;
                _selectedConfig.systemTopology.pathInfo[i].iBottom = (int)_positionData[i].Bottom;
            }
        }

        /// <summary>
        /// Runs in stages. It fixes overlaps against the moved monitor, reattaches detached groups,
        /// re-runs the overlap or resolution pass with every monitor as the reference, and aligns.
        /// Last, it raises MonitorPositionChanged for the moved monitor's canvas point.
        /// IsResolutionChange decides which overlap rule is used in both passes.
        /// </summary>
        private void Recalculate(MonitorControl MovedMonitor)
        {
            if (MovedMonitor == null)
                return;

            if (!IsResolutionChange)
            {
                RemoveIntersection(MovedMonitor);
            }
            else
            {
                ResolutionChange(MovedMonitor);
            }

            try
            {
                // Exceptions while reattaching are swallowed, so the later passes still run on
                // whatever positions resulted.
                CheckAttachments();

            }
            catch (Exception)
            {
            }

            //Check for any intersection in the monitor and also recalculate for all monitors against the current change Monitor
            foreach (MonitorControl monitor in adap1Monitors)
            {
                if (!IsResolutionChange)
                {
                    RemoveIntersection(monitor);
                }
                else
                {
                    ResolutionChange(monitor);
                }
            }

            //Recalculating the positions for better user ability to simply drag any monitor and attach it
            AlignMonitors();

            MonitorPositionChangedEventArgs args = new MonitorPositionChangedEventArgs();
            args.NewPosition = new Point(Canvas.GetLeft(MovedMonitor), Canvas.GetTop(MovedMonitor));
            MonitorPositionChanged(MovedMonitor, args);
        }

        /// <summary>
        /// For each monitor overlapping movedMonitor, it picks the smaller horizontal shift and the
        /// smaller vertical shift. Edges that only touch give a zero-size intersection and a zero
        /// shift, so they stay put. Example: moved (0,0,1920,1080), other (1000,0,1920,1080).
        /// changeX is -920 and changeY is 1080, a full height, so the other monitor is pushed right
        /// by 920, to X=1920.
        /// </summary>
        private void RemoveIntersection(MonitorControl movedMonitor)
        {
            foreach (MonitorControl monitor in adap1Monitors)
            {
                if (monitor != movedMonitor)
                {
                    Rect interSection = Rect.Intersect(monitor.RealRect, movedMonitor.RealRect);
                    // Rect.Intersect returns Rect.Empty only when there is no contact at all.
                    // Touching edges still reach the code below.
                    if (Rect.Empty != interSection)
                    {
                        double dxLeft = Math.Abs(monitor.RealRect.Left) - Math.Abs(movedMonitor.RealRect.Right);
                        double dxRight = Math.Abs(monitor.RealRect.Right) - Math.Abs(movedMonitor.RealRect.Left);
                        double dyTop = monitor.RealRect.Top - movedMonitor.RealRect.Bottom;
                        double dyBottom = monitor.RealRect.Bottom - movedMonitor.RealRect.Top;

                        double changeX = Math.Abs(dxLeft) < Math.Abs(dxRight) ? dxLeft : dxRight;
                        double changeY = Math.Abs(dyTop) < Math.Abs(dyBottom) ? dyTop : dyBottom;

                        bool isMovedMonitor = true;

                        // A vertical shift of a full monitor height or more means the two are side
                        // by side. In that case the other monitor is pushed sideways so the
                        // dragged one stays where the user dropped it.
                        if ((Math.Abs(changeY) >= movedMonitor.RealRect.Height || Math.Abs(changeY) >= monitor.RealRect.Height) && 0 != changeX)
                        {
                            if (Math.Abs(movedMonitor.RealRect.Right) - Math.Abs(monitor.RealRect.Left) < Math.Abs(monitor.RealRect.Right) - Math.Abs(movedMonitor.RealRect.Left) && 0 != changeX)
                            {
                                changeY = 0;
                                changeX = -(Math.Abs(monitor.RealRect.Left) - Math.Abs(movedMonitor.RealRect.Right));
                                isMovedMonitor = false;
                            }
                            else if (Math.Abs(monitor.RealRect.Right) - Math.Abs(movedMonitor.RealRect.Left) < Math.Abs(movedMonitor.RealRect.Right) - Math.Abs(monitor.RealRect.Left) && 0 != changeX)
                            {
                                changeY = 0;
                                changeX = Math.Abs(movedMonitor.RealRect.Left) - Math.Abs(monitor.RealRect.Right);
                                isMovedMonitor = false;
                            }
                        }
                        else
                        {
                            // Otherwise only the moved monitor shifts, and only along the axis
                            // that needs the smaller move.
                            if (Math.Abs(changeX) < Math.Abs(changeY))
                            {
                                changeY = 0;
                            }
                            else
                            {
                                changeX = 0;
                            }
                        }

                        MonitorControl adjustMonitor = isMovedMonitor ? movedMonitor : monitor;
                        UpdateMonitorPositionDataAndUI(adjustMonitor, changeX, changeY);
                    }
                }
            }
        }

        /// <summary>
        /// The resolution-change counterpart of RemoveIntersection. It only ever moves monitors
        /// horizontally, and it does nothing when either axis's chosen shift is zero. When either
        /// left edge is negative, the monitor further left is moved further left. Otherwise the
        /// monitor further right is pushed right by the overlap.
        /// </summary>
        private void ResolutionChange(MonitorControl movedMonitor)
        {
            foreach (MonitorControl monitor in adap1Monitors)
            {
                if (monitor != movedMonitor)
                {
                    Rect interSection = Rect.Intersect(monitor.RealRect, movedMonitor.RealRect);
                    if (Rect.Empty != interSection)
                    {
                        double dxLeft = Math.Abs(monitor.RealRect.Left) - Math.Abs(movedMonitor.RealRect.Right);
                        double dxRight = Math.Abs(monitor.RealRect.Right) - Math.Abs(movedMonitor.RealRect.Left);
                        double dyTop = monitor.RealRect.Top - movedMonitor.RealRect.Bottom;
                        double dyBottom = monitor.RealRect.Bottom - movedMonitor.RealRect.Top;

                        double changeX = Math.Abs(dxLeft) < Math.Abs(dxRight) ? dxLeft : dxRight;
                        double changeY = Math.Abs(dyTop) < Math.Abs(dyBottom) ? dyTop : dyBottom;

                        bool isMovedMonitor = true;

                        if (0 != changeX)
                        {
                            if (0 == changeY)
                            {
                                changeX = 0;
                            }
                            else if ((movedMonitor.RealRect.Left < 0) || (monitor.RealRect.Left < 0))
                            {
                                if (movedMonitor.RealRect.Left < monitor.RealRect.Left)
                                {
                                    changeY = 0;
                                    changeX = -Math.Abs(changeX);
                                    isMovedMonitor = true;
                                }
                                else
                                {
                                    changeY = 0;
                                    changeX = -Math.Abs(changeX);
                                    isMovedMonitor = false;
                                }
                            }
                            else
                            {
                                // A shift of at least a full width means the gap was measured
                                // across a monitor. The other monitor is then pushed right so its
                                // left edge meets movedMonitor's right edge.
                                if ((Math.Abs(changeX) >= movedMonitor.RealRect.Width) || (Math.Abs(changeX) >= monitor.RealRect.Width))
                                {
                                    changeY = 0;
                                    changeX = Math.Abs(Math.Abs(monitor.RealRect.Left) - Math.Abs(movedMonitor.RealRect.Right));
                                    isMovedMonitor = false;
                                }
                                else if (movedMonitor.RealRect.Right < monitor.RealRect.Right)
                                {
                                    changeY = 0;
                                    changeX = Math.Abs(changeX);
                                    isMovedMonitor = false;
                                }
                                else
                                {
                                    changeY = 0;
                                    changeX = Math.Abs(changeX);
                                    isMovedMonitor = true;
                                }
                            }
                        }
                        else
                        {
                            changeY = 0;
                        }

                        MonitorControl adjustMonitor = isMovedMonitor ? movedMonitor : monitor;
                        UpdateMonitorPositionDataAndUI(adjustMonitor, changeX, changeY);
                    }
                }
            }
        }

        /// <summary>
        /// The shifts are in real pixels and are divided by ScaleFactor before being added to the
        /// canvas position. With ScaleFactor 10, a shift of 920 moves the control 92 units.
        /// UpdateMonitorPosition then receives the new canvas point.
        /// </summary>
        private void UpdateMonitorPositionDataAndUI(MonitorControl movedMonitor, double horizontalMove, double verticalMove)
        {
            Canvas.SetLeft(movedMonitor, Canvas.GetLeft(movedMonitor) + horizontalMove / ScaleFactor);
            Canvas.SetTop(movedMonitor, Canvas.GetTop(movedMonitor) + verticalMove / ScaleFactor);

            MonitorPositionChangedEventArgs args = new MonitorPositionChangedEventArgs();
            args.NewPosition = new Point(Canvas.GetLeft(movedMonitor), Canvas.GetTop(movedMonitor));
            UpdateMonitorPosition(movedMonitor, args);
        }

        /// <summary>
        /// Loops until every monitor is connected to Primary through shared edges. Each round picks
        /// the detached monitor closest to the attached group. It then shifts that monitor and
        /// everything touching it by the same move, then recomputes the attached set. Both the
        /// canvas position and RealRect are updated directly here.
        /// </summary>
        private void CheckAttachments()
        {
            GetAttachments();
            int detachCnt = adap1Monitors.Length - AttachedMonitorList.Count;

            while (detachCnt > 0)
            {
                AttachedLeftAlones.Clear();
                // uint.MaxValue works as an "infinite" starting distance, so the first real
                // candidate always replaces it.
                double leastRequiredMove = uint.MaxValue;
                MonitorControl leastDistanceAway = null;
                Point dirOfAttachReq = new Point();
                Point currentMove = new Point();
                foreach (MonitorControl m in adap1Monitors)
                {
                    if (!AttachedMonitorList.Contains(m))
                    {
                        double requiredMove = GetAttachmentMove(m, ref currentMove);
                        if (requiredMove < leastRequiredMove)
                        {
                            leastDistanceAway = m;
                            leastRequiredMove = requiredMove;
                            dirOfAttachReq.X = currentMove.X;
                            dirOfAttachReq.Y = currentMove.Y;
                        }
                    }
                }

                if (leastDistanceAway != null)
                {
                    // AttachedLeftAlones was cleared at the top of this round. It now collects the
                    // chosen monitor's whole group, so the group moves as one block and keeps its
                    // internal arrangement.
                    GetAttachedLeftAlones(leastDistanceAway);

                    foreach (MonitorControl monitor in AttachedLeftAlones)
                    {
                        leastDistanceAway = monitor;
                        // The move is subtracted, which matches GetAttachmentDistance, where the
                        // reference rectangle minus the move lands against its target.
                        Canvas.SetLeft(leastDistanceAway, (Canvas.GetLeft(leastDistanceAway) - dirOfAttachReq.X / ScaleFactor));
                        Canvas.SetTop(leastDistanceAway, (Canvas.GetTop(leastDistanceAway) - dirOfAttachReq.Y / ScaleFactor));
                        leastDistanceAway.RealRect.X = (leastDistanceAway.RealRect.X - dirOfAttachReq.X);
                        leastDistanceAway.RealRect.Y = (leastDistanceAway.RealRect.Y - dirOfAttachReq.Y);
                    }

                    GetAttachments();
                    detachCnt = adap1Monitors.Length - AttachedMonitorList.Count;
                }
            }
        }

        /// <summary>
        /// Rebuilds AttachedMonitorList as the set of monitors connected to Primary. Primary joins
        /// too, because IsAttached counts a rectangle as attached to itself.
        /// </summary>
        private void GetAttachments()
        {
            AttachedMonitorList.Clear();
            GetAttachments(MonitorControl.Primary);
        }

        /// <summary>
        /// Depth-first collection of every monitor connected to referenceMonitor into
        /// AttachedLeftAlones. The Contains check stops revisits, and the Identity test avoids
        /// recursing into the reference itself.
        /// </summary>
        private void GetAttachedLeftAlones(MonitorControl referenceMonitor)
        {
            foreach (MonitorControl monitor in adap1Monitors)
            {
                if (IsAttached(referenceMonitor.RealRect, monitor.RealRect) && !AttachedLeftAlones.Contains(monitor))
                {
                    AttachedLeftAlones.Add(monitor);
                    if (monitor.Identity != referenceMonitor.Identity)
                    {
                        GetAttachedLeftAlones(monitor);
                    }
                }
            }
        }

        /// <summary>
        /// The same flood fill as GetAttachedLeftAlones, but it writes into AttachedMonitorList,
        /// and the caller has already cleared the list.
        /// </summary>
        private void GetAttachments(MonitorControl referenceMonitor)
        {
            foreach (MonitorControl monitor in adap1Monitors)
            {
                if (IsAttached(referenceMonitor.RealRect, monitor.RealRect) && !AttachedMonitorList.Contains(monitor))
                {
                    AttachedMonitorList.Add(monitor);
                    if (monitor.Identity != referenceMonitor.Identity)
                    {
                        GetAttachments(monitor);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the smallest move, summed over X and Y, that brings ReferenceMonitor into
        /// contact with any attached monitor, and writes the direction of that move into
        /// MoveDirection. With an empty attached list it returns uint.MaxValue and leaves
        /// MoveDirection unchanged.
        /// </summary>
        private double GetAttachmentMove(MonitorControl ReferenceMonitor, ref Point MoveDirection)
        {
            double moveDistance = uint.MaxValue;
            Point currentMove = new Point();

            foreach (MonitorControl attachedMonitor in AttachedMonitorList)
            {
                double currentMoveDist = GetAttachmentDistance(ReferenceMonitor.RealRect, attachedMonitor.RealRect, ref currentMove);

                if (currentMoveDist < moveDistance)
                {
                    moveDistance = currentMoveDist;
                    MoveDirection.X = currentMove.X;
                    MoveDirection.Y = currentMove.Y;
                }
            }

            return moveDistance;
        }

        /// <summary>
        /// Shifts refRect by move and widens targetRect by one unit on the left and right and one
        /// at the bottom. An overlap of exactly 1 by 1 means the shifted rectangle would touch the
        /// target only at a corner.
        /// </summary>
        public bool IsInTopCorner(Rect refRect, Rect targetRect, Point move)
        {
            bool result = false;
            Rect tempRect = new Rect(refRect.X - move.X, refRect.Y - move.Y, refRect.Width, refRect.Height);
            Rect tempTar = new Rect(targetRect.X - 1, targetRect.Y, targetRect.Width + 2, targetRect.Height + 1);
            Rect res = Rect.Intersect(tempRect, tempTar);
            if ((1 == res.Width) && (1 == res.Height))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Same as IsInTopCorner, except the widened target starts one unit above targetRect, so it
        /// detects corner contact along the top edge.
        /// </summary>
        public bool IsInBottomCorner(Rect refRect, Rect targetRect, Point move)
        {
            bool result = false;
            Rect tempRect = new Rect(refRect.X - move.X, refRect.Y - move.Y, refRect.Width, refRect.Height);
            Rect tempTar = new Rect(targetRect.X - 1, targetRect.Y - 1, targetRect.Width + 2, targetRect.Height + 1);
            Rect res = Rect.Intersect(tempRect, tempTar);
            if ((1 == res.Width) && (1 == res.Height))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Places referenceRect either just left or just right of targetRect, whichever gap is
        /// smaller, and likewise just above or below. A move along one axis only is kept if it
        /// already attaches. Example: ref (3000,0,1000,1000), target (0,0,1920,1080). move.X is
        /// 1080, which brings ref to X=1920 and touches the target, so move.Y is dropped and the
        /// distance is 1080.
        /// </summary>
        private double GetAttachmentDistance(Rect referenceRect, Rect targetRect, ref Point move)
        {
            double xMove = 0, yMove = 0;

            if (Math.Abs(targetRect.Left - referenceRect.Right) <= Math.Abs(referenceRect.Left - targetRect.Right))
            {
                move.X = referenceRect.Right - targetRect.Left;
            }
            else
            {
                move.X = referenceRect.Left - targetRect.Right;
            }

            if (Math.Abs(targetRect.Top - referenceRect.Bottom) <= Math.Abs(referenceRect.Top - targetRect.Bottom))
            {
                move.Y = referenceRect.Bottom - targetRect.Top;
            }
            else
            {
                move.Y = referenceRect.Top - targetRect.Bottom;
            }

            Rect referenceWithXMove, referenceWithYMove;
            Point tempPoint = referenceRect.Location;

            referenceWithXMove = new Rect(new Point(tempPoint.X - move.X, tempPoint.Y), referenceRect.Size);
            if (IsAttached(referenceWithXMove, targetRect))
            {
                move.Y = 0;
            }
            else
            {
                referenceWithYMove = new Rect(new Point(tempPoint.X, tempPoint.Y - move.Y), referenceRect.Size);
                if (IsAttached(referenceWithYMove, targetRect))
                {
                    move.X = 0;
                }
            }

            // IsAttached does not count a 1 by 1 corner contact. So when the move would meet the
            // target only at a corner, the vertical move is adjusted by one unit, which turns it
            // into edge contact.
            if (IsInTopCorner(referenceRect, targetRect, move))
            {
                move.Y += 1;
            }
            else if (IsInBottomCorner(referenceRect, targetRect, move))
            {
                move.Y -= 1;
            }

            xMove += Math.Abs(move.X);
            yMove += Math.Abs(move.Y);
            return xMove + yMove;
        }

        /// <summary>
        /// Grows rect1 by one unit on each side and intersects it with rect2. Rectangles that
        /// overlap or share an edge count as attached. No contact, a zero-width or zero-height
        /// result, or a lone 1 by 1 corner do not. A gap of one unit gives zero width, so such
        /// rectangles are not attached.
        /// </summary>
        private bool IsAttached(Rect rect1, Rect rect2)
        {
            bool retVal = true;
            Rect tempRect = new Rect(new Point(rect1.Left - 1, rect1.Top - 1), new Size(rect1.Width + 2, rect1.Height + 2));
            Rect result = Rect.Intersect(tempRect, rect2);
            if (Rect.Empty == result || 0 == result.Width || 0 == result.Height || (1 == result.Width && 1 == result.Height))
            {
                retVal = false;
            }

            return retVal;
        }

        private void ResizeMonitors()
        {
            // Starts from Primary's rectangle and unions every monitor into it to get the
            // arrangement's bounding box in real pixels.
            Rect primaryRect = MonitorControl.Primary.RealRect;
            Rect monitorsRect = new Rect(primaryRect.X, primaryRect.Y, primaryRect.Width, primaryRect.Height);
            MonitorPositionChangedEventArgs args = new MonitorPositionChangedEventArgs();

            double overFlowScaleLevel = .8;     // Level to which the monitor arrangement rects can scale in relation to canvas rect
            double widthScale, heightScale;
            double oldScaleFactor = ScaleFactor;


            foreach (MonitorControl monitor in adap1Monitors)
            {
                monitorsRect = Rect.Union(monitorsRect, monitor.RealRect);
            }

            // Whichever axis needs more shrinking wins, so the arrangement fits in 80% of the
            // canvas. Example: a 3840 by 1080 box on a 480 by 300 canvas gives widthScale 3840/384
            // = 10 and heightScale 1080/240 = 4.5, so ScaleFactor becomes 10.
            widthScale = monitorsRect.Width / (CanvasMonitorLayout.ActualWidth * overFlowScaleLevel);
            heightScale = monitorsRect.Height / (CanvasMonitorLayout.ActualHeight * overFlowScaleLevel);

            if (widthScale > heightScale)
            {
                ScaleFactor = widthScale;
            }
            else
            {
                ScaleFactor = heightScale;
            }
            // Controls are redrawn only when the scale actually changes. Positions are multiplied
            // by old over new scale, so their real coordinates stay the same and only the drawing
            // scale changes.
            if (oldScaleFactor != ScaleFactor)
            {
                foreach (MonitorControl monitor in adap1Monitors)
                {
                    monitor.Width = monitor.RealRect.Width / ScaleFactor;
                    monitor.Height = monitor.RealRect.Height / ScaleFactor;
                    Canvas.SetLeft(monitor, Canvas.GetLeft(monitor) * oldScaleFactor / ScaleFactor);
                    Canvas.SetTop(monitor, Canvas.GetTop(monitor) * oldScaleFactor / ScaleFactor);
                    args.NewPosition = new Point(Canvas.GetLeft(monitor), Canvas.GetTop(monitor));
                    UpdateMonitorPosition(monitor, args);
                }
            }
        }
    }
}
