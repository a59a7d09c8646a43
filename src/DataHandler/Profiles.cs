/*
 * Saves, loads and compares display profiles, each kept as one XML file per name in a folder that
 * defaults to GfxUI\Profiles under the user's application data. A name with no file falls back to
 * the state the driver has applied now, read through the shared data handler. GetProfileData pads
 * the loaded arrays to the driver's display count so callers can index every slot.
 * CompareProfileData checks only the features in its mask, using Utils.CompareTopology for
 * topology and a two-way membership test for colour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using igfxDHLib;

namespace GfxUI.DataHandler
{
    public static class Settings
    {
        public static string GetAppName()
        {
            return "Graphics Control Panel";
        }
    }

    /// <summary>
    /// Display profiles: one XML file (_CUI_PROFILE_DATA through XmlSerializer) per profile in
    /// ProfileFolder, named after the escaped profile name.
    /// </summary>
    public static class Profiles
    {
        /// <summary>
        /// Bit values shared by the mask of CompareProfileData and the dwFeatureMask that
        /// CurrentState sets.
        /// </summary>
        private const uint DisplayFeature = 1, ColorFeature = 2, AudioFeature = 8;
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(_CUI_PROFILE_DATA));
        private static string profileFolder;

        public static string ProfileFolder
        {
            get
            {
                // Built again on each read while no folder has been set; setting null brings the
                // default back.
                return profileFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GfxUI", "Profiles");
            }
            set { profileFolder = value; }
        }

        /// <summary>
        /// Reads the saved profile. A name without a saved file (the current settings among them)
        /// gets the driver's applied state: topology, the colour the driver holds now for each
        /// display of the applied configuration and audio, with dwFeatureMask 1 | 2 | 8.
        /// </summary>
        public static void GetProfileData(string profileName, ref _CUI_PROFILE_DATA data)
        {
            string file = FileOf(profileName);
            if (File.Exists(file))
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    data = (_CUI_PROFILE_DATA)serializer.Deserialize(stream);
                }
            }
            else
            {
                data = CurrentState();
            }
            // pathInfo grows to at least the display count but keeps a longer array, while the
            // colour and audio arrays become exactly that count. For example, a file with two
            // colour entries gets default entries in the other slots. A null array becomes a new
            // one of the target length.
            int max = (int)_CUI_DISPLAY_INDEX.MAX_SUPPORTED_DISPLAYS;
            Array.Resize(ref data.DisplayInfo.Topology.pathInfo, Math.Max(max, data.DisplayInfo.Topology.pathInfo == null ? 0 : data.DisplayInfo.Topology.pathInfo.Length));
            Array.Resize(ref data.DisplayInfo.ColorInfo, max);
            Array.Resize(ref data.AudioInfo.DisplayAudio.dwAudioDisplayTopology, max);
        }

        public static void SaveProfileData(string profileName, ref _CUI_PROFILE_DATA data)
        {
            // File.Create fails if the folder is missing, so it is made first on the first save;
            // an existing folder is left as it is.
            Directory.CreateDirectory(ProfileFolder);
            // Overwrites any saved profile of the same name.
            using (FileStream stream = File.Create(FileOf(profileName)))
            {
                serializer.Serialize(stream, data);
            }
        }

        public static List<string> GetProfileNames()
        {
            if (!Directory.Exists(ProfileFolder))
            {
                return new List<string>();
            }
            // Lists every .xml file in the folder, turning each file name back into a profile name
            // and sorting the names case-insensitively.
            return Directory.GetFiles(ProfileFolder, "*.xml").Select(f => Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(f)))
                .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>Compares the features in featureMask: 1 display topology, 2 colour, 8 audio settings.</summary>
        public static bool CompareProfileData(ref _CUI_PROFILE_DATA a, ref _CUI_PROFILE_DATA b, uint featureMask)
        {
            if ((featureMask & DisplayFeature) != 0 && !Utils.CompareTopology(a.DisplayInfo.Topology, b.DisplayInfo.Topology, true, true))
            {
                return false;
            }
            // SameColors is one-way, so it runs both ways: a colour found only in b would pass the
            // a-to-b check alone.
            if ((featureMask & ColorFeature) != 0 && !(SameColors(a.DisplayInfo.ColorInfo, b.DisplayInfo.ColorInfo) && SameColors(b.DisplayInfo.ColorInfo, a.DisplayInfo.ColorInfo)))
            {
                return false;
            }
            return (featureMask & AudioFeature) == 0 || DisplayAudio.SameSettings(a.AudioInfo.DisplayAudio, b.AudioInfo.DisplayAudio);
        }

        // Every display's colour in a has the same values in b.
        private static bool SameColors(_CUI_COLOR_INFO[] a, _CUI_COLOR_INFO[] b)
        {
            // A null array counts as empty, and Contains needs the whole entry to match, device ID
            // included.
            foreach (_CUI_COLOR_INFO color in a ?? new _CUI_COLOR_INFO[0])
            {
                // A zero device ID marks an empty slot, so padding slots never make profiles
                // differ.
                if (color.ulDeviceID != 0 && (b == null || !b.Contains(color)))
                {
                    return false;
                }
            }
            return true;
        }

        private static _CUI_PROFILE_DATA CurrentState()
        {
            _CUI_PROFILE_DATA data = new _CUI_PROFILE_DATA();
            CUI_GET_CURRCONFIG_ARGS config = new CUI_GET_CURRCONFIG_ARGS();
            DisplayConfig.GetCurrentConfig(ref config);
            data.DisplayInfo.Topology = config.systemTopology;
            data.DisplayInfo.ColorInfo = new _CUI_COLOR_INFO[(int)_CUI_DISPLAY_INDEX.MAX_SUPPORTED_DISPLAYS];
            // Bounded by both the path count and the slot count, so a topology with more paths
            // than slots cannot overrun ColorInfo.
            for (int i = 0; i < config.systemTopology.dwNumOfPaths && i < data.DisplayInfo.ColorInfo.Length; i++)
            {
                // Colour entry i carries the target ID of path i before get_ColorInfo fills it.
                data.DisplayInfo.ColorInfo[i].ulDeviceID = config.systemTopology.pathInfo[i].dwTargetId;
                IgfxDH.DataHandler.get_ColorInfo(ref data.DisplayInfo.ColorInfo[i]);
            }
            IgfxDH.DataHandler.get_AudioInfo(ref data.AudioInfo.DisplayAudio);
            // A profile built from the current state holds all three features.
            data.Settings.dwFeatureMask = DisplayFeature | ColorFeature | AudioFeature;
            return data;
        }

        private static string FileOf(string profileName)
        {
            // Escaping lets any name serve as a file name; "My/Profile" becomes
            // "My%2FProfile.xml", and GetProfileNames reverses it.
            return Path.Combine(ProfileFolder, Uri.EscapeDataString(profileName) + ".xml");
        }
    }

    public static class Utils
    {
        /// <summary>
        /// Same op mode, path count and displays per path. compareModes adds each path's mode
        /// (size, refresh rate, scan order, depth, rotation, scaling) and desktop position;
        /// compareCollage adds the collage settings (enable, layout, bezel correction and values).
        /// </summary>
        public static bool CompareTopology(CUI_SYSTEM_TOPOLOGY a, CUI_SYSTEM_TOPOLOGY b, bool compareModes, bool compareCollage)
        {
            if (a.dwNumOfPaths != b.dwNumOfPaths || a.dwOpMode != b.dwOpMode)
            {
                return false;
            }
            for (int i = 0; i < a.dwNumOfPaths; i++)
            {
                // A missing or short pathInfo counts as a difference instead of throwing.
                if (a.pathInfo == null || b.pathInfo == null || i >= a.pathInfo.Length || i >= b.pathInfo.Length)
                {
                    return false;
                }
                CUI_PATH_INFO p = a.pathInfo[i], q = b.pathInfo[i];
                if (p.dwTargetId != q.dwTargetId)
                {
                    return false;
                }
                CUI_MODE_INFO m = p.modeInfo, n = q.modeInfo;
                // Scaling compensation is compared through the current compensation of each path's
                // mode.
                CUI_COMPENSATION c = m.systemCompensation.stCurrentCompensation, d = n.systemCompensation.stCurrentCompensation;
                if (compareModes && (m.wSourceX != n.wSourceX || m.wSourceY != n.wSourceY || m.wRefreshRate != n.wRefreshRate
                    || m.bIsProgressive != n.bIsProgressive || m.wColorBPP != n.wColorBPP || m.wRotation != n.wRotation
                    || c.wCompensation != d.wCompensation || c.wCustomX != d.wCustomX || c.wCustomY != d.wCustomY
                    || p.overrideScaling != q.overrideScaling || p.iLeft != q.iLeft || p.iTop != q.iTop))
                {
                    return false;
                }
            }
            CUI_COLLAGE_CONFIG x = a.collageConfig, y = b.collageConfig;
            // Null bezel arrays count as empty, so null and empty are equal; otherwise the values
            // must match element by element in order.
            return !compareCollage || (x.dwEnableCollageMode == y.dwEnableCollageMode && x.dwCollageLayout == y.dwCollageLayout
                && x.dwEnableBezelCorrection == y.dwEnableBezelCorrection
                && (x.bezelValues ?? new _CUI_BEZEL_VALUES[0]).SequenceEqual(y.bezelValues ?? new _CUI_BEZEL_VALUES[0]));
        }
    }
}
