/*
 * Base for platform initializers that PlatformSpecificClassFactory picks by their two bit masks.
 * Initialize sets up MainThreadDispatcher, and overrides keep this by calling base.Initialize.
 */
using Obdemex.General;

namespace Obdemex.Core
{
    public abstract class OperatingSystemInitializer : PlatformSpecificType
    {

        public abstract uint GetMustHavePlatformBits();
        public abstract uint GetMustNotHavePlatformBits();

        public virtual void Initialize()
        {
            MainThreadDispatcher.Initialize();
        }

        public string GetOperatingSystemName()
        {
            return "[ENIAC has no OS, sorry!]";
        }
    }
}
