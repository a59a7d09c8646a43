using GfxUI.Display;
using igfxDHLib;
using Xunit;

namespace GfxUI.Tests
{
    /// <summary>The op-mode, configuration and scaling rules of GfxUI.Display.Utils that the page rests on.</summary>
    public class UtilsTests
    {
        [Fact]
        public void OpModeTextAndValue_MapBothWays()
        {
            foreach (OPMODE mode in new[] { OPMODE.OPMODE_SINGLE, OPMODE.OPMODE_CLONE, OPMODE.OPMODE_EXTENDED, OPMODE.OPMODE_COLLAGE, OPMODE.OPMODE_HYBRID })
            {
                Assert.Equal(mode, Utils.GetOpModeValue(Utils.GetOpModeDisplayString((uint)mode)));
            }
            Assert.Equal((OPMODE)0, Utils.GetOpModeValue("no such mode"));
        }

        [Fact]
        public void ModeTests_ReadTheDriversModeTypes()
        {
            Assert.True(Utils.IsCloneMode(DisplayConfigTests.ModeType(OPMODE.OPMODE_CLONE, 3)));
            Assert.True(Utils.IsCollageMode(DisplayConfigTests.ModeType(OPMODE.OPMODE_COLLAGE, 2)));
            Assert.True(Utils.IsHybridMode(DisplayConfigTests.ModeType(OPMODE.OPMODE_HYBRID, 3)));
            Assert.True(Utils.IsExtendedOrCollageMode(DisplayConfigTests.ModeType(OPMODE.OPMODE_EXTENDED, 2)));
            Assert.False(Utils.IsCloneOrCollageMode(DisplayConfigTests.ModeType(OPMODE.OPMODE_EXTENDED, 2)));
            Assert.False(Utils.IsExtendedMode(DisplayConfigTests.ModeType(OPMODE.OPMODE_SINGLE, 1)));
        }

        [Fact]
        public void CloneAndCompareConfigs_CopyDeeplyAndCompareModesOnlyWhenAsked()
        {
            CUI_GET_CURRCONFIG_ARGS current = DisplayConfigTests.Current();
            CUI_GET_CURRCONFIG_ARGS copy = new CUI_GET_CURRCONFIG_ARGS();
            Utils.CloneConfig(current, ref copy);
            bool equalCopy = Utils.CompareConfigs(current, copy, true);

            copy.systemTopology.pathInfo[0].modeInfo.wRefreshRate = 48;
            bool sameWithoutModes = Utils.CompareConfigs(current, copy, false);
            bool sameWithModes = Utils.CompareConfigs(current, copy, true);
            copy.systemTopology.pathInfo[0].dwTargetId = DisplayConfigTests.Hdmi;

            Assert.True(equalCopy);
            Assert.Equal(60, current.systemTopology.pathInfo[0].modeInfo.wRefreshRate);
            Assert.True(sameWithoutModes);
            Assert.False(sameWithModes);
            Assert.False(Utils.CompareConfigs(current, copy, false));
            Assert.Equal(-1, Utils.GetDisplayIndexInCurrentConfig(DisplayConfigTests.Hdmi, current));
        }

        [Fact]
        public void GetScalingValue_MapsTheScalingTextToItsValue()
        {
            Assert.Equal(2, Utils.GetScalingValue(Utils.LoadResource("FullScreenScaling")));
            Assert.Equal(8, Utils.GetScalingValue(Utils.LoadResource("CustomizeAspectRatio")));
            Assert.Equal(0, Utils.GetScalingValue("no such scaling"));
        }
    }
}
