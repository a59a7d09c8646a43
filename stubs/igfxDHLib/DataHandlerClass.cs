// Stand-in for the graphics driver's COM coclass: simulates one adapter in memory (four attached
// displays, their modes, the applied configuration, scaling, colour, HDMI AVI info, audio, custom
// modes, DP topology). It is not a driver.
using System;
using System.Collections.Generic;

namespace igfxDHLib
{
    /// <summary>
    /// Per-display state lives in Display records, and the applied configuration is one struct that
    /// set_CurrentConfig replaces only after all its checks pass. get_CurrentConfig and
    /// set_CurrentConfig work on cloned path and bezel arrays. Normalize fills in source ids,
    /// scaling capabilities, preferred and current compensation, and desktop rectangles: in the
    /// constructor, before set_CurrentConfig stores a topology, and after a custom-mode removal
    /// changes it. Custom modes added through set_AddCustomMode join the standard list in AllModes,
    /// so get_ModeList and the mode checks in set_CurrentConfig see them. Removing a custom mode
    /// that an applied path uses moves that path to the display's native mode and raises
    /// ConfigurationChanged.
    /// </summary>
    public class DataHandlerClass
    {
        // Mode types (dwOpMode): single; clone, extended, collage, hybrid of two and of three displays.
        private const uint Single = 1, Clone2 = 2, Extended2 = 4, Clone3 = 16, Extended3 = 32, Collage2 = 256, Hybrid2 = 512, Collage3 = 1024, Hybrid3 = 2048;
        // Scaling bits as the program names them: centre, full screen, maintain aspect, custom, maintain display scaling.
        private const uint Centre = 1, Full = 2, Aspect = 4, Custom = 8, Mds = 64;
        private const uint CustomScaleMax = 100, MemoryCap = 32u << 20;
        private const uint Invalid = (uint)CUIErrorCode.CUI_INVALID_PARAMETER;

        private sealed class Display
        {
            public uint Id;
            public CUI_DISPLAY_TYPE Type;
            public CUI_VIDEO_MODE[] Modes;
            public _CUI_CUSTOM_MODE_DEVICE Limits;
            public List<_CUI_BASIC_MODE> BasicModes = new List<_CUI_BASIC_MODE>(), AdvModes = new List<_CUI_BASIC_MODE>();
            public uint CustomX = CustomScaleMax, CustomY = CustomScaleMax;
            public _CUI_COLOR_INFO Color, BackupColor;
            public CUI_AVI_INFOFRAME Avi;
            public CUI_VIDEO_MODE Native { get { return Modes[0]; } }
        }

        private readonly List<Display> displays = new List<Display>();
        private CUI_GET_CURRCONFIG_ARGS applied;
        private uint collageStatus = 1, bezelCorrection, wirelessPictureSize = 100;
        private _CUI_BEZEL_VALUES[] bezels = new _CUI_BEZEL_VALUES[2];
        private CUI_DISPLAY_AUDIO_INFO audio;

        public DataHandlerClass()
        {
            _CUI_CUSTOM_MODE_TIMING_STD[] external = { _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_GTF, _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CVT,
                _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CVT_RB, _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CEA861B, _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CUSTOM };
            _CUI_CUSTOM_MODE_TIMING_STD[] dp = Array.FindAll(external, s => s != _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CEA861B);
            AddDisplay(0x100, CUI_DISPLAY_TYPE.CUI_INTEGRATED_DIGITAL_PANEL, 0, 1920, 1080, 40, 60, 165000,
                new[] { _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CVT, _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CVT_RB },
                M(1920, 1080, 60), M(1920, 1080, 48), M(1600, 900, 60), M(1366, 768, 60), M(1280, 720, 60), M(1024, 768, 60));
            AddDisplay(0x200, CUI_DISPLAY_TYPE.CUI_HDMI, 1, 4096, 2160, 24, 75, 300000, external,
                M(1920, 1080, 60), M(1920, 1080, 50), M(1920, 1080, 30), M(1920, 1080, 60, 1), M(1920, 1080, 50, 1),
                M(1280, 720, 60), M(1280, 720, 50), M(1024, 768, 60), M(800, 600, 60), M(720, 480, 60), M(720, 480, 60, 1));
            AddDisplay(0x400, CUI_DISPLAY_TYPE.CUI_DP, 0, 4096, 2160, 24, 120, 540000, dp,
                M(2560, 1440, 60), M(1920, 1080, 60), M(1920, 1080, 50), M(1680, 1050, 60), M(1280, 720, 60), M(1024, 768, 60));
            // A second DisplayPort monitor behind the same hub.
            AddDisplay(0x800, CUI_DISPLAY_TYPE.CUI_DP, 0, 3840, 2160, 24, 60, 600000, dp,
                M(3840, 2160, 60), M(3840, 2160, 30), M(2560, 1440, 60), M(1920, 1200, 60), M(1920, 1080, 60), M(1280, 720, 60));
            displays[1].Avi.dwFlags = (uint)(DisplayConfig.HDMI_AVI_FLAGS.HAF_PAR_INFO_INCLUDED | DisplayConfig.HDMI_AVI_FLAGS.HAF_Q_RANGE_INFO_INCLUDED
                | DisplayConfig.HDMI_AVI_FLAGS.HAF_ITCONTENT_INCLUDED);
            displays[1].Avi.dwSupportedAspectRatios = (uint)_CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_STRETCHED;
            displays[1].Avi.dwAspectRatio = (uint)_CUI_ASPECT_RATIO_OPTIONS.CUI_ASPECT_OPTION_PROPORTIONAL_16_9;

            applied.systemTopology.dwNumOfPaths = 1;
            applied.systemTopology.dwOpMode = Single;
            applied.systemTopology.pathInfo = new CUI_PATH_INFO[3];
            applied.systemTopology.pathInfo[0].dwTargetId = 0x100;
            applied.systemTopology.pathInfo[0].modeInfo = ModeInfoOf(displays[0].Native, 8);
            Normalize(ref applied.systemTopology);

            audio.dwAudioConfig = 1;
            audio.dwAudioPriority = 3;
            audio.dwAudioWoVideoSupport = 1;
            audio.dwAudioPolicyForClone = 1;
            audio.dwAudioPolicyForEDS = 2;
        }

        private void AddDisplay(uint id, CUI_DISPLAY_TYPE type, uint interlace, uint maxH, uint maxV, uint minRR, uint maxRR, uint maxClock,
            _CUI_CUSTOM_MODE_TIMING_STD[] standards, params CUI_VIDEO_MODE[] modes)
        {
            Display d = new Display { Id = id, Type = type, Modes = modes };
            d.Limits = new _CUI_CUSTOM_MODE_DEVICE { devId = id, bIsBasicSupported = 1, bIsInterlaceSupported = interlace, bSupported = 1, dispType = type,
                SupportedStandards = standards, dwMinHActive = 640, dwMaxHActive = maxH, dwMinVActive = 480, dwMaxVActive = maxV,
                dwMinRR = minRR, dwMaxRR = maxRR, dwMaxPixelClock = maxClock };
            d.Color = DefaultColor(id);
            d.BackupColor = d.Color;
            d.Avi = new CUI_AVI_INFOFRAME { dwDeviceID = id, barInfo = new byte[8] };
            displays.Add(d);
        }

        private static CUI_VIDEO_MODE M(uint h, uint v, uint rr, uint interlaced = 0, uint depth = 32)
        {
            return new CUI_VIDEO_MODE { vmHzRes = (ushort)h, vmVtRes = (ushort)v, vmRefreshRate = (ushort)rr, InterlaceFlag = (ushort)interlaced, vmPixelDepth = (ushort)depth };
        }

        private Display Find(uint id)
        {
            return displays.Find(d => d.Id == id);
        }

        private static bool IsTurned(ushort rotation)
        {
            return (rotation & 5) != 0;
        }

        // Config modes hold the unrotated mode size and wColorBPP = bits per pixel << 2.
        private static CUI_MODE_INFO ModeInfoOf(CUI_VIDEO_MODE m, ushort rotation)
        {
            return new CUI_MODE_INFO { wSourceX = m.vmHzRes, wSourceY = m.vmVtRes, wRefreshRate = m.vmRefreshRate,
                wRotation = rotation, wColorBPP = (ushort)(m.vmPixelDepth << 2),
                bIsProgressive = m.InterlaceFlag != 0 ? _CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED : _CUI_SCAN_LINE_ORDER.CUI_IS_PROGRESSIVE };
        }

        private static CUI_VIDEO_MODE VideoModeOf(CUI_MODE_INFO mi)
        {
            return M(mi.wSourceX, mi.wSourceY, mi.wRefreshRate,
                mi.bIsProgressive == _CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED ? 1u : 0u, (uint)(mi.wColorBPP >> 2));
        }

        private static bool SameTiming(CUI_VIDEO_MODE m, uint h, uint v, uint rr, int scan)
        {
            return m.vmHzRes == h && m.vmVtRes == v && m.vmRefreshRate == rr && (m.InterlaceFlag != 0) == (scan != 0);
        }

        // Standard modes, then custom modes that are not standard ones; a custom mode's desktop size is its effective size.
        private List<CUI_VIDEO_MODE> AllModes(Display d)
        {
            List<CUI_VIDEO_MODE> list = new List<CUI_VIDEO_MODE>(d.Modes);
            foreach (_CUI_BASIC_MODE c in Join(d))
            {
                if (!Array.Exists(d.Modes, m => SameTiming(m, c.dwHEffective, c.dwVEffective, c.dwRR, c.bScanType)))
                {
                    list.Add(M(c.dwHEffective, c.dwVEffective, c.dwRR, c.bScanType != 0 ? 1u : 0u, c.dwColor == 16 ? 16u : 32u));
                }
            }
            return list;
        }

        private static List<_CUI_BASIC_MODE> Join(Display d)
        {
            List<_CUI_BASIC_MODE> all = new List<_CUI_BASIC_MODE>(d.BasicModes);
            all.AddRange(d.AdvModes);
            return all;
        }

        private bool Offers(Display d, CUI_VIDEO_MODE m)
        {
            return AllModes(d).Exists(x => SameTiming(x, m.vmHzRes, m.vmVtRes, m.vmRefreshRate, m.InterlaceFlag) && (m.vmPixelDepth == 0 || x.vmPixelDepth == m.vmPixelDepth));
        }

        /// <summary>Raised when the applied configuration changes, as a driver notifies a display change.</summary>
        public event Action ConfigurationChanged;

        private void OnConfigurationChanged()
        {
            Action handler = ConfigurationChanged;
            if (handler != null)
            {
                handler();
            }
        }

        private static uint PathsOf(uint modeType)
        {
            switch (modeType)
            {
                case Single: return 1;
                case Clone2: case Extended2: case Collage2: case Hybrid2: return 2;
                case Clone3: case Extended3: case Collage3: case Hybrid3: return 3;
                default: return 0;
            }
        }

        private static CUI_GET_CURRCONFIG_ARGS Copy(CUI_GET_CURRCONFIG_ARGS c)
        {
            if (c.systemTopology.pathInfo != null)
            {
                c.systemTopology.pathInfo = (CUI_PATH_INFO[])c.systemTopology.pathInfo.Clone();
            }
            if (c.systemTopology.collageConfig.bezelValues != null)
            {
                c.systemTopology.collageConfig.bezelValues = (_CUI_BEZEL_VALUES[])c.systemTopology.collageConfig.bezelValues.Clone();
            }
            return c;
        }

        // Source ids, scaling caps and state, and positions: side by side (extended, hybrid, horizontal collage) unless
        // the given extended positions do not overlap; stacked for vertical collage; all at the origin otherwise.
        private void Normalize(ref CUI_SYSTEM_TOPOLOGY t)
        {
            uint op = t.dwOpMode;
            bool spread = op == Extended2 || op == Extended3 || op == Hybrid2 || op == Hybrid3;
            bool collage = op == Collage2 || op == Collage3;
            bool keep = spread && !Overlaps(t);
            int x = 0, y = 0;
            for (int i = 0; i < t.dwNumOfPaths; i++)
            {
                CUI_PATH_INFO p = t.pathInfo[i];
                Display d = Find(p.dwTargetId);
                p.dwSourceId = spread ? (uint)i : 0;
                uint supported, preferred;
                CUI_VIDEO_MODE m = VideoModeOf(p.modeInfo);
                ScalingOf(d, m.vmHzRes, m.vmVtRes, out supported, out preferred);
                p.modeInfo.systemCompensation.stCompensationCaps.wCompensation = (ushort)supported;
                p.modeInfo.stPreferredCompensation.wCompensation = (ushort)preferred;
                CUI_COMPENSATION c = p.modeInfo.systemCompensation.stCurrentCompensation;
                if (c.wCompensation == 0)
                {
                    c = new CUI_COMPENSATION { wCompensation = (ushort)preferred, wCustomX = (ushort)d.CustomX, wCustomY = (ushort)d.CustomY };
                }
                if (c.wCompensation == Custom)
                {
                    d.CustomX = Math.Min(c.wCustomX, CustomScaleMax);
                    d.CustomY = Math.Min(c.wCustomY, CustomScaleMax);
                }
                p.modeInfo.systemCompensation.stCurrentCompensation = c;
                if (!keep)
                {
                    bool vertical = collage && t.collageConfig.dwCollageLayout == (uint)CUI_COLLAGE_TYPE.CUI_COLLAGE_VERTICAL;
                    p.iLeft = spread || (collage && !vertical) ? x : 0;
                    p.iTop = vertical ? y : 0;
                    x += Width(p);
                    y += Height(p);
                }
                p.iRight = p.iLeft + Width(p);
                p.iBottom = p.iTop + Height(p);
                t.pathInfo[i] = p;
            }
        }

        // Size on the desktop: 90 and 270 degrees swap the mode's width and height.
        private static int Width(CUI_PATH_INFO p)
        {
            return IsTurned(p.modeInfo.wRotation) ? p.modeInfo.wSourceY : p.modeInfo.wSourceX;
        }

        private static int Height(CUI_PATH_INFO p)
        {
            return IsTurned(p.modeInfo.wRotation) ? p.modeInfo.wSourceX : p.modeInfo.wSourceY;
        }

        private static bool Overlaps(CUI_SYSTEM_TOPOLOGY t)
        {
            for (int i = 0; i < t.dwNumOfPaths; i++)
            {
                for (int j = i + 1; j < t.dwNumOfPaths; j++)
                {
                    CUI_PATH_INFO a = t.pathInfo[i], b = t.pathInfo[j];
                    if (a.iLeft < b.iLeft + Width(b) && b.iLeft < a.iLeft + Width(a)
                        && a.iTop < b.iTop + Height(b) && b.iTop < a.iTop + Height(a))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // ---- configuration ----
        /// <summary>Fills config with the applied configuration. Returns 0 (CUI_SUCCESS).</summary>
        public uint get_CurrentConfig(ref CUI_GET_CURRCONFIG_ARGS config)
        {
            config = Copy(applied);
            config.systemTopology.collageConfig.dwEnableCollageMode = collageStatus;
            get_bezelValues(ref config);
            return 0;
        }

        /// <summary>Applies config after the driver's checks (attached displays, supported mode type, supported modes).
        /// In a layout whose displays differ from the applied one, a display given a mode it lacks gets its preferred
        /// mode, as the system sets one; in a clone or collage every path then gets the first mode, in the first path's
        /// display's list, that all its displays offer (refused when there is none). Within the applied layout such a
        /// mode is refused. A configuration that carries bezel values brings the bezel flag and values.
        /// Returns 0 on success, else a CUIErrorCode value; on failure nothing changes.</summary>
        public uint set_CurrentConfig(ref CUI_GET_CURRCONFIG_ARGS config)
        {
            CUI_SYSTEM_TOPOLOGY t = Copy(config).systemTopology;
            uint n = t.dwNumOfPaths;
            // The mode type is taken for the number of paths the configuration has.
            t.dwOpMode = get_ModeTypeFromOpmode(get_OpmodeFromModeType(t.dwOpMode), n, (CUI_COLLAGE_TYPE)t.collageConfig.dwCollageLayout);
            bool collage = t.dwOpMode == Collage2 || t.dwOpMode == Collage3;
            if (n < 1 || n > 3 || t.pathInfo == null || t.pathInfo.Length < n || PathsOf(t.dwOpMode) != n || (collage && collageStatus == 0))
            {
                return Invalid;
            }
            bool newLayout = n != applied.systemTopology.dwNumOfPaths;
            CUI_PATH_INFO[] paths = new CUI_PATH_INFO[3];
            for (int i = 0; i < n; i++)
            {
                CUI_PATH_INFO p = t.pathInfo[i];
                Display d = Find(p.dwTargetId);
                ushort r = p.modeInfo.wRotation == 0 ? (ushort)8 : p.modeInfo.wRotation;
                p.modeInfo.wRotation = r;
                newLayout |= p.dwTargetId != applied.systemTopology.pathInfo[i].dwTargetId;
                if (d == null || Array.Exists(paths, q => q.dwTargetId == p.dwTargetId) || (r != 1 && r != 2 && r != 4 && r != 8))
                {
                    return Invalid;
                }
                paths[i] = p;
            }
            bool shared = collage || t.dwOpMode == Clone2 || t.dwOpMode == Clone3;
            for (int i = 0; i < n; i++)
            {
                Display d = Find(paths[i].dwTargetId);
                if (!Offers(d, VideoModeOf(paths[i].modeInfo)))
                {
                    if (!newLayout)
                    {
                        return Invalid;
                    }
                    if (shared)
                    {
                        // The paths share one source: every path gets the first mode of the first display that all offer.
                        List<Display> all = new List<Display>();
                        for (int j = 0; j < n; j++)
                        {
                            all.Add(Find(paths[j].dwTargetId));
                        }
                        List<CUI_VIDEO_MODE> first = AllModes(all[0]);
                        int k = first.FindIndex(m => all.TrueForAll(x => Offers(x, m)));
                        if (k < 0)
                        {
                            return Invalid;
                        }
                        for (int j = 0; j < n; j++)
                        {
                            paths[j].modeInfo = ModeInfoOf(first[k], paths[j].modeInfo.wRotation);
                        }
                        break;
                    }
                    paths[i].modeInfo = ModeInfoOf(d.Native, paths[i].modeInfo.wRotation);
                }
            }
            t.pathInfo = paths;
            Normalize(ref t);
            applied.systemTopology = t;
            if (config.systemTopology.collageConfig.bezelValues != null)
            {
                // A configuration that carries bezel values brings its bezel correction flag and values.
                set_bezelValues(ref config, 0);
            }
            OnConfigurationChanged();
            return 0;
        }

        public void get_SupportedConfig(ref CUI_SUPPORTED_CONFIG config)
        {
            List<CUI_DEVICE_CONFIG> list = new List<CUI_DEVICE_CONFIG>();
            foreach (Display a in displays)
            {
                list.Add(DeviceConfig(Single, a.Id, 0, 0));
                foreach (Display b in displays)
                {
                    if (b == a)
                    {
                        continue;
                    }
                    foreach (uint op in new[] { Clone2, Extended2, Collage2 })
                    {
                        list.Add(DeviceConfig(op, a.Id, b.Id, 0));
                    }
                    foreach (Display c in displays)
                    {
                        if (c != a && c != b)
                        {
                            foreach (uint op in new[] { Clone3, Extended3, Collage3 })
                            {
                                list.Add(DeviceConfig(op, a.Id, b.Id, c.Id));
                            }
                        }
                    }
                }
            }
            config.dwTotal = (uint)list.Count;
            config.dwAvailDev = (uint)displays.Count;
            list.Add(DeviceConfig(0, 0, 0, 0));
            config.DeviceConfig = list.ToArray();
        }

        private static CUI_DEVICE_CONFIG DeviceConfig(uint op, uint a, uint b, uint c)
        {
            return new CUI_DEVICE_CONFIG { dwOperatingMode = (ushort)op, DispDev = new[] { (ushort)a, (ushort)b, (ushort)c } };
        }

        public void get_AvailableDisplays(ref CUI_AVAILABLE_DISPLAYS displays)
        {
            displays.dwTotalDisplays = (uint)this.displays.Count;
            displays.DisplayDevices = this.displays.ConvertAll(d => new CUI_DISPLAY_DEVICE { ulCUIID = d.Id, eDisplayType = d.Type }).ToArray();
        }

        public void get_DeviceInfo(uint displayId, ref _CUI_DEVICE_INFO info)
        {
            Display d = Find(displayId);
            if (d != null)
            {
                info.bIsMIPI = d.Type == CUI_DISPLAY_TYPE.CUI_MIPI ? 1u : 0u;
                info.NativeMode = d.Native;
            }
        }

        public CUI_DISPLAY_TYPE get_DisplayType(uint displayId)
        {
            Display d = Find(displayId);
            return d == null ? CUI_DISPLAY_TYPE.CUI_DISPLAY_TYPE_UNKNOWN : d.Type;
        }

        public uint get_ConnectorInfo(uint displayId, ref _CUI_CONNECTOR_INFO info)
        {
            Display d = Find(displayId);
            info.dwAttachedConnector = d == null ? 0 : (uint)d.Type;
            return d == null ? Invalid : 0;
        }

        /// <summary>Every mode the display offers (custom modes included). Returns 0, or CUI_INVALID_PARAMETER for an unknown display.</summary>
        public uint get_ModeList(uint displayId, ref CUI_MODE_LIST modes)
        {
            Display d = Find(displayId);
            modes.Modes = d == null ? new CUI_VIDEO_MODE[0] : AllModes(d).ToArray();
            modes.dwNumModes = (uint)modes.Modes.Length;
            return d == null ? Invalid : 0;
        }

        public uint get_ModeTypeFromOpmode(OPMODE opmode, uint numDisplays, CUI_COLLAGE_TYPE collageType)
        {
            bool three = numDisplays >= 3;
            switch (opmode)
            {
                case OPMODE.OPMODE_SINGLE: return Single;
                case OPMODE.OPMODE_CLONE: return three ? Clone3 : Clone2;
                case OPMODE.OPMODE_EXTENDED: return three ? Extended3 : Extended2;
                case OPMODE.OPMODE_COLLAGE: return three ? Collage3 : Collage2;
                case OPMODE.OPMODE_HYBRID: return three ? Hybrid3 : Hybrid2;
                default: return 0;
            }
        }

        public OPMODE get_OpmodeFromModeType(uint modeType)
        {
            switch (modeType)
            {
                case Single: return OPMODE.OPMODE_SINGLE;
                case Clone2: case Clone3: return OPMODE.OPMODE_CLONE;
                case Extended2: case Extended3: return OPMODE.OPMODE_EXTENDED;
                case Collage2: case Collage3: return OPMODE.OPMODE_COLLAGE;
                case Hybrid2: case Hybrid3: return OPMODE.OPMODE_HYBRID;
                default: return 0;
            }
        }

        public uint get_CollageStatus()
        {
            return collageStatus;
        }

        public void set_CollageStatus(uint enable)
        {
            collageStatus = enable != 0 ? 1u : 0u;
        }

        public void get_bezelValues(ref CUI_GET_CURRCONFIG_ARGS config)
        {
            config.systemTopology.collageConfig.bezelValues = (_CUI_BEZEL_VALUES[])bezels.Clone();
            config.systemTopology.collageConfig.dwEnableBezelCorrection = bezelCorrection;
        }

        public void set_bezelValues(ref CUI_GET_CURRCONFIG_ARGS config, int flags)
        {
            _CUI_BEZEL_VALUES[] given = config.systemTopology.collageConfig.bezelValues;
            if (given != null)
            {
                bezels = new _CUI_BEZEL_VALUES[2];
                Array.Copy(given, bezels, Math.Min(given.Length, 2));
            }
            bezelCorrection = config.systemTopology.collageConfig.dwEnableBezelCorrection;
        }

        // ---- scaling ----
        // Centre and maintain-aspect only below the native size; maintain display scaling on external displays; custom on HDMI.
        private static void ScalingOf(Display d, uint h, uint v, out uint supported, out uint preferred)
        {
            bool native = h >= d.Native.vmHzRes && v >= d.Native.vmVtRes;
            bool panel = d.Type == CUI_DISPLAY_TYPE.CUI_INTEGRATED_DIGITAL_PANEL;
            supported = (native ? Full : Centre | Full | Aspect | (panel ? 0 : Mds)) | (d.Type == CUI_DISPLAY_TYPE.CUI_HDMI ? Custom : 0);
            preferred = native || !panel ? Full : Aspect;
        }

        /// <summary>In: dwDeviceID and mode. Out: supported and preferred aspect options and the custom scaling values.</summary>
        public void get_ScalingData(ref _CUI_ASPECT_OPTIONS options)
        {
            Display d = Find(options.dwDeviceID);
            if (d == null)
            {
                options.dwSupportedAspectOption = options.dwPreferredAspectOption = 0;
                return;
            }
            uint supported, preferred;
            ScalingOf(d, options.mode.vmHzRes, options.mode.vmVtRes, out supported, out preferred);
            options.dwSupportedAspectOption = supported;
            options.dwPreferredAspectOption = preferred;
            options.customScalingX = new CUI_CUSTOM_SCALING { dwCustomActionCurrent = d.CustomX };
            options.customScalingY = new CUI_CUSTOM_SCALING { dwCustomActionCurrent = d.CustomY };
        }

        /// <summary>Same as get_ScalingData, for the mode the given configuration sets on options.dwDeviceID.</summary>
        public void get_GetScalingWithGivenConfig(ref _CUI_ASPECT_OPTIONS options, ref CUI_GET_CURRCONFIG_ARGS config)
        {
            CUI_SYSTEM_TOPOLOGY t = config.systemTopology;
            for (int i = 0; t.pathInfo != null && i < t.dwNumOfPaths && i < t.pathInfo.Length; i++)
            {
                if (t.pathInfo[i].dwTargetId == options.dwDeviceID)
                {
                    options.mode = VideoModeOf(t.pathInfo[i].modeInfo);
                    options.dwOperatingMode = t.dwOpMode;
                    break;
                }
            }
            get_ScalingData(ref options);
        }

        public void set_ScalingData(ref _CUI_ASPECT_OPTIONS data, int flags)
        {
            Display d = Find(data.dwDeviceID);
            if (d == null)
            {
                return;
            }
            d.CustomX = Math.Min(data.customScalingX.dwCustomActionCurrent, CustomScaleMax);
            d.CustomY = Math.Min(data.customScalingY.dwCustomActionCurrent, CustomScaleMax);
            for (int i = 0; i < applied.systemTopology.dwNumOfPaths; i++)
            {
                if (applied.systemTopology.pathInfo[i].dwTargetId == d.Id)
                {
                    applied.systemTopology.pathInfo[i].modeInfo.systemCompensation.stCurrentCompensation.wCustomX = (ushort)d.CustomX;
                    applied.systemTopology.pathInfo[i].modeInfo.systemCompensation.stCurrentCompensation.wCustomY = (ushort)d.CustomY;
                }
            }
        }

        // ---- colour ----
        private static _CUI_COLOR_INFO DefaultColor(uint id)
        {
            return new _CUI_COLOR_INFO { ulDeviceID = id, iBrightness = 0, iContrast = 50, iGamma = 100 };
        }

        public void get_ColorInfo(ref _CUI_COLOR_INFO info)
        {
            Display d = Find(info.ulDeviceID);
            if (d != null)
            {
                info = d.Color;
            }
        }

        public void set_ColorInfo(ref _CUI_COLOR_INFO info)
        {
            Display d = Find(info.ulDeviceID);
            if (d != null)
            {
                d.Color = info;
            }
        }

        public void get_DefaultColorInfo(ref _CUI_COLOR_INFO info)
        {
            info = DefaultColor(info.ulDeviceID);
        }

        /// <summary>The display's colour as last backed up (the applied colour).</summary>
        public void get_BackupColorInfo(ref _CUI_COLOR_INFO info)
        {
            Display d = Find(info.ulDeviceID);
            if (d != null)
            {
                info = d.BackupColor;
            }
        }

        /// <summary>Copies every display's current colour into the backup.</summary>
        public void BackupColor()
        {
            displays.ForEach(d => d.BackupColor = d.Color);
        }

        /// <summary>1 when every display's current colour equals its backup, else 0.</summary>
        public int IsBackupColorSameAsCurrentColor
        {
            get { return displays.TrueForAll(d => d.Color.Equals(d.BackupColor)) ? 1 : 0; }
        }

        // ---- HDMI AVI info frame (in: dwDeviceID) ----
        public void get_AVIInfoFrame(ref CUI_AVI_INFOFRAME info)
        {
            Display d = Find(info.dwDeviceID);
            if (d != null)
            {
                info = d.Avi;
                info.barInfo = (byte[])d.Avi.barInfo.Clone();
            }
        }

        public void set_AVIInfoFrame(ref CUI_AVI_INFOFRAME info)
        {
            Display d = Find(info.dwDeviceID);
            if (d == null || d.Avi.dwFlags == 0)
            {
                return;
            }
            d.Avi.dwAspectRatio = info.dwAspectRatio;
            d.Avi.dwQuantRange = info.dwQuantRange;
            d.Avi.bITContent = info.bITContent;
            if (info.barInfo != null)
            {
                Array.Copy(info.barInfo, d.Avi.barInfo, Math.Min(info.barInfo.Length, d.Avi.barInfo.Length));
            }
        }

        // ---- audio ----
        /// <summary>Audio plays on the applied configuration's external displays (HDMI, DisplayPort), in path order.</summary>
        public void get_AudioInfo(ref CUI_DISPLAY_AUDIO_INFO info)
        {
            info = audio;
            info.dwAudioDisplayNum = 0;
            info.dwAudioDisplayTopology = new uint[3];
            for (int i = 0; i < applied.systemTopology.dwNumOfPaths; i++)
            {
                Display d = Find(applied.systemTopology.pathInfo[i].dwTargetId);
                if (d.Type == CUI_DISPLAY_TYPE.CUI_HDMI || d.Type == CUI_DISPLAY_TYPE.CUI_DP)
                {
                    info.dwAudioDisplayTopology[info.dwAudioDisplayNum++] = d.Id;
                }
            }
        }

        public void set_AudioInfo(ref CUI_DISPLAY_AUDIO_INFO info)
        {
            audio.dwAudioConfig = info.dwAudioConfig;
            audio.dwAudioPriority = info.dwAudioPriority;
            audio.dwAudioWtVideo = info.dwAudioWtVideo;
        }

        // ---- custom modes ----
        public void get_CustomModeDevice(uint devId, ref _CUI_CUSTOM_MODE_DEVICE device)
        {
            Display d = Find(devId);
            device = d == null ? new _CUI_CUSTOM_MODE_DEVICE { devId = devId, SupportedStandards = new _CUI_CUSTOM_MODE_TIMING_STD[0] } : d.Limits;
            device.SupportedStandards = (_CUI_CUSTOM_MODE_TIMING_STD[])device.SupportedStandards.Clone();
        }

        /// <summary>flag: 1 basic modes, 2 advanced modes, 3 both.</summary>
        public void get_CustomModeList(uint devId, uint flag, ref _CUI_CUSTOM_MODE_LIST list)
        {
            Display d = Find(devId);
            List<_CUI_BASIC_MODE> modes = new List<_CUI_BASIC_MODE>();
            if (d != null && (flag & 1) != 0)
            {
                modes.AddRange(d.BasicModes);
            }
            if (d != null && (flag & 2) != 0)
            {
                modes.AddRange(d.AdvModes);
            }
            list.Modelist = modes.ToArray();
            list.dwTotalModes = (uint)modes.Count;
        }

        /// <summary>Sets mode.ErrorInfo.extendedError. dwFlag 1 adds BasicMode, 2 adds AdvMode (dwVScanRate in Hz x 100, dwPixelClock in kHz).</summary>
        public void set_AddCustomMode(uint devId, ref _CUI_ADD_CUSTOM_MODE mode)
        {
            Display d = Find(devId);
            _CUI_BASIC_MODE b = mode.BasicMode;
            uint underscan = Math.Min(b.dwUnderscan, 100u);
            b.dwHEffective = b.dwHActive * (100 - underscan) / 100;
            b.dwVEffective = b.dwVActive * (100 - underscan) / 100;
            double clock = (double)b.dwHActive * b.dwVActive * b.dwRR * 1.2 / 1000;
            if (mode.dwFlag == 2)
            {
                CUI_ADVANCED_MODE a = mode.AdvMode;
                b = new _CUI_BASIC_MODE { dwHActive = a.dwHActive, dwVActive = a.dwVActive, dwHEffective = a.dwHActive, dwVEffective = a.dwVActive,
                    dwRR = (uint)Math.Round(a.dwVScanRate / 100), dwColor = a.dwColor, bScanType = a.bScanType,
                    dwTimingAlgo = (uint)_CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CUSTOM };
                clock = a.dwPixelClock;
            }
            b.bIsValid = 1;
            mode.ErrorInfo.extendedError = d == null || (mode.dwFlag != 1 && mode.dwFlag != 2) ? CUIErrorCode.CUI_INVALID_PARAMETER
                : AddCustomMode(d, b, clock, mode.dwFlag, mode.bForceModeAddition != 0);
        }

        private CUIErrorCode AddCustomMode(Display d, _CUI_BASIC_MODE b, double clock, uint flag, bool force)
        {
            _CUI_CUSTOM_MODE_DEVICE l = d.Limits;
            if (b.dwHActive < l.dwMinHActive || b.dwHActive > l.dwMaxHActive || b.dwVActive < l.dwMinVActive || b.dwVActive > l.dwMaxVActive
                || b.dwRR < l.dwMinRR || b.dwRR > l.dwMaxRR || (b.bScanType != 0 && l.bIsInterlaceSupported == 0))
            {
                return CUIErrorCode.CUI_MODE_OUT_OF_MONITOR_RANGE;
            }
            if (clock > l.dwMaxPixelClock)
            {
                return CUIErrorCode.CUI_MODE_OUT_OF_BANDWIDTH_RANGE;
            }
            if ((ulong)b.dwHActive * b.dwVActive * 4 > MemoryCap)
            {
                return CUIErrorCode.CUI_MODE_OUT_OF_MEMORY_RANGE;
            }
            if (!force && Join(d).Exists(c => SameCustom(c, b)))
            {
                return CUIErrorCode.CUI_ADD_MODE_ALREADY_EXISTS;
            }
            if (!force && Array.Exists(d.Modes, m => SameTiming(m, b.dwHActive, b.dwVActive, b.dwRR, b.bScanType)))
            {
                return CUIErrorCode.CUI_ADD_MODE_STANDARD_ALREADY_EXISTS;
            }
            RemoveCustom(d, b);
            (flag == 2 ? d.AdvModes : d.BasicModes).Add(b);
            return CUIErrorCode.CUI_SUCCESS;
        }

        private static bool SameCustom(_CUI_BASIC_MODE a, _CUI_BASIC_MODE b)
        {
            return a.dwHActive == b.dwHActive && a.dwVActive == b.dwVActive && a.dwRR == b.dwRR && (a.bScanType != 0) == (b.bScanType != 0);
        }

        private static void RemoveCustom(Display d, _CUI_BASIC_MODE b)
        {
            d.BasicModes.RemoveAll(c => SameCustom(c, b));
            d.AdvModes.RemoveAll(c => SameCustom(c, b));
        }

        public void set_RemoveCustomModes(uint devId, ref _CUI_CUSTOM_MODE_LIST list)
        {
            Display d = Find(devId);
            if (d == null || list.Modelist == null)
            {
                return;
            }
            for (int i = 0; i < list.dwTotalModes && i < list.Modelist.Length; i++)
            {
                RemoveCustom(d, list.Modelist[i]);
            }
            CUI_PATH_INFO[] paths = applied.systemTopology.pathInfo;
            for (int i = 0; i < applied.systemTopology.dwNumOfPaths; i++)
            {
                if (paths[i].dwTargetId == d.Id && !Offers(d, VideoModeOf(paths[i].modeInfo)))
                {
                    paths[i].modeInfo = ModeInfoOf(d.Native, paths[i].modeInfo.wRotation);
                    Normalize(ref applied.systemTopology);
                    OnConfigurationChanged();
                }
            }
        }

        // ---- features, wireless display, DP topology ----
        public uint get_IsFeatureSupported(CUI_FEATURE feature)
        {
            // An older chipset: the audio tab offers the choice of audio source.
            return feature < CUI_FEATURE.CUI_FEATURE_CHIPSET_ABOVE_BDW ? 1u : 0u;
        }

        /// <summary>Picture size of the wireless display in percent.</summary>
        public uint get_WirelessPictureSize()
        {
            return wirelessPictureSize;
        }

        public void set_WirelessPictureSize(uint percent)
        {
            wirelessPictureSize = percent;
        }

        /// <summary>A hub on the adapter's DisplayPort with the DisplayPort displays behind it.</summary>
        public void get_DPTopology(ref CUI_DP_TOPOLOGY topology)
        {
            List<CUI_DP_NODE> nodes = new List<CUI_DP_NODE> { new CUI_DP_NODE { bIsBranch = 1, iParent = -1, RADAddress = new byte[] { 1 }, ucLinkCount = 1 } };
            foreach (Display d in displays.FindAll(x => x.Type == CUI_DISPLAY_TYPE.CUI_DP))
            {
                nodes.Add(new CUI_DP_NODE { dwDisplayId = d.Id, iParent = 0, RADAddress = new byte[] { 1, (byte)nodes.Count }, ucLinkCount = 2 });
            }
            topology.Nodes = nodes.ToArray();
            topology.dwNumNodes = (uint)topology.Nodes.Length;
        }
    }
}
