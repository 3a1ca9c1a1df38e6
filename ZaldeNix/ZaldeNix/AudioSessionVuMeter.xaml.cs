/*
 * Shows the highest current peak level across a list of NAudio audio meter sources as a progress
 * bar from 0 to 1. All instances share one static timer that ticks every 50 ms. Each loaded
 * instance hooks its update handler to the timer, and a static counter starts the timer with the
 * first loaded instance and stops it when the last one unloads. On each tick the control reads
 * MasterPeakValue from every entry and shows the largest, or 0 when no list is set.
 */
using NAudio.CoreAudioApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_Vumeter", Type = typeof(ProgressBar))]
    public partial class AudioSessionVuMeter : UserControl
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AudioSessionVuMeter));
        public static readonly DependencyProperty AudioMeterInformationsProperty = DependencyProperty.Register("AudioMeterInformations", typeof(List<AudioMeterInformation>), typeof(AudioSessionVuMeter));

        /// <summary>
        /// Shared by every instance, so all meters refresh on the same tick; instanceCounter counts
        /// the loaded instances whose handlers are attached.
        /// </summary>
        static DispatcherTimer vumeterTimer = new DispatcherTimer();
        static int instanceCounter = 0;

        public AudioSessionVuMeter()
        {
            this.InitializeComponent();
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public List<AudioMeterInformation> AudioMeterInformations
        {
            get { return (List<AudioMeterInformation>)GetValue(AudioMeterInformationsProperty); }
            set { SetValue(AudioMeterInformationsProperty, value); }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.PART_Vumeter.Orientation = this.Orientation;
            this.PART_Vumeter.Minimum = 0;
            // The range 0 to 1 matches the peak values, which Core Audio reports as fractions of
            // full scale and which UpdateVumeter assigns to Value directly.
            this.PART_Vumeter.Maximum = 1;
            
            vumeterTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            lock(vumeterTimer)
            {
                vumeterTimer.Tick += this.UpdateVumeter;  
                
                // Only the first loaded instance starts the timer; later instances just add their
                // handlers to the running timer.
                if (instanceCounter == 0 )
                {
                    vumeterTimer.Start();
                }

                instanceCounter++;
            }
        }

        private void UserControl_Unloaded( object sender, RoutedEventArgs e)
        {
            lock (vumeterTimer)
            {
                vumeterTimer.Tick -= this.UpdateVumeter;
                instanceCounter--;
                // At zero no handler is left on the timer, so it is stopped until another instance
                // loads.
                if (instanceCounter == 0 )
                {
                    vumeterTimer.Stop();
                }
            }
        }

        public void UpdateVumeter(object sender, EventArgs e)
        {
            if ( this.AudioMeterInformations != null)
            {
                // Starting at 0 makes an empty list show 0; peaks of 0.2 and 0.7 give a bar value
                // of 0.7.
                float levelPeak = 0;
                foreach (var audioMeterInformation in this.AudioMeterInformations)
                {
                    levelPeak = Math.Max(levelPeak, audioMeterInformation.MasterPeakValue );
                }
                this.PART_Vumeter.Value = levelPeak;
            }
            else
            {
                this.PART_Vumeter.Value = 0;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A ProgressBar named PART_Vumeter in the applied template replaces the current
            // reference; otherwise the existing reference is kept.
            var vumeter = GetTemplateChild("PART_Vumeter") as ProgressBar;
            if (vumeter != null)
            {
                this.PART_Vumeter = vumeter;
            }
        }
    }
}
