namespace SolroRix
{
    /// <summary>
    /// Jack Sense API possibilities.
    /// </summary>
	public enum EJackSensAPI
	{   eJackSensWindows, // Using raw Windows Api
		/// <summary>
		/// Device.g_eJackAPI chooses between these two values.
		/// </summary>
		eJackSensRealtek // using Realtek jack API
	}

	/// <summary>
	/// Imbedded impedance values.
	/// </summary>
	public enum EImpedanceValues
	{
		/// <summary>
		/// The values are negative offsets with high impedance at 0; steps are 6 apart, so low is
		/// twice medium.
		/// </summary>
		eLowImpedance = -12,
		eMediumImpedance = -6,
		eHighImpedance = 0
	}
    /// <summary>
    /// Device relative infos.
    /// </summary>
    public static class Device
    {
        /// <summary>
        /// Virtual device filter registry name prefix, do not change, used to retrieve our endpoint in the multiple wins7 driver instance issue.
        /// </summary>
        public const string g_sVADFilterNamePrefix = "SR2";
        /// <summary>
        /// Target Product HWID announced by Realtek RtkSmAPO Driver.
        /// </summary>
        public const string g_sProductDevicePropertyKey = "$AVPRODUCT_PRODUCT_DEVICE_REGKEY$";
        /// <summary>
        /// Device specific Jack Sense API
        /// </summary>
		public const EJackSensAPI g_eJackAPI = EJackSensAPI.eJackSensWindows;
	}
}
