using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GfxUI.CustomControls;
using MetroIntelGenericUIFramework.Common;

namespace GfxUI
{
    /// <summary>
    /// Display profiles as the profile combos show them: the current settings entry (the one
    /// preset the program has: a system profile made from the applied settings) and the
    /// profiles the user saved.
    /// </summary>
    public static class ProfileUtils
    {
        public static string CurrentSettingsName
        {
            get { return Display.Utils.LoadResource("ProfileComboDefault"); }
        }

        public static bool IsCurrentSettings(string profileName)
        {
            return profileName == CurrentSettingsName;
        }

        public static bool IsPresetProfile(string profileName)
        {
            return IsCurrentSettings(profileName);
        }

        public static bool IsUserProfile(string profileName)
        {
            return !IsPresetProfile(profileName) && DataHandler.Profiles.GetProfileNames().Contains(profileName);
        }

        /// <summary>
        /// Fills the combo with the current settings entry and the user's profiles; it is editable
        /// so that a new profile can be named in it.
        /// </summary>
        public static void InitializeProfileCombobox(ref ComboBox combo, bool selectCurrentSettings)
        {
            combo.IsEditable = true;
            combo.Items.Clear();
            combo.Items.Add(CurrentSettingsName);
            foreach (string name in DataHandler.Profiles.GetProfileNames())
            {
                if (!IsPresetProfile(name))
                {
                    combo.Items.Add(name);
                }
            }
        }

        /// <summary>
        /// Saves data under the name typed in the combo, marked as holding featureMask's data.
        /// Empty and preset names are refused; overwriting a user profile is asked first when
        /// confirmOverwrite is set. The name joins the combo's items. Returns the name, or "" when
        /// nothing was saved.
        /// </summary>
        public static string Save(ref ComboBox combo, ref igfxDHLib._CUI_PROFILE_DATA data, DependencyObject owner, uint featureMask, bool confirmOverwrite, bool selectSaved)
        {
            string name = (combo.Text ?? "").Trim();
            if (name.Length == 0 || IsPresetProfile(name))
            {
                return "";
            }
            if (confirmOverwrite && IsUserProfile(name)
                && GfxMessageBoxResult.Yes != Ask(owner, name + Display.Utils.LoadResource("SingleColon") + Display.Utils.LoadResource("Overwrite?")))
            {
                return "";
            }
            data.Settings.dwFeatureMask = featureMask;
            DataHandler.Profiles.SaveProfileData(name, ref data);
            if (!combo.Items.Contains(name))
            {
                combo.Items.Add(name);
            }
            return name;
        }

        /// <summary>
        /// True when none of featureMask's features had to be approximated for this system;
        /// otherwise the user decides.
        /// </summary>
        public static bool CanProceedWithApproximatedData(ref igfxDHLib.CUI_PROFILE_SETTINGS settings, uint featureMask, DependencyObject owner)
        {
            return (settings.dwApproximatedMask & featureMask) == 0
                || GfxMessageBoxResult.Yes == Ask(owner, Display.Utils.LoadResource("ProfileApproximatedData"));
        }

        public static bool IsFeatureDataPresentInProfile(ref igfxDHLib._CUI_PROFILE_DATA data, uint feature)
        {
            return (data.Settings.dwFeatureMask & feature) != 0;
        }

        private static GfxMessageBoxResult Ask(DependencyObject owner, string message)
        {
            return GfxMessageBoxControl.ShowDialogMe(owner, WindowStartupLocation.CenterOwner, message, DataHandler.Settings.GetAppName(),
                GfxMessageBoxImage.Question, GfxMessageBoxButton.YesNo,
                new List<string> { Display.Utils.LoadResource("Yes"), Display.Utils.LoadResource("No") });
        }
    }
}
