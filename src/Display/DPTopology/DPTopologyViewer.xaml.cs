using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using GfxUI.CustomControls;
using GfxUI.DataHandler;
using igfxDHLib;
using MetroIntelGenericUIFramework.Common;
using Resources;

namespace GfxUI.Display
{
    /// <summary>
    /// The DP topology tab: the driver's DisplayPort tree of hubs and displays. Displays of the applied
    /// configuration start checked; Apply sets a configuration of the checked displays (1 to 3).
    /// </summary>
    public partial class DPTopologyViewer : UserControl
    {
        public static DPTopology m_dpTopology = new DPTopology();

        private const double MinZoom = 0.5;
        private const double MaxZoom = 2.0;
        private const double ZoomStep = 0.25;
        private readonly ObservableCollection<CNode> rootNodes = new ObservableCollection<CNode>();
        // Applied displays that the tree holds, every display the tree holds, and the applied displays outside it.
        private readonly List<uint> appliedDisplays = new List<uint>();
        private readonly List<uint> treeDisplays = new List<uint>();
        private int keptDisplays;
        private bool showNames;

        public DPTopologyViewer()
        {
            InitializeComponent();
            topologyTree.ItemsSource = rootNodes;
            topologyTree.Tag = showNames;
            m_dpTopology.activeDisplays.CollectionChanged += ActiveDisplaysChanged;
            if (MainWindow.IsLandscape)
            {
                LandscapeUI();
            }
            else
            {
                PortraitUI();
            }
        }

        /// <summary>
        /// Applies the checked displays at their native modes beside the applied displays that the tree does not hold,
        /// which stay as they are: one display as single display, two or three as extended.
        /// </summary>
        public void ApplyChanges()
        {
            CUI_GET_CURRCONFIG_ARGS current = new CUI_GET_CURRCONFIG_ARGS();
            DisplayConfig.GetCurrentConfig(ref current);
            List<CUI_PATH_INFO> paths = new List<CUI_PATH_INFO>();
            for (int i = 0; i < current.systemTopology.dwNumOfPaths; i++)
            {
                if (!treeDisplays.Contains(current.systemTopology.pathInfo[i].dwTargetId))
                {
                    paths.Add(current.systemTopology.pathInfo[i]);
                }
            }
            foreach (CDisplayNode node in m_dpTopology.activeDisplays)
            {
                _CUI_DEVICE_INFO info = new _CUI_DEVICE_INFO();
                DisplayConfig.GetDeviceInfo(node.DisplayId, ref info);
                CUI_VIDEO_MODE native = info.NativeMode;
                paths.Add(new CUI_PATH_INFO
                {
                    dwTargetId = node.DisplayId,
                    modeInfo = new CUI_MODE_INFO
                    {
                        wSourceX = native.vmHzRes,
                        wSourceY = native.vmVtRes,
                        wRefreshRate = native.vmRefreshRate,
                        wColorBPP = (ushort)(native.vmPixelDepth << 2),
                        wRotation = 8,
                        bIsProgressive = native.InterlaceFlag != 0 ? _CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED : _CUI_SCAN_LINE_ORDER.CUI_IS_PROGRESSIVE
                    }
                });
            }
            int count = paths.Count;
            if (count == 0 || count > Constants.MAX_DISPLAYS)
            {
                return;
            }
            CUI_GET_CURRCONFIG_ARGS config = new CUI_GET_CURRCONFIG_ARGS();
            OPMODE opmode = count == 1 ? OPMODE.OPMODE_SINGLE : OPMODE.OPMODE_EXTENDED;
            config.systemTopology.dwOpMode = DisplayConfig.ModeTypeFromOpmode(opmode, (uint)count, CUI_COLLAGE_TYPE.CUI_COLLAGE_HORIZONTAL);
            config.systemTopology.dwNumOfPaths = (uint)count;
            config.systemTopology.pathInfo = new CUI_PATH_INFO[Constants.MAX_DISPLAYS];
            int left = 0;
            for (int i = 0; i < count; i++)
            {
                // Extended displays sit side by side, left to right: kept displays, then the checked ones in the order they were checked.
                CUI_PATH_INFO path = paths[i];
                bool turned = (path.modeInfo.wRotation & 5) != 0;
                int width = turned ? path.modeInfo.wSourceY : path.modeInfo.wSourceX;
                path.dwSourceId = (uint)i;
                path.eImpOrdinal = (CUI_IMP_ORDINAL)i;
                path.iLeft = left;
                path.iTop = 0;
                path.iRight = left + width;
                path.iBottom = turned ? path.modeInfo.wSourceX : path.modeInfo.wSourceY;
                config.systemTopology.pathInfo[i] = path;
                left += width;
            }
            try
            {
                DisplayConfig.SetConfig(ref config, false);
            }
            catch (InvalidOperationException)
            {
                // The driver refused this set of displays; the tree goes back to what is applied.
                GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterOwner, Utils.LoadResource("SettingsNotApplied"), Settings.GetAppName(),
                    GfxMessageBoxImage.Error, GfxMessageBoxButton.OK, new List<string> { Utils.LoadResource("OK") });
            }
            UpdateDPTopologyStatus();
            // The page's own copy of the applied configuration follows the change.
            DisplayMainPage page = Utils.DisplayMainPageInstance();
            if (page != null)
            {
                page.InitDeviceControls();
            }
        }

        /// <summary>Handles the tab's app bar buttons; tag is the button's caption.</summary>
        public void appBar_AppButtonClick(object tag)
        {
            if (tag.Equals(Utils.LoadResource("ZoomIn")))
            {
                Zoom(ZoomStep);
            }
            else if (tag.Equals(Utils.LoadResource("ZoomOut")))
            {
                Zoom(-ZoomStep);
            }
            else if (tag.Equals(Utils.LoadResource("WizardDPTopologyDisplayNames")))
            {
                showNames = !showNames;
                topologyTree.Tag = showNames;
            }
        }

        /// <summary>Rebuilds the tree from the driver and checks the displays of the applied configuration.</summary>
        public void UpdateDPTopologyStatus()
        {
            CUI_DP_TOPOLOGY topology = new CUI_DP_TOPOLOGY();
            IgfxDH.DataHandler.get_DPTopology(ref topology);
            CUI_GET_CURRCONFIG_ARGS current = new CUI_GET_CURRCONFIG_ARGS();
            DisplayConfig.GetCurrentConfig(ref current);

            m_dpTopology.activeDisplays.Clear();
            rootNodes.Clear();
            int total = topology.Nodes == null ? 0 : (int)topology.dwNumNodes;
            CNode[] nodes = new CNode[total];
            Dictionary<uint, CDisplayNode> displays = new Dictionary<uint, CDisplayNode>();
            int bridges = 0;
            for (int i = 0; i < total; i++)
            {
                CUI_DP_NODE dpNode = topology.Nodes[i];
                if (dpNode.bIsBranch != 0)
                {
                    nodes[i] = new CBridgeNode { isBridge = true, bridgeNumber = bridges++ };
                }
                else
                {
                    CDisplayNode display = new CDisplayNode { DisplayId = dpNode.dwDisplayId, DisplayName = Utils.GetDeviceDisplayStrings(dpNode.dwDisplayId), index = displays.Count,
                        DisplayImageType = GfxImages.GetImageSource("Displays_icon") };
                    displays[dpNode.dwDisplayId] = display;
                    nodes[i] = display;
                }
                nodes[i].RADAddress = dpNode.RADAddress;
                nodes[i].RADLinkCount = dpNode.ucLinkCount;
            }
            for (int i = 0; i < total; i++)
            {
                int parent = topology.Nodes[i].iParent;
                if (parent >= 0 && parent < total)
                {
                    nodes[parent].ChildSections.Add(nodes[i]);
                }
                else
                {
                    rootNodes.Add(nodes[i]);
                }
            }

            // Checking a node adds it to activeDisplays, so they are checked in the applied path order.
            appliedDisplays.Clear();
            treeDisplays.Clear();
            treeDisplays.AddRange(displays.Keys);
            for (int i = 0; i < current.systemTopology.dwNumOfPaths; i++)
            {
                uint id = current.systemTopology.pathInfo[i].dwTargetId;
                CDisplayNode display;
                if (displays.TryGetValue(id, out display))
                {
                    appliedDisplays.Add(id);
                    display.bDisplayActive = true;
                }
            }
            keptDisplays = (int)current.systemTopology.dwNumOfPaths - appliedDisplays.Count;
            UpdateApplyButton();
        }

        public void LandscapeUI()
        {
            topologyTree.HorizontalAlignment = HorizontalAlignment.Left;
            topologyTree.Margin = new Thickness(20);
        }

        public void PortraitUI()
        {
            topologyTree.HorizontalAlignment = HorizontalAlignment.Stretch;
            topologyTree.Margin = new Thickness(10);
        }

        private void ViewerLoaded(object sender, RoutedEventArgs e)
        {
            UpdateDPTopologyStatus();
            Zoom(0);
        }

        private void Zoom(double step)
        {
            double scale = Math.Max(MinZoom, Math.Min(MaxZoom, zoom.ScaleX + step));
            zoom.ScaleX = scale;
            zoom.ScaleY = scale;
            DisplayMainPage.UpdateButton(DisplayMainPage.zoomInButton, scale < MaxZoom);
            DisplayMainPage.UpdateButton(DisplayMainPage.zoomOutButton, scale > MinZoom);
        }

        private void ActiveDisplaysChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateApplyButton();
        }

        /// <summary>Apply is enabled while the checked displays differ from the applied ones and 1 to 3 displays would be on.</summary>
        private void UpdateApplyButton()
        {
            // The page's Apply button is shared by every tab: only this tab, when shown, sets it.
            if (!IsVisible)
            {
                return;
            }
            ObservableCollection<CDisplayNode> active = m_dpTopology.activeDisplays;
            bool same = active.Count == appliedDisplays.Count;
            for (int i = 0; same && i < active.Count; i++)
            {
                same = appliedDisplays.Contains(active[i].DisplayId);
            }
            int total = active.Count + keptDisplays;
            DisplayMainPage.UpdateButton(DisplayMainPage.applyButton, total > 0 && total <= Constants.MAX_DISPLAYS && !same);
        }
    }
}
