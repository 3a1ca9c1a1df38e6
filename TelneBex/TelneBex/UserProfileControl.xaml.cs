using System;

using System.Windows;
using System.Windows.Controls;
using ZaldeNix;
using Microsoft.Win32;
using NahimicSettingsIPCLib;
using System.Linq;

namespace TelneBex
{
    /// <summary>
    /// Represents a user profile, given by its name and its Id.
    /// SUPPORTED_SETTINGS lists the settings a profile holds.
    /// </summary>
    public class BriveriaUserProfile
    {
        /// <summary>
        /// The list names eStudioID twice; lookups only test membership, so the repeat changes
        /// nothing there, but the whole array is also handed to LoadParameters and SaveParameters
        /// as given.
        /// </summary>
        public static readonly ENahimicSetting[] SUPPORTED_SETTINGS = {
            ENahimicSetting.eStudioID,
            ENahimicSetting.eEQPremixGain,
            ENahimicSetting.eApplyDolbyProcessing,
            ENahimicSetting.eApplySR2Processing,
            ENahimicSetting.eApplyConvolverProcessing,
            ENahimicSetting.eApplyConvolverOnHp,
            ENahimicSetting.eTargetMicrophoneID,
            ENahimicSetting.eStudioID,
            ENahimicSetting.eEQPostmixGain,
            ENahimicSetting.eReverbChoice,
            ENahimicSetting.eReverbPredelayGain,
            ENahimicSetting.eReverbRoomSizeGain,
            ENahimicSetting.eReverbRTGain,
            ENahimicSetting.eGlobalSonicMapperCenter,
            ENahimicSetting.eGlobalSonicMapperFront,
            ENahimicSetting.eGlobalSonicMapperOverhead,
            ENahimicSetting.eGlobalSonicMapperRear,
            ENahimicSetting.eGlobalSonicMapperSide,
            ENahimicSetting.eSMBeam0Center,
            ENahimicSetting.eSMBeam0Front,
            ENahimicSetting.eSMBeam0Overhead,
            ENahimicSetting.eSMBeam0Rear,
            ENahimicSetting.eSMBeam0Side
            };

        /// <summary>
        /// True when a change to eSetting should be written back into the selected profile, and
        /// when a profile file should carry it.
        /// </summary>
        public static bool SupportSetting(ENahimicSetting eSetting)
        {
            // Linear scan over about two dozen entries, run on every setting notification.
            return SUPPORTED_SETTINGS.Contains(eSetting);
        }

        public string ProfileName { get; set; }

        public int ProfileId { get; set; }

        public override string ToString()
        {
            return ProfileName;
        }        
    }
    
    /// <summary>
    /// Interaction logic for UserProfileControl.xaml
    /// </summary>

    /// <summary>
    /// Delegate function for Enable or disable Reverb
    /// </summary>
    public delegate void ReverbStateDelegate(bool bState);

    public partial class UserProfileControl : NahimicSettingsBaseControl
    {
        /// <summary>
        /// flag, true for when loading profile is disabled
        /// </summary>
        private bool _bProfileLoadingDisabled = false;
        /// <summary>
        /// Reverb State Callback
        /// </summary>
        private ReverbStateDelegate _reverbStateCallback;

        /// <summary>
        /// constructor, accept all setting
        /// </summary>
        public UserProfileControl()
        {
            // Set before InitializeComponent so that the control receives every setting;
            // IsObserving then narrows the set to SUPPORTED_SETTINGS.
            IsAcceptAllSettings = true;

            InitializeComponent();
        }

        /// <summary>
        /// Register callback for Reverb
        /// </summary>
        /// <param name="ReverbStateCallback"></param>
        public void RegisterReverbStateCallback(ReverbStateDelegate ReverbStateCallback)
        {
            _reverbStateCallback = ReverbStateCallback;
        }

        /// <summary>
        /// callback for UserControl loading
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribes before reading eUsedProfile, so a change made while the selection is
            // being restored still reaches Notify.
            SubscribeToNSetting();

            String sCurrentProfile = "";
            UseNahimicSettings();
            // The stored value is a file name such as "Music.nsx", not a list entry name, so it
            // goes through GetIdFromName.
            s_NahimicSettings.GetStringSetting(ENahimicSetting.eUsedProfile, out sCurrentProfile);
            ReleaseNahimicSettings();

            // An unknown or empty name maps to 1, so the Custom entry is selected.
            int nCurrentProfileId = GetIdFromName(sCurrentProfile);

            // Update content to select Profile
            foreach (ListBoxItem item in PART_UserProfileListBox.Items)
            {
                BriveriaUserProfile profile = (BriveriaUserProfile)item.Content;
                if (profile.ProfileId == nCurrentProfileId)
                {
                    // Suppresses the SelectionChanged handler, so restoring the current preset
                    // does not call LoadProfile and reload the settings it came from.
                    _bProfileLoadingDisabled = true;
                    PART_UserProfileListBox.SelectedItem = item;
                    _bProfileLoadingDisabled = false;
                }
            }
        }

        /// <summary>
        /// Callback to unload the control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromNSetting();
        }

        /// <summary>
        /// Return the Id of the profile given by its name
        /// </summary>
        /// <param name="profileName">the profile name</param>
        /// <returns>the profile Id</returns>
        private int GetIdFromName(string profileName)
        {
            // Ids must match the ProfileId values in the XAML: Communication 0, Flat and Custom 1,
            // Gaming 2, Movies 3, Music 4. "Flat.nsx" and any unknown name share id 1.
            switch (profileName)
            {
                case "Gaming.nsx":
                    return 2;
                case "Music.nsx":
                    return 4;
                case "Movies.nsx":
                    return 3;
                case "Flat.nsx":
                    return 1;
                case "Communication.nsx":
                    return 0;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Return the current selected profile
        /// </summary>
        /// <returns>the current profile</returns>
        private BriveriaUserProfile GetCurrentProfile()
        {
            // Returns null when nothing is selected, for example before UserControl_Loaded has run
            // or when no list entry matched.
            ListBoxItem item = (ListBoxItem)PART_UserProfileListBox.SelectedItem;
            if (item == null)
                return null;
            BriveriaUserProfile profile = (BriveriaUserProfile)item.Content;
            return profile;
        }

        /// <summary>
        /// Callback for selection changed in Profiles list box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_UserProfileListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null)
                return;

            // Set only while UserControl_Loaded selects the stored preset.
            if (_bProfileLoadingDisabled)
                return;

            BriveriaUserProfile profile = GetCurrentProfile();

            if (profile == null)
                return;

            UseNahimicSettings();
            // Loading a profile changes settings, which may come back through Notify and save into
            // the same profile.
            s_NahimicSettings.LoadProfile(profile.ProfileId);
            ReleaseNahimicSettings();
        }

        /// <summary>
        /// Observe setting status in preset config
        /// </summary>
        /// <param name="eSetting"></param>
        /// <returns></returns>
        public override bool IsObserving(ENahimicSetting eSetting)
        {
            return BriveriaUserProfile.SupportSetting(eSetting);
        }

        /// <summary>
        /// Notify for a modified setting
        /// </summary>
        /// <param name="eSetting">The modified setting</param>
        public override void Notify(ENahimicSetting eSetting)
        {
            // Every change to a listed setting immediately saves the whole selected profile.
            if (BriveriaUserProfile.SupportSetting(eSetting) == true)
            {
                // With no selection there is no profile to save into.
                BriveriaUserProfile profile = GetCurrentProfile();
                UseNahimicSettings();
                try
                {
                    if (profile != null)
                        s_NahimicSettings.SaveProfile(profile.ProfileId);

                    // Only the eApplySR2Processing switch is forwarded, read back from the settings
                    // after the save.
                    if (_reverbStateCallback != null && eSetting == ENahimicSetting.eApplySR2Processing)
                    {
                        bool bValue = false;
                        s_NahimicSettings.GetBoolSetting(eSetting, out bValue);
                        _reverbStateCallback(bValue);
                    }
                }
                finally
                {
                    // Also runs when SaveProfile or the callback throws.
                    ReleaseNahimicSettings();
                }
            }
        }

        /// <summary>
        /// Callback for button Reset Profile
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected profile; with none, nothing is reset.
            BriveriaUserProfile profile = GetCurrentProfile();
            if (profile == null)
                return;
            UseNahimicSettings();
            s_NahimicSettings.ResetProfile(profile.ProfileId);
            ReleaseNahimicSettings();
        }

        /// <summary>
        /// Callback for button "Import Profile"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            try
            {
                String sProfileStringFilterPromptFormat = "Sonic Studio Profile";
                // The filter is "label|pattern". The catch below is a fallback that drops the
                // label and keeps only the pattern.
                openFile.Filter = sProfileStringFilterPromptFormat + "|*.sonicprofile";
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                openFile.Filter = "*.sonicprofile";
            }
            openFile.Multiselect = false;

            bool? dialogResult = openFile.ShowDialog();
            if (dialogResult == true)
            {
                string sFilename = openFile.FileName;
                BriveriaUserProfile profile = GetCurrentProfile();
                // With no selected profile to save into, nothing is loaded.
                if (profile == null)
                    return;
                UseNahimicSettings();
                // Only SUPPORTED_SETTINGS are read from the file; the result is then saved into
                // the selected profile, overwriting it.
                s_NahimicSettings.LoadParameters(sFilename, BriveriaUserProfile.SUPPORTED_SETTINGS);
                s_NahimicSettings.SaveProfile(profile.ProfileId);
                ReleaseNahimicSettings();
            }
        }

        /// <summary>
        /// Callback for button "ExportProfile"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFile = new SaveFileDialog();

            BriveriaUserProfile profile = GetCurrentProfile();
            // Export, like Import and Reset, is skipped when no profile is selected.
            if (profile == null)
                return;
            // Uses the display name, such as "Movie", as the suggested file name; DefaultExt adds
            // ".sonicprofile".
            saveFile.FileName = profile.ProfileName;
            saveFile.DefaultExt = ".sonicprofile";
            try
            {
                string sTextProfileStringFilterPromptFormat = "Sonic Studio Profile";
                saveFile.Filter = sTextProfileStringFilterPromptFormat + "|*.sonicprofile";
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                saveFile.Filter = "*.sonicprofile";
            }
            saveFile.OverwritePrompt = true;
            saveFile.ValidateNames = true;

            bool? dialogResult = saveFile.ShowDialog();
            if (dialogResult == true)
            {
                try
                {
                    UseNahimicSettings();
                    // A failure is shown to the user, and the settings are released either way.
                    s_NahimicSettings.SaveParameters(saveFile.FileName, BriveriaUserProfile.SUPPORTED_SETTINGS);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    ReleaseNahimicSettings();
                }
            }
        }
    }
}
