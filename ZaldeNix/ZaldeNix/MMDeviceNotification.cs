/*
 * Receives Core Audio endpoint notifications through NAudio's IMMNotificationClient and forwards
 * default-device and device-state changes to one WindowsVolumeSlider, which then reloads its
 * device. Added, removed and property-change events are ignored.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace ZaldeNix
{
    public class MMDeviceNotification : IMMNotificationClient
    {
        private WindowsVolumeSlider windowsVolumeSlider;

        public MMDeviceNotification(WindowsVolumeSlider windowsVolumeSlider)
        {
            this.windowsVolumeSlider = windowsVolumeSlider;
        }

        /// <summary>
        /// Flow and role are not checked, so a default change for either capture or render, in any
        /// role, triggers a reload.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            windowsVolumeSlider.UpdateAudioDevice();
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            windowsVolumeSlider.UpdateAudioDevice();
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
    }
}
