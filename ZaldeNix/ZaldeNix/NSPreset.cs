using NahimicSettingsIPCLib;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace ZaldeNix
{
    /// <summary>
    /// One preset: a "*.nsx" file of setting values, named after the file. Default presets are the
    /// shipped ones and are never written.
    /// </summary>
    public class NSPreset : INotifyPropertyChanged
    {
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        public NSPreset(string filePath, bool isDefault)
        {
            FilePath = filePath;
            IsDefault = isDefault;
            _name = Path.GetFileNameWithoutExtension(filePath);
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public bool IsDefault { get; private set; }

        public string FilePath { get; set; }
    }

    /// <summary>
    /// The settings that a preset file holds.
    /// </summary>
    public class NSPresetSupportList : List<ENahimicSetting>
    {
    }
}
