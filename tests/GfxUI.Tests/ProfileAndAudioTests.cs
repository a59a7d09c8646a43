/*
 * Covers Profiles, ProfileUtils and DisplayAudio against the live driver. The profile tests point
 * Profiles.ProfileFolder at a fresh temporary folder and set it back to null in finally, so later
 * tests see the default. The audio tests change the driver's audio setup or topology and put the
 * starting state back before asserting. Display ids and the Current and ModeType helpers come from
 * DisplayConfigTests.
 */
using System;
using System.IO;
using GfxUI.DataHandler;
using igfxDHLib;
using Xunit;

namespace GfxUI.Tests
{
    /// <summary>Display profiles and the audio tab's state, through the data layer.</summary>
    public class ProfileAndAudioTests
    {
        /// <summary>
        /// Each bit picks one feature's data for CompareProfileData; this mask covers the three
        /// bits used below.
        /// </summary>
        private const uint AllFeatures = 1u | 2u | 8u;

        [Fact]
        public void Profiles_SavedProfileLoadsBackAndCompareTellsChangedFeatures()
        {
            Profiles.ProfileFolder = Path.Combine(Path.GetTempPath(), "GfxUI.Tests." + Guid.NewGuid().ToString("N"));
            try
            {
                _CUI_PROFILE_DATA current = new _CUI_PROFILE_DATA();
                Profiles.GetProfileData(ProfileUtils.CurrentSettingsName, ref current);
                Profiles.SaveProfileData("Work", ref current);

                _CUI_PROFILE_DATA loaded = new _CUI_PROFILE_DATA();
                Profiles.GetProfileData("Work", ref loaded);
                // Right after the round trip through the saved file, all three features must
                // match.
                bool same = Profiles.CompareProfileData(ref loaded, ref current, AllFeatures);
                loaded.DisplayInfo.Topology.pathInfo[0].modeInfo.wRefreshRate = 48;
                loaded.DisplayInfo.ColorInfo[0].iBrightness += 10;

                Assert.True(same);
                Assert.True(ProfileUtils.IsUserProfile("Work"));
                Assert.True(ProfileUtils.IsFeatureDataPresentInProfile(ref loaded, 8u));
                // Masks 1 and 2 must each report a difference after the refresh-rate and
                // brightness edits. Mask 8 still reports equal.
                Assert.False(Profiles.CompareProfileData(ref loaded, ref current, 1u));
                Assert.False(Profiles.CompareProfileData(ref loaded, ref current, 2u));
                Assert.True(Profiles.CompareProfileData(ref loaded, ref current, 8u));
            }
            finally
            {
                // Recursive delete removes the saved profile together with the temporary folder.
                Directory.Delete(Profiles.ProfileFolder, true);
                Profiles.ProfileFolder = null;
            }
        }

        [Fact]
        public void Profiles_AnUnknownProfileIsNotAUserProfileAndReadsTheCurrentSettings()
        {
            Profiles.ProfileFolder = Path.Combine(Path.GetTempPath(), "GfxUI.Tests." + Guid.NewGuid().ToString("N"));
            // The panel's colour is read before the edit so that finally can write it back.
            _CUI_COLOR_INFO colour = new _CUI_COLOR_INFO { ulDeviceID = DisplayConfigTests.Panel };
            IgfxDH.DataHandler.get_ColorInfo(ref colour);
            try
            {
                // A colour edit reaches the driver before Apply; the driver's backup keeps the old colour.
                _CUI_COLOR_INFO edited = colour;
                edited.iBrightness += 25;
                IgfxDH.DataHandler.set_ColorInfo(ref edited);
                _CUI_PROFILE_DATA unknown = new _CUI_PROFILE_DATA();
                // A name with no saved profile yields the current settings, including the colour
                // already sent to the driver.
                Profiles.GetProfileData("Nobody's", ref unknown);

                Assert.False(ProfileUtils.IsUserProfile("Nobody's"));
                Assert.Equal(DisplayConfigTests.Current().systemTopology.pathInfo[0].dwTargetId, unknown.DisplayInfo.Topology.pathInfo[0].dwTargetId);
                Assert.Equal(3, unknown.DisplayInfo.ColorInfo.Length);
                // Finding the edited brightness shows that the read reflects the driver's present
                // state, not its backup.
                Assert.Contains(edited, unknown.DisplayInfo.ColorInfo);
            }
            finally
            {
                IgfxDH.DataHandler.set_ColorInfo(ref colour);
                Profiles.ProfileFolder = null;
            }
        }

        [Fact]
        public void DisplayAudio_ThreeExternalDisplaysAreThreeAudioDisplays()
        {
            CUI_GET_CURRCONFIG_ARGS before = DisplayConfigTests.Current();
            CUI_GET_CURRCONFIG_ARGS external = new CUI_GET_CURRCONFIG_ARGS();
            GfxUI.Display.Utils.CloneConfig(before, ref external);
            uint[] displays = { DisplayConfigTests.Hdmi, DisplayConfigTests.Dp, DisplayConfigTests.Dp2 };
            for (int i = 0; i < displays.Length; i++)
            {
                external.systemTopology.pathInfo[i] = before.systemTopology.pathInfo[0];
                external.systemTopology.pathInfo[i].dwTargetId = displays[i];
            }
            external.systemTopology.dwNumOfPaths = 3;
            external.systemTopology.dwOpMode = DisplayConfigTests.ModeType(OPMODE.OPMODE_EXTENDED, 3);
            DisplayAudio panelOnly = new DisplayAudio();
            // Read while the starting layout is applied; it must count no audio displays.
            panelOnly.GetDisplayAudioinfo();

            DisplayConfig.SetConfig(ref external, false);
            DisplayAudio audio = new DisplayAudio();
            audio.GetDisplayAudioinfo();
            // The revert comes before the asserts, so a failure still leaves the starting topology
            // in place.
            DisplayConfig.SetConfig(ref before, true);

            Assert.Equal(0u, panelOnly.GetAudioDisplayNum());
            Assert.Equal(3u, audio.GetAudioDisplayNum());
        }

        [Fact]
        public void DisplayAudio_ChangeComparesWithTheBackupAndTheBackupRestoresTheDriver()
        {
            DisplayAudio audio = new DisplayAudio();
            audio.GetDisplayAudioinfo();
            // The backup takes the driver's audio state. The second backup below still differs
            // from the object's unsent edit, which shows that local edits do not enter it.
            audio.BackupDisplayAudioinfo();
            int original = audio.GetDisplayAudioConfig();
            bool sameAtStart = audio.CompareWithBackUp();

            // Switching to whichever of CLONE and INDEPENDENT is not current guarantees that the
            // value differs from the start.
            audio.SetAudioConfig(original == (int)DisplayAudio.AUDIO_CONFIG.CLONE ? (int)DisplayAudio.AUDIO_CONFIG.INDEPENDENT : (int)DisplayAudio.AUDIO_CONFIG.CLONE);
            bool sameAfterChange = audio.CompareWithBackUp();
            // An edit not sent to the driver is not taken into the backup.
            audio.BackupDisplayAudioinfo();
            bool sameAfterBackup = audio.CompareWithBackUp();
            // Sends the edited config to the driver; a fresh DisplayAudio then reads it back.
            audio.SetDisplayAudioinfo();
            DisplayAudio written = new DisplayAudio();
            written.GetDisplayAudioinfo();
            // Writes the backup, taken before the change, back to the driver.
            audio.SetBackUpDisplayAudioinfo();
            DisplayAudio restored = new DisplayAudio();
            restored.GetDisplayAudioinfo();

            Assert.True(sameAtStart);
            Assert.False(sameAfterChange);
            Assert.False(sameAfterBackup);
            Assert.NotEqual(original, written.GetDisplayAudioConfig());
            Assert.Equal(original, restored.GetDisplayAudioConfig());
        }
    }
}
