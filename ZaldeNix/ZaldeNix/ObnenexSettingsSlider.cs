/*
 * Binds a WPF slider to a float setting, converting between the setting's own range and the
 * slider's range. On load it reads the setting's traits, picks the slider range, copies the stored
 * value in through UpdateSlider and only then hooks the slider's ValueChanged. User moves convert
 * the slider position back to the setting range in UpdateNSSetting and raise this control's
 * ValueChanged, while Notify refreshes the slider from the store. SettingMinimum and
 * SettingMaximum, filled on load, serve both conversion directions, so neither direction is
 * meaningful before load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    /// <summary>
    /// Logique d'interaction pour ObnenexSettingsSlider.xaml
    /// </summary>
    [TemplatePart(Name = "PART_Slider", Type = typeof(Slider))]
    public partial class ObnenexSettingsSlider : ObnenexSettingsUserControlBase
    {
        /// <summary>
        /// Constructor
        /// </summary> 
        public ObnenexSettingsSlider()
        {
            InitializeComponent();
            // IsBlind stays set from construction until UserControl_Loaded has finished its setup.
            this.IsBlind = true;
        }

        /// <summary>
        /// Minimum Dependency Property
        /// </summary>
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Minimum",
            typeof(double),
            typeof(ObnenexSettingsSlider), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Get/Set Minimum
        /// </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        /// <summary>
        /// Maximum Dependency Property
        /// </summary>
        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Maximum",
            typeof(double),
            typeof(ObnenexSettingsSlider), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Get/Set Maximum
        /// </summary>
        public double Maximum
        {
            get
            {
                return (double)GetValue(MaxProperty);
            }
            set
            {
                SetValue(MaxProperty, value);
            }
        }

        /// <summary>
        /// Value Dependency Property
        /// </summary>
        public static readonly DependencyProperty ValueProperty = 
            DependencyProperty.Register("Value", typeof(double), typeof(ObnenexSettingsSlider));

        /// <summary>
        /// Get/Set Value
        /// </summary>
        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Orientation Dependency Property
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation",
            typeof(Orientation),
            typeof(ObnenexSettingsSlider));

        /// <summary>
        /// Get/Set Orientation
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Slider's value step
        /// </summary>
        public static readonly DependencyProperty ValueStepProperty =
            DependencyProperty.Register("ValueStep",
            typeof(double),
            typeof(ObnenexSettingsSlider), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Get/Set Value's Step
        /// </summary>
        public double ValueStep
        {
            get { return (double)GetValue(ValueStepProperty); }
            set { SetValue(ValueStepProperty, value); }
        }

        /// <summary>
        /// The setting's own range from GetFloatTraits; UpdateSlider and UpdateNSSetting both use
        /// it as one side of the conversion.
        /// </summary>
        private double SettingMinimum;
        private double SettingMaximum;

        /// <summary>
        /// NSSlider value changed event
        /// </summary>
        public event EventHandler ValueChanged;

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
                if (settType != EObnenexSettingType.NSST_Float)
                {
                    return false;
                }

                return true;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            // A positive ValueStep makes the slider snap to ticks: with ValueStep 0.5 the slider
            // only stops at positions 0.5 apart. Zero, the default, leaves it continuous.
            if (this.ValueStep > 0.0f)
            {
                this.PART_Slider.IsSnapToTickEnabled = true;
                this.PART_Slider.TickFrequency = this.ValueStep;
            }

            // Make the UI Value range regarding the setting traits
            float defaultFloat, min, max;
            this.NSSetting.GetFloatTraits(out defaultFloat, out min, out max);
            this.SettingMinimum = min;
            this.SettingMaximum = max;

            // Minimum and Maximum both at their 0.0 default mean no UI range was given, so the
            // setting's range is used. For traits min -10 and max 10 the slider runs from -10 to
            // 10, and the two ranges handed to Scale are then equal. Any other pair, such as 0 to
            // 100, is kept, and the stored value is converted into it.
            if (this.Minimum == this.Maximum && this.Minimum == 0.0f)
            {
                this.Minimum = this.SettingMinimum;
                this.Maximum = this.SettingMaximum;
            }

            PART_Slider.Minimum = this.Minimum;
            PART_Slider.Maximum = this.Maximum;

            this.PART_Slider.Orientation = this.Orientation;

            // The slider's ValueChanged is hooked after UpdateSlider, so setting the initial
            // position cannot reach UpdateNSSetting and write the stored value back.
            this.IsMuted = true;
            UpdateSlider();
            this.PART_Slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(NSSlider_ValueChanged);
            this.IsMuted = false;
            this.IsBlind = false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing ValueChanged drops every outside subscriber, so a control that is loaded
            // again needs its listeners attached again.
            this.PART_Slider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(NSSlider_ValueChanged);
            this.ValueChanged = null;
        }

        private void NSSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            // Every slider change after load passes through here, including those UpdateSlider
            // makes from Notify. The write is skipped only while IsMuted is set, and ValueChanged
            // is raised with this control as sender.
            UpdateNSSetting();

            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, e);
            }
        }

        /// <summary>
        /// NSetting notification callback
        /// </summary>
        /// <param name="eSetting"></param>
        public override void Notify(ENahimicSetting eSetting)
        {
            if (!IsSettingValid)
            {
                return;
            }

            // Notify raises IsBlind, not IsMuted, around the refresh, so the slider change it
            // causes still reaches NSSlider_ValueChanged and UpdateNSSetting.
            this.IsBlind = true;
            
            UpdateSlider();

            this.IsBlind = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Slider slider = GetTemplateChild("PART_Slider") as Slider;
            if (slider != null)
            {
                this.PART_Slider = slider;
            }
        }

        /// <summary>
        /// Reads the stored float and converts it from SettingMinimum..SettingMaximum into the
        /// slider's current Minimum..Maximum before assigning it.
        /// </summary>
        private void UpdateSlider()
        {
            float value;
            this.NSSetting.GetFloatSetting(out value);
            double scaledValue = ObnenexSettingsUtils.Scale(value, this.SettingMinimum, this.SettingMaximum,
                                                     this.PART_Slider.Minimum, this.PART_Slider.Maximum);

            this.PART_Slider.Value = scaledValue;
        }

        private void UpdateNSSetting()
        {
            if (IsMuted)
            {
                return;
            }

            // The reverse of UpdateSlider: the slider position is converted from the slider range
            // back to the setting range, then narrowed to float because the setting stores a
            // float.
            float setValue = (float)ObnenexSettingsUtils.Scale(PART_Slider.Value, PART_Slider.Minimum, PART_Slider.Maximum,
                                        this.SettingMinimum, this.SettingMaximum);
            this.NSSetting.SetFloatSetting(setValue);
        }
    }
}
