using System;
using System.Globalization;
using igfxDHLib;

namespace GfxUI.DataHandler
{
    /// <summary>The display configuration as the driver holds it: read, change and apply.</summary>
    public static partial class DisplayConfig
    {
        // Configuration in effect before the last Apply, re-applied when a revert is refused.
        private static CUI_GET_CURRCONFIG_ARGS? previousConfig;

        public class ScanRate
        {
            public ScanRate(ushort refreshRate, bool isInterlaced)
            {
                U16RefreshRate = refreshRate;
                IsInterlaced = isInterlaced;
            }

            public ushort U16RefreshRate { get; private set; }

            public bool IsInterlaced { get; private set; }

            // The refresh-rate list's text: rate and scan order, so both orders of a rate stay apart.
            public override string ToString()
            {
                return string.Format(CultureInfo.CurrentUICulture, global::GfxUI.Display.Utils.LoadResource("Hertz"), U16RefreshRate,
                    global::GfxUI.Display.Utils.LoadResource(IsInterlaced ? "Interlaced" : "Progressive")).Trim();
            }
        }

        public static class AdvancedHDMISettings
        {
            public static void GetAdvancedHDMISettings(uint deviceId, ref CUI_AVI_INFOFRAME settings)
            {
                settings.dwDeviceID = deviceId;
                IgfxDH.DataHandler.get_AVIInfoFrame(ref settings);
            }

            public static void SetAdvancedHDMISettings(CUI_AVI_INFOFRAME settings)
            {
                // Slots without a display (device 0) carry nothing to write.
                if (settings.dwDeviceID != 0)
                {
                    IgfxDH.DataHandler.set_AVIInfoFrame(ref settings);
                }
            }
        }

        public static void GetCurrentConfig(ref CUI_GET_CURRCONFIG_ARGS config)
        {
            IgfxDH.DataHandler.get_CurrentConfig(ref config);
        }

        /// <summary>
        /// Applies config. An Apply (isRevert false) remembers the configuration it replaces and
        /// throws when the driver refuses config. A revert applies config; if the driver refuses
        /// it, the configuration remembered by the last Apply is applied instead. Once applied,
        /// config is what the driver holds (positions, scaling), as the page copies it to its
        /// current configuration.
        /// </summary>
        public static void SetConfig(ref CUI_GET_CURRCONFIG_ARGS config, bool isRevert)
        {
            uint result;
            if (!isRevert)
            {
                CUI_GET_CURRCONFIG_ARGS before = new CUI_GET_CURRCONFIG_ARGS();
                GetCurrentConfig(ref before);
                result = IgfxDH.DataHandler.set_CurrentConfig(ref config);
                if (result == 0)
                {
                    previousConfig = before;
                }
            }
            else
            {
                result = IgfxDH.DataHandler.set_CurrentConfig(ref config);
                if (result != 0 && previousConfig.HasValue)
                {
                    config = previousConfig.Value;
                    result = IgfxDH.DataHandler.set_CurrentConfig(ref config);
                }
                previousConfig = null;
            }
            if (result != 0)
            {
                throw new InvalidOperationException("The driver refused the configuration: " + (CUIErrorCode)result);
            }
            GetCurrentConfig(ref config);
        }

        public static void GetCollageEnableStatus(ref bool enable)
        {
            enable = IgfxDH.DataHandler.get_CollageStatus() != 0;
        }

        public static void SetCollageEnableStatus(ref bool enable)
        {
            IgfxDH.DataHandler.set_CollageStatus(enable ? 1u : 0u);
        }

        public static void GetSupportedConfig(ref GfxUI.Display.SupportedConfigWrapper supportedConfig)
        {
            CUI_SUPPORTED_CONFIG config = new CUI_SUPPORTED_CONFIG();
            IgfxDH.DataHandler.get_SupportedConfig(ref config);
            supportedConfig = new GfxUI.Display.SupportedConfigWrapper(ref config);
        }

        public static OPMODE OpmodeFromModeType(uint modeType)
        {
            return IgfxDH.DataHandler.get_OpmodeFromModeType(modeType);
        }

        public static uint ModeTypeFromOpmode(OPMODE opmode, uint numDisplays, CUI_COLLAGE_TYPE collageType)
        {
            return IgfxDH.DataHandler.get_ModeTypeFromOpmode(opmode, numDisplays, collageType);
        }

        public static void GetAvailableDevices(ref CUI_AVAILABLE_DISPLAYS displays)
        {
            IgfxDH.DataHandler.get_AvailableDisplays(ref displays);
        }

        public static void GetDeviceInfo(uint deviceId, ref _CUI_DEVICE_INFO info)
        {
            IgfxDH.DataHandler.get_DeviceInfo(deviceId, ref info);
        }

        public static bool IsPotraitPanel(uint deviceId)
        {
            _CUI_DEVICE_INFO info = new _CUI_DEVICE_INFO();
            GetDeviceInfo(deviceId, ref info);
            return info.NativeMode.vmVtRes > info.NativeMode.vmHzRes;
        }

        /// <summary>
        /// True when every display of the config offers modes (in clone/collage, modes common to all).
        /// On Windows 10 and later, as the page builds its lists, a layout other than the applied one
        /// has no mode list unless IsInactiveConfigProfileShownInWinT().
        /// </summary>
        public static bool IsModeListAvailableForConfig(ref CUI_GET_CURRCONFIG_ARGS config)
        {
            CUI_SYSTEM_TOPOLOGY topology = config.systemTopology;
            if (topology.dwNumOfPaths == 0 || topology.pathInfo == null
                || (GfxUI.Display.Utils.IsWinTOrAbove() && !IsConfigTopologySameAsCurrentTopology(ref config) && !IsInactiveConfigProfileShownInWinT()))
            {
                return false;
            }
            for (int i = 0; i < topology.dwNumOfPaths; i++)
            {
                bool restricted;
                if (topology.pathInfo[i].dwTargetId == 0 || ModesForPath(ref config, i, out restricted).Count == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the driver lists no modes for an attached display outside the applied
        /// configuration: an inactive configuration can then show only the modes it carries.
        /// </summary>
        public static bool IsInactiveConfigProfileShownInWinT()
        {
            CUI_GET_CURRCONFIG_ARGS current = new CUI_GET_CURRCONFIG_ARGS();
            GetCurrentConfig(ref current);
            CUI_AVAILABLE_DISPLAYS displays = new CUI_AVAILABLE_DISPLAYS();
            GetAvailableDevices(ref displays);
            for (int i = 0; i < displays.dwTotalDisplays; i++)
            {
                uint id = displays.DisplayDevices[i].ulCUIID;
                if (GfxUI.Display.Utils.GetDisplayIndexInCurrentConfig(id, current) == -1 && ModesOf(id).Count == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True when config uses the applied op mode with the same displays on the same paths.</summary>
        public static bool IsConfigTopologySameAsCurrentTopology(ref CUI_GET_CURRCONFIG_ARGS config)
        {
            CUI_GET_CURRCONFIG_ARGS current = new CUI_GET_CURRCONFIG_ARGS();
            GetCurrentConfig(ref current);
            return Utils.CompareTopology(config.systemTopology, current.systemTopology, false, false);
        }

        /// <summary>
        /// A path's source size is its mode's own size; the resolution list shows sizes turned
        /// when the display is at 90/270 degrees in the applied config, so the selected size is
        /// looked up with width and height swapped then.
        /// </summary>
        public static bool IsResolutionSwapRequired(int deviceIndex, ref CUI_GET_CURRCONFIG_ARGS selected, ref CUI_GET_CURRCONFIG_ARGS current)
        {
            CUI_SYSTEM_TOPOLOGY sel = selected.systemTopology;
            if (sel.pathInfo == null || deviceIndex < 0 || deviceIndex >= sel.dwNumOfPaths)
            {
                return false;
            }
            uint target = sel.pathInfo[GfxUI.Display.Utils.IsCloneOrCollageMode(sel.dwOpMode) ? 0 : deviceIndex].dwTargetId;
            int currentIndex = GfxUI.Display.Utils.GetDisplayIndexInCurrentConfig(target, current);
            return currentIndex != -1 && (current.systemTopology.pathInfo[currentIndex].modeInfo.wRotation & 5) != 0;
        }

    }
}
