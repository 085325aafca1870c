/*
 * Asset that names a module's scene, its type, and two platform bit masks that decide whether it
 * may load on the running platform.
 */
using UnityEngine;

namespace Obdemex.Core.Modules
{
    [CreateAssetMenu(fileName = "Module", menuName = "Obdemex/Module", order = 1)]
    public class ModuleDescription : ScriptableObject
    {
        public SceneField scene;

        [TypeReferences.ClassExtends(typeof(IModule))]
        public TypeReferences.ClassTypeReference moduleType;

        public Platform platformBitsMustHave;
        public Platform platformBitsMustNotHave;

        public bool IsCurrentPlatformValid()
        {
            uint currentPlatform = PlatformMethods.GetCurrentPlatformBits();

			// Passes only when every must-have bit is present and no must-not bit is. With
			// must-have Android|Tango on an Android-only device, the first test fails.
			if (
				((uint)platformBitsMustHave & currentPlatform) == (uint)platformBitsMustHave &&
				((uint)platformBitsMustNotHave & currentPlatform) == 0
			) {
                return true;
            }

            return false;
        }

        public bool SanityCheck()
        {
            uint haveBits = (uint)platformBitsMustHave;
            uint notHaveBits = (uint)platformBitsMustNotHave;

            // A bit set in both masks could never pass the check above.
            if (( haveBits & notHaveBits ) != 0)
            {
                return false;
            }

            return true;
        }
    }
}
