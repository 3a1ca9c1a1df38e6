using System;

namespace SolroRix
{
    /// <summary>
    /// Its g_sTheme value is appended to the assembly title and description, for example "SR2 -
    /// ROG". The version fields repeat those of SR2AssemblyInfos and have to be changed together
    /// with them.
    /// </summary>
    public static class ProductAssembliesInfos
    {
        /// <summary>
        /// Assembly Product Name.
        /// </summary>
        public const string g_sAssemblyProduct = "SR2";
        /// <summary>
        /// Assembly Displayed Product Name.
        /// </summary>
        public const string g_sAssemblyDisplayProductName = "Sonic Radar II";
        /// <summary>
        /// Assembly Product Techno.
        /// </summary>
        public const string g_sAssemblyTechno = "Sonic Studio";
        /// <summary>
        /// Assembly technology Type.
        /// </summary>
        public const string g_sAssemblyProductType = "APO";
        /// <summary>
        /// Assembly Manufacturer Name.
        /// </summary>
        public const string g_sAssemblyCompany = "ObroDorcomputer.Inc";
        /// <summary>
        /// Assembly Manufacturer Web Site Address.
        /// </summary>
        public const string g_sAssemblyWebSite = "rog.briveria.example";
        /// <summary>
        /// Assembly Version.Major field.
        /// </summary>
        public const string g_sAssemblyVersionMajor = "2";
        /// <summary>
        /// Assembly Version.Minor field.
        /// </summary>
        public const string g_sAssemblyVersionMinor = "1";
        /// <summary>
        /// Assembly Version.Build field.
        /// </summary>
        public const string g_sAssemblyVersionPatch = "6";
        /// <summary>
        /// Assembly full version
        /// </summary>
        public const string g_sAssemblyVersion = g_sAssemblyVersionMajor + "." + g_sAssemblyVersionMinor + "." + g_sAssemblyVersionPatch;
        /// <summary>
        /// Assembly short version
        /// </summary>
        public const string g_sAssemblyShortVersion = g_sAssemblyVersionMajor + "." + g_sAssemblyVersionMinor + "." + g_sAssemblyVersionPatch;
        /// <summary>
        /// Cmedia Version Win7 - N/A in AFX
        /// </summary>
        public const string g_sCmediaVersionWin7 = "";
        /// <summary>
        /// Cmedia Version Win8 - N/A in AFX
        /// </summary>
        public const string g_sCmediaVersionWin8 = "";
        /// <summary>
        /// DSP Version
        /// </summary>
        public const string g_sDSPVersion = "";
        /// <summary>
        /// F/W Version
        /// </summary>
        public const string g_sFWVersion = "";
        /// <summary>
        /// NhUiLauncherModule Window class.
        /// </summary>
        public const string g_sNhUILauncherWindowClass = "NHUILAUNCHERRTKSMAPO";
        /// <summary>
        /// Theme
        /// </summary>
        public const string g_sTheme = "ROG";
        /// <summary>
        /// DeviceManagement supported
        /// </summary>

        public const bool g_bDeviceManagementSupport = false;
        /// <summary>
        /// Advanced Pannel, service option
        /// </summary>
        public const bool g_sAdvPannel = true;
        /// <summary>
        /// Selectable LineOut/Headphone
        /// </summary>
        public const bool g_bSelectableFormFactor = true;
        /// <summary>
        /// SonicMapper device feature
        /// </summary>
        public const bool g_bSonicMapperPlugin = true;
        /// <summary>
        /// BeamForming device feature
        /// </summary>
        public const bool g_bBeamFormingPlugin = false;
        /// <summary>
        /// Dolby device feature
        /// </summary>
        public const bool g_bDolbyPlugin = false;
        /// <summary>
        /// Texture for SonicMapper
        /// </summary>
        public const bool g_bTexturedSonicMapperSupport = false;
        /// <summary>
        /// Show Sonic Mapper HotKeys and Reset Buttons
        /// </summary>
        public const bool g_bShowSonicMapperHotkeysResetButton = true;
        /// <summary>
        /// Support 32 instead of 24-32bits, if driver doesn't support 24-32 (for CMDA SR3D)
        /// </summary>
        public const bool g_bSupport24as32 = false;
        /// <summary>
        /// Use MuxMicLine feature if supported
        /// </summary>
        public const bool g_bMuxLineMic = false;
        /// <summary>
        /// Mask for supported channels
        /// </summary>
        public const uint g_uMask51 = 0x3F;
    }
}
