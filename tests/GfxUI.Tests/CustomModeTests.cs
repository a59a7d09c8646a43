/*
 * Tests the custom-resolution calls of CCustomModeApp against the HDMI display: basic-mode
 * validation with underscan, advanced timing totals, and the add, duplicate, forced-add and remove
 * cycle. The add test reads and then removes the display's custom-mode list, so it expects that
 * list to start empty and leaves it empty.
 */
using System.Linq;
using GfxUI.Display;
using igfxDHLib;
using IgfxLHM;
using Xunit;

namespace GfxUI.Tests
{
    /// <summary>Custom resolutions through CCustomModeApp, as the custom-resolutions page calls it.</summary>
    public class CustomModeTests
    {
        private const uint Hdmi = DisplayConfigTests.Hdmi;

        /// <summary>
        /// Runs the request through GetBasicMode first so effective size and validity are filled
        /// in, then adds it; the result carries the ErrorInfo that AddCustomMode writes back
        /// through the ref.
        /// </summary>
        private static _CUI_ADD_CUSTOM_MODE Add(uint h, uint v, uint rr, uint force = 0)
        {
            _CUI_ADD_CUSTOM_MODE add = default(_CUI_ADD_CUSTOM_MODE);
            add.dwFlag = Utils.CUI_FLAG_BASIC_MODE;
            add.BasicMode = CCustomModeApp.GetBasicMode(new _CUI_BASIC_MODE { dwHActive = h, dwVActive = v, dwRR = rr, dwColor = 32 }, Hdmi);
            add.bForceModeAddition = force;
            CCustomModeApp.AddCustomMode(ref add, Hdmi);
            return add;
        }

        [Fact]
        public void GetBasicMode_ShrinksByTheUnderscanAndChecksTheDevicesLimits()
        {
            // Underscan 10 shrinks each axis by a tenth: 1600 becomes 1440 and 1000 becomes 900.
            _CUI_BASIC_MODE mode = new _CUI_BASIC_MODE { dwHActive = 1600, dwVActive = 1000, dwRR = 60, dwUnderscan = 10 };

            _CUI_BASIC_MODE basic = CCustomModeApp.GetBasicMode(mode, Hdmi);
            // 100 Hz is expected to be rejected on HDMI, so bIsValid comes back 0.
            mode.dwRR = 100;
            _CUI_BASIC_MODE tooFast = CCustomModeApp.GetBasicMode(mode, Hdmi);
            mode.dwRR = 60;
            // A flag left from an interlaced mode added on HDMI: the page sets the scan type only at add time.
            mode.bScanType = 1;
            _CUI_BASIC_MODE leftoverScanTypeOnPanel = CCustomModeApp.GetBasicMode(mode, DisplayConfigTests.Panel);

            Assert.Equal(new uint[] { 1440, 900, 1 }, new[] { basic.dwHEffective, basic.dwVEffective, basic.bIsValid });
            Assert.Equal(0u, tooFast.bIsValid);
            // The leftover interlaced flag does not make the panel mode invalid.
            Assert.Equal(1u, leftoverScanTypeOnPanel.bIsValid);
        }

        [Fact]
        public void GetAdvMode_ComputesTotalsPixelClockAndScanRate()
        {
            CUI_ADVANCED_MODE mode = new CUI_ADVANCED_MODE
            {
                dwHActive = 1920, dwHFrontPorch = 88, dwHSyncWidth = 44, dwHBackPorch = 148,
                dwVActive = 1080, dwVFrontPorch = 4, dwVSyncWidth = 5, dwVBackPorch = 36, dwVScanRate = 60
            };

            // Totals add active, porches and sync: 1920+88+44+148 = 2200 and 1080+4+5+36 = 1125;
            // clock 2200×1125×60 Hz = 148500 kHz; line rate 1125×60 = 67500 Hz.
            CUI_ADVANCED_MODE adv = CCustomModeApp.GetAdvMode(mode, Hdmi);
            // A zero sync width must make the mode invalid.
            mode.dwVSyncWidth = 0;

            Assert.Equal(new uint[] { 2200, 1125, 148500, 67500, 1 }, new[] { adv.dwHTotal, adv.dwVTotal, adv.dwPixelClock, adv.dwHScanRate, adv.bIsValid });
            Assert.Equal(0u, CCustomModeApp.GetAdvMode(mode, Hdmi).bIsValid);
        }

        [Fact]
        public void AddCustomMode_AddsRefusesAnExistingModeUnlessForcedAndRemoves()
        {
            CUIErrorCode added = Add(1600, 1000, 60).ErrorInfo.extendedError;
            CUIErrorCode again = Add(1600, 1000, 60).ErrorInfo.extendedError;
            CUIErrorCode forced = Add(1600, 1000, 60, 1).ErrorInfo.extendedError;
            _CUI_CUSTOM_MODE_LIST list = CCustomModeApp.GetCustomModeList(Hdmi, Utils.CUI_FLAG_ALL_MODE);
            CCustomModeApp.RemoveCustomModeList(list, Hdmi, Utils.CUI_FLAG_REMOVE_MODE);

            Assert.Equal(new[] { CUIErrorCode.CUI_SUCCESS, CUIErrorCode.CUI_ADD_MODE_ALREADY_EXISTS, CUIErrorCode.CUI_SUCCESS }, new[] { added, again, forced });
            // Only one entry despite three adds, so a forced add does not duplicate the mode.
            Assert.Equal(1u, list.dwTotalModes);
            Assert.Equal(1600u, list.Modelist[0].dwHActive);
            Assert.Equal(0u, CCustomModeApp.GetCustomModeList(Hdmi, Utils.CUI_FLAG_ALL_MODE).dwTotalModes);
        }
    }
}
