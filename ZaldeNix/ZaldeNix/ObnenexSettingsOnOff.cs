/*
 * Binds a WPF check box to a boolean setting in both directions. On load it reads the stored value
 * into the box and State, then hooks the box's Checked and Unchecked events, so user toggles write
 * back through UpdateNSSetting and are re-raised as this control's events. Notify pulls the stored
 * value into the box with IsMuted raised, so the resulting box event does not write it back. Every
 * entry point first checks IsSettingValid, so a missing or non-boolean setting leaves the control
 * inert.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    /// <summary>
    /// Logique d'interaction pour ObnenexSettingsOnOff.xaml
    /// </summary>
    [TemplatePart(Name = "PART_CheckBox", Type = typeof(CheckBox))]
    public partial class ObnenexSettingsOnOff : ObnenexSettingsUserControlBase
    {
        /// <summary>
        /// State Dependency Property
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(bool),
             typeof(ObnenexSettingsOnOff));

        /// <summary>
        /// Event Checked
        /// </summary>
        public event EventHandler Checked;
        /// <summary>
        /// Event Unchecked
        /// </summary>
        public event EventHandler Unchecked;

        /// <summary>
        /// Get/Set the control's state
        /// </summary>
        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ObnenexSettingsOnOff()
        {
            InitializeComponent();
        }

        /// <summary>
        /// IsMuted is raised while the initial value is copied in, but the handlers are attached
        /// only afterwards, so this assignment raises neither Checked nor Unchecked on this
        /// control.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            this.IsMuted = true;

            bool state;
            this.NSSetting.GetBoolSetting(out state);
            this.PART_CheckBox.IsChecked = state;
            this.State = state;

            this.PART_CheckBox.Checked += new RoutedEventHandler(PART_CheckBox_Checked);
            this.PART_CheckBox.Unchecked += new RoutedEventHandler(PART_CheckBox_Unchecked);

            this.IsMuted = false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            // Removing freshly created delegates works because delegate equality compares target
            // and method, so these detach the handlers added in UserControl_Loaded.
            this.PART_CheckBox.Checked -= new RoutedEventHandler(PART_CheckBox_Checked);
            this.PART_CheckBox.Unchecked -= new RoutedEventHandler(PART_CheckBox_Unchecked);
        }

        private void PART_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            // The setting is written before State changes and before subscribers hear of it, so a
            // handler reading the setting sees the new value. When the toggle came from
            // UpdateCheckBox, IsMuted makes UpdateNSSetting skip the write, but State and the
            // Checked event still follow.
            UpdateNSSetting();
            this.State = true;
            // Push event
            if (this.Checked != null)
            {
                this.Checked(sender, e);
            }
        }

        private void PART_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            UpdateNSSetting();
            this.State = false;
            // Push event
            if (this.Unchecked != null)
            {
                this.Unchecked(sender, e);
            }
        }

        /// <summary>
        /// Notification callback from Obnenex Settings
        /// </summary>
        /// <param name="eSetting"></param>
        public override void Notify(ENahimicSetting eSetting)
        {
            if (!IsSettingValid)
            {
                return;
            }

            UpdateCheckBox();
        }

        /// <summary>
        /// Re-queried on each call: false when no setting is attached or its type is not NSST_Bool,
        /// which makes every handler and Notify return early.
        /// </summary>
        private bool IsSettingValid
        {
            get
            {
                if (this.NSSetting == null)
                {
                    return false;
                }

                // Make sure this setting is the right type!
                EObnenexSettingType settType;
                this.NSSetting.GetType(out settType);
                if (settType != EObnenexSettingType.NSST_Bool)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Reads the stored value first and writes only on a difference, so a box that already
        /// matches the store causes no write. IsChecked.Value needs a two-state box, because a null
        /// IsChecked throws here.
        /// </summary>
        private void UpdateNSSetting()
        {
            if (IsMuted)
            {
                return;
            }

            bool state;
            this.NSSetting.GetBoolSetting(out state);
            if (state != this.PART_CheckBox.IsChecked.Value)
            {
                this.NSSetting.SetBoolSetting(this.PART_CheckBox.IsChecked.Value);
            }
        }

        /// <summary>
        /// Changes the box only when it disagrees with the store, and the brief IsMuted window
        /// keeps the box's own Checked or Unchecked handler from writing the same value back.
        /// </summary>
        private void UpdateCheckBox()
        {
            bool check = this.PART_CheckBox.IsChecked.Value;

            bool state;
            this.NSSetting.GetBoolSetting(out state);
            if (check != state)
            {
                this.IsMuted = true;
                this.PART_CheckBox.IsChecked = state;
                this.IsMuted = false;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // When the template has no CheckBox named PART_CheckBox, the field keeps whatever it
            // already holds.
            CheckBox checkbox = GetTemplateChild("PART_CheckBox") as CheckBox;
            if (checkbox != null)
            {
                this.PART_CheckBox = checkbox;
            }
        }
    }
}
