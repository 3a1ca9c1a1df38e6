using NahimicSettingsIPCLib;
using ZaldeNix;
using System;
using System.Windows;
using SR2Infos;
using System.Windows.Controls;

namespace TelneBex
{
    /// <summary>
    /// Interaction logic for BriveriaUiCaptureControl.xaml
    /// </summary>
    public partial class BriveriaUiCaptureControl : UserControl
    {
        public BriveriaUiCaptureControl()
        {
            InitializeComponent();

            // Load associated theme.
            Common.LoadAssociatedTheme(this.Resources);

            // Defaults are written only once. The flag is cleared only after ResetCaptureFx
            // completes, so a failure retries the next time the control is built.
            if (AppSettings.NeedToApplyCaptureDefaultValues)
            {
                // Init Voip default values.
                try
                {
                    ResetCaptureFx();
                    AppSettings.NeedToApplyCaptureDefaultValues = false;
                }
                catch (Exception e)
                {
                    // The failure is logged, and the control still finishes constructing.
                    Logger.Log(e.Message);
                }
            }

            VersionTextBlock.Text = "V" + SR2AssemblyInfos.g_sAssemblyVersion;
        }

        // UI Event Handler
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset Capture Fx
            ResetCaptureFx();
        }

        // Common methods
        private void ResetCaptureFx()
        {
            // Every settings access is bracketed by UseNahimicSettings and ReleaseNahimicSettings.
            // The Reset button writes these same first-run values but leaves the preference flag
            // alone. The writes between BeginBatchWrite and EndBatchWrite are grouped as one
            // batch, which is ended and released even when a write throws.
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.BeginBatchWrite();
            try
            {
                NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NAHIMIC_PRESET_ENABLE_VOIP, true);
                NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(ENahimicSetting.NAHIMIC_PRESET_VOIP_COMPRESSOR_LEVEL, -40.0f);
                NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NAHIMIC_VOIP_InputNoiseGateOnOff, true);
                NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(ENahimicSetting.NAHIMIC_VOIP_InputNoiseGateThreshold, 0.7f);
                NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NAHIMIC_VOIP_ENABLE_ANR, true);
                NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(ENahimicSetting.NAHIMIC_VOIP_ANR_STRENGTH, 0.5f);
            }
            finally
            {
                NahimicSettingsBaseControl.s_NahimicSettings.EndBatchWrite();
                NahimicSettingsBaseControl.ReleaseNahimicSettings();
            }
        }
    }
}
