/*
 * Base for the platform depth sensors: GetDepth reports a surface point and its normal, or
 * failure.
 */
using Obdemex.Core.Modules;
using UnityEngine;

namespace Obdemex.AR
{
    public abstract class DepthSensor : IModule
    {
        public abstract void GetDepth(System.Action<Vector3, Vector3> onSuccess, System.Action onFailure);
    }
}
