/*
 * Keeps one shared list of presets built from two folders of .nsx files: the default folder's
 * files first, then the user folder's, each group sorted by path. The current preset is not stored
 * here. It is read each time from the ENSSettingCurrPreset string setting and matched by name
 * against the list. Selecting, adding, deleting, renaming and importing work on files in the user
 * folder, load or save values through the settings object, and then write that setting, so the
 * controls observing it follow. Setting either directory rebuilds the whole list.
 */
using NahimicSettingsIPCLib;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ZaldeNix
{
    /// <summary>
    /// The presets of the two folders, the shipped defaults first, and the one that the setting
    /// ENSSettingCurrPreset names as current. Shared by every preset control.
    /// </summary>
    public class NahimicSettingsUserPresetManager
    {
        public class PresetEventArgs : EventArgs
        {
            public NSPreset Preset { get; set; }
        }

        private static NahimicSettingsUserPresetManager s_Instance;

        /// <summary>
        /// A separate settings object that the manager keeps for its whole life, outside the shared
        /// use count of the base control.
        /// </summary>
        private readonly NahimicSettings _nahimicSettings = new NahimicSettings();
        private string _presetDirectory;
        private string _defaultPresetDirectory;

        public static NahimicSettingsUserPresetManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new NahimicSettingsUserPresetManager();
                }
                return s_Instance;
            }
        }

        public ObservableCollection<NSPreset> Presets { get; } = new ObservableCollection<NSPreset>();

        /// <summary>
        /// The settings that a preset file holds; null: every setting that has a value.
        /// </summary>
        public NSPresetSupportList NSPresetSupportSettings { get; set; }

        public string NSPresetDirectory
        {
            get { return _presetDirectory; }
            set
            {
                _presetDirectory = value;
                // Each assignment rebuilds the list from disk, so anything bound to Presets sees a
                // Clear followed by one Add per file.
                UpdatePresets();
            }
        }

        public string NSDefaultPresetDirectory
        {
            get { return _defaultPresetDirectory; }
            set
            {
                _defaultPresetDirectory = value;
                UpdatePresets();
            }
        }

        public NSPreset CurrentPreset
        {
            get
            {
                string name;
                // The name is read from the setting on every call; a name that matches no listed
                // preset gives null.
                _nahimicSettings.GetStringSetting(ENahimicSetting.ENSSettingCurrPreset, out name);
                return GetPreset(name);
            }
        }

        public NSPreset DefaultPreset
        {
            // The first default preset in list order, which is the default folder's first file by
            // path.
            get { return Presets.FirstOrDefault(preset => preset.IsDefault); }
        }

        public bool IsPresetPresent(string name)
        {
            return GetPreset(name) != null;
        }

        public NSPreset GetPreset(string name)
        {
            // Names are compared case-sensitively. A default and a user preset of the same name
            // can both be listed, and the default one is returned because it comes first.
            return Presets.FirstOrDefault(preset => preset.Name == name);
        }

        public void SelectPreset(NSPreset preset, bool bForce)
        {
            // The comparison is by reference against the listed instance. Selecting "Music" while
            // "Music" is current returns at once unless bForce is set, as LoadCurrentPreset does
            // to reapply the file.
            if (preset == CurrentPreset && !bForce)
            {
                return;
            }
            // The values are loaded before the name is written, so observers of
            // ENSSettingCurrPreset react only after the preset's values are in place.
            _nahimicSettings.LoadParameters(preset.FilePath, SupportSettings());
            _nahimicSettings.SetStringSetting(ENahimicSetting.ENSSettingCurrPreset, preset.Name);
        }

        public void LoadCurrentPreset()
        {
            NSPreset current = CurrentPreset;
            if (current != null)
            {
                SelectPreset(current, true);
            }
        }

        public void SavePreset(NSPreset preset)
        {
            // Default presets are skipped without notice, so their files are never overwritten.
            if (!preset.IsDefault)
            {
                _nahimicSettings.SaveParameters(preset.FilePath, SupportSettings());
            }
        }

        /// <summary>
        /// Saves the current values as "New Preset", or "New Preset 2", 3... when that name is
        /// taken, and makes it current.
        /// </summary>
        public void AddNewPreset()
        {
            string name = "New Preset";
            // With "New Preset" and "New Preset 2" listed: "New Preset" is taken, so the name
            // becomes "New Preset 2"; that is taken too, so it becomes "New Preset 3", which is
            // free. Default names count as taken as well.
            for (int i = 2; IsPresetPresent(name); i++)
            {
                name = "New Preset " + i;
            }
            // Needs NSPresetDirectory set, since Path.Combine throws on a null folder.
            NSPreset preset = new NSPreset(Path.Combine(_presetDirectory, name + ".nsx"), false);
            // The file is written before the preset is listed. The name setting is then written
            // directly rather than through SelectPreset, because the saved values are already the
            // live ones.
            SavePreset(preset);
            Presets.Add(preset);
            _nahimicSettings.SetStringSetting(ENahimicSetting.ENSSettingCurrPreset, name);
        }

        public void DeleteCurrentPreset()
        {
            NSPreset current = CurrentPreset;
            if (current == null || current.IsDefault)
            {
                return;
            }
            // The file is deleted before the entry is removed, so a failing Delete leaves both the
            // list and the current setting unchanged.
            File.Delete(current.FilePath);
            Presets.Remove(current);
            // Falls back to the first default preset and loads its values. With no defaults, the
            // current-preset setting is set to an empty string and the live values stay as they
            // are.
            if (DefaultPreset != null)
            {
                SelectPreset(DefaultPreset, false);
            }
            else
            {
                _nahimicSettings.SetStringSetting(ENahimicSetting.ENSSettingCurrPreset, "");
            }
        }

        /// <summary>
        /// An empty name, one that is taken or one that can't name a file changes nothing.
        /// </summary>
        public void RenameCurrentPreset(string name)
        {
            NSPreset current = CurrentPreset;
            // IsPresetPresent covers the default presets too, so a user preset cannot take a
            // default's name.
            if (current == null || current.IsDefault || string.IsNullOrEmpty(name) || IsPresetPresent(name)
                || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return;
            }
            // The renamed file always lands in the user folder.
            string filePath = Path.Combine(_presetDirectory, name + ".nsx");
            // File.Move throws if the target file exists, and the preset then keeps its old path
            // and name.
            File.Move(current.FilePath, filePath);
            current.FilePath = filePath;
            // Name raises PropertyChanged, so bound item text updates; FilePath raises nothing.
            current.Name = name;
            // Without rewriting the setting, CurrentPreset would look up the old name and no
            // longer find this preset.
            _nahimicSettings.SetStringSetting(ENahimicSetting.ENSSettingCurrPreset, name);
        }

        public void ExportCurrentPreset(string filePath)
        {
            // Needs a current preset and overwrites any file at the target path.
            File.Copy(CurrentPreset.FilePath, filePath, true);
        }

        /// <summary>
        /// Copies the file into the user folder. A taken name is replaced only when asked and when
        /// the preset there is a user one; otherwise the copy gets " Imported" added to its name.
        /// Returns null when the copy fails.
        /// </summary>
        public NSPreset ImportPreset(string filePath, bool overwrite)
        {
            string name = Path.GetFileNameWithoutExtension(filePath);
            NSPreset taken = GetPreset(name);
            // Importing a file named "Music.nsx" with overwrite set replaces the user preset
            // "Music" in place. If "Music" is a default, or overwrite is off, the copy is named
            // "Music Imported" instead.
            bool replace = taken != null && overwrite && !taken.IsDefault;
            if (taken != null && !replace)
            {
                name += " Imported";
            }
            string dstFilePath = Path.Combine(_presetDirectory, name + ".nsx");
            try
            {
                // Overwriting is allowed only in the replace case; any other existing target, such
                // as an earlier "Music Imported", makes the copy throw and the method return null.
                File.Copy(filePath, dstFilePath, replace);
            }
            catch (Exception)
            {
                return null;
            }
            if (replace)
            {
                // The existing entry is returned and no new one is listed.
                return taken;
            }
            NSPreset preset = new NSPreset(dstFilePath, false);
            Presets.Add(preset);
            return preset;
        }

        private ENahimicSetting[] SupportSettings()
        {
            // A null list stays null, and the settings object then picks the settings itself.
            return NSPresetSupportSettings == null ? null : NSPresetSupportSettings.ToArray();
        }

        private void UpdatePresets()
        {
            Presets.Clear();
            AddPresets(_defaultPresetDirectory, true);
            AddPresets(_presetDirectory, false);
        }

        private void AddPresets(string directory, bool isDefault)
        {
            // A null or missing folder adds nothing, so the list can be built with only one folder
            // set.
            if (directory == null || !Directory.Exists(directory))
            {
                return;
            }
            // Files are ordered by their path strings, so the list order does not depend on the
            // order GetFiles returns.
            foreach (string filePath in Directory.GetFiles(directory, "*.nsx").OrderBy(path => path))
            {
                Presets.Add(new NSPreset(filePath, isDefault));
            }
        }
    }
}
