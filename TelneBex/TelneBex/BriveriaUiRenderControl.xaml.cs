/*
 * Runs the render settings panel. On first construction it loads a stored render profile and
 * clears the preference flag. It then applies the hardware theme, prepares a player for a
 * demo-sound test, and points the preset manager at its default and user folders. The reverb
 * accessors and the surround toggle handlers each wrap one setting read or write between
 * UseNahimicSettings and ReleaseNahimicSettings. Two buttons swap the main grid and the custom EQ
 * grid.
 */
using ZaldeNix;
using System;
using System.IO;
using System.Windows;
using SR2Infos;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using NahimicSettingsIPCLib;

namespace TelneBex
{
    /// <summary>
    /// Interaction logic for BriveriaUiRenderControl.xaml
    /// </summary>
    public partial class BriveriaUiRenderControl : UserControl
    {
        private NahimicAudioPlayer _audioPlayer;
        private string _audioFilePath;
        /// <summary>
        /// Tracks whether a test is playing, and so whether a Test click stops or starts playback.
        /// It is cleared by a stop click, a failed start or AudioStopped.
        /// </summary>
        private bool _bIsAudioTestPlaying;

        public BriveriaUiRenderControl()
        {
            // Set BRIVERIA custom render default profile.

            if (AppSettings.NeedToApplyRenderDefaultProfile) {
                // Runs before InitializeComponent and catches nothing, so an exception here stops
                // construction and leaves the flag set for the next attempt; the settings are
                // released either way.
                NahimicSettingsBaseControl.UseNahimicSettings();
                try
                {
                    NahimicSettingsBaseControl.s_NahimicSettings.LoadProfile(2);
                }
                finally
                {
                    NahimicSettingsBaseControl.ReleaseNahimicSettings();
                }

                AppSettings.NeedToApplyRenderDefaultProfile = false;
            }

            // InitializeComponent must come before the theme load and before any use of TestButton
            // or VersionTextBlock, since those named fields are assigned by it.
            InitializeComponent();


            // Load associated theme.
            Common.LoadAssociatedTheme(this.Resources);

            try
            {
                // Audio player for audio tests.
                _audioPlayer = new NahimicAudioPlayer();

                // Register for media finished.
                _audioPlayer.AudioStopped += AudioPlayer_AudioStopped;

                // Audio test hasn't been started.
                _bIsAudioTestPlaying = false;

                // Get audio file path.
                _audioFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // The result is <Program
                // Files>\BRIVERIATeKcomputer.Inc\SR2\UserInterface\Resources\Sounds\sonicstudiodemo.wav.
                // For a 32-bit process on 64-bit Windows, ProgramFiles resolves to the x86 folder.
                _audioFilePath += "\\" + "BRIVERIATeKcomputer.Inc";
                _audioFilePath += "\\" + "SR2";
                _audioFilePath += "\\" + "UserInterface" + "\\" + "Resources" + "\\" + "Sounds" + "\\" + "sonicstudiodemo.wav";
                // A missing demo file disables Test up front. An exception anywhere above is only
                // logged and leaves the button enabled.
                if (!File.Exists(_audioFilePath))
                {
                    TestButton.IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message);
            }

            // Preset folders: the shipped presets beside the demo sound, the user's in the logs
            // directory.
            string presetDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            presetDirectory += "\\" + "BRIVERIATeKcomputer.Inc";
            presetDirectory += "\\" + "SR2";
            presetDirectory += "\\" + "UserInterface" + "\\" + "Resources" + "\\" + "Presets";
            NahimicSettingsUserPresetManager.Instance.NSDefaultPresetDirectory = presetDirectory;
            // User presets share the per-version folder with the log and preference files.
            NahimicSettingsUserPresetManager.Instance.NSPresetDirectory = Common.tempFolderPath;

            VersionTextBlock.Text = "V" + SR2AssemblyInfos.g_sAssemblyVersion;
        }

        // IPC Accessors
        public void SetReverbState(bool state)
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            // Each accessor acquires and releases the settings per call, so callers need no prior
            // setup and may call in any order.
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NAHIMIC_SETTING_ENABLE_REVERB, state);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }

        public bool GetReverbState()
        {
            bool result;
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.GetBoolSetting(ENahimicSetting.NAHIMIC_SETTING_ENABLE_REVERB, out result);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            return result;
        }

        public void RegisterReverbStateCallback(ReverbStateDelegate ReverbStateCallback)
        {
            // Hands the callback straight to the child user profile control; this control keeps no
            // reference to it.
            this.UserProfileControl.RegisterReverbStateCallback(ReverbStateCallback);
        }

        // UI Event handlers
        private void AudioPlayer_AudioStopped(object sender, EventArgs e)
        {
            _bIsAudioTestPlaying = false;
            // Unchecks the toggle so its visual state follows playback that has ended.
            TestButton.IsChecked = false;
        }
        private void AudioTestButton_Click(object sender, RoutedEventArgs e)
        {
            if (_bIsAudioTestPlaying)
            {
                // Stop playing.
                _audioPlayer.Stop();
                _bIsAudioTestPlaying = false;
            }
            else
            {
                // Start playing.
                try
                {
                    // Load runs on every start, so the file is reread each time. A failure in Load
                    // or Play unchecks the toggle and leaves the state idle.
                    _audioPlayer.Load(_audioFilePath);
                    _audioPlayer.Play();
                    _bIsAudioTestPlaying = true;
                    TestButton.IsChecked = true;
                }
                catch
                {
                    _bIsAudioTestPlaying = false;
                    TestButton.IsChecked = false;
                }
            }
        }

        private void OpenCustomEQButton_Click(object sender, RoutedEventArgs e)
        {
            // Hidden, not Collapsed, keeps the main grid's layout space reserved while the EQ grid
            // shows.
            MainGrid.Visibility = Visibility.Hidden;
            CustomEQGrid.Visibility = Visibility.Visible;
        }

        private void EQValidation_Click(object sender, RoutedEventArgs e)
        {
            MainGrid.Visibility = Visibility.Visible;
            // Validation only returns to the main view; no EQ values are read or written here.
            CustomEQGrid.Visibility = Visibility.Hidden;
        }

        private void VirtualSurroundOnOff_Checked(object sender, EventArgs e)
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NAHIMIC_PRESET_ENABLE_VIRTUAL71_OR_CRYSTALIZER, true);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }

        private void VirtualSurroundOnOff_Unchecked(object sender, EventArgs e)
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NAHIMIC_PRESET_ENABLE_VIRTUAL71_OR_CRYSTALIZER, false);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }
    }
}
