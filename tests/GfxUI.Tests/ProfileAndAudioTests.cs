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
                bool same = Profiles.CompareProfileData(ref loaded, ref current, AllFeatures);
                loaded.DisplayInfo.Topology.pathInfo[0].modeInfo.wRefreshRate = 48;
                loaded.DisplayInfo.ColorInfo[0].iBrightness += 10;

                Assert.True(same);
                Assert.True(ProfileUtils.IsUserProfile("Work"));
                Assert.True(ProfileUtils.IsFeatureDataPresentInProfile(ref loaded, 8u));
                Assert.False(Profiles.CompareProfileData(ref loaded, ref current, 1u));
                Assert.False(Profiles.CompareProfileData(ref loaded, ref current, 2u));
                Assert.True(Profiles.CompareProfileData(ref loaded, ref current, 8u));
            }
            finally
            {
                Directory.Delete(Profiles.ProfileFolder, true);
                Profiles.ProfileFolder = null;
            }
        }

        [Fact]
        public void Profiles_AnUnknownProfileIsNotAUserProfileAndReadsTheCurrentSettings()
        {
            Profiles.ProfileFolder = Path.Combine(Path.GetTempPath(), "GfxUI.Tests." + Guid.NewGuid().ToString("N"));
            try
            {
                _CUI_PROFILE_DATA unknown = new _CUI_PROFILE_DATA();
                Profiles.GetProfileData("Nobody's", ref unknown);

                Assert.False(ProfileUtils.IsUserProfile("Nobody's"));
                Assert.Equal(DisplayConfigTests.Current().systemTopology.pathInfo[0].dwTargetId, unknown.DisplayInfo.Topology.pathInfo[0].dwTargetId);
                Assert.Equal(3, unknown.DisplayInfo.ColorInfo.Length);
            }
            finally
            {
                Profiles.ProfileFolder = null;
            }
        }

        [Fact]
        public void DisplayAudio_ChangeComparesWithTheBackupAndTheBackupRestoresTheDriver()
        {
            DisplayAudio audio = new DisplayAudio();
            audio.GetDisplayAudioinfo();
            audio.BackupDisplayAudioinfo();
            int original = audio.GetDisplayAudioConfig();
            bool sameAtStart = audio.CompareWithBackUp();

            audio.SetAudioConfig(original == (int)DisplayAudio.AUDIO_CONFIG.CLONE ? (int)DisplayAudio.AUDIO_CONFIG.INDEPENDENT : (int)DisplayAudio.AUDIO_CONFIG.CLONE);
            bool sameAfterChange = audio.CompareWithBackUp();
            audio.SetDisplayAudioinfo();
            DisplayAudio written = new DisplayAudio();
            written.GetDisplayAudioinfo();
            audio.SetBackUpDisplayAudioinfo();
            DisplayAudio restored = new DisplayAudio();
            restored.GetDisplayAudioinfo();

            Assert.True(sameAtStart);
            Assert.False(sameAfterChange);
            Assert.NotEqual(original, written.GetDisplayAudioConfig());
            Assert.Equal(original, restored.GetDisplayAudioConfig());
        }
    }
}
