namespace SSROGMBInfos
{
    public static class SSROGMBAssemblyInfos
    {
        /// <summary>
        /// Global Assemly Infos
        /// </summary>

        public const string g_sAssemblyProduct = "SSROGMB";
        public const string g_sAssemblyDisplayProductName = "Sonic Studio ROG Motherboard";
        public const string g_sAssemblyTechno = "Sonic Studio";
        public const string g_sAssemblyProductType = "APO";
        public const string g_sAssemblyCompany = "ObroDorcomputer.Inc";
        public const string g_sAssemblyWebSite = "rog.briveria.example";
        /// <summary>
        /// The major, minor and patch parts are kept as strings, so the version constants below are
        /// joined by plain string concatenation, which the compiler folds into one constant.
        /// </summary>
        public const string g_sAssemblyVersionMajor = "2";
        public const string g_sAssemblyVersionMinor = "0";
        public const string g_sAssemblyVersionPatch = "0";
        /// <summary>
        /// With the current parts this yields 2.0.0.
        /// </summary>
        public const string g_sAssemblyVersion = g_sAssemblyVersionMajor + "."
                                                   + g_sAssemblyVersionMinor + "."
                                                   + g_sAssemblyVersionPatch;
        /// <summary>
        /// Built from the same expression as the full version, so both read 2.0.0 and follow any
        /// change to the three parts.
        /// </summary>
        public const string g_sAssemblyShortVersion = g_sAssemblyVersionMajor + "."
                                                        + g_sAssemblyVersionMinor + "."
                                                        + g_sAssemblyVersionPatch;

        public const string g_sAssemblyTrademark    = "Sonic Studio";
        public const string g_sAssemblyCopyright    = "Copyright ObroDorcomputer.Inc© 2013";

        /// <summary>
        /// Appends a fixed fourth component to the three-part version, giving 2.0.0.15678 with the
        /// current values.
        /// </summary>
        public const string g_sAssemblyFileVersion = g_sAssemblyVersion + ".15678";
    }
}
