/*
 * Tests the process-wide preset manager against a random temp folder with Default and User
 * subfolders. The constructor uses the same NahimicSettings instance to write Flat.nsx into
 * Default with the vumeter status false and Rock.nsx into User with the status true. It then
 * empties the current-preset name, limits the supported settings to that one status, and points
 * the manager at both folders. GetPreset runs only after all of that. The Status property reads
 * and writes the live setting, so each assert shows whether a select, load or save moved that
 * value.
 */
using System;
using System.IO;
using NahimicSettingsIPCLib;
using Xunit;
using ZaldeNix;

// The settings service is one per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PresetManagerTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own random folder, so preset files never carry over between
        /// tests; Dispose removes it with everything inside.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly NahimicSettings _settings = new NahimicSettings();
        /// <summary>
        /// Instance is shared by all tests, so the constructor reassigns each manager property
        /// these tests depend on.
        /// </summary>
        private readonly NahimicSettingsUserPresetManager _manager = NahimicSettingsUserPresetManager.Instance;
        private readonly NSPreset _flat;
        private readonly NSPreset _rock;

        public PresetManagerTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "Default"));
            Directory.CreateDirectory(Path.Combine(_root, "User"));
            WritePreset("Default/Flat.nsx", false);
            WritePreset("User/Rock.nsx", true);
            // Empties the stored current-preset name so no earlier selection carries over; the
            // last delete case expects this setting to end empty again.
            _settings.SetStringSetting(ENahimicSetting.ENSSettingCurrPreset, "");
            // Only this status is in the support list, matching WritePreset, which saves only that
            // setting.
            _manager.NSPresetSupportSettings = new NSPresetSupportList { ENahimicSetting.NS_Vumeter_Status };
            _manager.NSDefaultPresetDirectory = Path.Combine(_root, "Default");
            _manager.NSPresetDirectory = Path.Combine(_root, "User");
            _flat = _manager.GetPreset("Flat");
            _rock = _manager.GetPreset("Rock");
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The name is relative to _root and may contain a forward slash. The live status stays at
        /// the written value afterwards.
        /// </summary>
        private void WritePreset(string name, bool status)
        {
            _settings.SetBoolSetting(ENahimicSetting.NS_Vumeter_Status, status);
            _settings.SaveParameters(Path.Combine(_root, name), new[] { ENahimicSetting.NS_Vumeter_Status });
        }

        private bool Status
        {
            get
            {
                bool status;
                _settings.GetBoolSetting(ENahimicSetting.NS_Vumeter_Status, out status);
                return status;
            }
            set { _settings.SetBoolSetting(ENahimicSetting.NS_Vumeter_Status, value); }
        }

        [Fact]
        public void SelectLoadsThePresetAndReloadsTheCurrentOneOnlyWhenForced()
        {
            // Rock's file holds true, so the first select must load it. A second unforced select
            // of the already current preset leaves the false in place, and only the forced one
            // reloads true.
            Status = false;
            _manager.SelectPreset(_rock, false);
            Assert.True(Status);
            Assert.Same(_rock, _manager.CurrentPreset);

            Status = false;
            _manager.SelectPreset(_rock, false);
            Assert.False(Status);
            _manager.SelectPreset(_rock, true);
            Assert.True(Status);
        }

        [Fact]
        public void SaveWritesTheCurrentValuesButNeverIntoADefault()
        {
            // Saving false into Rock and then setting true shows that LoadCurrentPreset restores
            // the saved false.
            _manager.SelectPreset(_rock, false);
            Status = false;
            _manager.SavePreset(_rock);
            Status = true;
            _manager.LoadCurrentPreset();
            Assert.False(Status);

            // Flat comes from the default folder, so SavePreset must leave its file text exactly
            // as shipped.
            string shipped = File.ReadAllText(_flat.FilePath);
            Status = true;
            _manager.SavePreset(_flat);
            Assert.Equal(shipped, File.ReadAllText(_flat.FilePath));
        }

        [Fact]
        public void AddNamesTheNextFreeNewPresetAndMakesItCurrent()
        {
            // After two adds the current preset must be "New Preset 2", with its file created in
            // the User folder.
            _manager.AddNewPreset();
            _manager.AddNewPreset();

            Assert.Equal("New Preset 2", _manager.CurrentPreset.Name);
            Assert.True(File.Exists(Path.Combine(_root, "User", "New Preset 2.nsx")));
        }

        [Fact]
        public void RenameMovesTheFileUnlessTheNameIsTakenOrEmpty()
        {
            _manager.SelectPreset(_rock, false);
            // "Flat" is already taken by the default preset and the empty name is refused, so
            // neither call changes Rock's name or file.
            _manager.RenameCurrentPreset("Flat");
            _manager.RenameCurrentPreset("");
            Assert.Equal("Rock", _rock.Name);
            Assert.True(File.Exists(Path.Combine(_root, "User", "Rock.nsx")));

            // A free name renames the same object in place and moves its file, and the preset
            // stays current.
            _manager.RenameCurrentPreset("Metal");
            Assert.Same(_rock, _manager.CurrentPreset);
            Assert.Equal("Metal", _rock.Name);
            Assert.True(File.Exists(Path.Combine(_root, "User", "Metal.nsx")));
        }

        [Fact]
        public void DeleteRemovesAUserPresetAndSelectsTheDefaultOrNoneButKeepsADefault()
        {
            _manager.SelectPreset(_rock, false);
            // Deleting the user preset removes its file and list entry and selects the default
            // Flat; deleting Flat afterwards keeps both its file and its entry.
            _manager.DeleteCurrentPreset();
            Assert.False(File.Exists(_rock.FilePath));
            Assert.DoesNotContain(_rock, _manager.Presets);
            Assert.Same(_flat, _manager.CurrentPreset);

            _manager.DeleteCurrentPreset();
            Assert.True(File.Exists(_flat.FilePath));
            Assert.Contains(_flat, _manager.Presets);

            // Rock is written again and fetched anew because the old object was removed. The
            // default folder now points nowhere, so deleting Rock leaves no preset to fall back to
            // and the stored name becomes empty.
            WritePreset("User/Rock.nsx", true);
            _manager.NSDefaultPresetDirectory = Path.Combine(_root, "Absent");
            _manager.SelectPreset(_manager.GetPreset("Rock"), false);
            _manager.DeleteCurrentPreset();
            string current;
            _settings.GetStringSetting(ENahimicSetting.ENSSettingCurrPreset, out current);
            Assert.Equal("", current);
        }

        [Fact]
        public void ImportOfATakenNameAddsImportedAndExportCopiesTheFile()
        {
            // The copy lies outside both folders but its name, Rock, is already taken, so the
            // import gets the name "Rock Imported".
            string outside = Path.Combine(_root, "Rock.nsx");
            File.Copy(_rock.FilePath, outside);
            NSPreset imported = _manager.ImportPreset(outside, false);
            Assert.Equal("Rock Imported", imported.Name);
            Assert.True(File.Exists(Path.Combine(_root, "User", "Rock Imported.nsx")));

            string exported = Path.Combine(_root, "Exported.nsx");
            _manager.SelectPreset(_rock, false);
            _manager.ExportCurrentPreset(exported);
            // Export must copy the current preset's file text unchanged.
            Assert.Equal(File.ReadAllText(_rock.FilePath), File.ReadAllText(exported));
        }
    }
}
