/*
 * Declares a contract for objects that are told of setting changes and stream-list changes, with a
 * read/write IsBlind flag.
 */
using NahimicSettingsControlLib;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    public interface INahimicSettingsObserver
    {
        bool IsBlind
        {
            get;
            set;
        }

        void SettingChanged(ENahimicSetting eSetting, INSApplication nsApplication, INSProfile nsProfile);
        void StreamListChanged();
    }
}
