using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using igfxDHLib;

namespace GfxUI.Display
{
    /// <summary>
    /// Shared helpers of the display pages. Only LoadResource(string, FrameworkElement) and
    /// DisplayMainPageInstance touch WPF, so the rest also runs where WPF does not load.
    /// </summary>
    public static class Utils
    {
        /// <summary>A value (bit) paired with its display text.</summary>
        public class CIntStringPair
        {
            public uint u32Value;
            private readonly string text;

            public CIntStringPair(uint value, string text)
            {
                u32Value = value;
                this.text = text;
            }

            /// <summary>True when the value's bits are in the supported mask.</summary>
            public bool IsSupported(uint mask)
            {
                return (mask & u32Value) != 0;
            }

            public override string ToString()
            {
                return text;
            }
        }

        // Custom-mode list flags (driver get_CustomModeList) and the remove request.
        public const uint CUI_FLAG_BASIC_MODE = 1;
        public const uint CUI_FLAG_ADV_MODE = 2;
        public const uint CUI_FLAG_ALL_MODE = 3;
        public const uint CUI_FLAG_REMOVE_MODE = 4;
        // The stand-in driver reports the display type as the attached connector.
        public const uint CUI_CONNECTOR_TYPE_MIPI = (uint)CUI_DISPLAY_TYPE.CUI_MIPI;

        private static readonly ResourceManager strings = new ResourceManager("GfxUI.Resources.Strings", typeof(Utils).Assembly);
        // Op-mode list texts, indexed by OPMODE value; modes without a key show their enum name.
        private static readonly string[] opModeKeys = { null, "SingleDisplayMode", "CloneDisplayMode", "ExtendedDisplayMode", null, "CollageDisplayMode", "HybridDisplayMode" };
        // Scaling texts and values, as in DisplayMainPage.ScalingStrings.
        private static readonly string[] scalingKeys = { "MaintainDisplayScaling", "MaintainAspectRatio", "FullScreenScaling", "CenterImage", "CustomizeAspectRatio" };
        private static readonly ushort[] scalingValues = { 64, 4, 2, 1, 8 };
        private static readonly Dictionary<uint, string> deviceNames = new Dictionary<uint, string>();

        private static DataHandlerClass Driver
        {
            get { return GfxUI.DataHandler.IgfxDH.DataHandler; }
        }

        /// <summary>The text of a string-table key; "" when the key is missing.</summary>
        public static string LoadResource(string key)
        {
            return strings.GetString(key) ?? "";
        }

        /// <summary>
        /// Shows the key's text on the element: a TextBlock's Text, a HeaderedContentControl's
        /// Header or a ContentControl's Content. A panel passes it to its first such child (the
        /// caption of a group).
        /// </summary>
        public static void LoadResource(string key, FrameworkElement target)
        {
            Panel panel = target as Panel;
            if (panel != null)
            {
                foreach (UIElement child in panel.Children)
                {
                    if (child is TextBlock || child is ContentControl)
                    {
                        LoadResource(key, (FrameworkElement)child);
                        break;
                    }
                }
                return;
            }
            string text = LoadResource(key);
            if (target is TextBlock)
            {
                ((TextBlock)target).Text = text;
            }
            else if (target is HeaderedContentControl)
            {
                ((HeaderedContentControl)target).Header = text;
            }
            else if (target is ContentControl)
            {
                ((ContentControl)target).Content = text;
            }
        }

        /// <summary>The page shown in one of the application's windows, or null.</summary>
        public static DisplayMainPage DisplayMainPageInstance()
        {
            if (Application.Current == null)
            {
                return null;
            }
            foreach (Window window in Application.Current.Windows)
            {
                DisplayMainPage page = FindPage(window);
                if (page != null)
                {
                    return page;
                }
            }
            return null;
        }

        private static DisplayMainPage FindPage(DependencyObject node)
        {
            DisplayMainPage page = node as DisplayMainPage;
            if (page != null)
            {
                return page;
            }
            foreach (object child in LogicalTreeHelper.GetChildren(node))
            {
                DependencyObject element = child as DependencyObject;
                page = element == null ? null : FindPage(element);
                if (page != null)
                {
                    return page;
                }
            }
            return null;
        }

        /// <summary>
        /// Names each attached display after its type; when several displays share a type they
        /// are numbered in the driver's order ("DisplayPort 1", "DisplayPort 2").
        /// </summary>
        public static void PopulateDeviceSerialList()
        {
            CUI_AVAILABLE_DISPLAYS displays = new CUI_AVAILABLE_DISPLAYS();
            Driver.get_AvailableDisplays(ref displays);
            deviceNames.Clear();
            Dictionary<string, int> total = new Dictionary<string, int>();
            Dictionary<string, int> serial = new Dictionary<string, int>();
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < displays.dwTotalDisplays && displays.DisplayDevices != null && i < displays.DisplayDevices.Length; i++)
                {
                    string name = DisplayTypeName(displays.DisplayDevices[i].eDisplayType);
                    Dictionary<string, int> count = pass == 0 ? total : serial;
                    count[name] = (count.ContainsKey(name) ? count[name] : 0) + 1;
                    if (pass == 1)
                    {
                        deviceNames[displays.DisplayDevices[i].ulCUIID] = total[name] > 1 ? name + " " + serial[name] : name;
                    }
                }
            }
        }

        /// <summary>The display's name; the list is rebuilt once for a display it lacks.</summary>
        public static string GetDeviceDisplayStrings(uint deviceId)
        {
            if (!deviceNames.ContainsKey(deviceId))
            {
                PopulateDeviceSerialList();
            }
            return deviceNames.ContainsKey(deviceId) ? deviceNames[deviceId] : DisplayTypeName(Driver.get_DisplayType(deviceId));
        }

        private static string DisplayTypeName(CUI_DISPLAY_TYPE type)
        {
            switch (type)
            {
                case CUI_DISPLAY_TYPE.CUI_INTEGRATED_DIGITAL_PANEL:
                case CUI_DISPLAY_TYPE.CUI_EDP:
                case CUI_DISPLAY_TYPE.CUI_MIPI:
                    return "Built-in Display";
                case CUI_DISPLAY_TYPE.CUI_HDMI:
                    return "HDMI";
                case CUI_DISPLAY_TYPE.CUI_DP:
                    return "DisplayPort";
                case CUI_DISPLAY_TYPE.CUI_DISPLAY_TYPE_MIRACAST:
                    return "Wireless Display";
                default:
                    return "Display";
            }
        }

        /// <summary>Windows 10 or later.</summary>
        public static bool IsWinTOrAbove()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 10;
        }

        /// <summary>Windows 8 or later.</summary>
        public static bool IsWin8OrAbove()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2);
        }

        public static bool IsRTL()
        {
            return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        }

        public static bool IsAudioSupported()
        {
            return Driver.get_IsFeatureSupported(CUI_FEATURE.CUI_FEATURE_AUDIO) != 0;
        }

        public static bool IsDPTopologySupported()
        {
            return Driver.get_IsFeatureSupported(CUI_FEATURE.CUI_FEATURE_DP_TOPOLOGY) != 0;
        }

        public static bool IsMiracastFeatureSupported()
        {
            return Driver.get_IsFeatureSupported(CUI_FEATURE.CUI_FEATURE_WIRELESS_DISPLAY) != 0;
        }

        public static bool IsChipsetFamilyAboveBDW()
        {
            return Driver.get_IsFeatureSupported(CUI_FEATURE.CUI_FEATURE_CHIPSET_ABOVE_BDW) != 0;
        }

        public static bool isOverrideScalingSupported()
        {
            return Driver.get_IsFeatureSupported(CUI_FEATURE.CUI_FEATURE_OVERRIDE_SCALING) != 0;
        }

        public static void OpenVirtualKeyBoard()
        {
            try
            {
                Process.Start("osk.exe");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A single-display mode type while an attached display is a wireless one; the caller
        /// checks that no wired path is active.
        /// </summary>
        public static bool IsSingleDisplayMiracastActive(uint opMode)
        {
            if (Driver.get_OpmodeFromModeType(opMode) != OPMODE.OPMODE_SINGLE)
            {
                return false;
            }
            CUI_AVAILABLE_DISPLAYS displays = new CUI_AVAILABLE_DISPLAYS();
            Driver.get_AvailableDisplays(ref displays);
            for (int i = 0; i < displays.dwTotalDisplays && displays.DisplayDevices != null && i < displays.DisplayDevices.Length; i++)
            {
                if (displays.DisplayDevices[i].eDisplayType == CUI_DISPLAY_TYPE.CUI_DISPLAY_TYPE_MIRACAST)
                {
                    return true;
                }
            }
            return false;
        }

        // Mode tests on the driver's mode type (dwOpMode).
        public static bool IsHybridMode(uint opMode)
        {
            return Driver.get_OpmodeFromModeType(opMode) == OPMODE.OPMODE_HYBRID;
        }

        public static bool IsCollageMode(uint opMode)
        {
            return IsCollageMode(Driver.get_OpmodeFromModeType(opMode));
        }

        public static bool IsCollageMode(OPMODE opMode)
        {
            return opMode == OPMODE.OPMODE_COLLAGE;
        }

        public static bool IsCloneMode(uint opMode)
        {
            return Driver.get_OpmodeFromModeType(opMode) == OPMODE.OPMODE_CLONE;
        }

        public static bool IsExtendedMode(uint opMode)
        {
            return Driver.get_OpmodeFromModeType(opMode) == OPMODE.OPMODE_EXTENDED;
        }

        public static bool IsExtendedOrCollageMode(uint opMode)
        {
            OPMODE mode = Driver.get_OpmodeFromModeType(opMode);
            return mode == OPMODE.OPMODE_EXTENDED || mode == OPMODE.OPMODE_COLLAGE;
        }

        public static bool IsCloneOrCollageMode(uint opMode)
        {
            return IsCloneOrCollageMode(Driver.get_OpmodeFromModeType(opMode));
        }

        public static bool IsCloneOrCollageMode(OPMODE opMode)
        {
            return opMode == OPMODE.OPMODE_CLONE || opMode == OPMODE.OPMODE_COLLAGE;
        }

        /// <summary>The op-mode list text of an OPMODE value.</summary>
        public static string GetOpModeDisplayString(uint opMode)
        {
            if (opMode < opModeKeys.Length && opModeKeys[opMode] != null)
            {
                return LoadResource(opModeKeys[opMode]);
            }
            return ((OPMODE)opMode).ToString();
        }

        /// <summary>The OPMODE of an op-mode list text; 0 (no mode) for an unknown text.</summary>
        public static OPMODE GetOpModeValue(string opModeText)
        {
            foreach (OPMODE mode in Enum.GetValues(typeof(OPMODE)))
            {
                if (GetOpModeDisplayString((uint)mode) == opModeText)
                {
                    return mode;
                }
            }
            return 0;
        }

        /// <summary>The path index of the display in the configuration, or -1.</summary>
        public static int GetDisplayIndexInCurrentConfig(uint deviceId, CUI_GET_CURRCONFIG_ARGS currentConfig)
        {
            CUI_SYSTEM_TOPOLOGY topology = currentConfig.systemTopology;
            for (int i = 0; topology.pathInfo != null && i < topology.dwNumOfPaths && i < topology.pathInfo.Length; i++)
            {
                if (topology.pathInfo[i].dwTargetId == deviceId)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Deep copy: the destination gets its own arrays.</summary>
        public static void CloneConfig(CUI_GET_CURRCONFIG_ARGS source, ref CUI_GET_CURRCONFIG_ARGS destination)
        {
            destination = source;
            CloneTopology(source.systemTopology, ref destination.systemTopology);
        }

        /// <summary>
        /// Deep copy: the path array gets at least MAX_DISPLAYS entries, since pages index every
        /// display slot; the bezel array is copied as it is.
        /// </summary>
        public static void CloneTopology(CUI_SYSTEM_TOPOLOGY source, ref CUI_SYSTEM_TOPOLOGY destination)
        {
            destination = source;
            int paths = source.pathInfo == null ? 0 : source.pathInfo.Length;
            destination.pathInfo = new CUI_PATH_INFO[Math.Max(paths, (int)Constants.MAX_DISPLAYS)];
            if (paths > 0)
            {
                Array.Copy(source.pathInfo, destination.pathInfo, paths);
            }
            if (source.collageConfig.bezelValues != null)
            {
                destination.collageConfig.bezelValues = (_CUI_BEZEL_VALUES[])source.collageConfig.bezelValues.Clone();
            }
        }

        /// <summary>
        /// True when both configurations set the same mode type, collage state and displays in
        /// the same order and places; compareModes also compares each path's mode, rotation,
        /// scaling and override (the data layer's CompareTopology) and, for collages, the bezel
        /// correction and values. The pinned-display mask is not compared.
        /// </summary>
        public static bool CompareConfigs(CUI_GET_CURRCONFIG_ARGS a, CUI_GET_CURRCONFIG_ARGS b, bool compareModes)
        {
            CUI_SYSTEM_TOPOLOGY x = a.systemTopology;
            CUI_SYSTEM_TOPOLOGY y = b.systemTopology;
            if (x.collageConfig.dwEnableCollageMode != y.collageConfig.dwEnableCollageMode
                || x.collageConfig.dwCollageLayout != y.collageConfig.dwCollageLayout
                || !GfxUI.DataHandler.Utils.CompareTopology(x, y, compareModes, compareModes && IsCollageMode(x.dwOpMode)))
            {
                return false;
            }
            for (int i = 0; i < x.dwNumOfPaths; i++)
            {
                CUI_PATH_INFO p = x.pathInfo[i];
                CUI_PATH_INFO q = y.pathInfo[i];
                if (p.iLeft != q.iLeft || p.iTop != q.iTop || p.iRight != q.iRight || p.iBottom != q.iBottom)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills device, mode type, mode and current scaling of the applied configuration's path
        /// at displayIndex (-1, or past the paths, leaves the options as they are). The custom
        /// scaling values are not touched.
        /// </summary>
        public static void FillAspectOptionsDisplayIndex(int displayIndex, ref _CUI_ASPECT_OPTIONS options)
        {
            CUI_GET_CURRCONFIG_ARGS current = new CUI_GET_CURRCONFIG_ARGS();
            Driver.get_CurrentConfig(ref current);
            FillAspectOptions(current.systemTopology, displayIndex, ref options);
        }

        /// <summary>
        /// As FillAspectOptionsDisplayIndex for a display applied at currentIndex; a display that
        /// is not applied (-1) takes its data from the given configuration's path selectedIndex.
        /// </summary>
        public static void FillAspectOptions(int selectedIndex, int currentIndex, CUI_GET_CURRCONFIG_ARGS config, ref _CUI_ASPECT_OPTIONS options)
        {
            if (currentIndex >= 0)
            {
                FillAspectOptionsDisplayIndex(currentIndex, ref options);
            }
            else
            {
                FillAspectOptions(config.systemTopology, selectedIndex, ref options);
            }
        }

        private static void FillAspectOptions(CUI_SYSTEM_TOPOLOGY topology, int index, ref _CUI_ASPECT_OPTIONS options)
        {
            if (index < 0 || index >= topology.dwNumOfPaths || topology.pathInfo == null || index >= topology.pathInfo.Length)
            {
                return;
            }
            CUI_PATH_INFO path = topology.pathInfo[index];
            options.dwDeviceID = path.dwTargetId;
            options.dwOperatingMode = topology.dwOpMode;
            options.mode.vmHzRes = path.modeInfo.wSourceX;
            options.mode.vmVtRes = path.modeInfo.wSourceY;
            options.mode.vmRefreshRate = path.modeInfo.wRefreshRate;
            // wColorBPP holds the depth times four, as GetSelectedDisplayCompensation reads it.
            options.mode.vmPixelDepth = (ushort)(path.modeInfo.wColorBPP >> 2);
            options.mode.InterlaceFlag = (ushort)(path.modeInfo.bIsProgressive == _CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED ? 1 : 0);
            options.dwCurrentAspectOption = path.modeInfo.systemCompensation.stCurrentCompensation.wCompensation;
        }

        /// <summary>The compensation value of a scaling list text; 0 for an unknown text.</summary>
        public static ushort GetScalingValue(string scalingText)
        {
            for (int i = 0; i < scalingKeys.Length; i++)
            {
                if (LoadResource(scalingKeys[i]) == scalingText)
                {
                    return scalingValues[i];
                }
            }
            return 0;
        }
    }
}
