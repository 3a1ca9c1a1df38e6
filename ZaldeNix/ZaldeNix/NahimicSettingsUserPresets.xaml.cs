/*
 * A WPF control that lists saved presets in a one-column data grid and drives the singleton preset
 * manager to select, rename, add, delete, save, import and export them. Three dependency
 * properties pass their values to that manager through change callbacks. Loaded binds the grid to
 * the manager's Presets collection and attaches grid handlers, which Unloaded removes again;
 * OnApplyTemplate picks up the template's buttons and grid and wires the button clicks. Setting
 * notifications from the base class keep the grid selection on the manager's current preset, and
 * they enable Save only for a non-default current preset while the IsCurrentDev setting reads
 * false. Selection, save and rename are re-raised to the host as events.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSUserPrestDataGrid", Type=typeof(DataGrid))]
    [TemplatePart(Name = "PART_NSDelPreset", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NSImportPreset", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NSAddPreset", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NSExportPreset", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NSSavePreset", Type = typeof(Button))]
    public partial class NahimicSettingsUserPresets : NahimicSettingsBaseControl
    {

        /// <summary>
        /// Re-raised from the grid before this control acts on the selection. A subscriber that
        /// sets Handled stops the manager from selecting the preset.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Raised by SavePreset after the manager has saved, carrying the preset that was passed
        /// in.
        /// </summary>
        public event EventHandler<NahimicSettingsUserPresetManager.PresetEventArgs> PresetSaved;
        public event EventHandler<NahimicSettingsUserPresetManager.PresetEventArgs> PresetLoaded;
        /// <summary>
        /// Raised after each committed rename, carrying the manager's current preset rather than
        /// the grid row.
        /// </summary>
        public event EventHandler<NahimicSettingsUserPresetManager.PresetEventArgs> PresetRenamed;
        /// <summary>
        /// Allow toolbox to show this property
        /// </summary>
        public static readonly DependencyProperty NSPresetSupportSettingsProperty = DependencyProperty.Register("NSPresetSupportSettings", typeof(NSPresetSupportList), typeof(NahimicSettingsUserPresets),
            new PropertyMetadata(null, (d, e) => NahimicSettingsUserPresetManager.Instance.NSPresetSupportSettings = (NSPresetSupportList)e.NewValue));
        /// <summary>
        /// A default preset leaves the Save button as it is, whatever state is passed. The method
        /// reads the selected row, so a row must be selected.
        /// </summary>
        public void EnableSaveButton(bool state = true)
        {
            NSPreset selectedPreset = (NSPreset)PART_NSUserPrestDataGrid.SelectedItem;
            if(!selectedPreset.IsDefault)
            {
                PART_NSSavePreset.IsEnabled = state;
            }
        }
        /// <summary>
        /// The property's change callback forwards the value to the shared preset manager, so a
        /// XAML binding or style that writes the dependency property reaches it too.
        /// </summary>
        public NSPresetSupportList NSPresetSupportSettings
        {
            set
            {
                SetValue(NSPresetSupportSettingsProperty, value);
            }
            get { return (NSPresetSupportList)GetValue(NSPresetSupportSettingsProperty); }
        }
        /// <summary>
        /// Allow toolbox to show this property
        /// </summary>
        public static readonly DependencyProperty NSPresetDirectoryProperty = DependencyProperty.Register("NSPresetDirectory", typeof(string), typeof(NahimicSettingsUserPresets),
            new PropertyMetadata(null, (d, e) => NahimicSettingsUserPresetManager.Instance.NSPresetDirectory = (string)e.NewValue));
        /// <summary>
        /// Same rule as NSPresetSupportSettings: every value set reaches the manager;
        /// ImportNSPresetFromNSX also reads it to build its target path.
        /// </summary>
        public string NSPresetDirectory
        {
            set
            {
                SetValue(NSPresetDirectoryProperty, value);
            }
            get { return (string)GetValue(NSPresetDirectoryProperty); }
        }
        public static readonly DependencyProperty NSDefaultPresetDirectoryProperty = DependencyProperty.Register("NSDefaultPresetDirectory", typeof(string), typeof(NahimicSettingsUserPresets),
            new PropertyMetadata(null, (d, e) => NahimicSettingsUserPresetManager.Instance.NSDefaultPresetDirectory = (string)e.NewValue));
        public string NSDefaultPresetDirectory
        {
            set
            {
                SetValue(NSDefaultPresetDirectoryProperty, value);
            }
            get { return (string)GetValue(NSDefaultPresetDirectoryProperty); }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public NahimicSettingsUserPresets()
        {
            InitializeComponent();
            IsAcceptAllSettings = true;
        }

        /// <summary>
        /// what to do when control is loaded. Start the COM and get the informations from the Vendor settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Notify receives setting changes only while subscribed; Unloaded unsubscribes.
            this.SubscribeToNSetting();
            // Columns are built by hand, so the grid shows only the preset name; they are cleared
            // first, so a control loaded twice still shows the name once.
            PART_NSUserPrestDataGrid.AutoGenerateColumns = false;
            PART_NSUserPrestDataGrid.Columns.Clear();
            DataGridTextColumn nameColumn = new DataGridTextColumn();
            nameColumn.Binding = new Binding("Name");
            PART_NSUserPrestDataGrid.Columns.Add(nameColumn);
                
            // The grid shows the manager's shared collection, so every instance lists the same
            // presets.
            PART_NSUserPrestDataGrid.ItemsSource = NahimicSettingsUserPresetManager.Instance.Presets;
            PART_NSUserPrestDataGrid.CanUserAddRows = false;
            PART_NSUserPrestDataGrid.CanUserDeleteRows = false;
            // PreviewKeyDown runs before the grid's own key handling, so OnKeyDown can turn Return
            // into committing the edit in place.
            PART_NSUserPrestDataGrid.PreviewKeyDown += new KeyEventHandler(OnKeyDown);
            PART_NSUserPrestDataGrid.SelectionMode = DataGridSelectionMode.Single;
            PART_NSUserPrestDataGrid.CanUserResizeColumns = false;
            PART_NSUserPrestDataGrid.CanUserResizeRows = false;
            PART_NSUserPrestDataGrid.CanUserReorderColumns = false;
            PART_NSUserPrestDataGrid.CanUserSortColumns = false;
            // Selecting a row makes that preset the manager's current preset; renames and deletes
            // then act on it.
            PART_NSUserPrestDataGrid.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.NSUserPrestListBox_SelectionChanged);
            PART_NSUserPrestDataGrid.CellEditEnding += new EventHandler<DataGridCellEditEndingEventArgs>(this.PART_NSUserPrestDataGrid_CellEditEnding);
            PART_NSUserPrestDataGrid.BeginningEdit += new EventHandler<DataGridBeginningEditEventArgs>(this.PART_NSUserPrestDataGrid_BeginningEdit);
            
            // Selects the current or default preset and sets the Delete and Save buttons without
            // waiting for a notification.
            UpdateCurrentPreset();
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.UnsubscribeFromNSetting();
            // Removes the handlers that Loaded adds, so a control loaded again runs each once.
            PART_NSUserPrestDataGrid.PreviewKeyDown -= new KeyEventHandler(OnKeyDown);
            PART_NSUserPrestDataGrid.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.NSUserPrestListBox_SelectionChanged);
            PART_NSUserPrestDataGrid.CellEditEnding -= new EventHandler<DataGridCellEditEndingEventArgs>(this.PART_NSUserPrestDataGrid_CellEditEnding);
            PART_NSUserPrestDataGrid.BeginningEdit -= new EventHandler<DataGridBeginningEditEventArgs>(this.PART_NSUserPrestDataGrid_BeginningEdit);
        }

        private void PART_NSUserPrestDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // rename the preset
            TextBox editingTextBox = e.EditingElement as TextBox;
            // The row being edited is the selected one, which the selection handler has already
            // made the manager's current preset, so renaming the current preset renames that row.
            NahimicSettingsUserPresetManager.Instance.RenameCurrentPreset(editingTextBox.Text);
            // Cancelling keeps the grid from writing the text into the row's Name binding, so the
            // manager's rename is the only path that changes the name.
            e.Cancel = true;
            if (PresetRenamed != null)
            {
                NahimicSettingsUserPresetManager.PresetEventArgs preset = new NahimicSettingsUserPresetManager.PresetEventArgs();
                preset.Preset = NahimicSettingsUserPresetManager.Instance.CurrentPreset;
                PresetRenamed(this, preset);
            }
        }

        private void NSUserPrestListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }

            // A subscriber that marked the event handled takes over, and this control leaves the
            // manager's selection alone.
            if (e.Handled)
                return;

            // AddedItems is empty when the selection only clears, and then nothing changes. Single
            // selection mode means only the first added item matters.
            if (e.AddedItems.Count > 0)
            {
                NSPreset selectedPreset = (NSPreset)e.AddedItems[0];
                NahimicSettingsUserPresetManager.Instance.SelectPreset(selectedPreset, false);
                // Delete is disabled for default presets. Save is not touched here; it follows the
                // IsCurrentDev notification.
                PART_NSDelPreset.IsEnabled = !selectedPreset.IsDefault;
            }
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            DataGrid dataGrid = (DataGrid)sender;
            // The current cell is read before any key handling, so Return can restore it and edit
            // that same cell.
            DataGridCellInfo cellInfo = dataGrid.CurrentCell;
            base.OnKeyDown(e);
            // On Return, the captured cell becomes current again, its row's edit is committed and
            // the row stays selected. Marking the key handled stops the grid's own Return
            // handling, which would move to the next row.
            if (e.Key == Key.Return)
            {
                dataGrid.CurrentCell = cellInfo;
                dataGrid.BeginEdit();
                // Committing raises CellEditEnding, which carries out the rename through the
                // manager.
                dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                // The cell's row item is the preset, which stays selected.
                dataGrid.SelectedItem = cellInfo.Item;
                e.Handled= true;
            }
        }

        public NSPreset GetCurrentPreset()
        {
            return NahimicSettingsUserPresetManager.Instance.CurrentPreset;
        }


        /// <summary>
        /// Needs a selected row; default presets are never saved from here.
        /// </summary>
        public void SaveCurrentPreset()
        {
            NSPreset selectedPreset = (NSPreset)PART_NSUserPrestDataGrid.SelectedItem;
            if (!selectedPreset.IsDefault)
                SavePreset(selectedPreset);
        }

        public void ReloadCurrentPreset()
        {
            NahimicSettingsUserPresetManager.Instance.LoadCurrentPreset();
        }

        /// <summary>
        /// Picks the selection in this order: the manager's current preset, then its default
        /// preset, else no row. SelectedItem is set only when it differs, because each change
        /// raises SelectionChanged and calls SelectPreset again.
        /// </summary>
        private void UpdateCurrentPreset()
        {
            NSPreset current = NahimicSettingsUserPresetManager.Instance.CurrentPreset;
            if (current == null)
            {
                // Find default
                NSPreset defaultPreset = NahimicSettingsUserPresetManager.Instance.DefaultPreset;
                if (defaultPreset == null)
                {
                    PART_NSUserPrestDataGrid.SelectedIndex = -1;
                    UpdateDeleteButton(false);
                }
                else
                {
                    if (PART_NSUserPrestDataGrid.SelectedItem != defaultPreset)
                        PART_NSUserPrestDataGrid.SelectedItem = defaultPreset;
                    // Delete follows the returned preset's own IsDefault flag, so it stays enabled
                    // if the preset returned as DefaultPreset is not flagged default.
                    UpdateDeleteButton(!defaultPreset.IsDefault);
                }
            }
            else
            {
                // Select current preset
                if (PART_NSUserPrestDataGrid.SelectedItem != current)
                    PART_NSUserPrestDataGrid.SelectedItem = current;
                UpdateDeleteButton(!current.IsDefault);
            }

            UpdateSaveButton();
        }

        private void UpdateDeleteButton(bool bEnabled)
        {
            PART_NSDelPreset.IsEnabled = bEnabled; // Disable delete button if current preset is the default preset
        }

        private void UpdateSaveButton()
        {
            NSPreset current = NahimicSettingsUserPresetManager.Instance.CurrentPreset;
            
            UseNahimicSettings();
            bool bCurrentDev = false;
            // The setting is read between UseNahimicSettings and ReleaseNahimicSettings, which
            // bracket the use of the shared s_NahimicSettings object.
            s_NahimicSettings.GetBoolSetting((NahimicSettingsIPCLib.ENahimicSetting.ENSSettingIsCurrentDev), out bCurrentDev);
            ReleaseNahimicSettings();
            if (bCurrentDev == true)
            {
                Console.WriteLine("preset is saved");
            }

            // enable save button if the selected preset is not the default preset and the settings is modified (current preset does not match with the preset)
            bool bSave = true;
            if (current != null)
            {
                bSave &= !current.IsDefault;
                bSave &= !bCurrentDev;
            }
            else
            {
                bSave = false;
            }

            PART_NSSavePreset.IsEnabled = bSave;
        }

        /// <summary>
        /// Only these two settings affect this control; every other notification is ignored.
        /// </summary>
        public override void Notify(NahimicSettingsIPCLib.ENahimicSetting eSetting)
        {
            NSPreset selectedPreset = (NSPreset)PART_NSUserPrestDataGrid.SelectedItem;
            
            // Update save button
            if (eSetting == NahimicSettingsIPCLib.ENahimicSetting.ENSSettingIsCurrentDev)
            {
                UpdateSaveButton();
            }
            // Update current preset
            else if (eSetting == NahimicSettingsIPCLib.ENahimicSetting.ENSSettingCurrPreset)
            {
                UpdateCurrentPreset();
            }
        }

        public void SavePreset(NSPreset preset)
        {
            // A null preset is ignored, and no event is raised for it.
            if (preset == null)
                return;
            NahimicSettingsUserPresetManager.Instance.SavePreset(preset);
            if (PresetSaved != null)
            {
                NahimicSettingsUserPresetManager.PresetEventArgs presetArgs = new NahimicSettingsUserPresetManager.PresetEventArgs();
                presetArgs.Preset = preset;
                PresetSaved(this, presetArgs);
            }
        }

        /// <summary>
        /// Passes false to SelectPreset, as a grid selection does, then raises PresetLoaded.
        /// </summary>
        private void LoadPreset(NSPreset preset)
        {
            NahimicSettingsUserPresetManager.Instance.SelectPreset(preset, false);
            if (PresetLoaded != null)
            {
                NahimicSettingsUserPresetManager.PresetEventArgs presetArgs = new NahimicSettingsUserPresetManager.PresetEventArgs();
                presetArgs.Preset = preset;
                PresetLoaded(this, presetArgs);
            }
        }

        /// <summary>
        /// Selects the manager's current preset, or the first row when there is none.
        /// </summary>
        private void SelectCurrentPresetFromSetting()
        {
            NSPreset preset = NahimicSettingsUserPresetManager.Instance.CurrentPreset;
            if (preset != null)
            {
                // Select this preset in the preset list
                PART_NSUserPrestDataGrid.SelectedItem = preset;
            }
            else
            {
                PART_NSUserPrestDataGrid.SelectedIndex = 0;
            }
        }

        private void NSSavePreset_Click(object sender, RoutedEventArgs e)
        {
            SaveCurrentPreset();
        }

        /// <summary>
        /// Copies the file into NSPresetDirectory under its own file name. Example: importing
        /// Bass.nsx when the directory already holds Bass.nsx copies it as Bass Imported.nsx. If
        /// that name exists too, File.Copy throws, because this overload does not overwrite.
        /// </summary>
        public void ImportNSPresetFromNSX(string nsxFilePath)
        {
            string dstFileName = NSPresetDirectory + "/" + System.IO.Path.GetFileName(nsxFilePath);
            if (System.IO.File.Exists(dstFileName))
            {
                string fileName = System.IO.Path.GetFileNameWithoutExtension(dstFileName);
                fileName += " Imported";
                dstFileName = NSPresetDirectory + "/" + fileName + ".nsx";
            }
            File.Copy(nsxFilePath, dstFileName);
        }

        private void NSDelPreset_Click(object sender, RoutedEventArgs e)
        {
            DeleteCurrentPreset();
        }

        /// <summary>
        /// Default presets are never deleted from here. The method reads IsDefault, so the manager
        /// must have a current preset.
        /// </summary>
        private void DeleteCurrentPreset()
        {
            NSPreset current = NahimicSettingsUserPresetManager.Instance.CurrentPreset;
            if (!current.IsDefault)
                NahimicSettingsUserPresetManager.Instance.DeleteCurrentPreset();
        }

        private void NSAddPreset_Click(object sender, RoutedEventArgs e)
        {
            AddNewPreset();
        }

        private void AddNewPreset()
        {
            NahimicSettingsUserPresetManager.Instance.AddNewPreset();
        }

        /// <summary>
        /// Each template part that is found replaces the field for it and gets its Click handler; a
        /// missing part leaves the field as it was.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button addButton = GetTemplateChild("PART_NSAddPreset") as Button;
            if (addButton != null)
            {
                PART_NSAddPreset = addButton;
                addButton.Click += new RoutedEventHandler(NSAddPreset_Click);
            }
            Button deleteButton = GetTemplateChild("PART_NSDelPreset") as Button;
            if (deleteButton != null)
            {
                PART_NSDelPreset = deleteButton;
                deleteButton.Click += new RoutedEventHandler(NSDelPreset_Click);
            }
            Button saveButton = GetTemplateChild("PART_NSSavePreset") as Button;
            if (saveButton != null)
            {
                PART_NSSavePreset = saveButton;
                saveButton.Click += new RoutedEventHandler(NSSavePreset_Click);
            }
            Button exportButton = GetTemplateChild("PART_NSExportPreset") as Button;
            if (exportButton != null)
            {
                PART_NSExportPreset = exportButton;
                exportButton.Click += new RoutedEventHandler(NSExportPreset_Click);
            }
            Button importButton = GetTemplateChild("PART_NSImportPreset") as Button;
            if (importButton != null)
            {
                PART_NSImportPreset = importButton;
                importButton.Click += new RoutedEventHandler(NSImportPreset_Click);
            }
            DataGrid grid = GetTemplateChild("PART_NSUserPrestDataGrid") as DataGrid;
            if (grid != null)
            {
                PART_NSUserPrestDataGrid = grid;
            }
        }




        /// <summary>
        /// Blocks renaming of default presets. The method reads the selected row, so a row must be
        /// selected.
        /// </summary>
        private void PART_NSUserPrestDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            NSPreset selectedPreset = (NSPreset)PART_NSUserPrestDataGrid.SelectedItem;
            if (selectedPreset.IsDefault == true)
            {
                e.Cancel = true;
            }
        }

        private void NSExportPreset_Click(object sender, RoutedEventArgs e)
        {
            // Export does nothing without a current preset. The dialog fills in the preset name
            // and uses .nsx as the default extension.
            NSPreset preset = NahimicSettingsUserPresetManager.Instance.CurrentPreset;
            if (preset == null)
                return;

            SaveFileDialog saveFileDlg = new SaveFileDialog();

            saveFileDlg.FileName = preset.Name;
            saveFileDlg.DefaultExt = ".nsx";
            try
            {
                // The host's resources hold the label; the lookup throws when the key is missing,
                // so this falls back to the pattern as its own label.
                String strFilter = (string)FindResource("PresetDocumentType");
                // WPF file dialog filters are label|pattern pairs, so the resource string supplies
                // the label for the .nsx pattern.
                saveFileDlg.Filter = strFilter + "|*.nsx";
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                saveFileDlg.Filter = "*.nsx|*.nsx";
            }            

            // The dialog asks before replacing an existing file, because ExportCurrentPreset
            // receives the chosen path as it is.
            saveFileDlg.OverwritePrompt = true;
            saveFileDlg.ValidateNames = true;

            if (saveFileDlg.ShowDialog() == true)
            {
                NahimicSettingsUserPresetManager.Instance.ExportCurrentPreset(saveFileDlg.FileName);
            }
        }

        private void NSImportPreset_Click(object sender, RoutedEventArgs e)
        {
            // Each chosen file is imported in turn. A file conflicts with an existing preset when
            // its name without extension matches that preset's name.
            OpenFileDialog openFileDlg = new OpenFileDialog();

            try
            {
                String strFilter = (string)FindResource("PresetDocumentType");
                openFileDlg.Filter = strFilter + "|*.nsx";
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                openFileDlg.Filter = "*.nsx|*.nsx";
            }

            openFileDlg.Multiselect = true;
            if (openFileDlg.ShowDialog() == true)
            {
                NSPreset importedPreset = null;
                foreach (string filename in openFileDlg.FileNames)
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(filename);
                    bool overwrite = false;
                    // On a name clash, the user is asked only when the existing preset is not a
                    // default; a default is never overwritten.
                    if (NahimicSettingsUserPresetManager.Instance.IsPresetPresent(name))
                    {
                        // Same preset name already present in the list
                        if (!NahimicSettingsUserPresetManager.Instance.GetPreset(name).IsDefault)
                        {
                            // When default preset there is not need to ask
                            string strContent;
                            try
                            {
                                strContent = (string)FindResource("PresetImportOverwriteMessage");
                            }
                            catch (ResourceReferenceKeyNotFoundException)
                            {
                                strContent = "Do you want to replace this profile ?";
                            }
              
                            // The prompt uses the preset name as its title, and only Yes sets
                            // overwrite.
                            MessageBoxResult result =
                                MessageBox.Show(  strContent,   name, MessageBoxButton.YesNo);
                            overwrite = result == MessageBoxResult.Yes;
                        }
                        else
                        {
                            overwrite = false;
                        }
                    }
                    // Called for every file, including those where the user answered No; the
                    // manager then receives overwrite as false. importedPreset keeps only the last
                    // file's result.
                    importedPreset = NahimicSettingsUserPresetManager.Instance.ImportPreset(filename, overwrite);
                }
                // Only the last file's preset is selected, with true as the second argument. If
                // that result is null, the selection stays as it was, even when earlier files were
                // imported.
                if (importedPreset != null)
                    NahimicSettingsUserPresetManager.Instance.SelectPreset(importedPreset, true);
            }
        }

    }
}
