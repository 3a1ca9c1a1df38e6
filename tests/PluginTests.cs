/*
 * Tests the preferences file's defaults and read-back, the hardware-id rules that pick a theme,
 * and which settings a profile supports. AppSettingsTests deletes the preferences file both before
 * and after every test, so each test starts with no file on disk.
 */
using System;
using System.IO;
using NahimicSettingsIPCLib;
using TelneBex;
using Xunit;

namespace Tests
{
    public class AppSettingsTests : IDisposable
    {
        /// <summary>
        /// Path of the preferences file that the AppSettings tests control; the second test writes
        /// it by hand and expects AppSettings to read that text.
        /// </summary>
        private static readonly string s_FilePath = Common.tempFolderPath + @"\SonicStudioApp.pref";

        /// <summary>
        /// xUnit builds a new instance for each test, so this delete runs before every test;
        /// File.Delete does not throw when the file is already missing.
        /// </summary>
        public AppSettingsTests()
        {
            File.Delete(s_FilePath);
        }

        public void Dispose()
        {
            File.Delete(s_FilePath);
        }

        [Fact]
        public void AbsentFileGivesTheDefaultAndAWrittenValueReadsBack()
        {
            // With no file the flag reads true; writing false must then read back false, while a
            // different key still gives its own default of true.
            Assert.True(AppSettings.NeedToApplyCaptureDefaultValues);

            AppSettings.NeedToApplyCaptureDefaultValues = false;

            Assert.False(AppSettings.NeedToApplyCaptureDefaultValues);
            Assert.True(AppSettings.NeedToApplyRenderDefaultProfile);
        }

        [Fact]
        public void UnparsableValueReadsAsDefaultOfItsType()
        {
            // "maybe" does not parse as a bool, so the expected result is default(bool), false,
            // not the true an absent file gives.
            File.WriteAllText(s_FilePath, "<Settings><NeedToApplyRenderDefaultProfile Value=\"maybe\" /></Settings>");

            Assert.False(AppSettings.NeedToApplyRenderDefaultProfile);
        }
    }

    public class PluginRuleTests
    {
        [Fact]
        public void ThemeFollowsTheHardwareIdInAnyLetterCase()
        {
            // The listed id is lower-case and the others are upper-case, so these asserts also
            // show that matching ignores letter case.
            string listed = @"hdaudio\func_01&ven_10ec&dev_0900&subsys_1043857f&rev_1000";
            string otherRealtek = @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0887&SUBSYS_10438445";
            string foreign = @"HDAUDIO\FUNC_01&VEN_8086&DEV_2805&SUBSYS_80860101";

            Assert.True(Common.ThemesAssociation[0].IsAssociated(listed));
            // This id shares the VEN_10EC field but has DEV_0887, so rule 0 rejects it while rule
            // 1 accepts it; the VEN_8086 id matches neither rule.
            Assert.False(Common.ThemesAssociation[0].IsAssociated(otherRealtek));
            Assert.True(Common.ThemesAssociation[1].IsAssociated(otherRealtek));
            Assert.False(Common.ThemesAssociation[0].IsAssociated(foreign));
            Assert.False(Common.ThemesAssociation[1].IsAssociated(foreign));
        }

        [Fact]
        public void ProfileSupportsOnlyItsListedSettings()
        {
            Assert.True(BriveriaUserProfile.SupportSetting(ENahimicSetting.eReverbRTGain));
            Assert.False(BriveriaUserProfile.SupportSetting(ENahimicSetting.NAHIMIC_SETTING_ENABLE_REVERB));
        }
    }
}
