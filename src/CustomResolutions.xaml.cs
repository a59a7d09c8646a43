/*
 * Lets the user add and remove custom display resolutions for a chosen display, through a WPF page
 * with Add, Remove and Help tabs and Basic and Advanced sub-tabs. On load the control fills its
 * labels and combos, asks DisplayConfig for the connected displays and CCustomModeApp for each
 * display's custom-mode capabilities, then selects the first display, and that selection drives
 * the tab set-up. Text and combo handlers copy user input into the shared customModesData and call
 * GetBasicMode or GetAdvMode to show derived values. Add and Remove send a mode to CCustomModeApp,
 * redraw the mode lists and ask the main display page to refresh its resolution controls. The main
 * page's app bar calls appBar_AppButtonClick, and this control shows or hides that page's static
 * add and remove buttons for each tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using GfxUI.CustomControls;
using GfxUI.DataHandler;
using GfxUtils;
using igfxDHLib;
using IgfxLHM;
using MetroIntelGenericUIFramework.Common;
using Resources;

namespace GfxUI.Display
{
	public partial class CustomResolutions : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Captions of the three feature tabs in the order Add, Remove, Help; tabSelection uses 0,
		/// 1 and 2 in the same order, and the handlers match the selected caption against these
		/// localized strings.
		/// </summary>
		private readonly ObservableCollection<string> customModeFeaturesList;

		/// <summary>
		/// Shared by the Basic and Advanced interlaced selectors, Enable first and Disable second;
		/// all interlaced checks compare the current selection with the localized "Enable" text.
		/// </summary>
		private ObservableCollection<string> customModeInterlacedItems;

		/// <summary>
		/// Backs the underscan slider, which has a range of 0 to 100 in steps of 1; each change is
		/// copied into the basic mode's dwUnderscan.
		/// </summary>
		private readonly GfxSliderControlViewModel underScanSliderControlViewModel;

		/// <summary>
		/// Filled by DisplayConfig.GetAvailableDevices; dwTotalDisplays bounds how many
		/// DisplayDevices entries are read.
		/// </summary>
		private CUI_AVAILABLE_DISPLAYS dispDevList;

		/// <summary>
		/// Request record for basic additions, kept between calls; AddCustomMode takes it by ref
		/// and writes its result into ErrorInfo.extendedError, which the caller then inspects.
		/// </summary>
		private _CUI_ADD_CUSTOM_MODE addBasicMode;

		/// <summary>
		/// Refreshed from the data handler after each removal.
		/// </summary>
		private CUI_GET_CURRCONFIG_ARGS currConfig;

		/// <summary>
		/// Current feature tab: 0 for Add, 1 for Remove, 2 for Help; EnableOrDisableRemoveButton
		/// acts only when it is 1.
		/// </summary>
		private int tabSelection;

		/// <summary>
		/// Static, so shared by every instance: set when the selected display reports no
		/// custom-mode support, and cleared once a supported display restores the tab control.
		/// </summary>
		public static bool BIsWidi;

		/// <summary>
		/// Value of bSupported that marks a display as able to take custom modes.
		/// </summary>
		private const int CUSTOM_RES_SUPPORT = 1;

		private const int BasicInterlacedRow = 4;

		/// <summary>
		/// Row offset for the underscan and timing-standard rows: 0 when the basic interlaced row
		/// is shown, -2 when it is collapsed.
		/// </summary>
		private int moveUnderScan;

		/// <summary>
		/// While true, AdvTextChanged ignores edits to the advanced text boxes.
		/// </summary>
		private bool IsCMUpdateInprogress;

		/// <summary>
		/// Index 0 is the Basic caption and index 1 the Advanced caption; code everywhere compares
		/// basicAdvOptions.CurrentSelected() with these entries by position, so the order must stay
		/// as is.
		/// </summary>
		private readonly ObservableCollection<string> subTabOptions = new ObservableCollection<string>
		{
			Utils.LoadResource("Basic"),
			Utils.LoadResource("Advanced")
		};

		private readonly string interlacedString = Utils.LoadResource("CustomModeInterlaced");

		private string underScanString = Utils.LoadResource("CustomModeUnderscan");

		/// <summary>
		/// State shared by all handlers: devID of the selected display, the dwFlag of the last
		/// operation, the working basic and advanced modes being edited, the modes read back from
		/// the driver, and the indices queued for removal.
		/// </summary>
		private CCustomModes customModesData = new CCustomModes();

		/// <summary>
		/// Collects each display's full mode list when it is non-null during
		/// GetCustomModeDeviceList.
		/// </summary>
		private List<_CUI_CUSTOM_MODE_LIST> customModesList = new List<_CUI_CUSTOM_MODE_LIST>();

		/// <summary>
		/// One display string per mode read by GetCustomModes, duplicates included, so entry i
		/// always describes BasicMode.AddedModes[i]; the remove combo shows only the distinct
		/// strings, and this list maps a chosen string back to a mode index.
		/// </summary>
		private List<string> basicadvModesList = new List<string>();

		/// <summary>
		/// Sets up the parts that do not depend on a display: interlaced selectors, underscan
		/// slider, feature tabs and the Basic/Advanced switch. Display-specific set-up waits for
		/// CustomResLoaded.
		/// </summary>
		public CustomResolutions()
		{
			this.InitializeComponent();
			this.comboCustomMode.SetCurrentValue(ScrollViewer.PanningModeProperty, PanningMode.VerticalOnly);
			this.imageSelectedDisplay.Source = GfxImages.GetImageSource("Displays_icon");
			// The control is its own DataContext so that XAML bindings reach BasicUnderScanRow and
			// BasicTimingSelectorRow, whose changes are raised through PropertyChanged.
			base.DataContext = this;
			this.currConfig = default(CUI_GET_CURRCONFIG_ARGS);
			this.customModeInterlacedItems = new ObservableCollection<string>
			{
				Utils.LoadResource("Enable"),
				Utils.LoadResource("Disable")
			};
			// Only the Basic selector gets a callback, so toggling it redraws the resulting-mode
			// label; the Advanced selector is read only when a mode is added.
			this.CustomModeInterlaced.Init(this.interlacedString, this.customModeInterlacedItems, 3, Utils.LoadResource("Disable"), new MetroIntelGenericUIFramework.Common.Utils.MouseDownDelegate(this.CustomModeInterlacedItemsChanged));
			this.CustomModeInterlacedAdv.Init(this.interlacedString, this.customModeInterlacedItems, 3, Utils.LoadResource("Disable"), null);
			this.helpLabelInterlacedAdv.Text = (this.helpLabelInterlaced.Text = this.interlacedString);
			this.helpLabelUnderScan.Text = this.underScanString;
			// Slider minimum 0, maximum 100, start value 0, tick 1; ClearBasicCustomModeDetails
			// restores the same values.
			this.underScanSliderControlViewModel = new GfxSliderControlViewModel(this.underScanString, 0.0, 100.0, 0.0, new ValueChangedDelegate(this.UnderScanSliderValueChanged), 1f);
			this.UnderScanSlider.DataContext = this.underScanSliderControlViewModel;
			this.customModeFeaturesList = new ObservableCollection<string>
			{
				Utils.LoadResource("CustomModeAdd"),
				Utils.LoadResource("CustomModeLabelRemove"),
				Utils.LoadResource("CustomModeHelp")
			};
			// The tabs start on the first caption, Add.
			this.CustomModeFeaturesTabControl.Init(this.customModeFeaturesList.Count, this.customModeFeaturesList, this.customModeFeaturesList[0], new MetroIntelGenericUIFramework.Common.Utils.MouseDownDelegate(this.CustomModeFeaturesTabChanged));
			this.helpAddCustomMode.Header = Utils.LoadResource("CustomModeAdd");
			this.helpBasic.Header = Utils.LoadResource("Basic");
			this.helpAdv.Header = Utils.LoadResource("Advanced");
			this.lblCustomModeDevice.Text = Utils.LoadResource("SelectDisplay");
			// The switch starts on Basic and reports each change to BasicAdvSelectionChanged.
			this.basicAdvOptions.Init(null, this.subTabOptions, 3, this.subTabOptions[0], new MetroIntelGenericUIFramework.Common.Utils.MouseDownDelegate(this.BasicAdvSelectionChanged), "RadioButtonBreadCrumbStyle");
			this.basicAdvOptions.MakeItSubTabOptions();
			this.labelCustomModeRemoveText.Text = Utils.LoadResource("CustomModeRemoveText");
			this.labelCustomModeListBasic.Text = (this.labelCustomModeListAdv.Text = Utils.LoadResource("CustomResolutionsList"));
		}

		/// <summary>
		/// Copies the slider value into the working basic mode and redraws the resulting-mode
		/// label. Convert.ToUInt32 rounds the double, so 12.6 becomes 13. When the refresh-rate box
		/// holds a non-zero number, GetBasicMode recomputes the mode and the label shows its
		/// effective width, height and rate with an Interlaced or Progressive suffix; otherwise the
		/// rate is set to 0 and the suffix is empty. Any exception, such as non-numeric rate text,
		/// leaves the label as it was.
		/// </summary>
		private void UnderScanSliderValueChanged(double value)
		{
			try
			{
				this.customModesData.BasicMode.Mode.dwUnderscan = Convert.ToUInt32(this.underScanSliderControlViewModel.Value);
				string text;
				// Empty text and a rate of 0 both count as no rate; the text is parsed once to
				// test and again to store.
				if (this.textboxCustomModeBasicRefreshRate.Text != string.Empty && Convert.ToUInt32(this.textboxCustomModeBasicRefreshRate.Text, CultureInfo.InvariantCulture) != 0U)
				{
					this.customModesData.BasicMode.Mode.dwRR = Convert.ToUInt32(this.textboxCustomModeBasicRefreshRate.Text, CultureInfo.InvariantCulture);
					this.customModesData.BasicMode.Mode = CCustomModeApp.GetBasicMode(this.customModesData.BasicMode.Mode, this.customModesData.devID);
					if (this.CustomModeInterlaced.CurrentSelected().Equals(Utils.LoadResource("Enable")))
					{
						text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
						{
							this.customModesData.BasicMode.Mode.dwHEffective,
							this.customModesData.BasicMode.Mode.dwVEffective,
							this.customModesData.BasicMode.Mode.dwRR,
							Utils.LoadResource("Interlaced")
						});
					}
					else
					{
						text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
						{
							this.customModesData.BasicMode.Mode.dwHEffective,
							this.customModesData.BasicMode.Mode.dwVEffective,
							this.customModesData.BasicMode.Mode.dwRR,
							Utils.LoadResource("Progressive")
						});
					}
				}
				else
				{
					// Without a rate GetBasicMode is not called, so the effective width and height
					// shown are those from the last computation.
					this.customModesData.BasicMode.Mode.dwRR = 0U;
					text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
					{
						this.customModesData.BasicMode.Mode.dwHEffective,
						this.customModesData.BasicMode.Mode.dwVEffective,
						this.customModesData.BasicMode.Mode.dwRR,
						""
					});
				}
				this.labelResultingMode.Text = text;
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Routes the Basic interlaced selector: Enable and Disable each redraw the label, and any
		/// other text does nothing.
		/// </summary>
		private void CustomModeInterlacedItemsChanged(string selection)
		{
			if (selection.Equals(Utils.LoadResource("Enable")))
			{
				this.InterlacedChecked();
			}
			if (selection.Equals(Utils.LoadResource("Disable")))
			{
				this.InterlacedUnchecked();
			}
		}

		/// <summary>
		/// Redraws the resulting-mode label with the Interlaced suffix when a non-zero rate is
		/// entered. It does not call GetBasicMode, so the width and height shown are the effective
		/// values last computed by another handler.
		/// </summary>
		private void InterlacedChecked()
		{
			string text = "";
			if (this.textboxCustomModeBasicRefreshRate.Text != string.Empty && Convert.ToUInt32(this.textboxCustomModeBasicRefreshRate.Text, CultureInfo.InvariantCulture) != 0U)
			{
				this.customModesData.BasicMode.Mode.dwRR = Convert.ToUInt32(this.textboxCustomModeBasicRefreshRate.Text, CultureInfo.InvariantCulture);
				text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
				{
					this.customModesData.BasicMode.Mode.dwHEffective,
					this.customModesData.BasicMode.Mode.dwVEffective,
					this.customModesData.BasicMode.Mode.dwRR,
					Utils.LoadResource("Interlaced")
				});
			}
			else
			{
				this.customModesData.BasicMode.Mode.dwRR = 0U;
				text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
				{
					this.customModesData.BasicMode.Mode.dwHEffective,
					this.customModesData.BasicMode.Mode.dwVEffective,
					this.customModesData.BasicMode.Mode.dwRR,
					""
				});
			}
			this.labelResultingMode.Text = text;
		}

		/// <summary>
		/// Progressive counterpart of InterlacedChecked. When a rate is entered it leaves dwRR as
		/// stored; with no rate it zeroes dwRR and uses an empty suffix. text stays null, and the
		/// label is cleared, only if customModesData were null.
		/// </summary>
		private void InterlacedUnchecked()
		{
			string text = null;
			if (this.textboxCustomModeBasicRefreshRate.Text != string.Empty && Convert.ToUInt32(this.textboxCustomModeBasicRefreshRate.Text, CultureInfo.InvariantCulture) != 0U)
			{
				text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
				{
					this.customModesData.BasicMode.Mode.dwHEffective,
					this.customModesData.BasicMode.Mode.dwVEffective,
					this.customModesData.BasicMode.Mode.dwRR,
					Utils.LoadResource("Progressive")
				});
			}
			else if (this.customModesData != null)
			{
				this.customModesData.BasicMode.Mode.dwRR = 0U;
				text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
				{
					this.customModesData.BasicMode.Mode.dwHEffective,
					this.customModesData.BasicMode.Mode.dwVEffective,
					this.customModesData.BasicMode.Mode.dwRR,
					""
				});
			}
			this.labelResultingMode.Text = text;
		}

		/// <summary>
		/// Maps the chosen tab caption to tabSelection and runs that tab's set-up; a caption
		/// matching none of the three leaves tabSelection at 0 and runs nothing.
		/// </summary>
		private void CustomModeFeaturesTabChanged(string selection)
		{
			this.tabSelection = 0;
			if (selection.Equals(Utils.LoadResource("CustomModeAdd")))
			{
				this.tabSelection = 0;
				this.AddTabSelected();
			}
			if (selection.Equals(Utils.LoadResource("CustomModeLabelRemove")))
			{
				this.tabSelection = 1;
				this.RemoveTabSelected();
			}
			if (selection.Equals(Utils.LoadResource("CustomModeHelp")))
			{
				this.tabSelection = 2;
				this.HelpTabSelected();
			}
		}

		/// <summary>
		/// Entry point for the main page's Add and Remove buttons, matched by their localized
		/// captions. Add picks the basic or advanced path from the current sub-tab. Remove deletes
		/// the selected mode and then re-evaluates the remove button, because the list may now be
		/// empty.
		/// </summary>
		public void appBar_AppButtonClick(object selection)
		{
			if (selection.Equals(Utils.LoadResource("CustomModeAdd")))
			{
				if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[0]))
				{
					this.AddBasicMode();
				}
				if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[1]))
				{
					this.AddAdvancedMode();
					return;
				}
			}
			else if (selection.Equals(Utils.LoadResource("CustomModeLabelRemove")))
			{
				this.RemoveCustomMode();
				this.EnableOrDisableRemoveButton();
			}
		}

		/// <summary>
		/// Shows the Add content and the main page's add button, adjusts the Basic/Advanced switch
		/// to the selected display's capabilities, and lists the existing modes filtered by the
		/// current sub-tab.
		/// </summary>
		private void AddTabSelected()
		{
			if (-1 != this.comboCustomMode.SelectedIndex)
			{
				// DevList is filled in the same order as comboCustomMode's items, so the combo's
				// SelectedIndex indexes it directly.
				_CUI_CUSTOM_MODE_DEVICE device = this.customModesData.DevList[this.comboCustomMode.SelectedIndex];
				if (device.devId != 0U)
				{
					if (device.bIsBasicSupported == 1)
					{
						// The switch is shown only when the Advanced caption resource is
						// non-empty.
						if (!this.subTabOptions[1].Equals(string.Empty))
						{
							this.basicAdvOptions.Visibility = Visibility.Visible;
						}
					}
					else
					{
						// On devices without basic support, the view is forced to the Advanced
						// sub-tab before the switch is hidden.
						if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[0]))
						{
							// A display without basic support is moved to the Advanced sub-tab
							// before the switch is hidden, so the form never stays on a Basic page
							// the display cannot use.
							this.basicAdvOptions.Select(this.subTabOptions[1]);
						}
						this.basicAdvOptions.Visibility = Visibility.Collapsed;
					}
				}
			}
			this.contentGridAdd.Visibility = Visibility.Visible;
			this.contentGridRemove.Visibility = Visibility.Collapsed;
			this.contentGridHelp.Visibility = Visibility.Collapsed;
			// addButton and removeButton are static members of DisplayMainPage, so this changes
			// the main page's shared app-bar buttons.
			DisplayMainPage.addButton.Visibility = Visibility.Visible;
			DisplayMainPage.removeButton.Visibility = Visibility.Collapsed;
			// Any selection other than the Basic caption lists advanced modes.
			if (this.basicAdvOptions != null && this.basicAdvOptions.CurrentSelected() != null)
			{
				if (this.basicAdvOptions.CurrentSelected().Equals(Utils.LoadResource("Basic")))
				{
					this.ShowAllCustomModes(Utils.CUI_FLAG_BASIC_MODE);
					return;
				}
				this.ShowAllCustomModes(Utils.CUI_FLAG_ADV_MODE);
			}
		}

		/// <summary>
		/// Shows the Remove content and lists every custom mode, basic and advanced together,
		/// before the remove button is enabled or disabled by whether that list is empty.
		/// </summary>
		private void RemoveTabSelected()
		{
			this.contentGridAdd.Visibility = Visibility.Collapsed;
			this.contentGridRemove.Visibility = Visibility.Visible;
			this.contentGridHelp.Visibility = Visibility.Collapsed;
			this.ShowAllCustomModes(Utils.CUI_FLAG_ALL_MODE);
			this.EnableOrDisableRemoveButton();
		}

		/// <summary>
		/// Acts only on the Remove tab: shows the remove button in place of the add button and
		/// enables it only when the remove combo has at least one entry.
		/// </summary>
		private void EnableOrDisableRemoveButton()
		{
			if (1 == this.tabSelection)
			{
				DisplayMainPage.addButton.Visibility = Visibility.Collapsed;
				DisplayMainPage.removeButton.Visibility = Visibility.Visible;
				if (this.IsEmptyCustomModeList)
				{
					DisplayMainPage.UpdateButton(DisplayMainPage.removeButton, false);
					return;
				}
				DisplayMainPage.UpdateButton(DisplayMainPage.removeButton, true);
			}
		}

		/// <summary>
		/// Hides both app-bar buttons, since the Help tab has no action, and fills the tooltip
		/// texts each time the tab is opened.
		/// </summary>
		private void HelpTabSelected()
		{
			DisplayMainPage.addButton.Visibility = Visibility.Collapsed;
			DisplayMainPage.removeButton.Visibility = Visibility.Collapsed;
			this.contentGridAdd.Visibility = Visibility.Collapsed;
			this.contentGridRemove.Visibility = Visibility.Collapsed;
			this.contentGridHelp.Visibility = Visibility.Visible;
			this.FillHelpText();
		}

		/// <summary>
		/// Anything other than the Basic caption is treated as Advanced. Each branch swaps the
		/// visible form and re-initializes it for the selected display.
		/// </summary>
		private void BasicAdvSelectionChanged(string selection)
		{
			if (selection.Equals(this.subTabOptions[0]))
			{
				this.basicFeatures.Visibility = Visibility.Visible;
				this.CustomModeListBasic.Visibility = Visibility.Visible;
				this.advancedFeatures.Visibility = Visibility.Collapsed;
				this.BasicSelected();
				return;
			}
			this.basicFeatures.Visibility = Visibility.Collapsed;
			this.CustomModeListBasic.Visibility = Visibility.Collapsed;
			this.advancedFeatures.Visibility = Visibility.Visible;
			this.AdvancedSelected();
		}

		/// <summary>
		/// Does nothing when no display is selected or the selected entry has a devId of 0.
		/// </summary>
		private void AdvancedSelected()
		{
			if (-1 != this.comboCustomMode.SelectedIndex)
			{
				_CUI_CUSTOM_MODE_DEVICE device = this.customModesData.DevList[this.comboCustomMode.SelectedIndex];
				if (device.devId != 0U)
				{
					this.InitAdvCustomMode(device);
				}
			}
		}

		/// <summary>
		/// Same guards as AdvancedSelected, for the Basic form.
		/// </summary>
		private void BasicSelected()
		{
			if (-1 != this.comboCustomMode.SelectedIndex)
			{
				_CUI_CUSTOM_MODE_DEVICE device = this.customModesData.DevList[this.comboCustomMode.SelectedIndex];
				if (device.devId != 0U)
				{
					this.InitBasicCustomMode(device);
				}
			}
		}

		/// <summary>
		/// Runs on every Loaded event, so each time the control enters the visual tree the combos,
		/// fields and device list are rebuilt. Item lists are filled first because Init selects the
		/// first display, and that selection reads those controls.
		/// </summary>
		private void CustomResLoaded(object sender, RoutedEventArgs e)
		{
			// Only the ar-SA and he-IL UI cultures switch to right-to-left; other cultures keep
			// the default flow.
			if (Thread.CurrentThread.CurrentUICulture.Name == "ar-SA" || Thread.CurrentThread.CurrentUICulture.Name == "he-IL")
			{
				this.FlowDirection = FlowDirection.RightToLeft;
				this.displaySettingsGrid.FlowDirection = FlowDirection.RightToLeft;
			}
			if (MainWindow.IsLandscape)
			{
				this.LandscapeUI();
			}
			else
			{
				this.PortraitUI();
			}
			this.scrollViewer.PanningMode = PanningMode.Both;
			this.scrollViewerAdv.PanningMode = PanningMode.Both;
			// Both handlers mark boundary feedback as handled, so the window does not shift when
			// touch panning reaches the end of a scroll viewer.
			this.scrollViewer.ManipulationBoundaryFeedback += this.scrollViewer_ManipulationBoundaryFeedback;
			this.scrollViewerAdv.ManipulationBoundaryFeedback += this.scrollViewerAdv_ManipulationBoundaryFeedback;
			this.InitBasicControls();
			this.InitAdvControls();
			this.Init();
		}

		private void scrollViewerAdv_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
		{
			e.Handled = true;
		}

		private void scrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Joins the ResolutionFormat text for width and height with the Hertz text for the rate
		/// and scan suffix, separated by ", ". The layout of each part comes from the resources.
		/// </summary>
		private string GetModeFormat(uint HzRes, uint VtRes, object colorDepth, double RR, string interlaced)
		{
			string result = "";
			result = string.Format(Utils.LoadResource("ResolutionFormat"), HzRes, VtRes);
			result += ", ";
			result += string.Format(Utils.LoadResource("Hertz"), RR.ToString(), interlaced);
			return result;
		}

		/// <summary>
		/// Fills the Basic form's labels and color-depth items and resets the resulting-mode label.
		/// </summary>
		private void InitBasicControls()
		{
			this.helpLabelRR.Text = (this.lblCustomModeRR.Text = Utils.LoadResource("DisplayRR"));
			this.helpLabelColorDepth.Text = (this.labelCustomModeColorDepth.Text = Utils.LoadResource("DisplayColorDepth"));
			// On Windows 8 or later the only item is 32 bpp. On older systems 8, 16 and 32 bpp
			// come in that order, because comboBasicColor_SelectionChanged sets dwColor to 8
			// shifted left by the index: 0 gives 8, 1 gives 16, 2 gives 32 and an optional fourth
			// item gives 64.
			if (Utils.IsWin8OrAbove())
			{
				this.comboCustomModeBasicColorDepth.Items.Clear();
				string text = string.Format(CultureInfo.CurrentUICulture, Utils.LoadResource("bppFormat"), new object[]
				{
					32
				});
				this.comboCustomModeBasicColorDepth.Items.Add(text);
			}
			else
			{
				this.comboCustomModeBasicColorDepth.Items.Clear();
				string text = string.Format(CultureInfo.CurrentUICulture, Utils.LoadResource("bppFormat"), new object[]
				{
					8
				});
				this.comboCustomModeBasicColorDepth.Items.Add(text);
				text = string.Format(CultureInfo.CurrentUICulture, Utils.LoadResource("bppFormat"), new object[]
				{
					16
				});
				this.comboCustomModeBasicColorDepth.Items.Add(text);
				text = string.Format(CultureInfo.CurrentUICulture, Utils.LoadResource("bppFormat"), new object[]
				{
					32
				});
				this.comboCustomModeBasicColorDepth.Items.Add(text);
				if (!Utils.LoadResource("ColorComboAllColors").Equals(string.Empty))
				{
					this.comboCustomModeBasicColorDepth.Items.Add(Utils.LoadResource("ColorComboAllColors"));
				}
			}
			// The color-depth row is hidden, but the combo still holds the items and its index
			// still sets dwColor.
			this.ColorDepthBasicGrid.Visibility = Visibility.Collapsed;
			this.helpLabelWidth.Text = (this.lblBasicActiveWidth.Text = Utils.LoadResource("CustomModeHPixels"));
			this.helpLabelHeight.Text = (this.lblBasicActiveHeight.Text = Utils.LoadResource("CustomModeVLines"));
			this.helpLabelTimingStandard.Text = (this.labelTimingSelector.Text = Utils.LoadResource("CustomModeTimingStd"));
			// Starts the resulting-mode label at 0 x 0 with rate 0 and an empty suffix.
			this.labelResultingMode.Text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
			{
				0,
				0,
				0,
				""
			});
			this.labelResultingModeText.Text = Utils.LoadResource("CustomModeResultingResolution") + " ";
			this.lblPixelClock.Text = Utils.LoadResource("CustomModePixelClock");
			this.helpLabelPixelClockAdv.Text = Utils.LoadResource("CustomModePixelClock");
			this.helpLabelColorDepthAdv.Text = (this.labelCustomModeAdvColorDepth.Text = Utils.LoadResource("DisplayColorDepth"));
		}

		/// <summary>
		/// Resets both forms before the device controls are built, because selecting the first
		/// display in InitCustomMode raises ComboCustomModeSelectionChanged, which reads these
		/// controls.
		/// </summary>
		public void Init()
		{
			this.comboCustomModeBasicColorDepth.SelectedIndex = 0;
			this.ClearBasicCustomModeDetails();
			this.ClearAdvancedCustomModeDetails();
			this.InitDeviceControls();
		}

		/// <summary>
		/// Rebuilds DevList from the connected displays, one capability record per display, in
		/// display-list order.
		/// </summary>
		private void GetCustomModeDeviceList()
		{
			this.customModesData.DevList.Clear();
			DisplayConfig.GetAvailableDevices(ref this.dispDevList);
			for (int i = 0; i < (int)this.dispDevList.dwTotalDisplays; i++)
			{
				// The capability record's devId is overwritten with the id from the display list,
				// so DevList entry i always refers to display i.
				_CUI_CUSTOM_MODE_DEVICE customModeDevice = CCustomModeApp.GetCustomModeDevice(this.dispDevList.DisplayDevices[i].ulCUIID);
				customModeDevice.devId = this.dispDevList.DisplayDevices[i].ulCUIID;
				this.customModesData.DevList.Add(customModeDevice);
				// Fetches every mode type for the display; only lists with a non-null Modelist are
				// kept.
				_CUI_CUSTOM_MODE_LIST customModeList = CCustomModeApp.GetCustomModeList(this.customModesData.DevList[i].devId, Utils.CUI_FLAG_ALL_MODE);
				if (customModeList.Modelist != null)
				{
					this.customModesList.Add(customModeList);
				}
			}
		}

		/// <summary>
		/// Repopulates the display combo from DevList and selects the first display.
		/// </summary>
		private void InitCustomMode()
		{
			// The combo is disabled and cleared while its items are rebuilt. Setting SelectedIndex
			// to 0 afterwards raises ComboCustomModeSelectionChanged for the first display, which
			// sets devID and the tab contents.
			this.comboCustomMode.IsEnabled = false;
			this.comboCustomMode.SelectedIndex = -1;
			this.comboCustomMode.Items.Clear();
			for (int i = 0; i < this.customModesData.DevList.Count; i++)
			{
				this.comboCustomMode.Items.Add(Utils.GetDeviceDisplayStrings(this.customModesData.DevList[i].devId));
			}
			this.comboCustomMode.IsEnabled = true;
			this.comboCustomMode.SelectedIndex = 0;
			if (this.CustomModeFeaturesTabControl.CurrentSelected().Equals(Utils.LoadResource("CustomModeAdd")))
			{
				// On the Add tab the sub-tab becomes Basic unless the Basic caption resource is
				// empty, in which case it becomes Advanced.
				this.basicAdvOptions.Select((Utils.LoadResource("Basic") != string.Empty) ? this.subTabOptions[0] : this.subTabOptions[1]);
			}
		}

		private void InitDeviceControls()
		{
			this.GetCustomModeDeviceList();
			this.InitCustomMode();
		}

		/// <summary>
		/// Empties every advanced input and derived field and puts the color and polarity combos
		/// back on their first item.
		/// </summary>
		private void ClearAdvancedCustomModeDetails()
		{
			this.textboxCustomModeAdvPixelClock.Text = string.Empty;
			this.comboCustomModeAdvColorDepth.SelectedIndex = 0;
			this.textboxCustomModeHorActive.Text = string.Empty;
			this.textboxCustomModeVerActive.Text = string.Empty;
			this.textboxCustomModeHorFrontPorch.Text = string.Empty;
			this.textboxCustomModeVerFrontPorch.Text = string.Empty;
			this.textboxCustomModeHorBackPorch.Text = string.Empty;
			this.textboxCustomModeVerBackPorch.Text = string.Empty;
			this.textboxCustomModeHorSyncWidth.Text = string.Empty;
			this.textboxCustomModeVerSyncWidth.Text = string.Empty;
			this.comboCustomHorpolarity.SelectedIndex = 0;
			this.comboCustomVerpolarity.SelectedIndex = 0;
			this.textboxCustomModeHorScanRate.Text = string.Empty;
			this.textboxCustomModeVerScanRate.Text = string.Empty;
			this.textboxCustomModeHorTotal.Text = string.Empty;
			this.textboxCustomModeVerTotal.Text = string.Empty;
		}

		/// <summary>
		/// Empties the basic inputs, puts both combos on their first item and restores the slider
		/// to its constructor values: range 0 to 100, step 1, value 0.
		/// </summary>
		private void ClearBasicCustomModeDetails()
		{
			this.textboxCustomModeBasicActiveHorizontalPixels.Text = string.Empty;
			this.textboxCustomModeBasicActiveVerticalLines.Text = string.Empty;
			this.textboxCustomModeBasicRefreshRate.Text = string.Empty;
			this.comboCustomModeBasicColorDepth.SelectedIndex = 0;
			this.comboTimingStandard.SelectedIndex = 0;
			this.underScanSliderControlViewModel.SliderMinimum = 0.0;
			this.underScanSliderControlViewModel.SliderMaximum = 100.0;
			this.underScanSliderControlViewModel.TickFrequency = 1f;
			this.underScanSliderControlViewModel.Value = 0.0;
		}

		/// <summary>
		/// Fills the advanced color-depth combo and polarity combos, sets the labels and sizes the
		/// advanced interlaced selector to its column.
		/// </summary>
		private void InitAdvControls()
		{
			if (Utils.IsWin8OrAbove())
			{
				this.comboCustomModeAdvColorDepth.Items.Clear();
				string text = string.Format(CultureInfo.CurrentUICulture, Utils.LoadResource("bppFormat"), new object[]
				{
					32
				});
				this.comboCustomModeAdvColorDepth.Items.Add(text);
				// On Windows 8 or later the single 32 bpp item is selected.
				this.comboCustomModeAdvColorDepth.SelectedIndex = this.comboCustomModeAdvColorDepth.Items.IndexOf(text);
			}
			else
			{
				this.comboCustomModeAdvColorDepth.Items.Clear();
				string text = string.Format(CultureInfo.CurrentUICulture, Utils.LoadResource("bppFormat"), new object[]
				{
					8
				});
				this.comboCustomModeAdvColorDepth.Items.Add(text);
				text = string.Format(CultureInfo.CurrentUICulture, Utils.LoadResource("bppFormat"), new object[]
				{
					16
				});
				this.comboCustomModeAdvColorDepth.Items.Add(text);
				text = string.Format(CultureInfo.CurrentUICulture, Utils.LoadResource("bppFormat"), new object[]
				{
					32
				});
				this.comboCustomModeAdvColorDepth.Items.Add(text);
				if (!Utils.LoadResource("ColorComboAllColors").Equals(string.Empty))
				{
					this.comboCustomModeAdvColorDepth.Items.Add(Utils.LoadResource("ColorComboAllColors"));
					// The all-colors item is preselected here; on load, Init's call to
					// ClearAdvancedCustomModeDetails then sets the index back to 0.
					this.comboCustomModeAdvColorDepth.SelectedIndex = this.comboCustomModeAdvColorDepth.Items.IndexOf(Utils.LoadResource("ColorComboAllColors"));
				}
			}
			this.ColorDepthAdvGrid.Visibility = Visibility.Collapsed;
			this.InitPolarityControls();
			this.helpLabelFrontPorch.Text = (this.lblHFrontPorch.Text = Utils.LoadResource("CustomModeFrontPorch"));
			this.helpLabelBackPorch.Text = (this.lblHBackPorch.Text = Utils.LoadResource("CustomModeBackPorch"));
			this.helpLabelSyncWidth.Text = (this.lblHSyncWidth.Text = Utils.LoadResource("CustomModeSyncWidth"));
			this.helpLabelActive.Text = (this.lblHActive.Text = Utils.LoadResource("CustomModeActive"));
			this.helpLabelSyncPolarity.Text = (this.lblHSyncPolarity.Text = Utils.LoadResource("CustomModeSyncPolarity"));
			this.helpLabelScanRate.Text = (this.lblHScanRate.Text = Utils.LoadResource("CustomModeScanRate"));
			this.helpLabelTotal.Text = (this.lblHTotal.Text = Utils.LoadResource("CustomModeTotal"));
			this.lblHorizontal.Text = Utils.LoadResource("Horizontal");
			this.lblVertical.Text = Utils.LoadResource("Vertical");
			this.lblNoCustomModesMessage.Text = Utils.LoadResource("CustomModeNoModesMessage");
			this.CustomModeInterlacedAdv.ResizeToColumnWidth();
		}

		/// <summary>
		/// Each combo gets Plus then Minus, skipping empty resources. AddAdvancedMode reads index 1
		/// as polarity 1, so with both items present Minus maps to 1 and Plus to 0; if Plus is
		/// empty, Minus becomes index 0.
		/// </summary>
		private void InitPolarityControls()
		{
			this.comboCustomHorpolarity.Items.Clear();
			if (!Utils.LoadResource("CustomModePolarityPlus").Equals(string.Empty))
			{
				this.comboCustomHorpolarity.Items.Add(Utils.LoadResource("CustomModePolarityPlus"));
			}
			if (!Utils.LoadResource("CustomModePolarityMinus").Equals(string.Empty))
			{
				this.comboCustomHorpolarity.Items.Add(Utils.LoadResource("CustomModePolarityMinus"));
			}
			this.comboCustomVerpolarity.Items.Clear();
			if (!Utils.LoadResource("CustomModePolarityPlus").Equals(string.Empty))
			{
				this.comboCustomVerpolarity.Items.Add(Utils.LoadResource("CustomModePolarityPlus"));
			}
			if (!Utils.LoadResource("CustomModePolarityMinus").Equals(string.Empty))
			{
				this.comboCustomVerpolarity.Items.Add(Utils.LoadResource("CustomModePolarityMinus"));
			}
		}

		/// <summary>
		/// Portrait layout: the display image is hidden, the content takes column 0 across rows 1
		/// and 2, and the no-support message spans both columns in row 1.
		/// </summary>
		public void PortraitUI()
		{
			this.displayImageGrid.Visibility = Visibility.Collapsed;
			this.displaySettingsGrid.ColumnDefinitions[0].Width = new GridLength(1.5, GridUnitType.Star);
			this.displaySettingsGrid.ColumnDefinitions[1].Width = new GridLength(1.5, GridUnitType.Star);
			this.displaySettingsGrid.RowDefinitions[0].Height = new GridLength(0.6, GridUnitType.Star);
			this.displaySettingsGrid.RowDefinitions[1].Height = new GridLength(1.5, GridUnitType.Star);
			this.displaySettingsGrid.RowDefinitions[2].Height = new GridLength(1.0, GridUnitType.Star);
			Grid.SetColumn(this.customModeContents, 0);
			Grid.SetRow(this.customModeContents, 1);
			Grid.SetRowSpan(this.customModeContents, 2);
			Grid.SetRow(this.LandscapeColumnOne, 0);
			Grid.SetRow(this.NoCustomResSupportMessage, 1);
			Grid.SetColumn(this.NoCustomResSupportMessage, 0);
			Grid.SetColumnSpan(this.NoCustomResSupportMessage, 2);
		}

		/// <summary>
		/// Landscape layout: the image column is shown at one quarter of the width, the content
		/// fills column 1 across all three rows, and the no-support message sits in column 1, row
		/// 0.
		/// </summary>
		public void LandscapeUI()
		{
			this.displayImageGrid.Visibility = Visibility.Visible;
			this.displaySettingsGrid.ColumnDefinitions[0].Width = new GridLength(1.0, GridUnitType.Star);
			this.displaySettingsGrid.ColumnDefinitions[1].Width = new GridLength(3.0, GridUnitType.Star);
			this.displaySettingsGrid.RowDefinitions[0].Height = new GridLength(4.5, GridUnitType.Star);
			this.displaySettingsGrid.RowDefinitions[1].Height = new GridLength(3.0, GridUnitType.Star);
			this.displaySettingsGrid.RowDefinitions[2].Height = new GridLength(2.5, GridUnitType.Star);
			Grid.SetColumn(this.customModeContents, 1);
			Grid.SetRow(this.customModeContents, 0);
			Grid.SetRowSpan(this.customModeContents, 3);
			Grid.SetRow(this.LandscapeColumnOne, 1);
			Grid.SetRow(this.NoCustomResSupportMessage, 0);
			Grid.SetColumn(this.NoCustomResSupportMessage, 1);
		}

		private void CustomResUnLoaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Keeps the layout grid the same size as the control.
		/// </summary>
		private void CustomResSizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.displaySettingsGrid.Width = e.NewSize.Width;
			this.displaySettingsGrid.Height = e.NewSize.Height;
		}

		/// <summary>
		/// Shows the advanced interlaced row only if the display supports interlacing; otherwise it
		/// resets the hidden selector to Disable, so AddAdvancedMode cannot send an interlaced
		/// mode, and then lists the advanced modes.
		/// </summary>
		private void InitAdvCustomMode(_CUI_CUSTOM_MODE_DEVICE device)
		{
			if (device.bIsInterlaceSupported == 1)
			{
				this.InterlacedAdvGrid.Visibility = Visibility.Visible;
			}
			else
			{
				this.InterlacedAdvGrid.Visibility = Visibility.Collapsed;
				if (this.CustomModeInterlacedAdv.CurrentSelected().Equals(Utils.LoadResource("Enable")))
				{
					this.CustomModeInterlacedAdv.Select(Utils.LoadResource("Disable"));
				}
			}
			this.ShowAllCustomModes(Utils.CUI_FLAG_ADV_MODE);
		}

		/// <summary>
		/// Setting this raises change notices for the two row properties derived from it, not for
		/// MoveUnderScan itself.
		/// </summary>
		public int MoveUnderScan
		{
			get
			{
				return this.moveUnderScan;
			}
			set
			{
				this.moveUnderScan = value;
				this.NotifyPropertyChanged("BasicUnderScanRow");
				this.NotifyPropertyChanged("BasicTimingSelectorRow");
			}
		}

		/// <summary>
		/// Grid row of the underscan control: 6 with the interlaced row shown, 4 when MoveUnderScan
		/// is -2.
		/// </summary>
		public int BasicUnderScanRow
		{
			get
			{
				return 6 + this.MoveUnderScan;
			}
		}

		/// <summary>
		/// Always two rows below underscan: 8 normally, 6 when the interlaced row is collapsed.
		/// </summary>
		public int BasicTimingSelectorRow
		{
			get
			{
				return this.BasicUnderScanRow + 2;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The handler is copied to a local first, so a subscriber leaving between the null test
		/// and the call cannot cause a null invocation.
		/// </summary>
		protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Sets up the Basic form for a display. With no interlace support, the interlaced row is
		/// collapsed, the rows below move up two places, and the selector is reset to Disable so
		/// the hidden control cannot mark new modes as interlaced. Then it fills the timing
		/// standards and lists basic modes.
		/// </summary>
		private void InitBasicCustomMode(_CUI_CUSTOM_MODE_DEVICE device)
		{
			if (device.bIsInterlaceSupported == 1)
			{
				this.CustomModeInterlacedGrid.Visibility = Visibility.Visible;
				this.MoveUnderScan = 0;
			}
			else
			{
				this.CustomModeInterlacedGrid.Visibility = Visibility.Collapsed;
				this.MoveUnderScan = -2;
				if (this.CustomModeInterlaced.CurrentSelected().Equals(Utils.LoadResource("Enable")))
				{
					this.CustomModeInterlaced.Select(Utils.LoadResource("Disable"));
				}
			}
			this.ShowTimingStandardsCombo(device);
			this.ShowAllCustomModes(Utils.CUI_FLAG_BASIC_MODE);
		}

		/// <summary>
		/// Rebuilds the timing-standard combo from the display's supported standards while keeping
		/// the earlier selection when it still fits.
		/// </summary>
		private void ShowTimingStandardsCombo(_CUI_CUSTOM_MODE_DEVICE device)
		{
			// Integrated digital panels get no timing-standard row; the combo's items are left
			// untouched.
			if (device.dispType == CUI_DISPLAY_TYPE.CUI_INTEGRATED_DIGITAL_PANEL)
			{
				this.TimingStandardGrid.Visibility = Visibility.Collapsed;
				return;
			}
			// The row is shown only when its label resource is non-empty.
			if (!Utils.LoadResource("CustomModeTimingStd").Equals(string.Empty))
			{
				this.TimingStandardGrid.Visibility = Visibility.Visible;
			}
			int selectedIndex = this.comboTimingStandard.SelectedIndex;
			this.comboTimingStandard.Items.Clear();
			// The custom standard is never offered here; every other supported standard is added
			// as its display string.
			foreach (_CUI_CUSTOM_MODE_TIMING_STD standard in device.SupportedStandards)
			{
				if (standard != _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CUSTOM)
				{
					this.comboTimingStandard.Items.Add(CCustomModeApp.GetSupportedStandardsString(standard));
				}
			}
			// The previous index is kept only if it is still in range. Otherwise, with exactly two
			// items the second is chosen, else the first; for example, a previous index of 3 with
			// a new list of two items selects index 1.
			if (-1 == selectedIndex || selectedIndex > this.comboTimingStandard.Items.Count - 1)
			{
				this.comboTimingStandard.SelectedIndex = ((this.comboTimingStandard.Items.Count == 2) ? 1 : 0);
				return;
			}
			this.comboTimingStandard.SelectedIndex = selectedIndex;
		}

		/// <summary>
		/// Clears the lists, refills them from the driver for the given flag, and shows the list
		/// controls or the no-modes message depending on whether the remove combo has any entry.
		/// </summary>
		private void ShowAllCustomModes(uint flag)
		{
			this.ClearData();
			this.GetCustomModes(flag);
			if (this.comboRemoveMode.Items.Count > 0)
			{
				this.MakeModeListControlsVisible();
				return;
			}
			this.MakeModeListControlsCollapsed();
		}

		/// <summary>
		/// Also preselects the first entry on the Remove tab, so ComboRemoveModeSelectionChanged
		/// queues it for removal and RemoveCustomMode has a selected item.
		/// </summary>
		private void MakeModeListControlsVisible()
		{
			this.lblNoCustomModesMessage.Visibility = Visibility.Collapsed;
			this.labelCustomModeRemoveText.Visibility = Visibility.Visible;
			this.comboRemoveMode.Visibility = Visibility.Visible;
			this.labelCustomModeListAdv.Visibility = Visibility.Visible;
			this.labelCustomModeListBasic.Visibility = Visibility.Visible;
			this.listModesBasic.Visibility = Visibility.Visible;
			this.listModesAdv.Visibility = Visibility.Visible;
			this.CustomModeListGroupBoxAdv.Visibility = Visibility.Visible;
			this.CustomModeListGroupBoxBasic.Visibility = Visibility.Visible;
			if (this.CustomModeFeaturesTabControl.CurrentSelected().ToString().Equals(Utils.LoadResource("CustomModeLabelRemove")))
			{
				this.comboRemoveMode.SelectedIndex = 0;
			}
		}

		private void MakeModeListControlsCollapsed()
		{
			this.lblNoCustomModesMessage.Visibility = Visibility.Visible;
			this.labelCustomModeRemoveText.Visibility = Visibility.Collapsed;
			this.comboRemoveMode.Visibility = Visibility.Collapsed;
			this.labelCustomModeListAdv.Visibility = Visibility.Collapsed;
			this.labelCustomModeListBasic.Visibility = Visibility.Collapsed;
			this.listModesBasic.Visibility = Visibility.Collapsed;
			this.listModesAdv.Visibility = Visibility.Collapsed;
			this.CustomModeListGroupBoxAdv.Visibility = Visibility.Collapsed;
			this.CustomModeListGroupBoxBasic.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Empties the driver-mode lists, the remove combo and basicadvModesList together, keeping
		/// the index match between basicadvModesList and BasicMode.AddedModes before GetCustomModes
		/// refills them.
		/// </summary>
		private void ClearData()
		{
			this.customModesData.BasicMode.AddedModes.Clear();
			this.customModesData.AdvMode.AddedModes.Clear();
			this.comboRemoveMode.Items.Clear();
			this.basicadvModesList.Clear();
			this.listModesBasic.Text = string.Empty;
			this.listModesAdv.Text = string.Empty;
			this.customModesData.AdvMode.AddedModes.Clear();
			this.customModesData.AdvMode.AddedModes.Clear();
		}

		/// <summary>
		/// Reads the custom modes of the selected display for the given flag and turns each into a
		/// display string for the remove combo and both text lists. An exception stops the loop and
		/// leaves whatever was added so far.
		/// </summary>
		private void GetCustomModes(uint flag)
		{
			string text = "";
			this.customModesData.dwFlag = flag;
			try
			{
				// Uses the devID set by ComboCustomModeSelectionChanged, so a display must be
				// selected before this runs.
				_CUI_CUSTOM_MODE_LIST customModeList = CCustomModeApp.GetCustomModeList(this.customModesData.devID, flag);
				if (customModeList.dwTotalModes != 0U)
				{
					this.listModesBasic.Visibility = Visibility.Visible;
					for (int i = 0; i < (int)customModeList.dwTotalModes; i++)
					{
						this.customModesData.BasicMode.AddedModes.Add(customModeList.Modelist[i]);
						// Each mode read is run through GetBasicMode, which supplies the effective
						// width and height used in its display string.
						this.customModesData.BasicMode.AddedModes[i] = CCustomModeApp.GetBasicMode(this.customModesData.BasicMode.AddedModes[i], this.customModesData.devID);
						// bScanType 1 marks an interlaced mode; any other value is shown as
						// progressive.
						if (this.customModesData.BasicMode.AddedModes[i].bScanType == 1)
						{
							text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
							{
								this.customModesData.BasicMode.AddedModes[i].dwHEffective,
								this.customModesData.BasicMode.AddedModes[i].dwVEffective,
								this.customModesData.BasicMode.AddedModes[i].dwRR,
								Utils.LoadResource("Interlaced")
							});
						}
						else
						{
							text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
							{
								this.customModesData.BasicMode.AddedModes[i].dwHEffective,
								this.customModesData.BasicMode.AddedModes[i].dwVEffective,
								this.customModesData.BasicMode.AddedModes[i].dwRR,
								Utils.LoadResource("Progressive")
							});
						}
						// Identical strings appear once in the combo and the text lists, but every
						// mode is added to basicadvModesList below, so index i there still matches
						// AddedModes[i].
						if (!this.comboRemoveMode.Items.Contains(text))
						{
							this.comboRemoveMode.Items.Add(text);
							this.listModesBasic.Text += text;
							this.listModesBasic.Text += "\n";
							this.listModesAdv.Text += text;
							this.listModesAdv.Text += "\n";
						}
						this.basicadvModesList.Add(text);
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Reacts to a new display choice: stores its id, re-initializes the current tab and
		/// sub-tab for it, updates the remove button, then checks the display's custom-mode support
		/// and hides the whole feature area if it has none.
		/// </summary>
		private void ComboCustomModeSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (-1 != this.comboCustomMode.SelectedIndex)
			{
				_CUI_CUSTOM_MODE_DEVICE device = this.customModesData.DevList[this.comboCustomMode.SelectedIndex];
				if (device.devId != 0U)
				{
					// devID is stored before any set-up call, because mode lists and GetBasicMode
					// all read it.
					this.customModesData.devID = device.devId;
					string selectedTab = this.CustomModeFeaturesTabControl.CurrentSelected();
					if (selectedTab.Equals(Utils.LoadResource("CustomModeAdd")))
					{
						this.tabSelection = 0;
						this.AddTabSelected();
						if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[1]))
						{
							this.InitAdvCustomMode(device);
						}
						else if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[0]))
						{
							this.InitBasicCustomMode(device);
						}
					}
					else if (selectedTab.Equals(Utils.LoadResource("CustomModeLabelRemove")))
					{
						this.tabSelection = 1;
						// On the Remove tab the sub-tab form is initialized first, and then
						// RemoveTabSelected replaces its filtered list with the list of all modes.
						if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[1]))
						{
							this.InitAdvCustomMode(device);
						}
						else if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[0]))
						{
							this.InitBasicCustomMode(device);
						}
						this.RemoveTabSelected();
					}
					else if (selectedTab.Equals(Utils.LoadResource("CustomModeHelp")))
					{
						this.tabSelection = 2;
						this.HelpTabSelected();
						if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[1]))
						{
							this.InitAdvCustomMode(device);
						}
						else if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[0]))
						{
							this.InitBasicCustomMode(device);
						}
					}
					this.EnableOrDisableRemoveButton();
					// A fresh capability record is fetched to read bSupported, after the tab
					// set-up has already run.
					device = CCustomModeApp.GetCustomModeDevice(device.devId);
					if (device.bSupported != CUSTOM_RES_SUPPORT)
					{
						this.NoCustomResSupportMessage.Visibility = Visibility.Visible;
						this.txtNoCustomResSupportMessage.Text = Utils.LoadResource("CustomResolutionNotSupported");
						this.CustomModeFeaturesTabControl.Visibility = Visibility.Collapsed;
						this.contentGridAdd.Visibility = Visibility.Collapsed;
						this.contentGridRemove.Visibility = Visibility.Collapsed;
						this.contentGridHelp.Visibility = Visibility.Collapsed;
						DisplayMainPage.addButton.Visibility = Visibility.Collapsed;
						DisplayMainPage.removeButton.Visibility = Visibility.Collapsed;
						// Marks the hidden state so that the next supported display restores the
						// tab control and clears the message.
						CustomResolutions.BIsWidi = true;
						return;
					}
					// Only after an unsupported display does this restore the tab control; the
					// content grids are left as the tab set-up above made them.
					if (CustomResolutions.BIsWidi)
					{
						this.NoCustomResSupportMessage.Visibility = Visibility.Collapsed;
						this.txtNoCustomResSupportMessage.Text = "";
						this.CustomModeFeaturesTabControl.Visibility = Visibility.Visible;
						CustomResolutions.BIsWidi = false;
					}
				}
			}
		}

		/// <summary>
		/// Copies the basic width and height into the working mode, an empty box counting as 0,
		/// then recomputes and redraws the resulting-mode label. Unlike the slider and interlaced
		/// handlers, it calls GetBasicMode even without a rate. Any exception, such as text that
		/// does not parse, leaves the label unchanged.
		/// </summary>
		private void BasicTextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (this.textboxCustomModeBasicActiveHorizontalPixels.Text != string.Empty)
				{
					this.customModesData.BasicMode.Mode.dwHActive = Convert.ToUInt32(this.textboxCustomModeBasicActiveHorizontalPixels.Text, CultureInfo.InvariantCulture);
				}
				else
				{
					this.customModesData.BasicMode.Mode.dwHActive = 0U;
				}
				if (this.textboxCustomModeBasicActiveVerticalLines.Text != string.Empty)
				{
					this.customModesData.BasicMode.Mode.dwVActive = Convert.ToUInt32(this.textboxCustomModeBasicActiveVerticalLines.Text, CultureInfo.InvariantCulture);
				}
				else
				{
					this.customModesData.BasicMode.Mode.dwVActive = 0U;
				}
				string text = "";
				if (this.textboxCustomModeBasicRefreshRate.Text != string.Empty && Convert.ToUInt32(this.textboxCustomModeBasicRefreshRate.Text, CultureInfo.InvariantCulture) != 0U)
				{
					this.customModesData.BasicMode.Mode.dwRR = Convert.ToUInt32(this.textboxCustomModeBasicRefreshRate.Text, CultureInfo.InvariantCulture);
					this.customModesData.BasicMode.Mode = CCustomModeApp.GetBasicMode(this.customModesData.BasicMode.Mode, this.customModesData.devID);
					if (this.CustomModeInterlaced.CurrentSelected().Equals(Utils.LoadResource("Enable")))
					{
						text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
						{
							this.customModesData.BasicMode.Mode.dwHEffective,
							this.customModesData.BasicMode.Mode.dwVEffective,
							this.customModesData.BasicMode.Mode.dwRR,
							Utils.LoadResource("Interlaced")
						});
					}
					else
					{
						text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
						{
							this.customModesData.BasicMode.Mode.dwHEffective,
							this.customModesData.BasicMode.Mode.dwVEffective,
							this.customModesData.BasicMode.Mode.dwRR,
							Utils.LoadResource("Progressive")
						});
					}
				}
				else
				{
					// With no rate the mode is still recomputed with dwRR at 0, so the effective
					// width and height follow the typed sizes and the suffix stays empty.
					this.customModesData.BasicMode.Mode.dwRR = 0U;
					this.customModesData.BasicMode.Mode = CCustomModeApp.GetBasicMode(this.customModesData.BasicMode.Mode, this.customModesData.devID);
					text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
					{
						this.customModesData.BasicMode.Mode.dwHEffective,
						this.customModesData.BasicMode.Mode.dwVEffective,
						this.customModesData.BasicMode.Mode.dwRR,
						""
					});
				}
				this.labelResultingMode.Text = text;
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Opens the on-screen keyboard when an editable text box is touched, but only if the
		/// stored preference asks for it and the OS is Windows 8 or later; preferences are read
		/// afresh on each call.
		/// </summary>
		private void MouseCaptureHandler(object sender, MouseEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			Preferences preferences = new Preferences();
			preferences.GetPreferences();
			if (textBox != null && !textBox.IsReadOnly && Convert.ToBoolean(preferences.PrefInfo.bShowVirtualKeyBorad) && preferences.IsOsWin8AndAbove())
			{
				Utils.OpenVirtualKeyBoard();
			}
		}

		/// <summary>
		/// True when the remove combo has no entries; it drives the remove button's enabled state.
		/// </summary>
		private bool IsEmptyCustomModeList
		{
			get
			{
				return this.comboRemoveMode.Items.Count <= 0;
			}
		}

		/// <summary>
		/// Validates the Basic form and, after confirmation, adds the mode. An empty field or no
		/// color selection shows a fill-in error; a mode that GetBasicMode marks valid asks Yes/No;
		/// any other mode shows the out-of-range warning. Exceptions end the attempt without a
		/// message.
		/// </summary>
		private void AddBasicMode()
		{
			try
			{
				int win8ColorShift = 0;
				int colorShift = 0;
				// colorShift is the position of the all-colors item in the basic color combo, or 0
				// when that resource is empty.
				if (!Utils.LoadResource("ColorComboAllColors").Equals(string.Empty))
				{
					colorShift = this.comboCustomModeBasicColorDepth.Items.IndexOf(Utils.LoadResource("ColorComboAllColors"));
				}
				// The mode is recomputed before the checks, so bIsValid reflects the current
				// fields.
				this.customModesData.BasicMode.Mode = CCustomModeApp.GetBasicMode(this.customModesData.BasicMode.Mode, this.customModesData.devID);
				// On Windows 8 or later the color is always 32, since win8ColorShift is 0.
				// Otherwise it is 8 shifted by colorShift: with the all-colors item at index 3
				// that is 8 << 3 = 64.
				if (Utils.IsWin8OrAbove())
				{
					this.customModesData.BasicMode.Mode.dwColor = 32U << win8ColorShift;
				}
				else
				{
					this.customModesData.BasicMode.Mode.dwColor = 8U << colorShift;
				}
				if (this.textboxCustomModeBasicActiveHorizontalPixels.Text == string.Empty || this.textboxCustomModeBasicActiveVerticalLines.Text == string.Empty || this.textboxCustomModeBasicRefreshRate.Text == string.Empty || this.comboCustomModeBasicColorDepth.SelectedIndex == -1)
				{
					string text = Utils.LoadResource("CustomModeErrorMessage");
					GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, text, Settings.GetAppName(), GfxMessageBoxImage.Exclamation_Triangle, GfxMessageBoxButton.OK, new List<string>
					{
						Utils.LoadResource("OK")
					}, false, 0, string.Empty);
				}
				else if (this.customModesData.BasicMode.Mode.bIsValid == 1)
				{
					string text;
					// The confirmation text shows the effective width, height and rate with the
					// scan type taken from the interlaced selector.
					if (this.CustomModeInterlaced.CurrentSelected().Equals(Utils.LoadResource("Enable")))
					{
						text = Utils.LoadResource("CustomModeConfirmationMessage") + string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
						{
							this.customModesData.BasicMode.Mode.dwHEffective,
							this.customModesData.BasicMode.Mode.dwVEffective,
							this.customModesData.BasicMode.Mode.dwRR,
							Utils.LoadResource("Interlaced")
						}) + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
					}
					else
					{
						text = Utils.LoadResource("CustomModeConfirmationMessage") + string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
						{
							this.customModesData.BasicMode.Mode.dwHEffective,
							this.customModesData.BasicMode.Mode.dwVEffective,
							this.customModesData.BasicMode.Mode.dwRR,
							Utils.LoadResource("Progressive")
						}) + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
					}
					GfxMessageBoxResult gfxMessageBoxResult = GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, text, Settings.GetAppName(), GfxMessageBoxImage.Exclamation_Triangle, GfxMessageBoxButton.YesNo, new List<string>
					{
						Utils.LoadResource("Yes"),
						Utils.LoadResource("No")
					}, false, 0, string.Empty);
					if (gfxMessageBoxResult == GfxMessageBoxResult.Yes)
					{
						this.AddBasicModeAndPostMsg();
					}
				}
				else
				{
					// A mode GetBasicMode does not mark valid gets the two-part warning with an
					// error icon.
					string text = Utils.LoadResource("CustomModeWarningMfr_1") + Utils.LoadResource("CustomModeWarningMfr_2");
					GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, text, Settings.GetAppName(), GfxMessageBoxImage.Error, GfxMessageBoxButton.OK, new List<string>
					{
						Utils.LoadResource("OK")
					}, false, 0, string.Empty);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Sends the working basic mode to the driver, offers an overwrite when it reports an
		/// existing mode, and on success clears the form, redraws the lists and asks the main page
		/// to refresh.
		/// </summary>
		private void AddBasicModeAndPostMsg()
		{
			this.customModesData.dwFlag = Utils.CUI_FLAG_BASIC_MODE;
			this.addBasicMode.dwFlag = Utils.CUI_FLAG_BASIC_MODE;
			// The scan type comes from the interlaced selector at send time: 1 for Enable, 0
			// otherwise.
			this.customModesData.BasicMode.Mode.bScanType = ((this.CustomModeInterlaced.CurrentSelected().Equals(Utils.LoadResource("Enable"))) ? 1 : 0);
			this.addBasicMode.BasicMode = this.customModesData.BasicMode.Mode;
			// The first attempt never forces; ErrorInfo is set to success beforehand so the value
			// read afterwards is the driver's answer.
			this.addBasicMode.bForceModeAddition = 0;
			this.addBasicMode.ErrorInfo.extendedError = CUIErrorCode.CUI_SUCCESS;
			CCustomModeApp.AddCustomMode(ref this.addBasicMode, this.customModesData.devID);
			// Three "already exists" codes lead to the overwrite question;
			// GetExistingModeErrorMsgResult picks its wording.
			if (CUIErrorCode.CUI_ADD_MODE_ALREADY_EXISTS == this.addBasicMode.ErrorInfo.extendedError || CUIErrorCode.CUI_ADD_MODE_BW_ALREADY_EXISTS == this.addBasicMode.ErrorInfo.extendedError || CUIErrorCode.CUI_ADD_MODE_STANDARD_ALREADY_EXISTS == this.addBasicMode.ErrorInfo.extendedError)
			{
				GfxMessageBoxResult existingModeErrorMsgResult = this.GetExistingModeErrorMsgResult(this.addBasicMode.ErrorInfo.extendedError);
				if (existingModeErrorMsgResult == GfxMessageBoxResult.Yes)
				{
					this.customModesData.dwFlag = Utils.CUI_FLAG_BASIC_MODE;
					this.addBasicMode.dwFlag = Utils.CUI_FLAG_BASIC_MODE;
					this.addBasicMode.BasicMode = this.customModesData.BasicMode.Mode;
					this.addBasicMode.ErrorInfo.extendedError = CUIErrorCode.CUI_SUCCESS;
					// On Yes the same mode is sent again with bForceModeAddition set to 1.
					this.addBasicMode.bForceModeAddition = 1;
					CCustomModeApp.AddCustomMode(ref this.addBasicMode, this.customModesData.devID);
				}
				else
				{
					// Declining is handled like success: the form is cleared and the lists
					// redrawn, and no error box is shown.
					this.addBasicMode.ErrorInfo.extendedError = CUIErrorCode.CUI_SUCCESS;
				}
			}
			if (this.addBasicMode.ErrorInfo.extendedError == CUIErrorCode.CUI_SUCCESS)
			{
				this.ClearBasicCustomModeDetails();
				try
				{
					this.ShowAllCustomModes(Utils.CUI_FLAG_BASIC_MODE);
					this.PostMsgToCUI();
					return;
				}
				catch (Exception)
				{
					return;
				}
			}
			// Any other code, including a failed forced retry, is turned into a message by
			// ShowErrorMessage.
			this.ShowErrorMessage(this.addBasicMode.ErrorInfo.extendedError);
		}

		/// <summary>
		/// Asks the main display page, if one exists, to rebuild its resolution controls for this
		/// display, and passes false to UpdateApplyCancelSaveButtons.
		/// </summary>
		private void PostMsgToCUI()
		{
			DisplayMainPage displayMainPage = Utils.DisplayMainPageInstance();
			if (displayMainPage != null)
			{
				displayMainPage.InitResolutionControls((int)this.customModesData.devID);
				displayMainPage.UpdateApplyCancelSaveButtons(false);
			}
		}

		/// <summary>
		/// Advanced counterpart of AddBasicMode. It checks that the timing fields are filled,
		/// confirms with the user, fills a new add request from the working advanced mode, and
		/// sends it with the same overwrite and error handling as the basic path. Exceptions end
		/// the attempt without a message.
		/// </summary>
		private void AddAdvancedMode()
		{
			try
			{
				// A new request is built on every call; unlike the basic path, no field keeps it
				// between calls.
				_CUI_ADD_CUSTOM_MODE addAdvMode = default(_CUI_ADD_CUSTOM_MODE);
				this.customModesData.AdvMode.AdvMode = CCustomModeApp.GetAdvMode(this.customModesData.AdvMode.AdvMode, this.customModesData.devID);
				// Nine fields are required: active, front porch, back porch and sync width in both
				// directions, plus vertical scan rate. Pixel clock, horizontal scan rate and
				// totals are not checked because AdvTextChanged derives them.
				if (this.textboxCustomModeHorActive.Text == string.Empty || this.textboxCustomModeVerActive.Text == string.Empty || this.textboxCustomModeHorFrontPorch.Text == string.Empty || this.textboxCustomModeVerFrontPorch.Text == string.Empty || this.textboxCustomModeHorBackPorch.Text == string.Empty || this.textboxCustomModeVerBackPorch.Text == string.Empty || this.textboxCustomModeHorSyncWidth.Text == string.Empty || this.textboxCustomModeVerSyncWidth.Text == string.Empty || this.textboxCustomModeVerScanRate.Text == string.Empty)
				{
					string text = Utils.LoadResource("CustomModeParamVal");
					GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, text, Settings.GetAppName(), GfxMessageBoxImage.Exclamation_Triangle, GfxMessageBoxButton.OK, new List<string>
					{
						Utils.LoadResource("OK")
					}, false, 0, string.Empty);
				}
				else if (this.customModesData.AdvMode.AdvMode.bIsValid == 1)
				{
					string text;
					if (this.CustomModeInterlacedAdv.CurrentSelected().Equals(Utils.LoadResource("Enable")))
					{
						// The confirmation shows the active width and height and the vertical scan
						// rate rounded to an int, before the scaling applied further down.
						text = Utils.LoadResource("CustomModeConfirmationMessage") + string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
						{
							this.customModesData.AdvMode.AdvMode.dwHActive,
							this.customModesData.AdvMode.AdvMode.dwVActive,
							Convert.ToInt32(this.customModesData.AdvMode.AdvMode.dwVScanRate),
							Utils.LoadResource("Interlaced")
						}) + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
					}
					else
					{
						text = Utils.LoadResource("CustomModeConfirmationMessage") + string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
						{
							this.customModesData.AdvMode.AdvMode.dwHActive,
							this.customModesData.AdvMode.AdvMode.dwVActive,
							Convert.ToInt32(this.customModesData.AdvMode.AdvMode.dwVScanRate),
							Utils.LoadResource("Progressive")
						}) + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
					}
					GfxMessageBoxResult gfxMessageBoxResult = GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, text, Settings.GetAppName(), GfxMessageBoxImage.Exclamation_Triangle, GfxMessageBoxButton.YesNo, new List<string>
					{
						Utils.LoadResource("Yes"),
						Utils.LoadResource("No")
					}, false, 0, string.Empty);
					if (gfxMessageBoxResult == GfxMessageBoxResult.Yes)
					{
						this.customModesData.dwFlag = Utils.CUI_FLAG_ADV_MODE;
						addAdvMode.dwFlag = Utils.CUI_FLAG_ADV_MODE;
						this.customModesData.AdvMode.AdvMode.bScanType = ((this.CustomModeInterlacedAdv.CurrentSelected().Equals(Utils.LoadResource("Enable"))) ? 1 : 0);
						// Polarity is 1 only when index 1 of its combo is selected; any other
						// selection, including none, gives 0.
						this.customModesData.AdvMode.AdvMode.bHSyncPolarity = ((1 == this.comboCustomHorpolarity.SelectedIndex) ? 1 : 0);
						this.customModesData.AdvMode.AdvMode.bVSyncPolarity = ((1 == this.comboCustomVerpolarity.SelectedIndex) ? 1 : 0);
						addAdvMode.bForceModeAddition = 0;
						addAdvMode.ErrorInfo.extendedError = CUIErrorCode.CUI_SUCCESS;
						addAdvMode.AdvMode = this.customModesData.AdvMode.AdvMode;
						int colorShift = 0;
						int win8ColorShift = 0;
						// The color shift is taken from the position of the all-colors item in the
						// basic color combo, as in AddBasicMode, and not from the advanced combo.
						if (!Utils.LoadResource("ColorComboAllColors").Equals(string.Empty))
						{
							colorShift = this.comboCustomModeBasicColorDepth.Items.IndexOf(Utils.LoadResource("ColorComboAllColors"));
						}
						this.customModesData.BasicMode.Mode = CCustomModeApp.GetBasicMode(this.customModesData.BasicMode.Mode, this.customModesData.devID);
						if (Utils.IsWin8OrAbove())
						{
							addAdvMode.AdvMode.dwColor = 32U << win8ColorShift;
						}
						else
						{
							addAdvMode.AdvMode.dwColor = 8U << colorShift;
						}
						// The scan rate is multiplied by 100 in the request only: a typed 60 is
						// sent as 6000, while the working mode keeps 60.
						addAdvMode.AdvMode.dwVScanRate *= 100.0;
						CCustomModeApp.AddCustomMode(ref addAdvMode, this.customModesData.devID);
						// The same three "already exists" codes lead to the overwrite question;
						// Yes retries with force set to 1, and No is handled like success.
						if (CUIErrorCode.CUI_ADD_MODE_ALREADY_EXISTS == addAdvMode.ErrorInfo.extendedError || CUIErrorCode.CUI_ADD_MODE_BW_ALREADY_EXISTS == addAdvMode.ErrorInfo.extendedError || CUIErrorCode.CUI_ADD_MODE_STANDARD_ALREADY_EXISTS == addAdvMode.ErrorInfo.extendedError)
						{
							gfxMessageBoxResult = this.GetExistingModeErrorMsgResult(addAdvMode.ErrorInfo.extendedError);
							if (gfxMessageBoxResult == GfxMessageBoxResult.Yes)
							{
								this.customModesData.dwFlag = Utils.CUI_FLAG_ADV_MODE;
								addAdvMode.dwFlag = Utils.CUI_FLAG_ADV_MODE;
								addAdvMode.bForceModeAddition = 1;
								addAdvMode.ErrorInfo.extendedError = CUIErrorCode.CUI_SUCCESS;
								CCustomModeApp.AddCustomMode(ref addAdvMode, this.customModesData.devID);
							}
							else
							{
								addAdvMode.ErrorInfo.extendedError = CUIErrorCode.CUI_SUCCESS;
							}
						}
						if (addAdvMode.ErrorInfo.extendedError == CUIErrorCode.CUI_SUCCESS)
						{
							this.ClearAdvancedCustomModeDetails();
							try
							{
								this.ShowAllCustomModes(Utils.CUI_FLAG_ADV_MODE);
								this.PostMsgToCUI();
								return;
							}
							catch (Exception)
							{
								return;
							}
						}
						this.ShowErrorMessage(addAdvMode.ErrorInfo.extendedError);
					}
				}
				else
				{
					string text = Utils.LoadResource("CustomModeWarningMfr_1") + Utils.LoadResource("CustomModeWarningMfr_2");
					GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, text, Settings.GetAppName(), GfxMessageBoxImage.Exclamation_Triangle, GfxMessageBoxButton.OK, new List<string>
					{
						Utils.LoadResource("OK")
					}, false, 0, string.Empty);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds the overwrite question for an "already exists" code and returns the user's Yes or
		/// No. The wording depends on the code and, for two codes, on the current sub-tab; a code
		/// not listed leaves the text empty but still shows the dialog.
		/// </summary>
		private GfxMessageBoxResult GetExistingModeErrorMsgResult(CUIErrorCode errorCode)
		{
			string text = "";
			if (CUIErrorCode.CUI_ADD_MODE_BW_ALREADY_EXISTS == errorCode)
			{
				text = Utils.LoadResource("CustomModeWarningBasicMsg") + Utils.LoadResource("Overwrite?");
			}
			else if (CUIErrorCode.CUI_ADD_MODE_ALREADY_EXISTS == errorCode)
			{
				if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[0]))
				{
					text = Utils.LoadResource("CustomModeWarningBasicMsg") + Utils.LoadResource("Overwrite?");
				}
				else
				{
					text = Utils.LoadResource("CustomModeWarningMsgBasic") + Utils.LoadResource("Overwrite?");
				}
			}
			else if (CUIErrorCode.CUI_ADD_MODE_STANDARD_ALREADY_EXISTS == errorCode)
			{
				if (this.basicAdvOptions.CurrentSelected().Equals(this.subTabOptions[1]))
				{
					text = Utils.LoadResource("CustomModeWarningBasicMsg") + Utils.LoadResource("Overwrite?");
				}
				else
				{
					text = Utils.LoadResource("CustomModeWarningMsgAdv") + Utils.LoadResource("Overwrite?");
				}
			}
			return GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, text, Settings.GetAppName(), GfxMessageBoxImage.Exclamation_Triangle, GfxMessageBoxButton.YesNo, new List<string>
			{
				Utils.LoadResource("Yes"),
				Utils.LoadResource("No")
			}, false, 0, string.Empty);
		}

		/// <summary>
		/// Turns a failed add into one error dialog: monitor-range and panel-filter codes share the
		/// two-part warning, bandwidth and memory codes have their own text, and every other code
		/// gets a generic message.
		/// </summary>
		private void ShowErrorMessage(CUIErrorCode errorCode)
		{
			string text = "";
			if (CUIErrorCode.CUI_MODE_OUT_OF_MONITOR_RANGE == errorCode || CUIErrorCode.CUI_PANEL_INDUCED_FILTER == errorCode)
			{
				text = Utils.LoadResource("CustomModeWarningMfr_1") + Utils.LoadResource("CustomModeWarningMfr_2");
			}
			else if (CUIErrorCode.CUI_MODE_OUT_OF_BANDWIDTH_RANGE == errorCode)
			{
				text = Utils.LoadResource("CustomModeWarningBW");
			}
			else if (CUIErrorCode.CUI_MODE_OUT_OF_MEMORY_RANGE == errorCode)
			{
				text = Utils.LoadResource("CustomModeWarningMem");
			}
			else
			{
				text = Utils.LoadResource("CustomModeErrorMsgTitle");
			}
			GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, text, Settings.GetAppName(), GfxMessageBoxImage.Error, GfxMessageBoxButton.OK, new List<string>
			{
				Utils.LoadResource("OK")
			}, false, 0, string.Empty);
		}

		/// <summary>
		/// Removes every driver mode whose display string equals the selected remove-combo entry.
		/// The first match is confirmed with the user; later matches of the same string are removed
		/// without asking. The loop ends when no match is left, the combo is empty, or the user
		/// answers No.
		/// </summary>
		private void RemoveCustomMode()
		{
			string message = "";
			if (this.comboRemoveMode != null)
			{
				bool askUser = true;
				int modeIndex = 0;
				bool foundBasicMode = false;
				// The selected text is read once before the loop, because each removal redraws the
				// lists and clears the combo.
				string selectedItem = this.comboRemoveMode.SelectedItem as string;
				// modeIndex starts at 0 only to enter the loop; each pass looks the text up again,
				// since the lists are rebuilt after every removal.
				while (-1 != modeIndex)
				{
					if (this.comboRemoveMode.Items.Count != 0)
					{
						modeIndex = this.GetBasicAdvModeIndex(selectedItem);
						if (-1 != modeIndex)
						{
							foundBasicMode = true;
							// askUser turns false after the first question, so duplicates found
							// later in the same call are removed silently.
							if (askUser)
							{
								if (this.customModesData.BasicMode.AddedModes[modeIndex].bScanType == 1)
								{
									message = Utils.LoadResource("CustomModeDeleteWarningMsg") + string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
									{
										this.customModesData.BasicMode.AddedModes[modeIndex].dwHEffective,
										this.customModesData.BasicMode.AddedModes[modeIndex].dwVEffective,
										this.customModesData.BasicMode.AddedModes[modeIndex].dwRR,
										Utils.LoadResource("Interlaced")
									}) + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
								}
								else
								{
									message = Utils.LoadResource("CustomModeDeleteWarningMsg") + string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
									{
										this.customModesData.BasicMode.AddedModes[modeIndex].dwHEffective,
										this.customModesData.BasicMode.AddedModes[modeIndex].dwVEffective,
										this.customModesData.BasicMode.AddedModes[modeIndex].dwRR,
										Utils.LoadResource("Progressive")
									}) + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
								}
								GfxMessageBoxResult gfxMessageBoxResult = GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, message, Settings.GetAppName(), GfxMessageBoxImage.Exclamation_Triangle, GfxMessageBoxButton.YesNo, new List<string>
								{
									Utils.LoadResource("Yes"),
									Utils.LoadResource("No")
								}, false, 0, string.Empty);
								if (gfxMessageBoxResult == GfxMessageBoxResult.Yes)
								{
									this.customModesData.BasicMode.RemoveModes.Clear();
									this.customModesData.BasicMode.RemoveModes.Add(modeIndex);
									this.RemoveAdvorBasicMode(modeIndex, Utils.CUI_FLAG_BASIC_MODE);
								}
								else
								{
									// Answering No sets -1, which also ends the loop.
									modeIndex = -1;
								}
								askUser = false;
							}
							else
							{
								this.customModesData.BasicMode.RemoveModes.Clear();
								this.customModesData.BasicMode.RemoveModes.Add(modeIndex);
								this.RemoveAdvorBasicMode(modeIndex, Utils.CUI_FLAG_BASIC_MODE);
							}
						}
						// The advanced lookup runs only while no basic match has been found during
						// this call.
						if (!foundBasicMode)
						{
							modeIndex = this.GetAdvancedModeIndex(selectedItem);
							if (-1 != modeIndex)
							{
								if (askUser)
								{
									if (this.customModesData.AdvMode.AddedModes[modeIndex].bScanType == 1)
									{
										message = Utils.LoadResource("CustomModeDeleteWarningMsg") + string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
										{
											this.customModesData.AdvMode.AddedModes[modeIndex].dwHActive,
											this.customModesData.AdvMode.AddedModes[modeIndex].dwVActive,
											this.customModesData.AdvMode.AddedModes[modeIndex].dwRR,
											Utils.LoadResource("Interlaced")
										}) + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
									}
									else
									{
										message = Utils.LoadResource("CustomModeDeleteWarningMsg") + string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
										{
											this.customModesData.AdvMode.AddedModes[modeIndex].dwHActive,
											this.customModesData.AdvMode.AddedModes[modeIndex].dwVActive,
											this.customModesData.AdvMode.AddedModes[modeIndex].dwRR,
											Utils.LoadResource("Progressive")
										}) + Utils.LoadResource("ApplyButtonConfirmationMessageCollage3");
									}
									GfxMessageBoxResult gfxMessageBoxResult = GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, message, Settings.GetAppName(), GfxMessageBoxImage.Exclamation_Triangle, GfxMessageBoxButton.YesNo, new List<string>
									{
										Utils.LoadResource("Yes"),
										Utils.LoadResource("No")
									}, false, 0, string.Empty);
									if (gfxMessageBoxResult == GfxMessageBoxResult.Yes)
									{
										this.customModesData.AdvMode.RemoveModes.Clear();
										this.customModesData.AdvMode.RemoveModes.Add(modeIndex);
										this.RemoveAdvorBasicMode(modeIndex, Utils.CUI_FLAG_ADV_MODE);
									}
									else
									{
										modeIndex = -1;
									}
								}
								else
								{
									this.customModesData.AdvMode.RemoveModes.Clear();
									this.customModesData.AdvMode.RemoveModes.Add(modeIndex);
									this.RemoveAdvorBasicMode(modeIndex, Utils.CUI_FLAG_ADV_MODE);
								}
							}
						}
					}
					else
					{
						// With the combo empty there is nothing left to find, so the loop ends.
						modeIndex = -1;
					}
				}
			}
		}

		/// <summary>
		/// Returns the first index in basicadvModesList whose text equals selectedItem, or -1 when
		/// none does; a null selectedItem never matches.
		/// </summary>
		private int GetAdvancedModeIndex(string selectedItem)
		{
			int result = -1;
			for (int i = 0; i < this.basicadvModesList.Count; i++)
			{
				if (this.basicadvModesList[i].Equals(selectedItem))
				{
					result = i;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Same search over basicadvModesList as GetAdvancedModeIndex: first exact match, or -1.
		/// </summary>
		private int GetBasicAdvModeIndex(string selectedItem)
		{
			int result = -1;
			for (int i = 0; i < this.basicadvModesList.Count; i++)
			{
				if (this.basicadvModesList[i].Equals(selectedItem))
				{
					result = i;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Removes the queued modes of the given kind, then reloads the current configuration,
		/// lists all remaining modes and asks the main page to refresh. Exceptions after the driver
		/// call are swallowed.
		/// </summary>
		private void RemoveAdvorBasicMode(int nModeIndex, uint flag)
		{
			// dwFlag must be set before CustomModeListToRemove runs, because that method picks the
			// basic or advanced queue from these bits.
			this.customModesData.dwFlag = (flag | Utils.CUI_FLAG_REMOVE_MODE);
			_CUI_CUSTOM_MODE_LIST customModelistToRemove = this.CustomModeListToRemove();
			CCustomModeApp.RemoveCustomModeList(customModelistToRemove, this.customModesData.devID, flag | Utils.CUI_FLAG_REMOVE_MODE);
			try
			{
				IgfxDH.DataHandler.get_CurrentConfig(ref this.currConfig);
				this.ShowAllCustomModes(Utils.CUI_FLAG_ALL_MODE);
				this.PostMsgToCUI();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds the driver's removal list from the queued indices of whichever kinds dwFlag
		/// selects: basic modes first, then advanced ones.
		/// </summary>
		private _CUI_CUSTOM_MODE_LIST CustomModeListToRemove()
		{
			_CUI_CUSTOM_MODE_LIST result = default(_CUI_CUSTOM_MODE_LIST);
			// The list has a fixed room of 1000 entries; dwTotalModes tells the driver how many
			// are filled.
			result.Modelist = new _CUI_BASIC_MODE[1000];
			int count = 0;
			if ((this.customModesData.dwFlag & Utils.CUI_FLAG_BASIC_MODE) != 0U)
			{
				foreach (int modeIndex in this.customModesData.BasicMode.RemoveModes)
				{
					// Indices outside AddedModes are skipped, so an outdated queue entry adds
					// nothing.
					if (modeIndex >= 0 && modeIndex < this.customModesData.BasicMode.AddedModes.Count)
					{
						result.Modelist[count] = this.customModesData.BasicMode.AddedModes[modeIndex];
						count++;
					}
				}
			}
			if ((this.customModesData.dwFlag & Utils.CUI_FLAG_ADV_MODE) != 0U)
			{
				foreach (int modeIndex in this.customModesData.AdvMode.RemoveModes)
				{
					if (modeIndex >= 0 && modeIndex < this.customModesData.AdvMode.AddedModes.Count)
					{
						result.Modelist[count] = this.customModesData.AdvMode.AddedModes[modeIndex];
						count++;
					}
				}
			}
			result.dwTotalModes = (uint)count;
			return result;
		}

		/// <summary>
		/// Sets the basic color depth from the combo position and redraws the resulting-mode label.
		/// On Windows 8 or later the value is 32 shifted by the index, which is always 0 with the
		/// single item; otherwise 8 shifted by the index gives 8, 16, 32 or 64.
		/// </summary>
		private void comboBasicColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int selectedIndex = this.comboCustomModeBasicColorDepth.SelectedIndex;
			if (-1 == selectedIndex)
			{
				return;
			}
			if (Utils.IsWin8OrAbove())
			{
				this.customModesData.BasicMode.Mode.dwColor = 32U << selectedIndex;
			}
			else
			{
				this.customModesData.BasicMode.Mode.dwColor = 8U << selectedIndex;
			}
			string text = "";
			// As in the slider handler, a non-zero rate gives a label with a scan-type suffix and
			// zero gives an empty suffix; GetBasicMode is not called here.
			if (this.textboxCustomModeBasicRefreshRate.Text != string.Empty && Convert.ToUInt32(this.textboxCustomModeBasicRefreshRate.Text, CultureInfo.InvariantCulture) != 0U)
			{
				this.customModesData.BasicMode.Mode.dwRR = Convert.ToUInt32(this.textboxCustomModeBasicRefreshRate.Text, CultureInfo.InvariantCulture);
				if (this.CustomModeInterlaced.CurrentSelected().Equals(Utils.LoadResource("Enable")))
				{
					text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
					{
						this.customModesData.BasicMode.Mode.dwHEffective,
						this.customModesData.BasicMode.Mode.dwVEffective,
						this.customModesData.BasicMode.Mode.dwRR,
						Utils.LoadResource("Interlaced")
					});
				}
				else
				{
					text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
					{
						this.customModesData.BasicMode.Mode.dwHEffective,
						this.customModesData.BasicMode.Mode.dwVEffective,
						this.customModesData.BasicMode.Mode.dwRR,
						Utils.LoadResource("Progressive")
					});
				}
			}
			else
			{
				this.customModesData.BasicMode.Mode.dwRR = 0U;
				text = string.Format(Utils.LoadResource("NewCustomModeListFormat"), new object[]
				{
					this.customModesData.BasicMode.Mode.dwHEffective,
					this.customModesData.BasicMode.Mode.dwVEffective,
					this.customModesData.BasicMode.Mode.dwRR,
					""
				});
			}
			this.labelResultingMode.Text = text;
		}

		/// <summary>
		/// Maps the selected timing-standard text to the algorithm code of the working basic mode:
		/// GTF, CVT, CVT reduced blanking or CEA-861-B. Text matching none leaves dwTimingAlgo
		/// unchanged.
		/// </summary>
		private void comboTimingStandard_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int selectedIndex = this.comboTimingStandard.SelectedIndex;
			if (-1 == selectedIndex)
			{
				return;
			}
			if (this.comboTimingStandard.Items[selectedIndex].Equals(Utils.LoadResource("CustomModeStandardGTF")))
			{
				this.customModesData.BasicMode.Mode.dwTimingAlgo = (uint)_CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_GTF;
				return;
			}
			if (this.comboTimingStandard.Items[selectedIndex].Equals(Utils.LoadResource("CustomModeStandardCVT")))
			{
				this.customModesData.BasicMode.Mode.dwTimingAlgo = (uint)_CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CVT;
				return;
			}
			if (this.comboTimingStandard.Items[selectedIndex].Equals(Utils.LoadResource("CustomModeStandardCVTRB")))
			{
				this.customModesData.BasicMode.Mode.dwTimingAlgo = (uint)_CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CVT_RB;
				return;
			}
			if (this.comboTimingStandard.Items[selectedIndex].Equals(Utils.LoadResource("CustomModeStandardCEA861B")))
			{
				this.customModesData.BasicMode.Mode.dwTimingAlgo = (uint)_CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CEA861B;
			}
		}

		/// <summary>
		/// Queues the selected remove-combo entry: its index in basicadvModesList picks the
		/// matching basic driver mode, which becomes the only entry in BasicMode.RemoveModes and is
		/// also copied into AdvMode.BasicMode.
		/// </summary>
		private void ComboRemoveModeSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int advancedModeIndex = this.GetAdvancedModeIndex(this.comboRemoveMode.SelectedItem as string);
			if (-1 != advancedModeIndex && advancedModeIndex < this.customModesData.BasicMode.AddedModes.Count)
			{
				this.customModesData.AdvMode.BasicMode = this.customModesData.BasicMode.AddedModes[advancedModeIndex];
				this.customModesData.BasicMode.RemoveModes.Clear();
				this.customModesData.BasicMode.RemoveModes.Add(advancedModeIndex);
			}
		}

		/// <summary>
		/// Sets the advanced color depth from the combo position in the same way as the basic one:
		/// 32 shifted by the index on Windows 8 or later, otherwise 8 shifted by the index.
		/// </summary>
		private void comboAdvColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int selectedIndex = this.comboCustomModeAdvColorDepth.SelectedIndex;
			if (-1 != selectedIndex)
			{
				if (Utils.IsWin8OrAbove())
				{
					this.customModesData.AdvMode.AdvMode.dwColor = 32U << selectedIndex;
					return;
				}
				this.customModesData.AdvMode.AdvMode.dwColor = 8U << selectedIndex;
			}
		}

		/// <summary>
		/// Copies the advanced timing fields into the working mode, an empty box counting as 0, has
		/// GetAdvMode compute the derived values, and writes horizontal scan rate, pixel clock and
		/// totals back to their boxes. A parse failure in any field ends the update before the
		/// derived boxes change.
		/// </summary>
		private void AdvTextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.IsCMUpdateInprogress)
			{
				return;
			}
			try
			{
				// The system default locale is used for the vertical scan rate and the totals,
				// while the other fields parse with the invariant culture and the pixel clock is
				// shown with the current UI culture.
				CultureInfo cultureInfo = new CultureInfo((int)CUIString.SystemDefaultLCID);
				if (this.textboxCustomModeHorActive.Text != string.Empty)
				{
					this.customModesData.AdvMode.AdvMode.dwHActive = Convert.ToUInt32(this.textboxCustomModeHorActive.Text, CultureInfo.InvariantCulture);
				}
				else
				{
					this.customModesData.AdvMode.AdvMode.dwHActive = 0U;
				}
				if (this.textboxCustomModeVerActive.Text != string.Empty)
				{
					this.customModesData.AdvMode.AdvMode.dwVActive = Convert.ToUInt32(this.textboxCustomModeVerActive.Text, CultureInfo.InvariantCulture);
				}
				else
				{
					this.customModesData.AdvMode.AdvMode.dwVActive = 0U;
				}
				if (this.textboxCustomModeHorFrontPorch.Text != string.Empty)
				{
					this.customModesData.AdvMode.AdvMode.dwHFrontPorch = Convert.ToUInt32(this.textboxCustomModeHorFrontPorch.Text, CultureInfo.InvariantCulture);
				}
				else
				{
					this.customModesData.AdvMode.AdvMode.dwHFrontPorch = 0U;
				}
				if (this.textboxCustomModeVerFrontPorch.Text != string.Empty)
				{
					this.customModesData.AdvMode.AdvMode.dwVFrontPorch = Convert.ToUInt32(this.textboxCustomModeVerFrontPorch.Text, CultureInfo.InvariantCulture);
				}
				else
				{
					this.customModesData.AdvMode.AdvMode.dwVFrontPorch = 0U;
				}
				if (this.textboxCustomModeHorBackPorch.Text != string.Empty)
				{
					this.customModesData.AdvMode.AdvMode.dwHBackPorch = Convert.ToUInt32(this.textboxCustomModeHorBackPorch.Text, CultureInfo.InvariantCulture);
				}
				else
				{
					this.customModesData.AdvMode.AdvMode.dwHBackPorch = 0U;
				}
				if (this.textboxCustomModeVerBackPorch.Text != string.Empty)
				{
					this.customModesData.AdvMode.AdvMode.dwVBackPorch = Convert.ToUInt32(this.textboxCustomModeVerBackPorch.Text, CultureInfo.InvariantCulture);
				}
				else
				{
					this.customModesData.AdvMode.AdvMode.dwVBackPorch = 0U;
				}
				if (this.textboxCustomModeHorSyncWidth.Text != string.Empty)
				{
					this.customModesData.AdvMode.AdvMode.dwHSyncWidth = Convert.ToUInt32(this.textboxCustomModeHorSyncWidth.Text, CultureInfo.InvariantCulture);
				}
				else
				{
					this.customModesData.AdvMode.AdvMode.dwHSyncWidth = 0U;
				}
				if (this.textboxCustomModeVerSyncWidth.Text != string.Empty)
				{
					this.customModesData.AdvMode.AdvMode.dwVSyncWidth = Convert.ToUInt32(this.textboxCustomModeVerSyncWidth.Text, CultureInfo.InvariantCulture);
				}
				else
				{
					this.customModesData.AdvMode.AdvMode.dwVSyncWidth = 0U;
				}
				if (this.textboxCustomModeVerScanRate.Text != string.Empty)
				{
					// The scan rate is parsed as a whole number and stored in a double field, so
					// fractional input is not accepted here.
					this.customModesData.AdvMode.AdvMode.dwVScanRate = Convert.ToUInt32(this.textboxCustomModeVerScanRate.Text, cultureInfo);
					this.customModesData.AdvMode.AdvMode.dwVScanRate = Convert.ToUInt32(this.customModesData.AdvMode.AdvMode.dwVScanRate, cultureInfo);
				}
				else
				{
					this.customModesData.AdvMode.AdvMode.dwVScanRate = 0.0;
				}
				// GetAdvMode returns the full mode with derived values and bIsValid filled in,
				// which AddAdvancedMode later checks.
				this.customModesData.AdvMode.AdvMode = CCustomModeApp.GetAdvMode(this.customModesData.AdvMode.AdvMode, this.customModesData.devID);
				this.textboxCustomModeHorScanRate.Text = this.customModesData.AdvMode.AdvMode.dwHScanRate.ToString();
				this.textboxCustomModeAdvPixelClock.Text = this.customModesData.AdvMode.AdvMode.dwPixelClock.ToString(CultureInfo.CurrentUICulture);
				this.textboxCustomModeHorTotal.Text = this.customModesData.AdvMode.AdvMode.dwHTotal.ToString(cultureInfo);
				this.textboxCustomModeVerTotal.Text = this.customModesData.AdvMode.AdvMode.dwVTotal.ToString(cultureInfo);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Fills the Help tab's explanations, each built from one or more resource strings; the
		/// direction-specific ones are prefixed with Horizontal or Vertical and a colon resource.
		/// Both color-depth help panels are hidden.
		/// </summary>
		private void FillHelpText()
		{
			string horizontal = Utils.LoadResource("Horizontal");
			string vertical = Utils.LoadResource("Vertical");
			this.ColorDepthHelpPanel.Visibility = Visibility.Collapsed;
			this.ColorDepthHelpAdvPanel.Visibility = Visibility.Collapsed;
			this.helpLabelWidthTooltip.Text = Utils.LoadResource("TT_Display_Custom_Resolutions_Width_TextBox");
			this.helpLabelHeightTooltip.Text = Utils.LoadResource("TT_Display_Custom_Resolutions_Height_TextBox");
			this.helpLabelRRTooltip.Text = Utils.LoadResource("TT_Display_Custom_Resolutions_RefreshRate_Menu");
			this.helpLabelColorDepthTooltip.Text = Utils.LoadResource("TT_Display_Custom_Resolutions_ColorDepth_Menu");
			this.helpLabelInterlacedTooltipAdv.Text = (this.helpLabelInterlacedTooltip.Text = Utils.LoadResource("TT_Custom_Modes_Interlaced_Checkbox") + Utils.LoadResource("TT_Custom_Modes_Interlaced_Recommendation") + Utils.LoadResource("OffDisableMsg"));
			this.helpLabelUnderScanTooltip.Text = Utils.LoadResource("TT_Display_Custom_Resolutions_UnderScan_Slider") + Utils.LoadResource("TT_Display_Custom_Resolutions_UnderScan_Slider2") + Utils.LoadResource("TT_Display_Custom_Resolutions_SliderValueMsg");
			this.helpLabelTimingStandardTooltip.Text = Utils.LoadResource("TT_Display_Custom_Resolutions_TimingStd_Menu") + Utils.LoadResource("TT_Display_Custom_Resolutions_TimingStd_Menu2");
			this.helpLabelHFrontPorchTooltip.Text = horizontal + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_FrontPorch_H_TextBox") + Utils.LoadResource("TT_Display_Custom_Resolutions_FrontPorch_H_TextBox2");
			this.helpLabelVFrontPorchTooltip.Text = vertical + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_FrontPorch_V_TextBox") + Utils.LoadResource("TT_Display_Custom_Resolutions_FrontPorch_V_TextBox2");
			this.helpLabelHBackPorchTooltip.Text = horizontal + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_BackPorch_H_TextBox") + Utils.LoadResource("TT_Display_Custom_Resolutions_BackPorch_H_TextBox2");
			this.helpLabelVBackPorchTooltip.Text = vertical + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_BackPorch_V_TextBox") + Utils.LoadResource("TT_Display_Custom_Resolutions_BackPorch_V_TextBox2");
			this.helpLabelHSyncWidthTooltip.Text = horizontal + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_SyncWidth_H_TextBox") + Utils.LoadResource("TT_Display_Custom_Resolutions_SyncWidth_H_TextBox2");
			this.helpLabelVSyncWidthTooltip.Text = vertical + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_SyncWidth_V_TextBox") + Utils.LoadResource("TT_Display_Custom_Resolutions_SyncWidth_V_TextBox2");
			this.helpLabelHActiveTooltip.Text = horizontal + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_Active_H_TextBox") + Utils.LoadResource("TT_Display_Custom_Resolutions_Active_H_TextBox2");
			this.helpLabelVActiveTooltip.Text = vertical + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_Active_V_TextBox") + Utils.LoadResource("TT_Display_Custom_Resolutions_Active_V_TextBox2");
			this.helpLabelHSyncPolarityTooltip.Text = horizontal + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_SyncPol_H_Menu") + Utils.LoadResource("TT_Display_Custom_Resolutions_CVTorGRTMsg");
			this.helpLabelVSyncPolarityTooltip.Text = vertical + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_SyncPol_V_Menu") + Utils.LoadResource("TT_Display_Custom_Resolutions_CVTorGRTMsg");
			this.helpLabelHScanRateTooltip.Text = horizontal + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_ScanRate_H_TextBox") + Utils.LoadResource("TT_Display_Custom_Resolutions_ScanRate_H_TextBox2");
			this.helpLabelVScanRateTooltip.Text = vertical + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_ScanRate_V_TextBox") + Utils.LoadResource("TT_Display_Custom_Resolutions_ScanRate_V_TextBox2");
			this.helpLabelHTotalTooltip.Text = horizontal + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_Total_H_TextBox");
			this.helpLabelVTotalTooltip.Text = vertical + Utils.LoadResource("SingleColon") + Utils.LoadResource("TT_Display_Custom_Resolutions_Total_V_TextBox");
			this.helpLabelPixelClockAdvTooltip.Text = Utils.LoadResource("TT_Display_Custom_Resolutions_PixelClock_Menu") + Utils.LoadResource("TT_Display_Custom_Resolutions_PixelClock_Msg");
			this.helpLabelColorDepthAdvTooltip.Text = Utils.LoadResource("TT_Display_Custom_Resolutions_ColorDepth_Menu");
		}

		/// <summary>
		/// Lets a typed character through only when its first character is a digit 0 to 9. When the
		/// caret is not at the start, leading zeros are also stripped from the box's current text,
		/// so "007" becomes "7".
		/// </summary>
		private void TextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			char[] typedChars = e.Text.ToCharArray();
			if (typedChars[0] >= '0' && typedChars[0] <= '9')
			{
				e.Handled = false;
			}
			else
			{
				e.Handled = true;
			}
			if (((TextBox)e.Source).CaretIndex != 0)
			{
				((TextBox)e.Source).Text = ((TextBox)e.Source).Text.TrimStart(new char[]
				{
					'0'
				});
			}
		}

		/// <summary>
		/// Rejects any typed text containing a character outside 0 to 9, since the pattern matches
		/// any run of non-digits.
		/// </summary>
		private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
		{
			Regex regex = new Regex("[^0-9]+", RegexOptions.CultureInvariant);
			e.Handled = regex.IsMatch(e.Text);
		}
	}
}
