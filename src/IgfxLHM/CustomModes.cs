using System;
using System.Collections.Generic;
using GfxUI.DataHandler;
using igfxDHLib;

namespace IgfxLHM
{
    /// <summary>The custom-resolution page's data: its displays and the basic/advanced mode being edited.</summary>
    public class CCustomModes
    {
        public class BasicModeData
        {
            public _CUI_BASIC_MODE Mode;
            public List<_CUI_BASIC_MODE> AddedModes = new List<_CUI_BASIC_MODE>();
            public List<int> RemoveModes = new List<int>();
        }

        public class AdvModeData
        {
            public CUI_ADVANCED_MODE AdvMode;
            public _CUI_BASIC_MODE BasicMode;
            public List<_CUI_BASIC_MODE> AddedModes = new List<_CUI_BASIC_MODE>();
            public List<int> RemoveModes = new List<int>();
        }

        public uint devID;
        public uint dwFlag;
        public List<_CUI_CUSTOM_MODE_DEVICE> DevList = new List<_CUI_CUSTOM_MODE_DEVICE>();
        public BasicModeData BasicMode = new BasicModeData();
        public AdvModeData AdvMode = new AdvModeData();
    }

    /// <summary>Custom modes: derived values and validity of a mode, and the driver's custom-mode lists.</summary>
    public static class CCustomModeApp
    {
        /// <summary>
        /// The effective (desktop) size is the active size less the underscan percentage. Valid
        /// when the active size and refresh rate are within the device's limits and the effective
        /// size is not empty. The scan type is not checked: the page sets it only at add time.
        /// </summary>
        public static _CUI_BASIC_MODE GetBasicMode(_CUI_BASIC_MODE mode, uint devId)
        {
            uint underscan = Math.Min(mode.dwUnderscan, 100u);
            mode.dwHEffective = (uint)((ulong)mode.dwHActive * (100 - underscan) / 100);
            mode.dwVEffective = (uint)((ulong)mode.dwVActive * (100 - underscan) / 100);
            _CUI_CUSTOM_MODE_DEVICE device = GetCustomModeDevice(devId);
            bool valid = WithinLimits(device, mode.dwHActive, mode.dwVActive, mode.dwRR)
                && mode.dwHEffective > 0 && mode.dwVEffective > 0;
            mode.bIsValid = valid ? 1u : 0u;
            return mode;
        }

        /// <summary>
        /// Totals are active + front porch + sync width + back porch; the pixel clock (kHz) is
        /// hTotal * vTotal * vertical rate / 1000 and the horizontal scan rate (Hz) pixel clock * 1000 / hTotal.
        /// Valid within the device's limits (sizes, rate, pixel clock) with every porch and sync width set;
        /// the scan type is not checked, as in GetBasicMode.
        /// </summary>
        public static CUI_ADVANCED_MODE GetAdvMode(CUI_ADVANCED_MODE mode, uint devId)
        {
            mode.dwHTotal = mode.dwHActive + mode.dwHFrontPorch + mode.dwHSyncWidth + mode.dwHBackPorch;
            mode.dwVTotal = mode.dwVActive + mode.dwVFrontPorch + mode.dwVSyncWidth + mode.dwVBackPorch;
            mode.dwPixelClock = (uint)Math.Round((double)mode.dwHTotal * mode.dwVTotal * mode.dwVScanRate / 1000);
            mode.dwHScanRate = mode.dwHTotal == 0 ? 0 : (uint)((ulong)mode.dwPixelClock * 1000 / mode.dwHTotal);
            _CUI_CUSTOM_MODE_DEVICE device = GetCustomModeDevice(devId);
            bool valid = WithinLimits(device, mode.dwHActive, mode.dwVActive, (uint)Math.Round(mode.dwVScanRate))
                && mode.dwHFrontPorch > 0 && mode.dwHSyncWidth > 0 && mode.dwHBackPorch > 0
                && mode.dwVFrontPorch > 0 && mode.dwVSyncWidth > 0 && mode.dwVBackPorch > 0
                && (device.dwMaxPixelClock == 0 || mode.dwPixelClock <= device.dwMaxPixelClock);
            mode.bIsValid = valid ? 1u : 0u;
            return mode;
        }

        public static _CUI_CUSTOM_MODE_DEVICE GetCustomModeDevice(uint devId)
        {
            _CUI_CUSTOM_MODE_DEVICE device = new _CUI_CUSTOM_MODE_DEVICE();
            IgfxDH.DataHandler.get_CustomModeDevice(devId, ref device);
            return device;
        }

        /// <summary>flag: 1 basic modes, 2 advanced modes, 3 both.</summary>
        public static _CUI_CUSTOM_MODE_LIST GetCustomModeList(uint devId, uint flag)
        {
            _CUI_CUSTOM_MODE_LIST list = new _CUI_CUSTOM_MODE_LIST();
            IgfxDH.DataHandler.get_CustomModeList(devId, flag, ref list);
            return list;
        }

        /// <summary>The driver's answer is in mode.ErrorInfo.extendedError.</summary>
        public static void AddCustomMode(ref _CUI_ADD_CUSTOM_MODE mode, uint devId)
        {
            IgfxDH.DataHandler.set_AddCustomMode(devId, ref mode);
        }

        /// <summary>Removes list's modes from the device (flag names their kind; the driver matches modes by timing).</summary>
        public static void RemoveCustomModeList(_CUI_CUSTOM_MODE_LIST list, uint devId, uint flag)
        {
            IgfxDH.DataHandler.set_RemoveCustomModes(devId, ref list);
        }

        public static string GetSupportedStandardsString(_CUI_CUSTOM_MODE_TIMING_STD standard)
        {
            switch (standard)
            {
                case _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_GTF:
                    return GfxUI.Display.Utils.LoadResource("CustomModeStandardGTF");
                case _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CVT:
                    return GfxUI.Display.Utils.LoadResource("CustomModeStandardCVT");
                case _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CVT_RB:
                    return GfxUI.Display.Utils.LoadResource("CustomModeStandardCVTRB");
                case _CUI_CUSTOM_MODE_TIMING_STD.CUI_TIMING_STD_CEA861B:
                    return GfxUI.Display.Utils.LoadResource("CustomModeStandardCEA861B");
                default:
                    // Custom timing is what the advanced page edits.
                    return GfxUI.Display.Utils.LoadResource("Advanced");
            }
        }

        private static bool WithinLimits(_CUI_CUSTOM_MODE_DEVICE device, uint hActive, uint vActive, uint rate)
        {
            return hActive >= device.dwMinHActive && hActive <= device.dwMaxHActive
                && vActive >= device.dwMinVActive && vActive <= device.dwMaxVActive
                && rate >= device.dwMinRR && rate <= device.dwMaxRR && rate > 0;
        }
    }
}
