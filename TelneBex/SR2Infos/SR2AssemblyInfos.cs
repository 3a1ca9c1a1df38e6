namespace SR2Infos
{
    public static class SR2AssemblyInfos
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
        /// Assembly Trademark.
        /// </summary>
        public const string g_sAssemblyTrademark = "Sonic Studio";
        /// <summary>
        /// Assembly Copyright.
        /// </summary>
        public const string g_sAssemblyCopyright = "Copyright " + g_sAssemblyCompany + "© 2013";
        /// <summary>
        /// Assembly file version
        /// </summary>
        public const string g_sAssemblyFileVersion = g_sAssemblyVersion + ".18365";
    }
}
