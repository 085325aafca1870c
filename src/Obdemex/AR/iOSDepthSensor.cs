/*
 * Places the point at 1.5 times the camera's forward direction with y set to zero, and uses an
 * upward normal. The CameraManager from Start must have arrived before GetDepth is called.
 */
using Obdemex.Camera;
using Obdemex.Core.Modules;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.AR
{
    public class iOSDepthSensor : DepthSensor
    {
        protected CameraManager _cameraManager = null;

        protected void Start()
        {
            ModuleManager.instance.GetModule<CameraManager>(x =>
            {
                _cameraManager = x;
            });
        }

        public override void GetDepth(Action<Vector3, Vector3> onSuccess, Action onFailure)
        {
            Vector3 position = _cameraManager.camera.transform.forward * 1.5f;
            position.y = 0;

            Vector3 up = Vector3.up;

            onSuccess(position, up);
        }
    }
}
