using System;
using igfxDHLib;

namespace GfxUI.DataHandler
{
    /// <summary>The audio tab's state: a working copy read from the driver and a backup of the driver's state.</summary>
    public class DisplayAudio
    {
        /// <summary>Audio source: one stream to every display (clone) or one per display (independent).</summary>
        public enum AUDIO_CONFIG
        {
            CLONE = 1,
            INDEPENDENT = 2
        }

        /// <summary>Bits of the audio priority: the displays that play audio.</summary>
        public enum AUDIO_DISPLAY
        {
            DISPLAY1 = 1,
            DISPLAY2 = 2,
            DISPLAY3 = 4
        }

        private CUI_DISPLAY_AUDIO_INFO info;
        private CUI_DISPLAY_AUDIO_INFO backup;

        public void GetDisplayAudioinfo()
        {
            IgfxDH.DataHandler.get_AudioInfo(ref info);
            info = Copy(info);
        }

        /// <summary>Backs up the audio state that the driver holds, not edits of the working copy that were not sent.</summary>
        public void BackupDisplayAudioinfo()
        {
            IgfxDH.DataHandler.get_AudioInfo(ref backup);
            backup = Copy(backup);
        }

        public void SetDisplayAudioinfo()
        {
            CUI_DISPLAY_AUDIO_INFO sent = Copy(info);
            IgfxDH.DataHandler.set_AudioInfo(ref sent);
        }

        public void SetBackUpDisplayAudioinfo()
        {
            CUI_DISPLAY_AUDIO_INFO sent = Copy(backup);
            IgfxDH.DataHandler.set_AudioInfo(ref sent);
        }

        /// <summary>Takes a profile's audio settings (source, displays, audio without video) into the working copy.</summary>
        public void UpdateAudioInfo(ref CUI_DISPLAY_AUDIO_INFO profileInfo)
        {
            info.dwAudioConfig = profileInfo.dwAudioConfig;
            info.dwAudioPriority = profileInfo.dwAudioPriority;
            info.dwAudioWtVideo = profileInfo.dwAudioWtVideo;
        }

        public void UpdateAudioInfoToProfile(ref _CUI_PROFILE_DATA profileData)
        {
            profileData.AudioInfo.DisplayAudio = Copy(info);
        }

        /// <summary>True when the working copy's settings equal the backup's.</summary>
        public bool CompareWithBackUp()
        {
            return SameSettings(info, backup);
        }

        public int GetDisplayAudioConfig()
        {
            return (int)info.dwAudioConfig;
        }

        public int GetAudiopriority()
        {
            return (int)info.dwAudioPriority;
        }

        public uint GetAudioDisplayNum()
        {
            return info.dwAudioDisplayNum;
        }

        public int GetAudioWtVideo()
        {
            return (int)info.dwAudioWtVideo;
        }

        public uint[] GetAudioDisplayTopology()
        {
            return info.dwAudioDisplayTopology;
        }

        public int GetAudioWoVideoSupport()
        {
            return (int)info.dwAudioWoVideoSupport;
        }

        public int GetAudioWoVideoDefault()
        {
            return (int)info.dwAudioWoVideoDefault;
        }

        public int GetAudioPolicyforClone()
        {
            return (int)info.dwAudioPolicyForClone;
        }

        public int GetAudioPolicyforEDS()
        {
            return (int)info.dwAudioPolicyForEDS;
        }

        public void SetAudioConfig(int config)
        {
            info.dwAudioConfig = (uint)config;
        }

        public void SetAudioWtVideo(int value)
        {
            info.dwAudioWtVideo = (uint)value;
        }

        public void SetAudioPriority(int priority)
        {
            info.dwAudioPriority = (uint)priority;
        }

        // The settings a user changes: source, displays playing audio, audio without video.
        internal static bool SameSettings(CUI_DISPLAY_AUDIO_INFO a, CUI_DISPLAY_AUDIO_INFO b)
        {
            return a.dwAudioConfig == b.dwAudioConfig && a.dwAudioPriority == b.dwAudioPriority && a.dwAudioWtVideo == b.dwAudioWtVideo;
        }

        // A copy with its own display array (always three slots), so edits never reach the source.
        private static CUI_DISPLAY_AUDIO_INFO Copy(CUI_DISPLAY_AUDIO_INFO source)
        {
            uint[] displays = new uint[(int)_CUI_DISPLAY_INDEX.MAX_SUPPORTED_DISPLAYS];
            if (source.dwAudioDisplayTopology != null)
            {
                Array.Copy(source.dwAudioDisplayTopology, displays, Math.Min(displays.Length, source.dwAudioDisplayTopology.Length));
            }
            source.dwAudioDisplayTopology = displays;
            return source;
        }
    }
}
