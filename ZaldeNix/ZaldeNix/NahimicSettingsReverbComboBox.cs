using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    /// <summary>
    /// Chooses a whole-number value of a float setting, such as the reverb type, from the
    /// setting's range.
    /// </summary>
    [TemplatePart(Name = "PART_ComboBox", Type = typeof(ComboBox))]
    public partial class NahimicSettingsReverbComboBox : ObnenexSettingsUserControlBase
    {
        public NahimicSettingsReverbComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a non-null setting of float type counts as valid.
        /// </summary>
        private bool IsSettingValid
        {
            get
            {
                if (this.NSSetting == null)
                {
                    return false;
                }

                EObnenexSettingType settType;
                this.NSSetting.GetType(out settType);
                return settType == EObnenexSettingType.NSST_Float;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            // The items are the whole numbers of the setting's range; filling them is muted so
            // that it writes nothing.
            float defaultFloat, min, max;
            this.NSSetting.GetFloatTraits(out defaultFloat, out min, out max);
            this.IsMuted = true;
            PART_ComboBox.ItemsSource = Enumerable.Range((int)min, (int)max - (int)min + 1).ToList();
            UpdateComboBox();
            this.IsMuted = false;
        }

        private void PART_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsSettingValid || IsMuted || PART_ComboBox.SelectedItem == null)
            {
                return;
            }

            this.NSSetting.SetFloatSetting((int)PART_ComboBox.SelectedItem);
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            if (!IsSettingValid)
            {
                return;
            }

            UpdateComboBox();
        }

        private void UpdateComboBox()
        {
            float value;
            this.NSSetting.GetFloatSetting(out value);
            PART_ComboBox.SelectedItem = (int)Math.Round(value);
        }
    }
}
