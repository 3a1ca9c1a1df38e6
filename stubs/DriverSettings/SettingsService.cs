// Stand-in for the audio driver's settings service: one in-memory state per process, shared by the
// two COM libraries that it stands in for (NahimicSettingsIPCLib and NahimicSettingsControlLib).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NahimicSettingsControlLib;

namespace NahimicSettingsIPCLib
{
    /// <summary>
    /// Type, default and float range of one setting.
    /// </summary>
    internal class SettingTraits
    {
        public EObnenexSettingType Type;
        public object Default;
        public float Minimum;
        public float Maximum;

        public SettingTraits(EObnenexSettingType type, object defaultValue, float minimum = 0.0f, float maximum = 0.0f)
        {
            Type = type;
            Default = defaultValue;
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    internal static class SettingsService
    {
        public static readonly string[] s_ProfileNames = { "Communication", "Flat", "Gaming", "Movies", "Music" };
        public static readonly string[] s_DeviceCodeNames = { "Speakers", "Headphones" };

        private static SettingTraits Bool(bool defaultValue)
        {
            return new SettingTraits(EObnenexSettingType.NSST_Bool, defaultValue);
        }

        private static SettingTraits Float(float defaultValue, float minimum, float maximum)
        {
            return new SettingTraits(EObnenexSettingType.NSST_Float, defaultValue, minimum, maximum);
        }

        private static SettingTraits Text(string defaultValue = "")
        {
            return new SettingTraits(EObnenexSettingType.NSST_String, defaultValue);
        }

        /// <summary>
        /// Every setting that the service knows; each one's source is internalSetting.
        /// </summary>
        public static readonly Dictionary<ENahimicSetting, SettingTraits> s_Table = new Dictionary<ENahimicSetting, SettingTraits>
        {
            { ENahimicSetting.NS_Vumeter_Status, Bool(false) },
            { ENahimicSetting.ENSSettingIsCurrentDev, Bool(false) },
            { ENahimicSetting.ENSSettingCurrPreset, Text() },
            { ENahimicSetting.eUsedProfile, Text("Flat.nsx") },
            { ENahimicSetting.eStudioID, Float(0.0f, 0.0f, 10.0f) },
            { ENahimicSetting.eEQPremixGain, Float(0.0f, -12.0f, 12.0f) },
            { ENahimicSetting.eApplyDolbyProcessing, Bool(false) },
            { ENahimicSetting.eApplySR2Processing, Bool(false) },
            { ENahimicSetting.eApplyConvolverProcessing, Bool(false) },
            { ENahimicSetting.eApplyConvolverOnHp, Bool(false) },
            { ENahimicSetting.eTargetMicrophoneID, Float(0.0f, 0.0f, 10.0f) },
            { ENahimicSetting.eEQPostmixGain, Float(0.0f, -12.0f, 12.0f) },
            { ENahimicSetting.eReverbChoice, Float(0.0f, 0.0f, 5.0f) },
            { ENahimicSetting.eReverbPredelayGain, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eReverbRoomSizeGain, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eReverbRTGain, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eGlobalSonicMapperCenter, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eGlobalSonicMapperFront, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eGlobalSonicMapperOverhead, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eGlobalSonicMapperRear, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eGlobalSonicMapperSide, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eSMBeam0Center, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eSMBeam0Front, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eSMBeam0Overhead, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eSMBeam0Rear, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.eSMBeam0Side, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.NAHIMIC_SETTING_ENABLE_REVERB, Bool(false) },
            { ENahimicSetting.NAHIMIC_PRESET_ENABLE_VIRTUAL71_OR_CRYSTALIZER, Bool(false) },
            { ENahimicSetting.NAHIMIC_PRESET_ENABLE_VOIP, Bool(false) },
            { ENahimicSetting.NAHIMIC_PRESET_VOIP_COMPRESSOR_LEVEL, Float(-20.0f, -60.0f, 0.0f) },
            { ENahimicSetting.NAHIMIC_VOIP_InputNoiseGateOnOff, Bool(false) },
            { ENahimicSetting.NAHIMIC_VOIP_InputNoiseGateThreshold, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.NAHIMIC_VOIP_ENABLE_ANR, Bool(false) },
            { ENahimicSetting.NAHIMIC_VOIP_ANR_STRENGTH, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.NAHIMIC_PRESET_ENABLE_EQ, Bool(false) },
            { ENahimicSetting.NAHIMIC_PRESET_ENABLE_COMPRESSOR, Bool(false) },
            { ENahimicSetting.NAHIMIC_PRESET_COMPRESSOR_LEVEL, Float(-20.0f, -60.0f, 0.0f) },
            { ENahimicSetting.NAHIMIC_PRESET_ENABLE_BASS_BOOST, Bool(false) },
            { ENahimicSetting.NAHIMIC_PRESET_BASS_BOOST_LEVEL, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.NAHIMIC_PRESET_ENABLE_VOICE_CLARITY, Bool(false) },
            { ENahimicSetting.NAHIMIC_PRESET_VOICE_CLARITY_LEVEL, Float(0.5f, 0.0f, 1.0f) },
            { ENahimicSetting.NAHIMIC_PRESET_VOIP_ENABLE_COMPRESSOR, Bool(false) }
        };

        /// <summary>
        /// The service's bookkeeping and the capture effects: neither a profile nor a parameter file
        /// saved with a null list holds them, and writing them keeps the values matching the loaded preset.
        /// </summary>
        public static readonly HashSet<ENahimicSetting> s_NotSaved = new HashSet<ENahimicSetting>
        {
            ENahimicSetting.NS_Vumeter_Status,
            ENahimicSetting.ENSSettingIsCurrentDev,
            ENahimicSetting.ENSSettingCurrPreset,
            ENahimicSetting.eUsedProfile,
            ENahimicSetting.NAHIMIC_PRESET_ENABLE_VOIP,
            ENahimicSetting.NAHIMIC_PRESET_VOIP_ENABLE_COMPRESSOR,
            ENahimicSetting.NAHIMIC_PRESET_VOIP_COMPRESSOR_LEVEL,
            ENahimicSetting.NAHIMIC_VOIP_InputNoiseGateOnOff,
            ENahimicSetting.NAHIMIC_VOIP_InputNoiseGateThreshold,
            ENahimicSetting.NAHIMIC_VOIP_ENABLE_ANR,
            ENahimicSetting.NAHIMIC_VOIP_ANR_STRENGTH
        };

        public static readonly List<INSNotificationClient> s_Clients = new List<INSNotificationClient>();

        /// <summary>
        /// Raised for each setting whose value changed.
        /// </summary>
        public static event Action<ENahimicSetting> Changed;

        public static int s_DeviceId;

        private static readonly object s_Lock = new object();
        private static readonly Dictionary<ENahimicSetting, object> s_Values = new Dictionary<ENahimicSetting, object>();
        private static readonly Dictionary<ENahimicSetting, object>[] s_Profiles = s_ProfileNames.Select(name => new Dictionary<ENahimicSetting, object>()).ToArray();
        // Written settings not yet announced, each with whether its value changed.
        private static readonly Dictionary<ENahimicSetting, bool> s_Pending = new Dictionary<ENahimicSetting, bool>();
        private static int s_BatchDepth;

        public static object Read(ENahimicSetting eSetting)
        {
            lock (s_Lock)
            {
                object value;
                return s_Values.TryGetValue(eSetting, out value) ? value : s_Table[eSetting].Default;
            }
        }

        /// <summary>
        /// Every write reaches the notification clients and, when the value changed, the Changed
        /// listeners; inside a batch both wait for its end. A write that changes the value of a setting
        /// outside s_NotSaved means that the values no longer match the loaded preset.
        /// </summary>
        public static void Write(ENahimicSetting eSetting, object value)
        {
            lock (s_Lock)
            {
                bool changed = !Equals(Read(eSetting), value);
                Store(eSetting, value);
                if (changed && !s_NotSaved.Contains(eSetting) && Equals(Read(ENahimicSetting.ENSSettingIsCurrentDev), true))
                {
                    Store(ENahimicSetting.ENSSettingIsCurrentDev, false);
                }
            }
            if (s_BatchDepth == 0)
            {
                Announce();
            }
        }

        private static void Store(ENahimicSetting eSetting, object value)
        {
            bool changed;
            s_Pending.TryGetValue(eSetting, out changed);
            s_Pending[eSetting] = changed || !Equals(Read(eSetting), value);
            s_Values[eSetting] = value;
        }

        private static void Announce()
        {
            KeyValuePair<ENahimicSetting, bool>[] pending;
            INSNotificationClient[] clients;
            lock (s_Lock)
            {
                pending = s_Pending.ToArray();
                s_Pending.Clear();
            }
            lock (s_Clients)
            {
                clients = s_Clients.ToArray();
            }
            foreach (var written in pending)
            {
                if (written.Value && Changed != null)
                {
                    Changed(written.Key);
                }
                foreach (var client in clients)
                {
                    client.GlobalSettingChanged(written.Key);
                }
            }
        }

        public static void BeginBatch()
        {
            lock (s_Lock)
            {
                s_BatchDepth++;
            }
        }

        public static void EndBatch()
        {
            lock (s_Lock)
            {
                s_BatchDepth--;
            }
            if (s_BatchDepth == 0)
            {
                Announce();
            }
        }

        /// <summary>
        /// Puts the profile's saved values over the current ones and makes it the used profile.
        /// </summary>
        public static void LoadProfile(int profileId)
        {
            KeyValuePair<ENahimicSetting, object>[] saved;
            lock (s_Lock)
            {
                saved = s_Profiles[profileId].ToArray();
            }
            foreach (var entry in saved)
            {
                Write(entry.Key, entry.Value);
            }
            Write(ENahimicSetting.eUsedProfile, s_ProfileNames[profileId] + ".nsx");
        }

        /// <summary>
        /// Saves the current values, but those of s_NotSaved, into the profile.
        /// </summary>
        public static void SaveProfile(int profileId)
        {
            lock (s_Lock)
            {
                s_Profiles[profileId] = s_Values.Where(entry => !s_NotSaved.Contains(entry.Key)).ToDictionary(entry => entry.Key, entry => entry.Value);
            }
        }

        /// <summary>
        /// The profile's saved settings go back to their defaults; the used profile is loaded again.
        /// </summary>
        public static void ResetProfile(int profileId)
        {
            lock (s_Lock)
            {
                var saved = s_Profiles[profileId];
                foreach (var eSetting in saved.Keys.ToList())
                {
                    saved[eSetting] = s_Table[eSetting].Default;
                }
            }
            if (Equals(Read(ENahimicSetting.eUsedProfile), s_ProfileNames[profileId] + ".nsx"))
            {
                LoadProfile(profileId);
            }
        }

        /// <summary>
        /// Writes the listed settings (null: every setting that has a value, but those of s_NotSaved)
        /// to an XML file of name and value.
        /// </summary>
        public static void SaveParameters(string path, ENahimicSetting[] settings)
        {
            if (settings == null)
            {
                lock (s_Lock)
                {
                    settings = s_Values.Keys.Where(eSetting => !s_NotSaved.Contains(eSetting)).ToArray();
                }
            }
            new XElement("Parameters", settings.Select(eSetting => new XElement("Setting",
                new XAttribute("Name", eSetting),
                new XAttribute("Value", Convert.ToString(Read(eSetting), CultureInfo.InvariantCulture))))).Save(path);
            Write(ENahimicSetting.ENSSettingIsCurrentDev, true);
        }

        /// <summary>
        /// Applies the listed settings (null: all) that such a file holds.
        /// </summary>
        public static void LoadParameters(string path, ENahimicSetting[] settings)
        {
            foreach (var element in XElement.Load(path).Elements("Setting"))
            {
                var eSetting = Enum.Parse<ENahimicSetting>(element.Attribute("Name").Value);
                if (settings == null || settings.Contains(eSetting))
                {
                    string text = element.Attribute("Value").Value;
                    switch (s_Table[eSetting].Type)
                    {
                        case EObnenexSettingType.NSST_Bool:
                            Write(eSetting, bool.Parse(text));
                            break;
                        case EObnenexSettingType.NSST_Float:
                            Write(eSetting, float.Parse(text, CultureInfo.InvariantCulture));
                            break;
                        default:
                            Write(eSetting, text);
                            break;
                    }
                }
            }
            Write(ENahimicSetting.ENSSettingIsCurrentDev, true);
        }
    }
}
