/*
 * Holds compile-time string constants that name the product and vendor and spell out its version
 * numbers.
 */
namespace SR1Infos
{
    public static class SR1AssemblyInfos
    {
        public const string g_sAssemblyProduct = "SR1";
        public const string g_sAssemblyDisplayProductName = "Sonic Radar";
        public const string g_sAssemblyTechno = "Sonic Studio";
        public const string g_sAssemblyProductType = "APO";
        public const string g_sAssemblyCompany = "BravoRo.Inc";
        public const string g_sAssemblyWebSite = "rog.briveria.example";
        public const string g_sAssemblyVersionMajor = "1";
        public const string g_sAssemblyVersionMinor = "2";
        public const string g_sAssemblyVersionPatch = "2";
        /// <summary>
        /// Joined at compile time from the three parts, giving "1.2.2"; changing any part also
        /// changes the short version and the file version.
        /// </summary>
        public const string g_sAssemblyVersion = g_sAssemblyVersionMajor + "." + g_sAssemblyVersionMinor + "." + g_sAssemblyVersionPatch;
        public const string g_sAssemblyShortVersion = g_sAssemblyVersion;
        public const string g_sAssemblyTrademark = "Sonic Studio";
        public const string g_sAssemblyCopyright = "Copyright BravoRo.Inc© 2013";
        /// <summary>
        /// Adds a fourth dot-separated field to the three-part version, giving "1.2.2.16999".
        /// </summary>
        public const string g_sAssemblyFileVersion = g_sAssemblyVersion + ".16999";
    }
}
