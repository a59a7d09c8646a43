/*
 * Builds the general display settings panel in code and turns each control's change into one of
 * the public Action events, raising each only when a handler is attached. The resolution and
 * refresh-rate combos are each bound to their own CommonViewModel. The sliders and checkboxes
 * raise on their own events, and the HDMI range list raises through its Init callback. PAR and
 * scaling changes arrive through the public selection methods. A scaling choice also decides
 * whether the custom X/Y sliders show, and UpdatePreviewForScaling redraws a box fitted to
 * PreviewSize from the path's mode, compensation and rotation.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using igfxDHLib;
using MetroIntelGenericUIFramework.CustomControls;
using MetroIntelGenericUIFramework.UserControls;
using MetroIntelGenericUIFramework.ViewModels;

namespace GfxUI.Display
{
    /// <summary>
    /// General display settings: resolution, refresh rate, scaling (with custom X/Y and override),
    /// the HDMI options and a scaling preview. It only shows the controls and raises the callbacks;
    /// DisplayMainPage holds the logic.
    /// </summary>
    public class DisplayGeneralSettingsControl : UserControl
    {
        /// <summary>
        /// Longest side, in layout units, of the drawn panel; the other side keeps the panel's
        /// aspect.
        /// </summary>
        private const double PreviewSize = 160;
        /// <summary>
        /// Compensation value of custom scaling, matched both against the value of the chosen list
        /// text and against the path's compensation.
        /// </summary>
        private const ushort CustomScaling = 8;

        public ComboBox resolutionControl;
        public ComboBox refreshRateControl;
        public ScalingListControl scalingControl = new ScalingListControl();
        /// <summary>
        /// Custom scaling percentages, 0 to 100 in whole steps; every value change raises its
        /// callback, including changes made in code.
        /// </summary>
        public IntelSlider hzSlider = new IntelSlider { Minimum = 0, Maximum = 100, TickFrequency = 1, IsSnapToTickEnabled = true };
        public IntelSlider vtSlider = new IntelSlider { Minimum = 0, Maximum = 100, TickFrequency = 1, IsSnapToTickEnabled = true };
        public CheckBox OverrideScalingCheckBox = new CheckBox();
        public Grid OverrideScalingGrid = new Grid();
        public HorizontalListControl AdvancedHDMIPAR = new HorizontalListControl();
        public HorizontalListControl AdvancedHDMIQRange = new HorizontalListControl();
        public CheckBox AdvancedHDMIITContent = new CheckBox();
        public ObservableCollection<string> PARList = new ObservableCollection<string>();
        // Indexed by the AVI info frame's quantization range value.
        public ObservableCollection<string> QRangeList = new ObservableCollection<string> { "Default", "Limited", "Full" };
        public ObservableCollection<string> ITContentList = new ObservableCollection<string> { Utils.LoadResource("HDMIITContent") };
        public ObservableCollection<string> ScalingList = new ObservableCollection<string>();

        private readonly StackPanel customScalingPanel = new StackPanel();
        private readonly Border previewPanel = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(2), Background = Brushes.Black, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 8, 0, 8) };
        private readonly Rectangle previewImage = new Rectangle { Fill = Brushes.SteelBlue, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public event Action ScalingSelectionChangedCallBack;
        public event Action HScalingSelectionChangedCallBack;
        public event Action VScalingSelectionChangedCallBack;
        public event Action RefreshRateSelectionChangedCallBack;
        public event Action ResolutionSelectionChangedCallBack;
        public event Action ITCheckedCallBack;
        public event Action ITUncheckedCallBack;
        public event Action PARSelectionChangedCallBack;
        public event Action QRangeSelectionChangedCallBack;
        public event Action OverrideScalingSelectionChangedCallBack;

        public DisplayGeneralSettingsControl()
        {
            // Each combo raises through its model's index changes rather than through the
            // ComboBox's SelectionChanged.
            resolutionControl = NewModeCombo(() => Raise(ResolutionSelectionChangedCallBack));
            refreshRateControl = NewModeCombo(() => Raise(RefreshRateSelectionChangedCallBack));
            hzSlider.ValueChanged += (s, e) => Raise(HScalingSelectionChangedCallBack);
            vtSlider.ValueChanged += (s, e) => Raise(VScalingSelectionChangedCallBack);
            OverrideScalingCheckBox.Click += (s, e) => Raise(OverrideScalingSelectionChangedCallBack);
            OverrideScalingGrid.Children.Add(OverrideScalingCheckBox);
            AdvancedHDMIITContent.Content = ITContentList[0];
            // Click comes from user clicks, so setting IsChecked through SetITContent raises
            // neither callback; the state after the click picks which one is raised.
            AdvancedHDMIITContent.Click += (s, e) => Raise(AdvancedHDMIITContent.IsChecked == true ? ITCheckedCallBack : ITUncheckedCallBack);
            // All three range texts go on one row with none preselected; the chosen text is
            // dropped, so a handler has to read the list's selection itself.
            AdvancedHDMIQRange.Init(Utils.LoadResource("HDMIQRange"), QRangeList, QRangeList.Count, "", selection => Raise(QRangeSelectionChangedCallBack));
            // The HDMI options start collapsed; nothing in this class shows them.
            AdvancedHDMIPAR.Visibility = AdvancedHDMIQRange.Visibility = AdvancedHDMIITContent.Visibility = Visibility.Collapsed;

            customScalingPanel.Children.Add(new TextBlock { Text = Utils.LoadResource("Horizontal") });
            customScalingPanel.Children.Add(hzSlider);
            customScalingPanel.Children.Add(new TextBlock { Text = Utils.LoadResource("Vertical") });
            customScalingPanel.Children.Add(vtSlider);
            // Stays hidden until UpdateScalingControlHeight finds custom scaling chosen.
            customScalingPanel.Visibility = Visibility.Collapsed;
            previewPanel.Child = previewImage;

            StackPanel root = new StackPanel { Margin = new Thickness(4) };
            root.Children.Add(resolutionControl);
            root.Children.Add(new TextBlock { Text = Utils.LoadResource("DisplayRR"), Margin = new Thickness(0, 8, 0, 0) });
            root.Children.Add(refreshRateControl);
            root.Children.Add(previewPanel);
            foreach (UIElement element in new UIElement[] { scalingControl, customScalingPanel, OverrideScalingGrid, AdvancedHDMIPAR, AdvancedHDMIQRange, AdvancedHDMIITContent })
            {
                root.Children.Add(element);
            }
            Content = root;
        }

        public void HDMI_PAR_SelectionChanged(string selection)
        {
            // The chosen text is ignored; only the event is raised.
            Raise(PARSelectionChangedCallBack);
        }

        public void ScalingSelectionChanged(string selection)
        {
            // The callback runs before the slider visibility is updated.
            Raise(ScalingSelectionChangedCallBack);
            UpdateScalingControlHeight();
        }

        public void SetITContent(bool isChecked)
        {
            AdvancedHDMIITContent.IsChecked = isChecked;
        }

        /// <summary>Shows the custom X/Y sliders only while custom scaling is chosen.</summary>
        public void UpdateScalingControlHeight()
        {
            string selected = scalingControl.CurrentSelected();
            // Nothing checked gives null and an unknown text gives 0 from GetScalingValue; both
            // hide the sliders.
            bool custom = selected != null && Utils.GetScalingValue(selected) == CustomScaling;
            customScalingPanel.Visibility = custom ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Draws the panel (native mode) and, inside it, the picture as the path's scaling places it:
        /// centred at its own size (1), filling (2, 64, collage), keeping its aspect (4) or custom X/Y
        /// percent of the panel (8). A 90 or 270 degree rotation turns the drawing.
        /// </summary>
        public void UpdatePreviewForScaling(CUI_PATH_INFO pathInfo, CUI_VIDEO_MODE nativeMode, bool showPreview, ushort appliedRotation, bool isCollage)
        {
            double panelW = nativeMode.vmHzRes, panelH = nativeMode.vmVtRes;
            double srcW = pathInfo.modeInfo.wSourceX, srcH = pathInfo.modeInfo.wSourceY;
            // A zero size would divide by zero in the scale or fit below, so the preview is hidden
            // instead.
            bool show = showPreview && panelW > 0 && panelH > 0 && srcW > 0 && srcH > 0;
            previewPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (!show)
            {
                return;
            }
            CUI_COMPENSATION compensation = pathInfo.modeInfo.systemCompensation.stCurrentCompensation;
            double w = panelW, h = panelH;
            // A collage keeps the picture at the full panel size whatever the compensation.
            if (!isCollage)
            {
                // Compensations without a case (2, 64 and any other) leave the picture at the full
                // panel size.
                switch (compensation.wCompensation)
                {
                    case 1:
                        // The picture keeps its own size, cut to the panel: 1280x720 on 1920x1080
                        // stays 1280x720.
                        w = Math.Min(srcW, panelW);
                        h = Math.Min(srcH, panelH);
                        break;
                    case 4:
                        // The smaller ratio keeps the whole picture: 1280x1024 on 1920x1080 gives
                        // min(1.5, 1.0547) = 1.0547, so 1350x1080.
                        double fit = Math.Min(panelW / srcW, panelH / srcH);
                        w = srcW * fit;
                        h = srcH * fit;
                        break;
                    case CustomScaling:
                        // Percent capped at 100: wCustomX 50 on a 1920 panel gives 960, and 150
                        // gives the full 1920.
                        w = panelW * Math.Min((int)compensation.wCustomX, 100) / 100;
                        h = panelH * Math.Min((int)compensation.wCustomY, 100) / 100;
                        break;
                }
            }
            // One scale for both sides keeps proportions: a 1920x1080 panel gives 160/1920 and is
            // drawn 160x90.
            double scale = PreviewSize / Math.Max(panelW, panelH);
            // Any bit of mask 5 set in the rotation swaps width and height of both the panel and
            // the picture.
            bool turned = (appliedRotation & 5) != 0;
            previewPanel.Width = (turned ? panelH : panelW) * scale;
            previewPanel.Height = (turned ? panelW : panelH) * scale;
            // With that scale a 1280x720 picture is drawn at about 106.7x60.
            previewImage.Width = (turned ? h : w) * scale;
            previewImage.Height = (turned ? w : h) * scale;
        }

        // A combo showing a CommonViewModel (Items, CurrentSelectedIndex); a change of the index raises changed.
        private static ComboBox NewModeCombo(Action changed)
        {
            CommonViewModel model = new CommonViewModel();
            ComboBox combo = new ComboBox { DataContext = model, MinWidth = 220, HorizontalAlignment = HorizontalAlignment.Left };
            combo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items"));
            combo.SetBinding(Selector.SelectedIndexProperty, new Binding("CurrentSelectedIndex") { Mode = BindingMode.TwoWay });
            // Only a change of the index property raises the callback; other property changes of
            // the model do not.
            model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CurrentSelectedIndex")
                {
                    changed();
                }
            };
            return combo;
        }

        private static void Raise(Action callback)
        {
            // An event with no handlers is null, so it is checked before the call.
            if (callback != null)
            {
                callback();
            }
        }
    }
}
