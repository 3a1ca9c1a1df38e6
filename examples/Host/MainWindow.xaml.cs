using NAudio.CoreAudioApi;
using NahimicSettingsControlLib;
using System.Collections.Generic;
using System.Windows;
using ZaldeNix;

namespace Host
{
    /// <summary>
    /// Gives the controls what a host gives them: the settings service's default application and
    /// the default render endpoint's meter.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            INSApplication application;
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out application);
            Profiles.Application = application;

            MMDevice device = new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            SessionMeter.AudioMeterInformations = new List<AudioMeterInformation> { device.AudioMeterInformation };
        }
    }
}
