/*
 * A WPF list box control that shows the devices reported by the shared settings object and passes
 * the user's choice back to it. All loaded instances share one static device list. Loaded builds
 * that list when it is missing, counts the instance and binds the list box to it. Unloaded lowers
 * the count and drops the list once the last instance unloads. A selection change sends the chosen
 * device's id through the list, which sets that device on the settings object and records which
 * entry was picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSListBox", Type = typeof(ListBox))]
    public partial class NahimicSettingsDeviceListBox : NahimicSettingsBaseControl
    {
        /// <summary>
        /// Shared by every instance. The first Loaded builds it, and it is set back to null when
        /// s_Instances returns to zero, so a later Loaded queries the device count again.
        /// </summary>
        private static NahimicSettingsDevicesList s_NahimicSettingsDevices;


        /// <summary>
        /// Default constructor
        /// </summary>
        public NahimicSettingsDeviceListBox()
        {
            InitializeComponent();
        }

        private void NSListBox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // Also fires when the selection clears, for example when ItemsSource changes; there is
            // then no device to select.
            NahimicSettingsDevice device = (NahimicSettingsDevice)PART_NSListBox.SelectedItem;
            if (device == null)
            {
                return;
            }
            // Passes the device's enumeration index, not its position in the list box. The two
            // agree because the list constructor gives entry i the id i.
            s_NahimicSettingsDevices.SelectnahimicSettingsDevice(device.m_iId);
        }

        /// <summary>
        /// Counts loaded instances. Loaded increments it only after SubscribeToNSetting returns
        /// without throwing, and Unloaded always decrements it.
        /// </summary>
        static private int s_Instances = 0;

        /// <summary>
        /// what to do when control is loaded. Start the COM and get the informations from the Vendor settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                this.SubscribeToNSetting();
                // The instance is counted before the list is built, so a COM failure while
                // enumerating devices leaves it counted but with no bound list.
                s_Instances++;
                if (s_NahimicSettingsDevices == null)
                {
                    s_NahimicSettingsDevices = new NahimicSettingsDevicesList();
                }

                PART_NSListBox.ItemsSource = s_NahimicSettingsDevices;
                // Unloaded removes this handler again, so each Loaded and Unloaded pair leaves no
                // extra handler attached.
                PART_NSListBox.SelectionChanged += new SelectionChangedEventHandler(this.NSListBox_SelectionChanged);
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + comEx.Message);
            }
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.UnsubscribeFromNSetting();
            s_Instances--;
            // Only the last instance to unload drops the shared list; instances still loaded keep
            // their ItemsSource reference to it.
            if (s_Instances == 0)
            {
                if (s_NahimicSettingsDevices != null)
                    s_NahimicSettingsDevices = null;
            }
            // A new delegate can remove the handler because delegate equality compares the target
            // object and the method.
            PART_NSListBox.SelectionChanged -= new SelectionChangedEventHandler(this.NSListBox_SelectionChanged);
        }

        /// <summary>
        /// The device list ignores setting notifications; its contents come only from the
        /// enumeration done at construction.
        /// </summary>
        public override void Notify(NahimicSettingsIPCLib.ENahimicSetting eSetting)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // When the template has no ListBox named PART_NSListBox, the field keeps its earlier
            // value.
            ListBox listBox = GetTemplateChild("PART_NSListBox") as ListBox;
            if (listBox != null)
            {
                PART_NSListBox = listBox;
            }
        }
    }

    /// <summary>
    /// One entry of the device list: the index used to select the device, paired with the code name
    /// shown for it.
    /// </summary>
    public class NahimicSettingsDevice
    {
        public int m_iId { get; private set; }
        public string m_strCodeName { get; private set; }
        public NahimicSettingsDevice(int iId, string strCodeName)
        {
            this.m_iId = iId;
            this.m_strCodeName = strCodeName;
        }

        /// <summary>
        /// This method returns the string that will actually be displayed in the list box items
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return m_strCodeName;
        }
    }


    /// <summary>
    /// A snapshot of the devices taken at construction. As a plain List it raises no change
    /// notifications, so the bound list box does not see later changes.
    /// </summary>
    public class NahimicSettingsDevicesList : List<NahimicSettingsDevice>
    {

        public NahimicSettingsDevice m_SelectedNahimicSettignsDevice
        {
            get;
            private set;
        }

        public NahimicSettingsDevicesList()
            : base()
        {
            int iDeviceCount = 0;

            // Get the Device count
            NahimicSettingsBaseControl.s_NahimicSettings.GetNahimicSettingsDeviceCount(out iDeviceCount);

            string strDeviceName;

            for (int i = 0; i < iDeviceCount; i++)
            {
                NahimicSettingsBaseControl.s_NahimicSettings.GetDeviceCodeName(i, out strDeviceName);
                Add(new NahimicSettingsDevice(i, strDeviceName));
            }
        }
        public void SelectnahimicSettingsDevice(int iId)
        {
            try
            {
                // The device is set on the settings object first. If that throws COMException, the
                // recorded selection stays as it was.
                NahimicSettingsBaseControl.s_NahimicSettings.SetNahimicDeviceId(iId);


                Predicate<NahimicSettingsDevice> searchForDevice = delegate(NahimicSettingsDevice item)
                {
                    return item.m_iId == iId;
                };
                // Find returns null when no entry has the id.
                m_SelectedNahimicSettignsDevice = Find(searchForDevice);

            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + comEx.Message);
            }

        }
    }
}
