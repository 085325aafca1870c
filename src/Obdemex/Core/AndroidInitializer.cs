/*
 * Platform initializer chosen when the Android bit is set. It runs the shared base setup, which
 * starts the main-thread dispatcher, and then calls the Android asset unpack step.
 */
using EVDELIA.Android;
using Obdemex.General;

namespace Obdemex.Core
{
    public class AndroidInitializer : OperatingSystemInitializer
    {
        public override uint GetMustHavePlatformBits()
        {
            return (uint)Platform.Android;
        }

        public override uint GetMustNotHavePlatformBits()
        {
            return 0;
        }

        public override void Initialize()
        {
            LogUtility.D("TODO: initialize permission dialogue here.");

            base.Initialize();

            AndroidFileUtils.Unpack8iAssets();
        }
    }
}
