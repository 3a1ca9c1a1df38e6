/*
 * Holds one compile-time product switch for internal speakers, set to false.
 */
namespace ProductInfos
{
    public static class UIAppMixerProductInfos
    {
        public const bool g_bEnableInternalSpeakers = false;
    }
}
