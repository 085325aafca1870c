/*
 * Base module component; ModuleManager sets sceneName after loading it.
 */
using UnityEngine;

namespace Obdemex.Core.Modules
{
    public class IModule : MonoBehaviour
    {
		public string sceneName { get; set; }
    }
}
