using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    /// <summary>
    /// One entry of a control's NSettingList.
    /// </summary>
    public class ObnenexSettingEntry
    {
        public ENahimicSetting NSetting { get; set; }
    }
}
