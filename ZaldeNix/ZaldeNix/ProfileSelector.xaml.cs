/*
 * A user control that lists every Nahimic profile in a combo box and keeps the selection in step
 * with the profile of the bound Application. Setting Application, loading, and profile added or
 * removed notifications all rebuild the list from the shared s_NahimicSettings object and select
 * the current profile. A user pick is pushed back with Application.SetProfile. Notifications are
 * received while the control is loaded, since Loaded registers it and Unloaded unregisters it, and
 * their work is posted to the UI dispatcher. Every path reads and writes the same
 * PART_NSProfileComboBox field.
 */
using NahimicSettingsControlLib;
using NahimicSettingsIPCLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for ProfileSelector.xaml
    /// </summary>
    ///
    [TemplatePart(Name = "PART_NSProfileComboBox", Type = typeof(ComboBox))]
    public partial class ProfileSelector : UserControl, INSNotificationClient
    {
        /// <summary>
        /// The list last handed to the combo box as ItemsSource; it is replaced, not edited, on
        /// each rebuild.
        /// </summary>
        private List<NSProfile> _profiles;

        #region Public Dependency Properties

        /// <summary>
        /// Identifies the Application dependency property
        /// </summary>
        public static readonly DependencyProperty ApplicationProperty = DependencyProperty.Register("Application", typeof(INSApplication), typeof(ProfileSelector));

        /// <summary>
        /// Only assignments through this CLR property rebuild the list. A binding or a direct
        /// SetValue call skips this setter, which is why Loaded and the notifications rebuild as
        /// well.
        /// </summary>
        public INSApplication Application
        {
            get { return (INSApplication)GetValue(ApplicationProperty); }
            set
            {
                SetValue(ApplicationProperty, value);

                UpdateProfileList();
            }
        }

        #endregion

        #region Constructor / Destructor

        public ProfileSelector()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs for user picks and also for selections made in code by UpdateProfileList and
        /// ApplicationChanged. Comparing the pick with the application's current profile by ID
        /// keeps those code-made selections from calling SetProfile again.
        /// </summary>
        private void PART_NSProfileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            INSProfile profile;
            Application.GetProfile(out profile);
            NSProfile currentProfile = new NSProfile(profile);

            // SelectedItem can be null, for example after ItemsSource is replaced and before a
            // match is selected.
            NSProfile selectedProfile = (NSProfile)PART_NSProfileComboBox.SelectedItem;
            if (selectedProfile != null && !selectedProfile.Equals(currentProfile))
            {
                Application.SetProfile(selectedProfile.INSProfile);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (Application != null)
            {
                UpdateProfileList();
            }

            // The handler is attached only after the first rebuild, so selecting the current
            // profile during that rebuild does not raise it.
            PART_NSProfileComboBox.SelectionChanged += new SelectionChangedEventHandler(PART_NSProfileComboBox_SelectionChanged);

            INSNotificationClient client = this;
            // Registers with the shared settings object so that application and profile
            // notifications reach this control; Unloaded undoes this with the same object.
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A newly created delegate removes the earlier one because delegates over the same
            // method and target compare equal.
            PART_NSProfileComboBox.SelectionChanged -= new SelectionChangedEventHandler(PART_NSProfileComboBox_SelectionChanged);

            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
        }

        /// <summary>
        /// Replaces the field only when the template holds a ComboBox with that name; otherwise the
        /// field set by InitializeComponent stays.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.GetTemplateChild("PART_NSProfileComboBox") is ComboBox)
            {
                // Store a reference to the ComboBox named part.
                this.PART_NSProfileComboBox = (ComboBox)this.GetTemplateChild("PART_NSProfileComboBox");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the profiles by index from 0 to count-1, gives them to the combo box, then selects
        /// the entry whose ID matches the Application's current profile. With a count of 0 the
        /// combo box gets an empty list and nothing is selected. Application must be set before
        /// this runs.
        /// </summary>
        private void UpdateProfileList()
        {
            if (_profiles != null)
            {
                _profiles.Clear();
            }

            // A new list object is always created, so the ItemsSource assignment below is a real
            // change and the combo box re-reads the items. List<T> raises no change notice itself.
            _profiles = new List<NSProfile>();

            int count;
            NahimicSettingsControl.s_NahimicSettings.GetProfileCount(out count);

            for (int i = 0; i < count; i++)
            {
                INSProfile insProfile;
                NahimicSettingsControl.s_NahimicSettings.GetProfile(i, out insProfile);
                _profiles.Add(new NSProfile(insProfile));
            }

            PART_NSProfileComboBox.ItemsSource = _profiles;

            INSProfile profile;
            Application.GetProfile(out profile);
            NSProfile currentProfile = new NSProfile(profile);
            // There is no break, so if two entries share the ID, the last one ends up selected.
            foreach (NSProfile current in _profiles)
            {
                if (current.Equals(currentProfile))
                {
                    PART_NSProfileComboBox.SelectedItem = current;
                }
            }
        }

        #endregion

        #region INSNotificationClient Members

        /// <summary>
        /// The nsApplication argument is not used; the bound Application is re-read on the UI
        /// thread, and nothing is done while it is not set.
        /// </summary>
        public void ApplicationChanged(INSApplication nsApplication)
        {
            Console.WriteLine("ProfileSelector ApplicationChanged");
            // WPF controls may only be touched on their own thread, so the work is queued to the
            // dispatcher. BeginInvoke returns without waiting.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (Application == null)
                {
                    return;
                }

                INSProfile profile;
                Application.GetProfile(out profile);
                NSProfile currentProfile = new NSProfile(profile);

                if (_profiles != null)
                {
                    foreach (NSProfile item in _profiles)
                    {
                        // The item that is already selected is skipped, to avoid a redundant
                        // SelectionChanged. Setting a different item does raise it, but the
                        // handler then finds that profile already current and does not call
                        // SetProfile.
                        if (item.Equals(currentProfile) && item != PART_NSProfileComboBox.SelectedItem)
                        {
                            PART_NSProfileComboBox.SelectedItem = item;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Added and removed profiles rebuild the whole list on the UI thread, as Loaded does
        /// only once an Application is set.
        /// </summary>
        public void ProfileAdded(INSProfile nsProfile)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (Application != null)
                {
                    UpdateProfileList();
                }
            }));
        }

        public void ProfileRemoved(INSProfile nsProfile)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (Application != null)
                {
                    UpdateProfileList();
                }
            }));
        }

        /// <summary>
        /// The remaining interface notifications are not handled by this control.
        /// </summary>
        public void GlobalSettingChanged(ENahimicSetting value)
        {
        }

        public void GlobalStreamListChanged()
        {
        }

        public void ApplicationAdded(INSApplication nsApplication)
        {
        }

        public void ApplicationRemoved(INSApplication nsApplication)
        {
        }

        public void ApplicationSettingChanged(INSApplication nsApplication, ENahimicSetting value)
        {
        }

        public void ApplicationStreamListChanged(INSApplication nsApplication)
        {
        }

        public void ProfileChanged(INSProfile nsProfile)
        {
        }

        public void ProfileSettingChanged(INSProfile nsProfile, ENahimicSetting value)
        {
        }

        #endregion
    }
}
