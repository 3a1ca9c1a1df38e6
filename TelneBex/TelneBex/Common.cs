/*
 * Picks a UI theme from the machine's devices and holds the per-version folder shared by settings,
 * logs and presets. LoadAssociatedTheme asks WMI for Plug and Play devices of one device class and
 * loads the theme of the first match found in the association table. If anything throws, it logs
 * the error and loads BriveriaROG2Theme. If nothing matches, no theme is loaded.
 */
using AlleVel;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using SR2Infos;

namespace TelneBex
{
    internal class Common
    {
        public struct HardwareThemeAssociation
        {
            private string[] HardwareIds;
            public string ThemeName;

            public HardwareThemeAssociation(string[] hardwareIds, string themeName)
            {
                HardwareIds = hardwareIds;
                ThemeName = themeName;
            }

            /// <summary>
            /// Case-insensitive substring test: a device ID that contains any listed fragment
            /// matches, so an ID with extra text after a listed entry still matches it.
            /// </summary>
            public bool IsAssociated(string hardwareId)
            {
                for (int i = 0; i < HardwareIds.Count(); i++)
                {
                    if (hardwareId.ToLower().Contains(HardwareIds[i].ToLower()))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static void LoadAssociatedTheme(ResourceDictionary control)
        {
            try
            {
                var search = new ManagementObjectSearcher(@"\root\cimv2", "Select * From Win32_PnPEntity WHERE ClassGuid='{4D36E96C-E325-11CE-BFC1-08002BE10318}'");
                if (search != null)
                {
                    foreach (ManagementObject device in search.Get())
                    {
                        // A device without HardwareID yields null here. Its Count then throws,
                        // which sends the method to the fallback theme.
                        var hardwareIDs = (string[])device.GetPropertyValue("HardwareID");

                        // Devices form the outermost loop, so the first device matching anything
                        // decides. Within it, table order sets priority. The second entry's
                        // fragment is contained in every one of the first entry's IDs, so the more
                        // specific entry must stay first.
                        for (int ThemeIndex = 0; ThemeIndex < ThemesAssociation.Count(); ThemeIndex++)
                        {
                            for (int HardwareIDIndex = 0; HardwareIDIndex < hardwareIDs.Count(); HardwareIDIndex++)
                            {
                                if (ThemesAssociation[ThemeIndex].IsAssociated(hardwareIDs[HardwareIDIndex]))
                                {
                                    AlleVel.AlleVel.LoadTheme(control, ThemesAssociation[ThemeIndex].ThemeName);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("Failed to detect the motherboard ID : \n" + e.Message);
                AlleVel.AlleVel.LoadTheme(control, "BriveriaROG2Theme");
            }
        }

        // Logs directory : %localappdata%\SR22.1.6
        public static string tempFolderPath = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SR2" + SR2AssemblyInfos.g_sAssemblyVersion).FullName;

        // Hardware Ids
        // Add Hardware IDs here and associate a theme for the hardware.

        public static HardwareThemeAssociation[] ThemesAssociation = new HardwareThemeAssociation[] {
            new HardwareThemeAssociation( new string[] { @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0900&SUBSYS_1043857E" , @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0900&SUBSYS_1043857F" , @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0900&SUBSYS_1043859D", @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0900&SUBSYS_10438581" },"BriveriaROGTheme"),
            new HardwareThemeAssociation( new string[] { @"HDAUDIO\FUNC_01&VEN_10EC" },"BriveriaROG2Theme")
        };
    }
}
