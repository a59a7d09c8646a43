/*
 * Exercises DisplayConfig and SupportedConfigWrapper against the displays the driver reports, with
 * Panel, Hdmi, Dp and Dp2 among them. A test reads the live configuration with Current, edits a
 * copy, applies it with SetConfig and reads the result back. PanelAndHdmi builds the common
 * two-path layout from the live one. Every test shares one driver state, so the assembly attribute
 * turns off parallel runs. The SetConfig tests gather their results, put the starting
 * configuration back, and only then assert, so a failing assert does not leave the next test on a
 * changed layout.
 */
using System;
using System.Linq;
using GfxUI.DataHandler;
using GfxUI.Display;
using igfxDHLib;
using Xunit;
using Utils = GfxUI.Display.Utils;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GfxUI.Tests
{
    /// <summary>Configurations through the data layer, joined to the driver stand-in as the page joins them.</summary>
    public class DisplayConfigTests
    {
        /// <summary>
        /// Target ids of the driver's displays. Unknown is an id the driver lacks, used to make a
        /// revert fail.
        /// </summary>
        internal const uint Panel = 0x100, Hdmi = 0x200, Dp = 0x400, Dp2 = 0x800, Unknown = 0x1000;

        /// <summary>
        /// Each call reads the configuration anew, which is why the tests call it again after every
        /// SetConfig instead of reusing an earlier result.
        /// </summary>
        internal static CUI_GET_CURRCONFIG_ARGS Current()
        {
            CUI_GET_CURRCONFIG_ARGS config = new CUI_GET_CURRCONFIG_ARGS();
            DisplayConfig.GetCurrentConfig(ref config);
            return config;
        }

        /// <summary>
        /// Turns an OPMODE and a display count into the combined mode-type value, always with a
        /// horizontal collage layout. Tests use the result both as dwOpMode and as the key of
        /// OpModeDeviceConfigMap.
        /// </summary>
        internal static uint ModeType(OPMODE opmode, uint displays)
        {
            return DisplayConfig.ModeTypeFromOpmode(opmode, displays, CUI_COLLAGE_TYPE.CUI_COLLAGE_HORIZONTAL);
        }

        /// <summary>
        /// Builds a two-path layout from the live one: path 1 is retargeted to Hdmi and placed from
        /// x 1920 to 3840, to the right of a 1920-wide path 0.
        /// </summary>
        private static CUI_GET_CURRCONFIG_ARGS PanelAndHdmi(OPMODE opmode)
        {
            CUI_GET_CURRCONFIG_ARGS config = new CUI_GET_CURRCONFIG_ARGS();
            // Working on a deep copy keeps the edits below out of the arrays of the Current()
            // result; UtilsTests checks that a copy's edit leaves its source as it was.
            Utils.CloneConfig(Current(), ref config);
            config.systemTopology.dwNumOfPaths = 2;
            config.systemTopology.dwOpMode = ModeType(opmode, 2);
            // Path 1 first takes all of path 0's fields, its mode included; only its target and
            // position change after that.
            config.systemTopology.pathInfo[1] = config.systemTopology.pathInfo[0];
            config.systemTopology.pathInfo[1].dwTargetId = Hdmi;
            config.systemTopology.pathInfo[1].iLeft = 1920;
            config.systemTopology.pathInfo[1].iRight = 3840;
            return config;
        }

        /// <summary>
        /// The single-display key must hold one configuration per display, in the order Panel,
        /// Hdmi, Dp, Dp2, each with no second device.
        /// </summary>
        [Fact]
        public void GetSupportedConfig_GroupsTheDriversConfigurationsByModeType()
        {
            SupportedConfigWrapper wrapper = null;
            DisplayConfig.GetSupportedConfig(ref wrapper);

            Assert.Equal(4u, wrapper.dwAvailDev);
            // Each supported configuration must land in exactly one mode-type list, so the list
            // sizes add up to dwTotal.
            Assert.Equal((int)wrapper.dwTotal, wrapper.OpModeDeviceConfigMap.Values.Sum(list => list.Count));
            Assert.Equal(new uint[] { Panel, Hdmi, Dp, Dp2 }, wrapper.OpModeDeviceConfigMap[ModeType(OPMODE.OPMODE_SINGLE, 1)].Select(c => (uint)c.DispDev[0]));
            Assert.All(wrapper.OpModeDeviceConfigMap[ModeType(OPMODE.OPMODE_SINGLE, 1)], c => Assert.Equal(0, c.DispDev[1]));
            Assert.Equal(24, wrapper.OpModeDeviceConfigMap[ModeType(OPMODE.OPMODE_EXTENDED, 3)].Count);
            // The flag follows from three-display configurations being present; the next test
            // checks the case where they are absent.
            Assert.True(wrapper.ThreeDisplaysSupported);
        }

        [Fact]
        public void SupportedConfigWrapper_WithoutThreeDisplayModes_ReportsNoThreeDisplaySupport()
        {
            // dwTotal is 1 although DeviceConfig has two slots, and only the first slot is filled;
            // the clone list must then hold that one entry alone.
            CUI_SUPPORTED_CONFIG config = new CUI_SUPPORTED_CONFIG { dwTotal = 1, dwAvailDev = 2, DeviceConfig = new CUI_DEVICE_CONFIG[2] };
            // A two-display clone of Panel (0x100) and Hdmi (0x200), with a trailing 0 in DispDev
            // like the single-display entries checked above.
            config.DeviceConfig[0] = new CUI_DEVICE_CONFIG { dwOperatingMode = (ushort)ModeType(OPMODE.OPMODE_CLONE, 2), DispDev = new ushort[] { 0x100, 0x200, 0 } };

            SupportedConfigWrapper wrapper = new SupportedConfigWrapper(ref config);

            Assert.False(wrapper.ThreeDisplaysSupported);
            Assert.Single(wrapper.OpModeDeviceConfigMap[ModeType(OPMODE.OPMODE_CLONE, 2)]);
        }

        [Fact]
        public void SetConfig_AppliesAConfigurationAndTheRevertRestoresThePreviousOne()
        {
            CUI_GET_CURRCONFIG_ARGS before = Current();
            CUI_GET_CURRCONFIG_ARGS extended = PanelAndHdmi(OPMODE.OPMODE_EXTENDED);

            // false applies the layout as a new configuration; the later call with true reverts
            // it, and the result must equal the start, modes included.
            DisplayConfig.SetConfig(ref extended, false);
            CUI_GET_CURRCONFIG_ARGS applied = Current();
            DisplayConfig.SetConfig(ref before, true);

            Assert.True(Utils.IsExtendedMode(applied.systemTopology.dwOpMode));
            Assert.Equal(Hdmi, applied.systemTopology.pathInfo[1].dwTargetId);
            Assert.True(Utils.CompareConfigs(before, Current(), true));
        }

        [Fact]
        public void SetConfig_ANewLayoutGivesADisplayLackingTheKeptModeItsPreferredOneAndTheAppliedLayoutRefusesIt()
        {
            CUI_GET_CURRCONFIG_ARGS before = Current();
            CUI_GET_CURRCONFIG_ARGS extended = PanelAndHdmi(OPMODE.OPMODE_EXTENDED);
            // The DP path keeps the panel's 1366 x 768, which the DP display lacks.
            extended.systemTopology.pathInfo[0].modeInfo.wSourceX = 1366;
            extended.systemTopology.pathInfo[0].modeInfo.wSourceY = 768;
            extended.systemTopology.pathInfo[1] = extended.systemTopology.pathInfo[0];
            extended.systemTopology.pathInfo[1].dwTargetId = Dp;

            // For this new layout the driver gives DP its preferred 2560 x 1440 in place of the
            // 1366 x 768 that DP lacks, while the panel keeps 1366 x 768.
            DisplayConfig.SetConfig(ref extended, false);
            CUI_GET_CURRCONFIG_ARGS applied = Current();
            CUI_GET_CURRCONFIG_ARGS sameLayout = Current();
            sameLayout.systemTopology.pathInfo[1].modeInfo.wSourceX = 1366;
            sameLayout.systemTopology.pathInfo[1].modeInfo.wSourceY = 768;
            // The same request against the layout now applied is refused. The applied
            // configuration must stay as it was, which afterRefusal checks.
            Assert.Throws<InvalidOperationException>(() => DisplayConfig.SetConfig(ref sameLayout, false));
            CUI_GET_CURRCONFIG_ARGS afterRefusal = Current();
            // A new clone whose second display (Dp2) lacks the kept 1366 x 768: both paths get one mode.
            CUI_GET_CURRCONFIG_ARGS clone = Current();
            clone.systemTopology.dwOpMode = ModeType(OPMODE.OPMODE_CLONE, 2);
            clone.systemTopology.pathInfo[1] = clone.systemTopology.pathInfo[0];
            clone.systemTopology.pathInfo[1].dwTargetId = Dp2;
            DisplayConfig.SetConfig(ref clone, false);
            CUI_SYSTEM_TOPOLOGY cloned = Current().systemTopology;
            // The revert comes before the asserts, so a failure still leaves the driver as the
            // test found it.
            DisplayConfig.SetConfig(ref before, true);

            CUI_MODE_INFO panel = applied.systemTopology.pathInfo[0].modeInfo, dp = applied.systemTopology.pathInfo[1].modeInfo;
            Assert.Equal(new[] { 1366, 768, 2560, 1440 }, new int[] { panel.wSourceX, panel.wSourceY, dp.wSourceX, dp.wSourceY });
            Assert.True(Utils.CompareConfigs(applied, afterRefusal, true));
            // Both clone paths must end at 1920 x 1080, even though path 0 asked for 1366 x 768.
            Assert.Equal(new[] { 1920, 1080, 1920, 1080 }, new int[] { cloned.pathInfo[0].modeInfo.wSourceX, cloned.pathInfo[0].modeInfo.wSourceY,
                cloned.pathInfo[1].modeInfo.wSourceX, cloned.pathInfo[1].modeInfo.wSourceY });
        }

        [Fact]
        public void SetConfig_ACollageKeepsItsBezelCorrectionAndTheRevertRestoresIt()
        {
            CUI_GET_CURRCONFIG_ARGS before = Current();
            CUI_GET_CURRCONFIG_ARGS collage = PanelAndHdmi(OPMODE.OPMODE_COLLAGE);
            collage.systemTopology.collageConfig.dwCollageLayout = (uint)CUI_COLLAGE_TYPE.CUI_COLLAGE_HORIZONTAL;
            collage.systemTopology.collageConfig.dwEnableBezelCorrection = 1;
            collage.systemTopology.collageConfig.bezelValues = Bezel(30, 20);

            DisplayConfig.SetConfig(ref collage, false);
            CUI_GET_CURRCONFIG_ARGS applied = Current();
            // A live bezel edit in the applied collage, then its Apply and the revert.
            CUI_GET_CURRCONFIG_ARGS edited = new CUI_GET_CURRCONFIG_ARGS();
            Utils.CloneConfig(applied, ref edited);
            edited.systemTopology.collageConfig.bezelValues = Bezel(10, 5);
            // CompareConfigs must count a bezel-only change as a difference, or an edit that
            // touches just the bezel would look unchanged.
            bool editSeen = !Utils.CompareConfigs(edited, applied, true);
            DisplayConfig.SetConfig(ref edited, false);
            // The revert to applied must bring back 30 x 20, although edited, with 10 x 5, was the
            // last configuration set.
            DisplayConfig.SetConfig(ref applied, true);
            CUI_COLLAGE_CONFIG reverted = Current().systemTopology.collageConfig;
            // The configuration from before the collage brings back its bezel state (off).
            DisplayConfig.SetConfig(ref before, false);
            CUI_COLLAGE_CONFIG restored = Current().systemTopology.collageConfig;

            Assert.Equal(new uint[] { 1, 30, 20 }, new[] { applied.systemTopology.collageConfig.dwEnableBezelCorrection,
                applied.systemTopology.collageConfig.bezelValues[0].dwHorizontal, applied.systemTopology.collageConfig.bezelValues[0].dwVertical });
            Assert.True(editSeen);
            Assert.Equal(10u, edited.systemTopology.collageConfig.bezelValues[0].dwHorizontal);
            Assert.Equal(new uint[] { 1, 30, 20 }, new[] { reverted.dwEnableBezelCorrection, reverted.bezelValues[0].dwHorizontal, reverted.bezelValues[0].dwVertical });
            // The restored bezel values are checked against before's own values, whatever they
            // are; only the enable flag is fixed at 0.
            Assert.Equal(new uint[] { 0, before.systemTopology.collageConfig.bezelValues[0].dwHorizontal, before.systemTopology.collageConfig.bezelValues[0].dwVertical },
                new[] { restored.dwEnableBezelCorrection, restored.bezelValues[0].dwHorizontal, restored.bezelValues[0].dwVertical });
        }

        /// <summary>
        /// Both array slots get the same values; the tests read only slot 0.
        /// </summary>
        private static _CUI_BEZEL_VALUES[] Bezel(uint horizontal, uint vertical)
        {
            _CUI_BEZEL_VALUES bezel = new _CUI_BEZEL_VALUES { dwHorizontal = horizontal, dwVertical = vertical };
            return new[] { bezel, bezel };
        }

        [Fact]
        public void SetConfig_ARefusedRevertFallsBackToTheConfigurationBeforeTheApply()
        {
            CUI_GET_CURRCONFIG_ARGS before = Current();
            CUI_GET_CURRCONFIG_ARGS clone = PanelAndHdmi(OPMODE.OPMODE_CLONE);
            DisplayConfig.SetConfig(ref clone, false);

            CUI_GET_CURRCONFIG_ARGS refused = Current();
            // Unknown is not among the driver's displays, so the revert below is refused.
            refused.systemTopology.pathInfo[0].dwTargetId = Unknown;
            // The refused revert falls back to the configuration from before the clone was
            // applied. It also writes that configuration into refused, which the last assert
            // checks.
            DisplayConfig.SetConfig(ref refused, true);

            Assert.True(Utils.CompareConfigs(before, Current(), true));
            Assert.True(Utils.CompareConfigs(before, refused, true));
        }

        [Fact]
        public void UpdateSelectedConfig_KeepsTheChosenModeSupported()
        {
            CUI_GET_CURRCONFIG_ARGS config = Current();
            config.systemTopology.pathInfo[0].modeInfo.wSourceX = 1280;
            config.systemTopology.pathInfo[0].modeInfo.wSourceY = 720;
            // 1280 x 720 at 48 Hz: the resolution must be kept, but the rate must come back as 60.
            config.systemTopology.pathInfo[0].modeInfo.wRefreshRate = 48;

            DisplayConfig.UpdateSelectedConfig(0, ref config, (uint)_CUI_CHANGE_FLAGS.CUI_CHANGE_MODE);
            CUI_MODE_INFO afterModeChange = config.systemTopology.pathInfo[0].modeInfo;

            config.systemTopology.pathInfo[0].dwTargetId = Dp;
            config.systemTopology.pathInfo[0].modeInfo.wSourceX = 1366;
            config.systemTopology.pathInfo[0].modeInfo.wSourceY = 768;
            // Moving path 0 to Dp while asking for 1366 x 768, a mode Dp lacks, must yield Dp's
            // 2560 x 1440 at 60.
            DisplayConfig.UpdateSelectedConfig(0, ref config, 0x1F);
            CUI_MODE_INFO afterDisplayChange = config.systemTopology.pathInfo[0].modeInfo;

            Assert.Equal(new[] { 1280, 720, 60 }, new int[] { afterModeChange.wSourceX, afterModeChange.wSourceY, afterModeChange.wRefreshRate });
            Assert.Equal(new[] { 2560, 1440, 60 }, new int[] { afterDisplayChange.wSourceX, afterDisplayChange.wSourceY, afterDisplayChange.wRefreshRate });
        }

        [Fact]
        public void GetGraphicsModeList_HasOneEntryPerResolutionAndPerRateAndScanOrder()
        {
            CUI_GET_CURRCONFIG_ARGS hdmi = Current();
            hdmi.systemTopology.pathInfo[0].dwTargetId = Hdmi;
            DisplayConfig.GraphicsModes modes = new DisplayConfig.GraphicsModes();
            modes.GetGraphicsModeList(0, ref hdmi);

            CUI_GET_CURRCONFIG_ARGS clone = PanelAndHdmi(OPMODE.OPMODE_CLONE);
            DisplayConfig.GraphicsModes common = new DisplayConfig.GraphicsModes();
            // For path 1 of a clone, only the modes both displays share should be listed: 1280 x
            // 720 stays, while the 1366-wide and 800-wide modes drop out.
            common.GetGraphicsModeList(1, ref clone);

            DisplayConfig.GraphicsMode fullHd = modes.GraphicsModeList.Single(m => m.U16HzRes == 1920 && m.U16VtRes == 1080);
            // Each mode gets the key width × 10000 + height, so 1920 x 1080 becomes 19201080. The
            // count of distinct keys must equal the list size, which means no resolution appears
            // twice.
            Assert.Equal(modes.GraphicsModeList.Count, modes.GraphicsModeList.Select(m => m.U16HzRes * 10000 + m.U16VtRes).Distinct().Count());
            // 1920 x 1080 must offer five distinct rates, compared by their string form, and two
            // of its entries must be interlaced.
            Assert.Equal(5, fullHd.ModeInfo.Select(i => i.SupportedRefreshRate.ToString()).Distinct().Count());
            Assert.Equal(2, fullHd.ModeInfo.Count(i => i.BIsInterlaced));
            Assert.DoesNotContain(common.GraphicsModeList, m => m.U16HzRes == 1366 || m.U16HzRes == 800);
            Assert.Contains(common.GraphicsModeList, m => m.U16HzRes == 1280 && m.U16VtRes == 720);
        }
    }
}
