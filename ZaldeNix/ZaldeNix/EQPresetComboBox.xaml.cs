using NahimicSettingsIPCLib;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    /// <summary>
    /// Lists the presets of the preset manager, keeps the current one selected and selects the
    /// one that the user picks.
    /// </summary>
    [TemplatePart(Name = "PART_ComboBox", Type = typeof(ComboBox))]
    public partial class EQPresetComboBox : NahimicSettingsBaseControl
    {
        public EQPresetComboBox()
        {
            InitializeComponent();
        }

        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.SubscribeToNSetting();
            PART_ComboBox.ItemsSource = NahimicSettingsUserPresetManager.Instance.Presets;
            PART_ComboBox.SelectedItem = NahimicSettingsUserPresetManager.Instance.CurrentPreset;
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.UnsubscribeFromNSetting();
        }

        /// <summary>
        /// Selecting the current preset again, as Loaded and Notify do, loads nothing.
        /// </summary>
        private void PART_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NSPreset preset = PART_ComboBox.SelectedItem as NSPreset;
            if (preset != null)
            {
                NahimicSettingsUserPresetManager.Instance.SelectPreset(preset, false);
            }
        }

        public override bool IsObserving(ENahimicSetting eSetting)
        {
            return eSetting == ENahimicSetting.ENSSettingCurrPreset;
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            PART_ComboBox.SelectedItem = NahimicSettingsUserPresetManager.Instance.CurrentPreset;
        }
    }
}
