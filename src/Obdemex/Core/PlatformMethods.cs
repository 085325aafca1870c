/*
 * Builds the running platform's bit mask: Android is always set, and Tango is added when
 * TangoStateUtility.IsTango() returns true.
 */
using Obdemex.Tango;

namespace Obdemex.Core
{
    public static class PlatformMethods
    {
        public static uint GetCurrentPlatformBits()
        {
            uint platformBits = 0;

            platformBits |= (uint)Platform.Android;
            if (TangoStateUtility.IsTango()) {
				platformBits |= (uint)Platform.Tango;
            }

            return platformBits;
        }
    }
}
