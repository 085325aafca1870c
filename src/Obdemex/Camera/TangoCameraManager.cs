/*
 * Registers with TangoApplication at Start. Once the service connects, it announces
 * ON_CAMERA_LOADED and disables the depth camera, which TangoDepthSensor enables only while it
 * waits for depth.
 */
using Obdemex.Core;
using Obdemex.Core.Modules;
using Tango;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Camera
{
    public class TangoCameraManager : CameraManager, ITangoLifecycle
    {
        protected void Start()
        {
            FindObjectOfType<TangoApplication>().Register(this);
        }

        public void OnTangoPermissions(bool permissionsGranted)
        {
        }

        public void OnTangoServiceConnected()
        {
            TangoConnected();
        }

        public void OnTangoServiceDisconnected()
        {
        }

        public void TangoConnected()
        {
            NotificationManager.Invoke(ON_CAMERA_LOADED);
            FindObjectOfType<TangoApplication>().SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.DISABLED);
        }
    }
}
