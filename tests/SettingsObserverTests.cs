/*
 * Tests the static observer handler and the equality of profile wrappers. The private Observer
 * records every setting id it is told changed, and its IsBlind flag decides whether the handler
 * should skip it. The first test subscribes three observers, removes one, and flips a real
 * setting. The second wraps profiles fetched by index and compares the wrappers.
 */
using System.Collections.Generic;
using NahimicSettingsControlLib;
using NahimicSettingsIPCLib;
using Xunit;
using ZaldeNix;

namespace Tests
{
    public class SettingsObserverTests
    {
        private class Observer : INahimicSettingsObserver
        {
            public List<ENahimicSetting> Changes = new List<ENahimicSetting>();

            public bool IsBlind { get; set; }

            public void SettingChanged(ENahimicSetting eSetting, INSApplication nsApplication, INSProfile nsProfile)
            {
                Changes.Add(eSetting);
            }

            public void StreamListChanged()
            {
            }
        }

        [Fact]
        public void ChangeReachesSubscribedObserversThatAreNotBlind()
        {
            var seeing = new Observer();
            var blind = new Observer { IsBlind = true };
            var gone = new Observer();
            // The handler is static, so every observer subscribed here is unsubscribed before the
            // asserts; a failing assert would otherwise skip that cleanup and leave observers on
            // the handler for other tests.
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(seeing);
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(blind);
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(gone);
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(gone);

            bool status;
            var settings = new NahimicSettings();
            settings.GetBoolSetting(ENahimicSetting.NS_Vumeter_Status, out status);
            // Negating the current value makes the write a real change whatever the status was
            // before.
            settings.SetBoolSetting(ENahimicSetting.NS_Vumeter_Status, !status);
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(seeing);
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(blind);

            Assert.Contains(ENahimicSetting.NS_Vumeter_Status, seeing.Changes);
            // The blind observer stayed subscribed but received nothing, which is what IsBlind is
            // expected to cause.
            Assert.Empty(blind.Changes);
            Assert.Empty(gone.Changes);
        }

        [Fact]
        public void ProfileWrappersAreEqualForTheSameProfileOnly()
        {
            INSProfile first, again, second;
            // Profile 0 is fetched twice and profile 1 once; wrappers of the two fetches of
            // profile 0 must compare equal, and the wrapper of profile 1 must not.
            NahimicSettingsControl.s_NahimicSettings.GetProfile(0, out first);
            NahimicSettingsControl.s_NahimicSettings.GetProfile(0, out again);
            NahimicSettingsControl.s_NahimicSettings.GetProfile(1, out second);

            Assert.True(new NSProfile(first).Equals(new NSProfile(again)));
            Assert.False(new NSProfile(first).Equals(new NSProfile(second)));
        }
    }
}
