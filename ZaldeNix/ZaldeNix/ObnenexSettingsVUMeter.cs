/*
 * Shows the live energy level of an audio device in a progress bar. All instances share one static
 * 50 ms DispatcherTimer and a counter of loaded instances. Each load adds that instance's
 * UpdateVumeter to the timer's Tick. The first load starts the timer and turns the
 * NS_Vumeter_Status setting on, and the last unload stops the timer and turns it off. On each
 * tick, every loaded instance polls GetVUMeterEnergy for its device and shows the result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    /// <summary>
    /// Logique d'interaction pour ObnenexSettingsVUMeter.xaml
    /// </summary>
    [TemplatePart(Name = "PART_NSVumeter", Type = typeof(ProgressBar))]
    public partial class ObnenexSettingsVUMeter : ObnenexSettingsUserControlBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ObnenexSettingsVUMeter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Orientation Dependency Property
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation",
            typeof(Orientation),
            typeof(ObnenexSettingsVUMeter));

        /// <summary>
        /// Get/Set Orientation
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        
        public static readonly DependencyProperty ObnenexSettingDeviceProperty =
            DependencyProperty.Register("ObnenexSettingDevice",
            typeof(EObnenexSettingDevice),
            typeof(ObnenexSettingsVUMeter));


        /// <summary>
        /// Read by UpdateVumeter on each tick; it follows only assignments made through the
        /// NSDevice property setter, since WPF bindings and styles set the dependency property
        /// directly.
        /// </summary>
        private EObnenexSettingDevice _ENSDevice;


        public EObnenexSettingDevice NSDevice
        {
            get { return (EObnenexSettingDevice)GetValue(ObnenexSettingDeviceProperty); }
            set { SetValue(ObnenexSettingDeviceProperty, value);  _ENSDevice = value; }
        }

        /// <summary>
        /// Static, so one timer and one count serve every instance; both change only under the lock
        /// in the load and unload handlers.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer vumeterTimer = new System.Windows.Threading.DispatcherTimer();
        private static int instanceCounter = 0;

        private double SettingsMinimum;
        private double SettingsMaximum;
        private double SettingsDefault;

        private double SettingsValue = 3.0;

        public void UpdateVumeter(object sender, EventArgs e)
        {
            float value = 0.0f;

            // The energy goes to the bar unscaled, so it is read against the range taken from the
            // setting traits on load; WPF coerces the bar's Value into Minimum..Maximum.
            NahimicSettingsControl.s_NahimicSettings.GetVUMeterEnergy(this.NSetting, _ENSDevice, out value);
            
            SettingsValue = value;
            PART_NSVumeter.Value = value;
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Make the UI Value range regarding the setting traits
            float defaultFloat, min, max;
            this.NSSetting.GetFloatTraits(out defaultFloat, out min, out max);
            this.SettingsDefault = defaultFloat;
            this.SettingsMinimum = min;
            this.SettingsMaximum = max;

            PART_NSVumeter.Minimum = min;
            PART_NSVumeter.Maximum = max;

            PART_NSVumeter.Orientation = this.Orientation;

            // TimeSpan(0, 0, 0, 0, 50) is 50 milliseconds, and it is reassigned on the shared
            // timer on each load.
            vumeterTimer.Interval = new TimeSpan(0,0, 0, 0, 50);

            lock (vumeterTimer)
            {
                vumeterTimer.Tick += new EventHandler(UpdateVumeter);

                // Only the step from zero to one instance starts the timer and enables the status;
                // later instances just add their handler. With two instances the counter goes from
                // 0 to 1 here, then from 1 to 2 without a restart.
                if (instanceCounter == 0)
                {
                    vumeterTimer.Start();

                    NahimicSettingsControlLib.INSStore store;
                    NahimicSettingsControlLib.INSSetting vumetStatus;

                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
                    store.OpenSetting(ENahimicSetting.NS_Vumeter_Status, out vumetStatus);

                    vumetStatus.SetBoolSetting(true);
                }

                instanceCounter++;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            lock (vumeterTimer)
            {
                vumeterTimer.Tick -= new EventHandler(UpdateVumeter);
                // The counter and the subscription mirror UserControl_Loaded, and only the last
                // unload, taking the count back to zero, stops the timer and disables the status.
                instanceCounter--;

                if (instanceCounter == 0)
                {
                    vumeterTimer.Stop();

                    NahimicSettingsControlLib.INSStore store;
                    NahimicSettingsControlLib.INSSetting vumetStatus;

                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
                    store.OpenSetting(ENahimicSetting.NS_Vumeter_Status, out vumetStatus);

                    vumetStatus.SetBoolSetting(false);
                }
            }
        }

        /// <summary>
        /// Turns the status setting off without consulting instanceCounter or stopping the timer.
        /// </summary>
        protected override void Shutdown()
        {
            NahimicSettingsControlLib.INSStore store;
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
            NahimicSettingsControlLib.INSSetting vumetStatus;

            store.OpenSetting(ENahimicSetting.NS_Vumeter_Status, out vumetStatus);

            vumetStatus.SetBoolSetting(false);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ProgressBar progbar = GetTemplateChild("PART_NSVumeter") as ProgressBar;
            if (progbar != null)
            {
                this.PART_NSVumeter = progbar;
            }
        }
    }
}
