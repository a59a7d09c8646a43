using System.Collections.Generic;
using System.Linq;
using igfxDHLib;

namespace GfxUI.DataHandler
{
    public static partial class DisplayConfig
    {
        public class AspectOptions
        {
            public ushort U16Compensation;
            public ushort U16CustomX;
            public ushort U16CustomY;
        }

        /// <summary>One refresh rate and scan order of a resolution.</summary>
        public class GraphicsModeInfo
        {
            public ScanRate SupportedRefreshRate;
            public bool BIsInterlaced;
            /// <summary>The colour depths (bits per pixel) offered, OR-ed: 8 | 16 | 32.</summary>
            public ushort U16PixelDepth;
            public AspectOptions SupportedAspectOptions;
            public AspectOptions PreferredAspectOptions;
        }

        /// <summary>One resolution (the mode's own size, whatever the rotation) with its refresh rates.</summary>
        public class GraphicsMode
        {
            public ushort U16HzRes;
            public ushort U16VtRes;
            public List<GraphicsModeInfo> ModeInfo = new List<GraphicsModeInfo>();
        }

        /// <summary>The modes offered to one path: one entry per resolution, in it one per refresh rate and scan order.</summary>
        public class GraphicsModes
        {
            /// <summary>1: only the config's own mode; 2: modes dropped because other displays of the config lack them.</summary>
            public uint flags;
            public List<GraphicsMode> GraphicsModeList = new List<GraphicsMode>();

            public bool GetGraphicsModeList(int deviceIndex, ref CUI_GET_CURRCONFIG_ARGS config)
            {
                GraphicsModeList.Clear();
                flags = 0;
                CUI_SYSTEM_TOPOLOGY topology = config.systemTopology;
                if (topology.pathInfo == null || deviceIndex < 0 || deviceIndex >= topology.dwNumOfPaths)
                {
                    return false;
                }
                bool restricted;
                List<CUI_VIDEO_MODE> modes = ModesForPath(ref config, deviceIndex, out restricted);
                flags = restricted ? 2u : 0u;
                uint deviceId = topology.pathInfo[deviceIndex].dwTargetId;
                foreach (var size in modes.GroupBy(m => new { m.vmHzRes, m.vmVtRes }).OrderBy(g => g.Key.vmHzRes).ThenBy(g => g.Key.vmVtRes))
                {
                    GraphicsMode mode = new GraphicsMode { U16HzRes = size.Key.vmHzRes, U16VtRes = size.Key.vmVtRes };
                    foreach (var rate in size.GroupBy(m => new { m.vmRefreshRate, Interlaced = m.InterlaceFlag != 0 }).OrderBy(g => g.Key.Interlaced).ThenBy(g => g.Key.vmRefreshRate))
                    {
                        _CUI_ASPECT_OPTIONS scaling = ScalingOf(deviceId, topology.dwOpMode, rate.OrderByDescending(m => m.vmPixelDepth).First());
                        ushort depths = 0;
                        foreach (CUI_VIDEO_MODE m in rate)
                        {
                            depths |= m.vmPixelDepth;
                        }
                        mode.ModeInfo.Add(NewModeInfo(rate.Key.vmRefreshRate, rate.Key.Interlaced, depths, (ushort)scaling.dwSupportedAspectOption,
                            (ushort)scaling.customScalingX.dwCustomActionCurrent, (ushort)scaling.customScalingY.dwCustomActionCurrent, (ushort)scaling.dwPreferredAspectOption));
                    }
                    GraphicsModeList.Add(mode);
                }
                return GraphicsModeList.Count > 0;
            }

            /// <summary>The list holds only the mode and scaling the config sets on the path.</summary>
            public bool CreateGraphicsModeListFromConfig(int deviceIndex, ref CUI_GET_CURRCONFIG_ARGS config)
            {
                GraphicsModeList.Clear();
                flags = 1;
                CUI_SYSTEM_TOPOLOGY topology = config.systemTopology;
                if (topology.pathInfo == null || deviceIndex < 0 || deviceIndex >= topology.dwNumOfPaths || topology.pathInfo[deviceIndex].dwTargetId == 0)
                {
                    return false;
                }
                CUI_MODE_INFO info = topology.pathInfo[deviceIndex].modeInfo;
                GraphicsMode mode = new GraphicsMode { U16HzRes = info.wSourceX, U16VtRes = info.wSourceY };
                CUI_COMPENSATION current = info.systemCompensation.stCurrentCompensation;
                mode.ModeInfo.Add(NewModeInfo(info.wRefreshRate, info.bIsProgressive == _CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED, DepthOf(info.wColorBPP),
                    current.wCompensation, current.wCustomX, current.wCustomY, current.wCompensation));
                GraphicsModeList.Add(mode);
                return true;
            }

            private static GraphicsModeInfo NewModeInfo(ushort rate, bool interlaced, ushort depths, ushort supported, ushort customX, ushort customY, ushort preferred)
            {
                return new GraphicsModeInfo
                {
                    SupportedRefreshRate = new ScanRate(rate, interlaced),
                    BIsInterlaced = interlaced,
                    U16PixelDepth = depths,
                    SupportedAspectOptions = new AspectOptions { U16Compensation = supported, U16CustomX = customX, U16CustomY = customY },
                    PreferredAspectOptions = new AspectOptions { U16Compensation = preferred }
                };
            }
        }

        /// <summary>
        /// Makes the path's mode one its display supports, for a mode change (CUI_CHANGE_MODE) and
        /// for a refresh of the mode list alike (0x1F, after the path's display changed): the
        /// resolution is kept if the display offers it and the current scaling stays if still
        /// supported, else the display's preferred scaling is taken. A resolution the display
        /// lacks becomes its native one (else its largest); refresh rate, scan order and depth
        /// stay when offered at that resolution. In clone/collage a new resolution goes to every path.
        /// </summary>
        public static void UpdateSelectedConfig(uint displayIndex, ref CUI_GET_CURRCONFIG_ARGS config, uint changeFlags)
        {
            CUI_SYSTEM_TOPOLOGY topology = config.systemTopology;
            if (topology.pathInfo == null || displayIndex >= topology.dwNumOfPaths || topology.pathInfo[displayIndex].dwTargetId == 0)
            {
                return;
            }
            bool restricted;
            List<CUI_VIDEO_MODE> modes = ModesForPath(ref config, (int)displayIndex, out restricted);
            if (modes.Count == 0)
            {
                return;
            }
            CUI_MODE_INFO info = topology.pathInfo[displayIndex].modeInfo;
            ushort width = info.wSourceX;
            ushort height = info.wSourceY;
            if (!modes.Any(m => m.vmHzRes == width && m.vmVtRes == height))
            {
                _CUI_DEVICE_INFO device = new _CUI_DEVICE_INFO();
                GetDeviceInfo(topology.pathInfo[displayIndex].dwTargetId, ref device);
                CUI_VIDEO_MODE native = device.NativeMode;
                CUI_VIDEO_MODE chosen = modes.Any(m => m.vmHzRes == native.vmHzRes && m.vmVtRes == native.vmVtRes)
                    ? native : modes.OrderByDescending(m => m.vmHzRes * m.vmVtRes).First();
                width = chosen.vmHzRes;
                height = chosen.vmVtRes;
                if (GfxUI.Display.Utils.IsCloneOrCollageMode(topology.dwOpMode))
                {
                    for (int i = 0; i < topology.dwNumOfPaths; i++)
                    {
                        if (i != displayIndex && topology.pathInfo[i].dwTargetId != 0)
                        {
                            FitPath(topology, i, width, height, ModesForPath(ref config, i, out restricted));
                        }
                    }
                }
            }
            FitPath(topology, (int)displayIndex, width, height, modes);
        }

        // Sets the path's mode size with the closest offered rate, scan order, depth and scaling.
        private static void FitPath(CUI_SYSTEM_TOPOLOGY topology, int index, ushort width, ushort height, List<CUI_VIDEO_MODE> modes)
        {
            CUI_MODE_INFO info = topology.pathInfo[index].modeInfo;
            List<CUI_VIDEO_MODE> sized = modes.FindAll(m => m.vmHzRes == width && m.vmVtRes == height);
            if (sized.Count == 0)
            {
                return;
            }
            bool interlaced = info.bIsProgressive == _CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED;
            List<CUI_VIDEO_MODE> rated = sized.FindAll(m => m.vmRefreshRate == info.wRefreshRate && (m.InterlaceFlag != 0) == interlaced);
            if (rated.Count == 0)
            {
                CUI_VIDEO_MODE best = sized.OrderBy(m => m.InterlaceFlag != 0).ThenByDescending(m => m.vmRefreshRate).First();
                rated = sized.FindAll(m => m.vmRefreshRate == best.vmRefreshRate && m.InterlaceFlag == best.InterlaceFlag);
            }
            ushort depth = DepthOf(info.wColorBPP);
            CUI_VIDEO_MODE mode = rated.Any(m => m.vmPixelDepth == depth) ? rated.First(m => m.vmPixelDepth == depth) : rated.OrderByDescending(m => m.vmPixelDepth).First();
            info.wSourceX = width;
            info.wSourceY = height;
            info.wRefreshRate = mode.vmRefreshRate;
            info.bIsProgressive = mode.InterlaceFlag != 0 ? _CUI_SCAN_LINE_ORDER.CUI_IS_INTERLACED : _CUI_SCAN_LINE_ORDER.CUI_IS_PROGRESSIVE;
            info.wColorBPP = ColorBppOf(mode.vmPixelDepth);

            _CUI_ASPECT_OPTIONS scaling = ScalingOf(topology.pathInfo[index].dwTargetId, topology.dwOpMode, mode);
            info.systemCompensation.stCompensationCaps.wCompensation = (ushort)scaling.dwSupportedAspectOption;
            info.stPreferredCompensation.wCompensation = (ushort)scaling.dwPreferredAspectOption;
            ushort compensation = info.systemCompensation.stCurrentCompensation.wCompensation;
            if (compensation == 0 || (compensation & scaling.dwSupportedAspectOption) != compensation)
            {
                info.systemCompensation.stCurrentCompensation.wCompensation = (ushort)scaling.dwPreferredAspectOption;
                info.systemCompensation.stCurrentCompensation.wCustomX = (ushort)scaling.customScalingX.dwCustomActionCurrent;
                info.systemCompensation.stCurrentCompensation.wCustomY = (ushort)scaling.customScalingY.dwCustomActionCurrent;
            }
            topology.pathInfo[index].modeInfo = info;
        }

        // The driver's scaling data (supported, preferred, custom) of a display at a mode.
        private static _CUI_ASPECT_OPTIONS ScalingOf(uint deviceId, uint modeType, CUI_VIDEO_MODE mode)
        {
            _CUI_ASPECT_OPTIONS scaling = new _CUI_ASPECT_OPTIONS();
            scaling.dwDeviceID = deviceId;
            scaling.dwOperatingMode = modeType;
            scaling.mode = mode;
            IgfxDH.DataHandler.get_ScalingData(ref scaling);
            return scaling;
        }

        // Every mode the display offers; none for an unknown display.
        private static List<CUI_VIDEO_MODE> ModesOf(uint displayId)
        {
            CUI_MODE_LIST list = new CUI_MODE_LIST();
            if (displayId == 0 || IgfxDH.DataHandler.get_ModeList(displayId, ref list) != 0 || list.Modes == null)
            {
                return new List<CUI_VIDEO_MODE>();
            }
            return list.Modes.Take((int)list.dwNumModes).ToList();
        }

        // The path's display modes; in clone/collage only those every display of the config offers (restricted when that drops some).
        private static List<CUI_VIDEO_MODE> ModesForPath(ref CUI_GET_CURRCONFIG_ARGS config, int index, out bool restricted)
        {
            CUI_SYSTEM_TOPOLOGY topology = config.systemTopology;
            List<CUI_VIDEO_MODE> modes = ModesOf(topology.pathInfo[index].dwTargetId);
            int count = modes.Count;
            if (GfxUI.Display.Utils.IsCloneOrCollageMode(topology.dwOpMode))
            {
                for (int i = 0; i < topology.dwNumOfPaths; i++)
                {
                    if (i != index && topology.pathInfo[i].dwTargetId != 0)
                    {
                        List<CUI_VIDEO_MODE> other = ModesOf(topology.pathInfo[i].dwTargetId);
                        modes = modes.FindAll(m => other.Contains(m));
                    }
                }
            }
            restricted = modes.Count < count;
            return modes;
        }

        // The config's wColorBPP holds the bits per pixel shifted left by two (32 bpp = 128).
        private static ushort DepthOf(ushort colorBpp)
        {
            return (ushort)(colorBpp >> 2);
        }

        private static ushort ColorBppOf(ushort depth)
        {
            return (ushort)(depth << 2);
        }
    }
}
