// Stand-in for the audio driver's settings service's IPC library (NahimicSettingsIPCLib): every
// instance works on the one state of SettingsService.
using System;

namespace NahimicSettingsIPCLib
{
    public class NahimicSettings
    {
        /// <summary>
        /// Raised on every instance for each setting whose value changed.
        /// </summary>
        public event Action<ENahimicSetting> SettingChanged
        {
            add { SettingsService.Changed += value; }
            remove { SettingsService.Changed -= value; }
        }

        public void GetBoolSetting(ENahimicSetting eSetting, out bool value)
        {
            value = (bool)SettingsService.Read(eSetting);
        }

        public void SetBoolSetting(ENahimicSetting eSetting, bool value)
        {
            SettingsService.Write(eSetting, value);
        }

        public void SetFloatSetting(ENahimicSetting eSetting, float value)
        {
            SettingsService.Write(eSetting, value);
        }

        public void GetStringSetting(ENahimicSetting eSetting, out string value)
        {
            value = (string)SettingsService.Read(eSetting);
        }

        public void SetStringSetting(ENahimicSetting eSetting, string value)
        {
            SettingsService.Write(eSetting, value);
        }

        public void BeginBatchWrite()
        {
            SettingsService.BeginBatch();
        }

        public void EndBatchWrite()
        {
            SettingsService.EndBatch();
        }

        public void LoadProfile(int profileId)
        {
            SettingsService.LoadProfile(profileId);
        }

        public void SaveProfile(int profileId)
        {
            SettingsService.SaveProfile(profileId);
        }

        public void ResetProfile(int profileId)
        {
            SettingsService.ResetProfile(profileId);
        }

        public void LoadParameters(string path, ENahimicSetting[] settings)
        {
            SettingsService.LoadParameters(path, settings);
        }

        public void SaveParameters(string path, ENahimicSetting[] settings)
        {
            SettingsService.SaveParameters(path, settings);
        }

        public void GetNahimicSettingsDeviceCount(out int count)
        {
            count = SettingsService.s_DeviceCodeNames.Length;
        }

        public void GetDeviceCodeName(int deviceId, out string codeName)
        {
            codeName = SettingsService.s_DeviceCodeNames[deviceId];
        }

        public void SetNahimicDeviceId(int deviceId)
        {
            SettingsService.s_DeviceId = deviceId;
        }
    }
}
