/*
 * Code-behind for the display settings page. It builds the list of sub-pages (general, color,
 * multiple displays, audio, custom resolutions, DisplayPort topology, wireless display) from
 * localized names and feature checks, and shows that list in the header or the side list control
 * depending on orientation. It keeps current and selected configuration objects, per-display
 * backup arrays and app bar buttons held in static fields. CreateHeaderMenu rebuilds the menu.
 * UpdateHeaderMenuforDP and UpdateHeaderMenuforWD add or remove single entries and then restore
 * the last accepted selection through MovetoPreferedSelection, which is queued on the dispatcher.
 * MenuListSelectionChanged can veto navigation, and it records the previous selection only when
 * UpdatePage succeeds; the restore logic relies on that record.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MetroIntelGenericUIFramework.UserControls;
using Resources;
using GfxMessageBoxResult = MetroIntelGenericUIFramework.Common.GfxMessageBoxResult;
using GfxMessageBoxImage = MetroIntelGenericUIFramework.Common.GfxMessageBoxImage;
using GfxMessageBoxButton = MetroIntelGenericUIFramework.Common.GfxMessageBoxButton;

namespace GfxUI.Display
{
	/// <summary>
	/// Interaction logic for DisplayMainPage.xaml
	/// </summary>
	public partial class DisplayMainPage : MainPage
	{
		#region Members

		/// <summary>
		/// Both configuration objects start as fresh instances in the constructor, and
		/// CurrentConfig and SelectedConfig simply return them.
		/// </summary>
		public igfxDHLib.CUI_GET_CURRCONFIG_ARGS _currentConfig;
		public igfxDHLib.CUI_GET_CURRCONFIG_ARGS _selectedConfig;

		public igfxDHLib.CUI_GET_CURRCONFIG_ARGS CurrentConfig()
		{
			return _currentConfig;
		}

		public igfxDHLib.CUI_GET_CURRCONFIG_ARGS SelectedConfig()
		{
			return _selectedConfig;
		}

		public SupportedConfigWrapper SupportedConfig;
		readonly GfxUI.DataHandler.DisplayConfig.GraphicsModes _graphicsModes;
		/// <summary>
		/// Holds one entry per display slot, so the array length is Constants.MAX_DISPLAYS.
		/// </summary>
		igfxDHLib._CUI_ASPECT_OPTIONS[] backupCustomScalingData = new igfxDHLib._CUI_ASPECT_OPTIONS[Constants.MAX_DISPLAYS];

		igfxDHLib.CUI_AVI_INFOFRAME[] _advancedHDMISettings;
		igfxDHLib.CUI_AVI_INFOFRAME[] _backupAdvancedHDMISettings;
		readonly List<ushort> _colorDepthOptions = new List<ushort>();
		ComboBox[] _deviceCombos;
		private Grid[] _deviceGroupBoxes;
		/// <summary>
		/// The three lists hold options for the primary, secondary and third display combos. The
		/// constructor groups them in that order in _deviceOptions.
		/// </summary>
		readonly List<uint> _primaryDeviceOptions;
		readonly List<uint> _secondaryDeviceOptions;
		readonly List<uint> _thirdDeviceOptions;
		readonly List<uint>[] _deviceOptions;
		readonly List<uint> _appliedDeviceOptions;
		Rect[] _positionData = new Rect[Constants.MAX_DISPLAYS];
		private Collection<IdentityWindow> IdWindows = new Collection<IdentityWindow>();
		/// <summary>
		/// A value of -1 means no resolution or refresh rate index has been chosen yet.
		/// </summary>
		int _currentResolutionIndex = -1;
		int _currentRefreshRateIndex = -1;
		/// <summary>
		/// These three flags are ORed together by IsInternalUpdateInProgress.
		/// </summary>
		private bool _isResetModeInProgress;
		private bool _isDisplaySelValInProgress;
		private bool _isOpModeChangeInProgress;

		private const uint IdWindowDurationDefault = 3000;
		private uint lastSelectedNumPaths = 0;

		bool bInternalUpdate = false;
		uint _currentSelectedPath = 0;
		uint _previouseSelectedPath = 0;
		private bool _isScalingUpdate = false;
		public bool _isdeviceUpdate = false;

		bool bIsMonitorControlInit = false;
		MonitorControl[] adap1Monitors;
		private List<MonitorControl> AttachedMonitorList = new List<MonitorControl>();
		private List<MonitorControl> AttachedLeftAlones = new List<MonitorControl>();
		double ScaleFactor = 20;
		bool IsCollageClose = true;
		Point origin;
		const int WM_CUI_CUSTOM_SCALING_MSG = 6530;
		public bool IsCustomScalingUpdateInProgress { get => _isScalingUpdate; set => _isScalingUpdate = value; }

		public bool IsDeviceUpdate { get => _isdeviceUpdate; set => _isdeviceUpdate = value; }

		/// <summary>
		/// The buttons are static, so every page instance shares them, and each constructor call
		/// replaces them with new instances.
		/// </summary>
		public static AppBarButton applyButton;
		public static AppBarButton cancelButton;
		public static AppBarButton restoreDefaultsButton;
		public static AppBarButton deleteButton;
		public static AppBarButton renameButton;
		public static AppBarButton saveButton;
		public static AppBarButton addButton;
		public static AppBarButton removeButton;
		public static AppBarButton zoomInButton;
		public static AppBarButton zoomOutButton;
		public static AppBarButton getDisplayNamesButton;
		private bool initializedFlag = false;
		public static bool bApplyInProgress = false;
		public static bool bCurrentSourceCUI = false;
		string previousMenuSelectionItem;
		/// <summary>
		/// Stays -1 until a menu selection is accepted. MenuListSelectionChanged checks for -1
		/// before using it as an index.
		/// </summary>
		private int previousMenuSelectionIndex = -1;
		igfxDHLib._CUI_CONNECTOR_INFO connectorInfo;

		public bool _isValidConfigs = true;
		public bool isOnlyOneGPUScalingSupported = false;
		public ObservableCollection<string> menuoptions;
		private ObservableCollection<ImageSource> _zoomInButtonImages;
		private ObservableCollection<ImageSource> _zoomOutButtonImages;
		private ObservableCollection<ImageSource> _GetDisplayNameButtonImages;

		private DisplaySettingsWindow _displaySettingsWindow;
		private MultipleDisplays _multipleDisplaysWindow;
		public AudioSettingsTab AudioSettingsTab;
		public CustomResolutions customRes;
		public WirelessDisplay WirelessDisplaySettingsTab;
		public DPTopologyViewer dpTopologyViewer;
		public uint _backupCurrentConfigBezelEnabledStatus;
		public igfxDHLib._CUI_BEZEL_VALUES[] _backupCurrentConfigBezelValues = new igfxDHLib._CUI_BEZEL_VALUES[2];
		private bool IsResolutionChange;
		private bool mIgnoreProfileSelection;
		private bool mIgnoreDisplaySwitching;
		private bool mFirstUpdate;
		private bool mProfileLoad;
		private bool mIgnoreSaveButtonUpdate;

		/// <summary>
		/// The menu code treats an empty string here as "no entry" and skips that page.
		/// </summary>
		private string displaySettingsString = Utils.LoadResource("GeneralSettings");
		private string colorSettingsString = Utils.LoadResource("ColorSettings");
		private string multipleDisplaysString = Utils.LoadResource("MainWindowDisplayDevices");
		private string audioSettingsString = Utils.LoadResource("MainWindowAudioSettings");
		private string CustomResolutionsString = Utils.LoadResource("CustomResolutions");
		private string wirelessDisplaySettingsString = Utils.LoadResource("WirelessDisplay");
		private string DPTopologyString = Utils.LoadResource("DPTopologyViewer");
		private string hdmiITContentString = Utils.LoadResource("HDMIITContent");
		private string hdmiPARString = Utils.LoadResource("HDMIPAR");
		private string hdmiQRangeString = Utils.LoadResource("HDMIQRange");
		#endregion
		public DisplayMainPage()
		{
			InitializeComponent();
			_currentConfig = new igfxDHLib.CUI_GET_CURRCONFIG_ARGS();
			_selectedConfig = new igfxDHLib.CUI_GET_CURRCONFIG_ARGS();
			_primaryDeviceOptions = new List<uint>();
			_secondaryDeviceOptions = new List<uint>();
			_thirdDeviceOptions = new List<uint>();
			_appliedDeviceOptions = new List<uint>();			
				// The lists must exist before the constructor groups them into _deviceOptions
				// further down. Readonly fields can only be assigned here.
				_graphicsModes = new GfxUI.DataHandler.DisplayConfig.GraphicsModes();
			

			_advancedHDMISettings = new igfxDHLib.CUI_AVI_INFOFRAME[Constants.MAX_DISPLAYS];
			_backupAdvancedHDMISettings = new igfxDHLib.CUI_AVI_INFOFRAME[Constants.MAX_DISPLAYS];

			Utils.PopulateDeviceSerialList();
			CreateHeaderMenu();
			// Must run after CreateHeaderMenu, because displayMenuList gets its items and
			// selection from that call.
			previousMenuSelectionItem = displayMenuList.CurrentSelected();

			_deviceOptions = new[] { _primaryDeviceOptions, _secondaryDeviceOptions, _thirdDeviceOptions };

			// Each button gets four images in order: rest, hover, pressed and disabled.
			_zoomInButtonImages = new ObservableCollection<ImageSource> { GfxImages.GetImageSource("zoom_plus_rest"), GfxImages.GetImageSource("zoom_plus_hover"), GfxImages.GetImageSource("zoom_plus_pressed"), GfxImages.GetImageSource("zoom_plus_disable") };
			_zoomOutButtonImages = new ObservableCollection<ImageSource> { GfxImages.GetImageSource("zoom_minus_rest"), GfxImages.GetImageSource("zoom_minus_hover"), GfxImages.GetImageSource("zoom_minus_pressed"), GfxImages.GetImageSource("zoom_minus_disable") };
			_GetDisplayNameButtonImages = new ObservableCollection<ImageSource> { GfxImages.GetImageSource("launch_rest"), GfxImages.GetImageSource("launch_hover"), GfxImages.GetImageSource("launch_pressed"), GfxImages.GetImageSource("launch_disable") };

			applyButton = new AppBarButton(Utils.LoadResource("Apply"), AppBarButton.AppBarButtonType.OK);
			cancelButton = new AppBarButton(Utils.LoadResource("Cancel"), AppBarButton.AppBarButtonType.Cancel);
			restoreDefaultsButton = new AppBarButton(Utils.LoadResource("RestoreDefault"), AppBarButton.AppBarButtonType.Refresh);
			saveButton = new AppBarButton(Utils.LoadResource("AppBarSaveProfile"), AppBarButton.AppBarButtonType.Other);
			addButton = new AppBarButton(Utils.LoadResource("CustomModeAdd"), AppBarButton.AppBarButtonType.Other);
			AutomationProperties.SetItemStatus(addButton, "CustomModeAdd");
			removeButton = new AppBarButton(Utils.LoadResource("CustomModeLabelRemove"), AppBarButton.AppBarButtonType.Delete);
			AutomationProperties.SetItemStatus(removeButton, "CustomModeRemove");

			// The zoom and display-name buttons use image sets and automation IDs, while the text
			// buttons above use a button type.
			zoomInButton = new AppBarButton(Utils.LoadResource("ZoomIn"), _zoomInButtonImages);
			AutomationProperties.SetAutomationId(zoomInButton, "AppBarButton_ZoomIn");
			zoomOutButton = new AppBarButton(Utils.LoadResource("ZoomOut"), _zoomOutButtonImages);
			AutomationProperties.SetAutomationId(zoomOutButton, "AppBarButton_ZoomOut");
			getDisplayNamesButton = new AppBarButton(Utils.LoadResource("WizardDPTopologyDisplayNames"), _GetDisplayNameButtonImages);
			AutomationProperties.SetAutomationId(getDisplayNamesButton, "AppBarButton_GetDisplayNames");
			mFirstUpdate = true;
		}
		public void CreateHeaderMenu()
		{
			// Index of the current selection in the old menu, captured before menuoptions is
			// replaced below. It defaults to the first entry when no menu exists yet.
			int selectedIndex = 0;

			if (menuoptions != null && menuoptions.Count > 0)// if a menu is already populated 
			{
				selectedIndex = menuoptions.IndexOf(displayMenuList.CurrentSelected());
			}

			// The current configuration is queried only on the first build, while menuoptions is
			// still null. Later rebuilds keep the single-display Miracast flag as it was.
			if (menuoptions == null && Utils.IsWinTOrAbove())
			{
				igfxDHLib.CUI_GET_CURRCONFIG_ARGS _CurCfg = new igfxDHLib.CUI_GET_CURRCONFIG_ARGS();
				GfxUI.DataHandler.DisplayConfig.GetCurrentConfig(ref _CurCfg);

				if (Utils.IsWinTOrAbove())
				{
					// Zero paths together with a single-display Miracast operating mode marks the
					// single-display Miracast state. In that state every entry except wireless
					// display is left out below.
					if (0 == _CurCfg.systemTopology.dwNumOfPaths && Utils.IsSingleDisplayMiracastActive(_CurCfg.systemTopology.dwOpMode))
					{
						bIsMiracastSingleDisplay = true;
					}
					else
					{
						bIsMiracastSingleDisplay = false;
					}
				}
			}

			// Each call creates a new collection, and the menu controls are initialized with it
			// further down.
			menuoptions = new ObservableCollection<string>();
			if (!bIsMiracastSingleDisplay)
			{
				if (displaySettingsString != "")
				{
					menuoptions.Add(displaySettingsString);
				}

				if (colorSettingsString != "")
				{
					menuoptions.Add(colorSettingsString);
				}

				if (multipleDisplaysString != "")
				{
					menuoptions.Add(multipleDisplaysString);
				}

				// Audio is listed only when audio is supported; the same pattern is used for
				// DisplayPort topology below.
				if (Utils.IsAudioSupported())
				{
					//show audio tab
					if (audioSettingsString != "")
					{
						menuoptions.Add(audioSettingsString);
					}

				}
				if ("" != CustomResolutionsString)
				{
					menuoptions.Add(CustomResolutionsString);
				}
				if (Utils.IsDPTopologySupported())
				{
					if ("" != DPTopologyString)
					{
						menuoptions.Add(DPTopologyString);
					}
				}
			}
			// Wireless display is appended last. UpdateHeaderMenuforDP relies on this and inserts
			// the topology entry just before it.
			if (Utils.IsWinTOrAbove())
			{
				if (Utils.IsMiracastFeatureSupported())
				{
					if ("" != wirelessDisplaySettingsString)
					{
						menuoptions.Add(wirelessDisplaySettingsString);
					}
				}
			}
			//recreate the menu	
			headergrid.PageTitle = GfxUI.DataHandler.Settings.GetAppName();
			// In landscape the header gets an empty menu and the side list is shown. In portrait
			// the header carries the full menu and the side list is collapsed.
			if (MainWindow.IsLandscape)
			{
				headergrid.AddMenu(new ObservableCollection<string>()
							, Utils.LoadResource("MainWindowDisplay")
							, null);

				menuListControls.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				// When the wireless entry is present, the selected index is recomputed against the
				// new collection. If the current item is missing, IndexOf returns -1.
				if (menuoptions.Contains(wirelessDisplaySettingsString))
				{
					selectedIndex = menuoptions.IndexOf(displayMenuList.CurrentSelected());
				}

				headergrid.AddMenu(menuoptions
								, Utils.LoadResource("MainWindowDisplay")
								, MenuSelectionChanged
								, selectedIndex);

				menuListControls.Visibility = System.Windows.Visibility.Collapsed;
			}

			//recreate the menu
			if (MainWindow.bMultipledisplayonly && menuoptions.Contains(multipleDisplaysString))
			{
				this.displayMenuList.Init(menuoptions,
										  multipleDisplaysString,
										  MenuListSelectionChanged,
										  (int)AppConstants.MenuListControlWidth.VeryNarrow);
			}
			else if (null != WirelessDisplaySettingsTab && WirelessDisplaySettingsTab.IsLoaded && Utils.IsWinTOrAbove() && Utils.IsMiracastFeatureSupported())
			{
				this.displayMenuList.Init(menuoptions,
										  menuoptions[menuoptions.IndexOf(wirelessDisplaySettingsString)],
										  MenuListSelectionChanged,
										  (int)AppConstants.MenuListControlWidth.VeryNarrow);
				WirelessDisplaySettingsTabInstance.UpdateApplyCancelButtons();
			}
			else if (MainWindow.bDpTopologyonly && menuoptions.Contains(DPTopologyString))
			{
				this.displayMenuList.Init(menuoptions,
										  DPTopologyString,
										  MenuListSelectionChanged,
										  (int)AppConstants.MenuListControlWidth.VeryNarrow);
			}
			else
			{
				int selectedMenuListIndex = menuoptions.IndexOf(displayMenuList.CurrentSelected());

				// Example: if the current selection was audio and audio is no longer listed,
				// IndexOf returns -1, and the first entry is selected instead.
				if (0 > selectedMenuListIndex || selectedMenuListIndex >= menuoptions.Count)
				{
					selectedMenuListIndex = 0;
				}

				this.displayMenuList.Init(menuoptions,
										  menuoptions[selectedMenuListIndex],
										  MenuListSelectionChanged,
										  (int)AppConstants.MenuListControlWidth.VeryNarrow);
			}
		}

		public void UpdateHeaderMenuforDP()
		{
			// The count before the change decides below whether any reselection or cleanup is
			// needed.
			int previousMenuCount = menuoptions.Count;

			if (Utils.IsDPTopologySupported())
			{
				if (("" != DPTopologyString) && (!menuoptions.Contains(DPTopologyString)))
				{
					int index = menuoptions.IndexOf(wirelessDisplaySettingsString);

					// Example: for [General, Color, Multiple, Custom, Wireless] the index is 4, so
					// the topology entry lands at 4 and wireless moves to 5. When wireless is
					// missing (-1) or at index 0, the entry is appended instead.
					if (index > 0)
					{
						menuoptions.Insert(index, DPTopologyString);
					}
					else
					{
						menuoptions.Add(DPTopologyString);
					}
				}
			}
			else if (("" != DPTopologyString) && (menuoptions.Contains(DPTopologyString)))
			{
				menuoptions.Remove(DPTopologyString);
			}
			// Only a real change in the menu triggers work here. Pending changes are discarded
			// first, so no unapplied edits survive the menu being rebuilt.
			if (menuoptions.Count != previousMenuCount)
			{
				if (applyButton.IsEnabled)
				{
					OnCancelClicked();
					UpdateButton(applyButton, false);
				}

				if (!previousMenuSelectionItem.Equals(DPTopologyString))
				{
					// Background priority defers reselection until the current dispatcher work
					// finishes.
					this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(MovetoPreferedSelection));
				}
				else
				{
					// The previous selection is treated as the topology page here, so the page
					// falls back to the first entry.
					previousMenuSelectionItem = menuoptions[0];
					this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(MovetoPreferedSelection));

					// Closes every application window that has an owner, such as dialogs opened
					// from the page being left.
					foreach (Window window in Application.Current.Windows)
					{
						if (window.Owner != null)
						{
							window.Close();
						}
					}
				}
			}
		}

		public void UpdateHeaderMenuforWD()
		{
			// The wireless entry is appended at the end when supported and removed otherwise. The
			// add and remove steps do not depend on each other.
			if (Utils.IsWinTOrAbove() && Utils.IsMiracastFeatureSupported())
			{
				if (("" != wirelessDisplaySettingsString) && (!menuoptions.Contains(wirelessDisplaySettingsString)))
				{
					menuoptions.Add(wirelessDisplaySettingsString);
				}
			}
			else
			{
				if (("" != wirelessDisplaySettingsString) && (menuoptions.Contains(wirelessDisplaySettingsString)))
				{
					menuoptions.Remove(wirelessDisplaySettingsString);
				}
			}

			// With at least one display path and a different page selected, only the previous
			// selection is restored.
			if (!previousMenuSelectionItem.Equals(wirelessDisplaySettingsString) && (0 < _currentConfig.systemTopology.dwNumOfPaths))
			{
				this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(MovetoPreferedSelection));
			}
			else if ((0 == _currentConfig.systemTopology.dwNumOfPaths) || (previousMenuSelectionItem.Equals(wirelessDisplaySettingsString)))
			{
				foreach (Window window in Application.Current.Windows)
				{
					if (window.Owner != null)
					{
						window.Close();
					}
				}

				CreateHeaderMenu();
			}
		}

		private void MovetoPreferedSelection()
		{
			// Re-initializes the side list on previousMenuSelectionItem with Medium width, while
			// CreateHeaderMenu uses VeryNarrow.
			this.displayMenuList.Init(menuoptions,
									  previousMenuSelectionItem,
									  MenuListSelectionChanged,
									  (int)AppConstants.MenuListControlWidth.Medium);

			if (!MainWindow.IsLandscape)
			{
				headergrid.AddMenu(menuoptions,
								   Utils.LoadResource("MainWindowDisplay"),
								   MenuSelectionChanged,
								   menuoptions.IndexOf(previousMenuSelectionItem));

				// In portrait the header menu is rebuilt with the same index. The handler is then
				// called directly so the content follows the restored entry.
				MenuSelectionChanged(menuoptions.IndexOf(previousMenuSelectionItem));
			}
		}
		/// <summary>
		/// Each += adds another subscription, so this must run once per page. A second call would
		/// make every handler run twice per event.
		/// </summary>
		private void RegisterCallBacks()
		{
			CanvasMonitorLayout.SizeChanged += PositionWindow_SizeChanged;
			DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ScalingSelectionChangedCallBack += ScalingSelectionChanged;
			DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.HScalingSelectionChangedCallBack += HorizontalScalingValueChanged;
			DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.VScalingSelectionChangedCallBack += VerticalScalingValueChanged;
			DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.RefreshRateSelectionChangedCallBack += RefreshRateSelectionChanged;
			DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ResolutionSelectionChangedCallBack += ResolutionSelectionChanged;
			DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ITCheckedCallBack += ITCheckedCallBack;
			DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.ITUncheckedCallBack += ITUncheckedCallBack;
			DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.PARSelectionChangedCallBack += PARSelectionChangedCallBack;
			DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.QRangeSelectionChangedCallBack += QRangeSelectionChangedCallBack;
			DisplaySettingsWindowInstance.DisplayGeneralSettingsControlInstance.OverrideScalingSelectionChangedCallBack += OverrideScalingSelectionChanged;
			DisplaySettingsWindowInstance.DisplaySelectionChangedCallBack_ForGeneralSettings += DisplaySelectorSelectionChanged;
			MultipleDisplaysWindowInstance.OpModeSelectionChangedCallBack += OpModeSelectionChangedHandler;
			MultipleDisplaysWindowInstance.PrimaryDisplaySelectionChangedCallBack += PrimaryDisplaySelectionChanged;
			MultipleDisplaysWindowInstance.SecondaryDisplaySelectionChangedCallBack += SecondaryDisplaySelectionChanged;
			MultipleDisplaysWindowInstance.ThirdDisplaySelectionChangedCallBack += ThirdDisplaySelectionChanged;
			MultipleDisplaysWindowInstance.identifyButton.Click += (sender, e) => OnIdentifyButtonClick();
			// The combo and grid arrays use the same primary, secondary, third order as
			// _deviceOptions, so one index addresses matching items in all three.
			_deviceCombos = new[] { MultipleDisplaysWindowInstance.comboBoxPrimary, MultipleDisplaysWindowInstance.comboBoxSecondary, MultipleDisplaysWindowInstance.comboBoxThird };
			_deviceGroupBoxes = new[] { MultipleDisplaysWindowInstance.primaryDisplayGrid, MultipleDisplaysWindowInstance.secondaryDisplayGrid, MultipleDisplaysWindowInstance.thirdDisplayGrid };
		}

		/// <summary>
		/// Removes all the AppBar Button from the AppBar panel
		/// </summary>
		public void ClearAppBarButtons()
		{
			appBar.ClearAppBar();
		}

		/// <summary>
		/// It adds the button to AppBar panel as per the flags set
		/// </summary>
		private void AddAppBarButtons()
		{
			// Clearing first leaves the bar with exactly these four buttons, in order: apply,
			// cancel, save, restore defaults.
			ClearAppBarButtons();
			appBar.AddButtons(new ObservableCollection<AppBarButton>
													  {
														applyButton,
														cancelButton,
														saveButton,
														restoreDefaultsButton
													  });
		}

		#region Callbacks
		public bool IsMultipleDisplayPageLoaded
		{
			get
			{
				// True only while the multiple-displays control is a child of contentGrid, which
				// means it is the page currently shown.
				return contentGrid.Children.Contains(MultipleDisplaysWindowInstance);
			}
		}

		/// <summary>
		/// this function is used to detect any update in progress of the source and the OR is used to cover any other flow
		/// which is raising the internal events.
		/// </summary>
		public bool IsInternalUpdateInProgress
		{
			get
			{
				return (_isResetModeInProgress ||
						_isOpModeChangeInProgress ||
						_isDisplaySelValInProgress);
			}
		}

		/// <summary>
		/// Returns false to keep the current page and true to accept the new menu item. Before the
		/// page is loaded it accepts without calling UpdatePage.
		/// </summary>
		public bool MenuListSelectionChanged(string menuItem)
		{
			if (this.IsLoaded)
			{
				// Leaving a visible topology viewer while Apply is enabled asks the user to
				// confirm discarding the changes. No or Cancel keeps the user on the viewer.
				if (null != dpTopologyViewer && dpTopologyViewer.IsVisible && applyButton.IsEnabled && (DPTopologyString != menuItem) && Utils.IsDPTopologySupported())
				{
					string message = Utils.LoadResource("SettingsNotApplied") + Utils.LoadResource("CancelChangesConfirmation");
					string caption = GfxUI.DataHandler.Settings.GetAppName();
					GfxMessageBoxResult MsgBoxResult = GfxMessageBoxResult.None;

					List<string> buttonText = new List<string>()
						{
							Utils.LoadResource("Yes"),
							Utils.LoadResource("No")
						};

					if (applyButton.IsEnabled)
					{
						MsgBoxResult = GfxUI.CustomControls.GfxMessageBoxControl.ShowDialogMe(
							this,
							WindowStartupLocation.CenterOwner,
							message,
							caption,
							GfxMessageBoxImage.Warning,
							GfxMessageBoxButton.YesNo,
							buttonText);
						if (GfxMessageBoxResult.No == MsgBoxResult || GfxMessageBoxResult.Cancel == MsgBoxResult)
						{
							return false;
						}
						// On Yes, Apply is disabled and the pending changes are cancelled before
						// the navigation continues.
						UpdateButton(applyButton, false);
						OnCancelClicked();
					}
				}
				// The same confirmation is required when entering the topology page with unapplied
				// changes from another page.
				if (DPTopologyString == menuItem && applyButton.IsEnabled)
				{
					string message = Utils.LoadResource("SettingsNotApplied") + Utils.LoadResource("CancelChangesConfirmation");
					string caption = GfxUI.DataHandler.Settings.GetAppName();
					GfxMessageBoxResult MsgBoxResult = GfxMessageBoxResult.None;

					List<string> buttonText = new List<string>()
						{
							Utils.LoadResource("Yes"),
							Utils.LoadResource("No")
						};

					if (applyButton.IsEnabled)
					{
						MsgBoxResult = GfxUI.CustomControls.GfxMessageBoxControl.ShowDialogMe(
							this,
							WindowStartupLocation.CenterOwner,
							message,
							caption,
							GfxMessageBoxImage.Warning,
							GfxMessageBoxButton.YesNo,
							buttonText);
						if (GfxMessageBoxResult.No == MsgBoxResult || GfxMessageBoxResult.Cancel == MsgBoxResult)
						{
							return false;
						}
						UpdateButton(applyButton, false);
						OnCancelClicked();
					}
				}

				if (IsNavigationToDisplaySettingsNotAllowed(menuItem))
				{
					// Move to Previous Menu Selection
					this.Dispatcher.BeginInvoke(new MenuItemSelectionDelegate(MoveToPreviousMenuSelection));
					return false;
				}
				else if (menuItem.Equals(Utils.LoadResource("WirelessDisplay")))
				{					
					// Moving to wireless display from custom resolutions with Apply enabled is
					// refused with a message. The bounds checks guard against the -1 start value
					// and against an index left stale after the menu shrank.
					if ((applyButton.IsEnabled) && (-1 != previousMenuSelectionIndex) && (previousMenuSelectionIndex < menuoptions.Count) && menuoptions[previousMenuSelectionIndex].Equals(Utils.LoadResource("CustomResolutions")))
				{
						ShowInactiveConfigurationMessage();
						this.Dispatcher.BeginInvoke(new MenuItemSelectionDelegate(MoveToPreviousMenuSelection));
						return false;
					}
				}
				// Only a successful UpdatePage records the new item. A failed navigation leaves
				// the last accepted selection for MovetoPreferedSelection to restore.
				bool retVal = UpdatePage(menuItem);
				if (retVal == true)
				{
					// The stored index refers to the current menuoptions collection, so it can go
					// stale if the menu is rebuilt later.
					previousMenuSelectionIndex = menuoptions.IndexOf(menuItem);
					previousMenuSelectionItem = menuItem;
				}

				return retVal;
			}
			else
			{
				// This .. will be true only for the first time
				return true;
			}
		}
		#endregion
	}
}
