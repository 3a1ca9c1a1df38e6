using NahimicSettingsIPCLib;
using System;
using System.Windows.Controls;

namespace ZaldeNix
{
    /// <summary>
    /// Base of the controls that work through the settings service's IPC object, which all of
    /// them share: the first use creates it and the last release drops it.
    /// </summary>
    public class NahimicSettingsBaseControl : UserControl
    {
        public static NahimicSettings s_NahimicSettings;

        private static int s_UseCount = 0;
        private static readonly object s_Lock = new object();

        /// <summary>
        /// When set, the default IsObserving lets every setting through.
        /// </summary>
        public bool IsAcceptAllSettings
        {
            get;
            set;
        }

        public virtual bool IsBlind
        {
            get;
            set;
        }

        public static void UseNahimicSettings()
        {
            lock (s_Lock)
            {
                if (s_UseCount == 0)
                {
                    s_NahimicSettings = new NahimicSettings();
                }
                s_UseCount++;
            }
        }

        public static void ReleaseNahimicSettings()
        {
            lock (s_Lock)
            {
                s_UseCount--;
                if (s_UseCount == 0)
                {
                    s_NahimicSettings = null;
                }
            }
        }

        /// <summary>
        /// Uses the shared object and listens to its changes until UnsubscribeFromNSetting.
        /// </summary>
        protected void SubscribeToNSetting()
        {
            UseNahimicSettings();
            s_NahimicSettings.SettingChanged += NahimicSettings_SettingChanged;
        }

        protected void UnsubscribeFromNSetting()
        {
            s_NahimicSettings.SettingChanged -= NahimicSettings_SettingChanged;
            ReleaseNahimicSettings();
        }

        /// <summary>
        /// IsBlind and IsObserving are read when the change arrives; Notify runs on the
        /// control's dispatcher.
        /// </summary>
        private void NahimicSettings_SettingChanged(ENahimicSetting eSetting)
        {
            if (!IsBlind && IsObserving(eSetting))
            {
                Dispatcher.BeginInvoke(new Action(() => Notify(eSetting)));
            }
        }

        public virtual bool IsObserving(ENahimicSetting eSetting)
        {
            return IsAcceptAllSettings;
        }

        public virtual void Notify(ENahimicSetting eSetting)
        {
        }
    }
}
