/*
 * Initializer chosen when the iOS platform bit is set; it logs and then runs the shared base
 * setup.
 */
using Obdemex.General;

namespace Obdemex.Core
{
    public class iOSInitializer : OperatingSystemInitializer
    {
        public override uint GetMustHavePlatformBits()
        {
            return (uint)Platform.iOS;
        }

		public override uint GetMustNotHavePlatformBits()
		{
			return 0;
		}

        public override void Initialize()
        {
            LogUtility.D("DEV: iOS system initializer");

            LogUtility.D("TODO: initialize permission dialogue here.");

            base.Initialize();
        }

        /// <summary>
        /// Not an override, so callers holding an OperatingSystemInitializer get the base method
        /// instead.
        /// </summary>
        public string GetOperatingSystemName()
        {
            return "iOS";
        }
    }
}
