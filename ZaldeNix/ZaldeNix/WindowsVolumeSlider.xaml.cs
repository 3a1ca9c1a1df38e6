/*
 * A user control that shows and sets the Windows master volume of one audio endpoint through
 * NAudio. Loaded picks the endpoint, either by MMDeviceID or, if allowed, the default endpoint for
 * DataFlow. It maps the endpoint's 0..1 scalar onto the slider range with Scale, subscribes to
 * volume notifications, and registers an MMDeviceNotification that reloads the device on default
 * or state changes. Two flags stop feedback loops: IsUpdating stops echoes between slider moves
 * and volume writes, and IsBlind drops outside notifications while the mouse is down and for 300
 * ms after release. Unloaded removes the subscriptions and disposes the audio objects.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for WindowsVolumeSlider.xaml
    /// </summary>
    ///
    [TemplatePart(Name = "PART_WVSlider", Type = typeof(Slider))]
    public partial class WindowsVolumeSlider : UserControl
    {
        public WindowsVolumeSlider()
        {
            InitializeComponent();
            // Both flags start set, so no slider event or volume notification acts before Loaded
            // has a device and a range; Loaded clears them.
            IsUpdating = true;
            IsBlind = true;
        }

        private void WindowsVolumeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // Minimum and Maximum are registered without a default, so both read 0 unless set. A
            // 0..0 range would leave Scale dividing by zero, so it is widened to 0..1.
            if (Minimum == Maximum && Minimum == 0)
            {
                Minimum = 0;
                Maximum = 1;

                PART_WVSlider.Minimum = 0;
                PART_WVSlider.Maximum = 1;
            }
            else
            {
                PART_WVSlider.Minimum = Minimum;
                PART_WVSlider.Maximum = Maximum;
            }

            // A ValueStep of 0, the default, leaves the slider continuous. A positive step snaps
            // to ticks; for example, 0.05 on 0..1 gives 21 stops.
            if (ValueStep > 0)
            {
                PART_WVSlider.IsSnapToTickEnabled = true;
                PART_WVSlider.TickFrequency = ValueStep;
            }

            PART_WVSlider.Orientation = Orientation;

            // These copies are what LoadMMDevice reads. The MMDeviceID setter also writes the
            // field, but a binding bypasses that setter.
            m_MMDeviceID = MMDeviceID;
            m_dataFlow = DataFlow;

            m_deviceEnum = new MMDeviceEnumerator();
            LoadMMDevice();

            // The control is enabled only for an active endpoint. A missing, disabled or unplugged
            // endpoint leaves it greyed out with no volume subscription.
            this.IsEnabled = (m_MMDevice != null) && (m_MMDevice.State == DeviceState.Active);
            if (this.IsEnabled)
            {
                m_MMDeviceVolume = m_MMDevice.AudioEndpointVolume;

                // For example, a scalar of 0.4 on a 0..100 slider gives 40.
                Value = Scale(m_MMDeviceVolume.MasterVolumeLevelScalar, 0, 1, PART_WVSlider.Minimum, PART_WVSlider.Maximum);
                PART_WVSlider.Value = Value;

                // Update hands each notification over to the UI dispatcher before touching the
                // slider.
                m_MMDeviceVolume.OnVolumeNotification += this.Update;
            }

            //we can update UI now
            IsUpdating = false;
            IsBlind = false;

            // The device watcher is registered even when no device was found, so an endpoint that
            // is plugged in or made default later can enable the control.
            m_deviceNotification = new MMDeviceNotification(this);
            m_deviceEnum.RegisterEndpointNotificationCallback(m_deviceNotification);
        }

        private void WindowsVolumeSlider_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_MMDeviceVolume != null)
            {
                m_MMDeviceVolume.OnVolumeNotification -= this.Update;
                m_MMDeviceVolume.Dispose();
                m_MMDeviceVolume = null;
            }
            m_MMDevice = null;

            // Unregisters the same instance that Loaded registered, then releases the enumerator
            // that Loaded created.
            m_deviceEnum.UnregisterEndpointNotificationCallback(m_deviceNotification);
            m_deviceNotification = null;
            m_deviceEnum.Dispose();
        }

        /// <summary>
        /// An explicit MMDeviceID takes precedence. Without one, the default Multimedia endpoint
        /// for m_dataFlow is used only when UseDefaultDevice is true; otherwise there is no device.
        /// A failed lookup leaves m_MMDevice null instead of throwing.
        /// </summary>
        private void LoadMMDevice()
        {
            if (m_MMDeviceID == null)
            {
                if (UseDefaultDevice)
                {
                    try
                    {
                        m_MMDevice = m_deviceEnum.GetDefaultAudioEndpoint(m_dataFlow, Role.Multimedia);
                    }
                    catch
                    {
                        m_MMDevice = null;
                    }
                }
                else
                {
                    m_MMDevice = null;
                    return;
                }
            }
            else
            {
                try
                {
                    m_MMDevice = m_deviceEnum.GetDevice(m_MMDeviceID);
                }
                catch
                {
                    m_MMDevice = null;
                }
            }
        }

        /// <summary>
        /// Called from MMDeviceNotification and from the MMDeviceID setter, so the work is posted
        /// to the dispatcher. It reloads the device, unhooks and disposes the old volume object,
        /// then tries to attach to the new endpoint.
        /// </summary>
        public void UpdateAudioDevice()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() =>
            {
                LoadMMDevice();

                if (m_MMDevice != null)
                {
                    if (m_MMDeviceVolume != null)
                    {
                        m_MMDeviceVolume.OnVolumeNotification -= this.Update;
                        m_MMDeviceVolume.Dispose();
                    }

                    // Trace: the first pass lowers the count to 1. If the endpoint is inactive or
                    // reading its volume throws, IsEnabled is false and a second pass runs. That
                    // pass lowers the count to 0, so the loop ends whatever the outcome; a success
                    // on the first pass ends it at once.
                    int numAttemptsLeft = 2;

                    do
                    {
                        numAttemptsLeft--;
                        this.IsEnabled = (m_MMDevice != null) && (m_MMDevice.State == DeviceState.Active);
                        if (this.IsEnabled)
                        {
                            try
                            {
                                m_MMDeviceVolume = m_MMDevice.AudioEndpointVolume;

                                Value = Scale(m_MMDeviceVolume.MasterVolumeLevelScalar, 0, 1, PART_WVSlider.Minimum, PART_WVSlider.Maximum);
                                PART_WVSlider.Value = Value;

                                m_MMDeviceVolume.OnVolumeNotification += this.Update;

                                PART_WVSlider.IsEnabled = this.IsEnabled;
                            }
                            catch
                            {
                                this.IsEnabled = false;
                            }
                        }

                    } while (numAttemptsLeft > 0 && this.IsEnabled == false);
                }
                else
                {
                    // No device any more: the control is disabled until one comes back.
                    this.IsEnabled = false;
                }
            }));
        }

        #region Public Dependency Properties

        /// <summary>
        /// Identifies the UseDefaultDevice dependency property
        /// </summary>
        public static readonly DependencyProperty UseDefaultDeviceProperty =
            DependencyProperty.Register("UseDefaultDevice", typeof(bool), typeof(WindowsVolumeSlider), new UIPropertyMetadata(false));

        /// <summary>
        /// Defaults to false, so without an MMDeviceID no device is loaded unless this is set.
        /// </summary>
        public bool UseDefaultDevice
        {
            get { return (bool)GetValue(UseDefaultDeviceProperty); }
            set { SetValue(UseDefaultDeviceProperty, value); }
        }

        /// <summary>
        /// Identifies the ValueStep dependency property
        /// </summary>
        public static readonly DependencyProperty ValueStepProperty =
            DependencyProperty.Register("ValueStep", typeof(double), typeof(WindowsVolumeSlider), new UIPropertyMetadata(0.0));

        public double ValueStep
        {
            get { return (double)GetValue(ValueStepProperty); }
            set { SetValue(ValueStepProperty, value); }
        }

        /// <summary>
        /// Identifies the Minimum dependency property
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(WindowsVolumeSlider));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Identifies the Maximum dependency property
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(WindowsVolumeSlider));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Identifies the Value dependency property
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(WindowsVolumeSlider));

        /// <summary>
        /// The setter clamps into the range: on 0..1, 1.3 is stored as 1 and -0.2 as 0. Bindings
        /// and direct SetValue calls skip this clamp.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set
            {
                if (value >= Minimum && value <= Maximum)
                {
                    SetValue(ValueProperty, value);
                }
                else
                {
                    if (value < Minimum)
                    {
                        SetValue(ValueProperty, Minimum);
                    }

                    if (value > Maximum)
                    {
                        SetValue(ValueProperty, Maximum);
                    }
                }
            }
        }

        /// <summary>
        /// Identifies the Orientation dependency property
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(WindowsVolumeSlider));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Identifies the DataFlow dependency property
        /// </summary>
        public static readonly DependencyProperty DataFlowProperty =
            DependencyProperty.Register("DataFlow", typeof(DataFlow), typeof(WindowsVolumeSlider));

        public DataFlow DataFlow
        {
            get { return (DataFlow)GetValue(DataFlowProperty); }
            set { SetValue(DataFlowProperty, value); }
        }

        /// <summary>
        /// Identifies the MMDeviceID dependency property
        /// </summary>
        public static readonly DependencyProperty MMDeviceIDProperty =
            DependencyProperty.Register("MMDeviceID", typeof(string), typeof(WindowsVolumeSlider));

        /// <summary>
        /// Setting the ID in code stores the field at once and queues a reload. The reload reads
        /// the slider's range when the dispatcher runs it.
        /// </summary>
        public string MMDeviceID
        {
            get { return (string)GetValue(MMDeviceIDProperty); }
            set
            {
                SetValue(MMDeviceIDProperty, value);
                m_MMDeviceID = value;
                UpdateAudioDevice();
            }
        }

        #endregion

        #region Slider Event Handlers

        /// <summary>
        /// Writes user moves to the endpoint, for example slider 75 on 0..100 gives 0.75. It
        /// returns at once while IsUpdating is set, which happens while Update moves the slider, so
        /// a volume just read from Windows is not written straight back.
        /// </summary>
        private void WVSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsUpdating)
            {
                return;
            }

            IsUpdating = true;

            double scaledValue = Scale(PART_WVSlider.Value, PART_WVSlider.Minimum, PART_WVSlider.Maximum, 0, 1);

            if (m_MMDevice != null && m_MMDevice.AudioEndpointVolume != null)
            {
                // NAudio's scalar volume property takes a float.
                m_MMDevice.AudioEndpointVolume.MasterVolumeLevelScalar = (float)scaledValue;
            }

            IsUpdating = false;
        }

        private void WindowsVolumeBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Preview events are hooked so that these handlers run before the slider's own parts can
        /// mark the mouse event handled. While the button is down, IsBlind makes Update drop
        /// notifications, so echoes of the drag do not move the thumb under the pointer.
        /// </summary>
        private void WVSlider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsBlind = true;
        }

        private void WVSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A background thread waits 300 ms, then clears IsBlind on the UI thread.
            // Notifications still arriving from the last drag step are dropped instead of pulling
            // the thumb back.
            Thread mouseUp = new Thread(() =>
            {
                if (this != null)
                {
                    Thread.Sleep(300);

                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() =>
                    {
                        IsBlind = false;
                    }));
                }
            });
            mouseUp.Start();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs for each endpoint volume notification, including those caused by this control's own
        /// writes. Each one starts a new thread that blocks on Dispatcher.Invoke until the UI
        /// thread has handled it. The notification is dropped while IsUpdating or IsBlind is set.
        /// </summary>
        public void Update(AudioVolumeNotificationData data)
        {
            var thread = new Thread(() =>
            {
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() =>
                {
                    if (IsUpdating || IsBlind)
                    {
                        return;
                    }

                    IsUpdating = true;
                    // For example, a MasterVolume of 0.25 on a 0..100 slider gives 25, which the
                    // Value setter then clamps to the range.
                    double scaledValue = Scale(data.MasterVolume, 0, 1, PART_WVSlider.Minimum, PART_WVSlider.Maximum);
                    Value = scaledValue;
                    PART_WVSlider.Value = Value;
                    IsUpdating = false;

                }));
            });
            // Turns off automatic cleanup of runtime callable wrappers for that thread.
            thread.DisableComObjectEagerCleanup();
            thread.Start();
        }

        /// <summary>
        /// A linear map from [MinValue, MaxValue] onto [MinScaledValue, MaxScaledValue], with no
        /// clamping; equal MinValue and MaxValue divide by zero. For example, Scale(0.3, 0, 1, 0,
        /// 50) gives 0.3 * 50 + 0 = 15.
        /// </summary>
        private static double Scale(double value, double MinValue, double MaxValue, double MinScaledValue, double MaxScaledValue)
        {
            var valueScale = (value - MinValue) / (MaxValue - MinValue); //0-1
            return (valueScale * (MaxScaledValue - MinScaledValue)) + MinScaledValue;
        }

        /// <summary>
        /// When the template supplies a Slider named PART_WVSlider, it replaces the field and gets
        /// the value and mouse handlers. The range copied here is the raw one; Loaded later widens
        /// a 0..0 range.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.GetTemplateChild("PART_WVSlider") is Slider)
            {
                // Store a reference to the Slider named part.
                this.PART_WVSlider = (Slider)this.GetTemplateChild("PART_WVSlider");
                this.PART_WVSlider.ValueChanged += WVSlider_ValueChanged;
                this.PART_WVSlider.PreviewMouseUp += WVSlider_MouseUp;
                this.PART_WVSlider.PreviewMouseDown += WVSlider_MouseDown;

                // Set the initial range and orientation of the slider.
                this.PART_WVSlider.Minimum = Minimum;
                this.PART_WVSlider.Maximum = Maximum;
                this.PART_WVSlider.Orientation = Orientation;
            }
        }
        #endregion

        #region Windows Volume Audio API

        /// <summary>
        /// Created in Loaded and disposed in Unloaded; it is used for lookups and for the device
        /// watcher.
        /// </summary>
        private MMDeviceEnumerator m_deviceEnum;
        private MMDevice m_MMDevice;
        /// <summary>
        /// The volume object that Update is subscribed to; it is disposed and replaced whenever the
        /// device is reloaded.
        /// </summary>
        private AudioEndpointVolume m_MMDeviceVolume;
        /// <summary>
        /// Set while code moves the slider or writes the volume, so the opposite path ignores the
        /// echo.
        /// </summary>
        private bool IsUpdating;
        /// <summary>
        /// Set from construction until Loaded finishes, and from mouse-down until 300 ms after
        /// mouse-up; Update drops notifications while it is set.
        /// </summary>
        private bool IsBlind;
        private MMDeviceNotification m_deviceNotification;
        private DataFlow m_dataFlow;
        /// <summary>
        /// Mirrors MMDeviceID for LoadMMDevice; null means the choice falls to UseDefaultDevice.
        /// </summary>
        private string m_MMDeviceID;

        #endregion
    }
}
