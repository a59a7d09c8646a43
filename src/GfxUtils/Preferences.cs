using System;
using System.Globalization;
using System.IO;

namespace GfxUtils
{
    public struct PreferencesInfo
    {
        /// <summary>1: open the on-screen keyboard when an editable text box is touched.</summary>
        public uint bShowVirtualKeyBorad;
    }

    /// <summary>
    /// User preferences, read from Preferences.ini in the program's application-data folder
    /// (lines "name=value"); a missing file or line keeps the default (0).
    /// </summary>
    public class Preferences
    {
        public PreferencesInfo PrefInfo;

        public void GetPreferences()
        {
            PrefInfo = new PreferencesInfo();
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GfxUI", "Preferences.ini");
            if (!File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                string[] pair = line.Split('=');
                uint value;
                if (pair.Length == 2 && pair[0].Trim().Equals("ShowVirtualKeyboard", StringComparison.OrdinalIgnoreCase)
                    && uint.TryParse(pair[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                {
                    PrefInfo.bShowVirtualKeyBorad = value;
                }
            }
        }

        public bool IsOsWin8AndAbove()
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version >= new Version(6, 2);
        }
    }

    public static class CUIString
    {
        public static uint SystemDefaultLCID
        {
            get { return (uint)CultureInfo.InstalledUICulture.LCID; }
        }
    }
}
