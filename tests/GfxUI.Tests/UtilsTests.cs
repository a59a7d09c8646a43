/*
 * Checks the Utils rules the display tests rest on: op-mode names and values convert both ways,
 * CloneConfig gives a copy whose edits leave the source alone, and CompareConfigs looks at modes
 * only when its last argument is true.
 */
using GfxUI.Display;
using igfxDHLib;
using Xunit;

namespace GfxUI.Tests
{
    /// <summary>The op-mode and configuration rules of GfxUI.Display.Utils that the page rests on.</summary>
    public class UtilsTests
    {
        [Fact]
        public void OpModeTextAndValue_MapBothWays()
        {
            foreach (OPMODE mode in new[] { OPMODE.OPMODE_SINGLE, OPMODE.OPMODE_CLONE, OPMODE.OPMODE_EXTENDED, OPMODE.OPMODE_COLLAGE, OPMODE.OPMODE_HYBRID })
            {
                Assert.Equal(mode, Utils.GetOpModeValue(Utils.GetOpModeDisplayString((uint)mode)));
            }
            // An unknown name gives the value 0 rather than an error.
            Assert.Equal((OPMODE)0, Utils.GetOpModeValue("no such mode"));
        }

        [Fact]
        public void CloneAndCompareConfigs_CopyDeeplyAndCompareModesOnlyWhenAsked()
        {
            CUI_GET_CURRCONFIG_ARGS current = DisplayConfigTests.Current();
            CUI_GET_CURRCONFIG_ARGS copy = new CUI_GET_CURRCONFIG_ARGS();
            Utils.CloneConfig(current, ref copy);
            bool equalCopy = Utils.CompareConfigs(current, copy, true);

            copy.systemTopology.pathInfo[0].modeInfo.wRefreshRate = 48;
            // With modes left out, the refresh-rate edit must go unnoticed; with modes included,
            // it must be seen.
            bool sameWithoutModes = Utils.CompareConfigs(current, copy, false);
            bool sameWithModes = Utils.CompareConfigs(current, copy, true);
            copy.systemTopology.pathInfo[0].dwTargetId = DisplayConfigTests.Hdmi;

            Assert.True(equalCopy);
            Assert.Equal(60, current.systemTopology.pathInfo[0].modeInfo.wRefreshRate);
            Assert.True(sameWithoutModes);
            Assert.False(sameWithModes);
            Assert.False(Utils.CompareConfigs(current, copy, false));
            // -1 means the target id is absent; here that is Hdmi in the starting layout.
            Assert.Equal(-1, Utils.GetDisplayIndexInCurrentConfig(DisplayConfigTests.Hdmi, current));
        }
    }
}
