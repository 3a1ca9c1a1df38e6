/*
 * Declares compile-time constants for the device layer and two enums: the jack-sensing API to use
 * and three impedance levels.
 */
namespace SolroRix
{
    public static class Device
    {
        public const string g_sVADFilterNamePrefix = "SR2";
        public const string g_sProductDevicePropertyKey = "$AVPRODUCT_PRODUCT_DEVICE_REGKEY$";

        /// <summary>
        /// The Windows jack-sensing API is fixed at compile time.
        /// </summary>
        public const EJackSensAPI g_eJackAPI = EJackSensAPI.eJackSensWindows;
    }

    public enum EJackSensAPI : int
    {
        eJackSensWindows = 0,
        eJackSensRealtek = 1
    }

    public enum EImpedanceValues
    {
        eLowImpedance = -12,
        eMediumImpedance = -6,
        eHighImpedance = 0
    }
}
