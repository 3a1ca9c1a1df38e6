// Stand-in for the audio driver's settings service's control library (NahimicSettingsControlLib):
// the interfaces that the project calls or implements, and NSControl over the one state of
// SettingsService.
using System;
using System.Linq;
using NahimicSettingsIPCLib;

namespace NahimicSettingsControlLib
{
    public enum EObnenexSettingSource
    {
        undefined,
        internalSetting,
        isForCurrentApplicationOnly,
        isForCurrentProfile
    }

    public enum EObnenexSettingType
    {
        NSST_Bool,
        NSST_Float,
        NSST_String
    }

    public enum EObnenexSettingDevice
    {
        NSSD_Render,
        NSSD_Capture
    }

    public interface INSSetting
    {
        void GetType(out EObnenexSettingType type);
        void GetBoolSetting(out bool value);
        void SetBoolSetting(bool value);
        void GetFloatSetting(out float value);
        void SetFloatSetting(float value);
        void GetFloatTraits(out float defaultValue, out float minimum, out float maximum);
    }

    public interface INSStore
    {
        void OpenSetting(ENahimicSetting eSetting, out INSSetting setting);
    }

    public interface INSProfile
    {
        void GetId(out Guid id);
        void GetName(out string name);
        void OpenStore(out INSStore store);
    }

    public interface INSApplication
    {
        void GetId(out Guid id);
        void OpenStore(out INSStore store);
        void GetProfile(out INSProfile profile);
        void SetProfile(INSProfile profile);
    }

    public interface INSNotificationClient
    {
        void ApplicationChanged(INSApplication nsApplication);
        void ProfileAdded(INSProfile nsProfile);
        void ProfileRemoved(INSProfile nsProfile);
        void GlobalSettingChanged(ENahimicSetting value);
        void GlobalStreamListChanged();
        void ApplicationAdded(INSApplication nsApplication);
        void ApplicationRemoved(INSApplication nsApplication);
        void ApplicationSettingChanged(INSApplication nsApplication, ENahimicSetting value);
        void ApplicationStreamListChanged(INSApplication nsApplication);
        void ProfileChanged(INSProfile nsProfile);
        void ProfileSettingChanged(INSProfile nsProfile, ENahimicSetting value);
    }

    public interface INSControl
    {
        void OpenStore(out INSStore store);
        void GetVUMeterEnergy(ENahimicSetting eSetting, EObnenexSettingDevice device, out float energy);
    }

    public class NSControl : INSControl
    {
        public void OpenStore(out INSStore store)
        {
            store = DriverStore.s_Global;
        }

        public void GetVUMeterEnergy(ENahimicSetting eSetting, EObnenexSettingDevice device, out float energy)
        {
            object value = SettingsService.Read(eSetting);
            energy = value is float ? (float)value : 0.0f;
        }

        public void GetSettingSource(ENahimicSetting eSetting, out EObnenexSettingSource source)
        {
            source = EObnenexSettingSource.internalSetting;
        }

        public void OpenProfile(Guid profileId, out INSProfile profile)
        {
            profile = DriverProfile.s_All.FirstOrDefault(p => p.Id == profileId);
        }

        public void OpenDefaultApplication(out INSApplication application)
        {
            application = DriverApplication.s_Default;
        }

        public void OpenDefaultProfile(out INSProfile profile)
        {
            profile = DriverProfile.s_All[1];
        }

        public void GetProfileCount(out int count)
        {
            count = DriverProfile.s_All.Length;
        }

        public void GetProfile(int index, out INSProfile profile)
        {
            profile = DriverProfile.s_All[index];
        }

        public void RegisterNotificationClient(ref INSNotificationClient client)
        {
            lock (SettingsService.s_Clients)
            {
                SettingsService.s_Clients.Add(client);
            }
        }

        public void UnregisterNotificationClient(ref INSNotificationClient client)
        {
            lock (SettingsService.s_Clients)
            {
                SettingsService.s_Clients.Remove(client);
            }
        }
    }

    internal class DriverSetting : INSSetting
    {
        private readonly ENahimicSetting _eSetting;

        public DriverSetting(ENahimicSetting eSetting)
        {
            _eSetting = eSetting;
        }

        public void GetType(out EObnenexSettingType type)
        {
            type = SettingsService.s_Table[_eSetting].Type;
        }

        public void GetBoolSetting(out bool value)
        {
            value = (bool)SettingsService.Read(_eSetting);
        }

        public void SetBoolSetting(bool value)
        {
            SettingsService.Write(_eSetting, value);
        }

        public void GetFloatSetting(out float value)
        {
            value = (float)SettingsService.Read(_eSetting);
        }

        public void SetFloatSetting(float value)
        {
            SettingsService.Write(_eSetting, value);
        }

        public void GetFloatTraits(out float defaultValue, out float minimum, out float maximum)
        {
            SettingTraits traits = SettingsService.s_Table[_eSetting];
            defaultValue = (float)traits.Default;
            minimum = traits.Minimum;
            maximum = traits.Maximum;
        }
    }

    /// <summary>
    /// Every setting is an internal one, so the service has the one store.
    /// </summary>
    internal class DriverStore : INSStore
    {
        public static readonly DriverStore s_Global = new DriverStore();

        public void OpenSetting(ENahimicSetting eSetting, out INSSetting setting)
        {
            setting = new DriverSetting(eSetting);
        }
    }

    internal class DriverProfile : INSProfile
    {
        public static readonly DriverProfile[] s_All = Enumerable.Range(0, SettingsService.s_ProfileNames.Length).Select(index => new DriverProfile(index)).ToArray();

        public readonly int Index;
        public readonly Guid Id = Guid.NewGuid();

        private DriverProfile(int index)
        {
            Index = index;
        }

        public void GetId(out Guid id)
        {
            id = Id;
        }

        public void GetName(out string name)
        {
            name = SettingsService.s_ProfileNames[Index];
        }

        public void OpenStore(out INSStore store)
        {
            store = DriverStore.s_Global;
        }
    }

    internal class DriverApplication : INSApplication
    {
        public static readonly DriverApplication s_Default = new DriverApplication();

        private readonly Guid _id = Guid.NewGuid();

        public void GetId(out Guid id)
        {
            id = _id;
        }

        public void OpenStore(out INSStore store)
        {
            store = DriverStore.s_Global;
        }

        /// <summary>
        /// The used profile, Flat when none is.
        /// </summary>
        public void GetProfile(out INSProfile profile)
        {
            string used = (string)SettingsService.Read(ENahimicSetting.eUsedProfile);
            profile = DriverProfile.s_All.FirstOrDefault(p => SettingsService.s_ProfileNames[p.Index] + ".nsx" == used) ?? DriverProfile.s_All[1];
        }

        public void SetProfile(INSProfile profile)
        {
            SettingsService.LoadProfile(((DriverProfile)profile).Index);
            INSNotificationClient[] clients;
            lock (SettingsService.s_Clients)
            {
                clients = SettingsService.s_Clients.ToArray();
            }
            foreach (var client in clients)
            {
                client.ApplicationChanged(this);
            }
        }
    }
}
