namespace NahimicSettingsInfos
{
    /// <summary>
    /// The assembly version is built from these fields: "2" + "." + "1" + "." + "6" gives "2.1.6".
    /// </summary>
    public static class NahimicSettingsAssemblyInfos
    {
        /// <summary>
        /// Assembly Product Name.
        /// </summary>
        public const string g_sAssemblyProduct = "SR2";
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
    }
}
