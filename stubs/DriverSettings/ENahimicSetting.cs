// Stand-in for the audio driver's settings service (NahimicSettingsIPCLib): the settings that the
// project's files name.
namespace NahimicSettingsIPCLib
{
    public enum ENahimicSetting
    {
        unknownSetting,
        NS_Vumeter_Status,
        ENSSettingIsCurrentDev,
        ENSSettingCurrPreset,
        eUsedProfile
    }
}
