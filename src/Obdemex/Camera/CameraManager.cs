/*
 * The camera base module renders into a RenderTexture shown by a RawImage. It rebuilds the texture
 * on Awake, on rotation changes and when the app is refocused. AndroidCamera starts the NatCam
 * preview and announces ON_CAMERA_LOADED two frames after the preview starts. It sets the field of
 * view from the orientation, but only when a rotation notification arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using Obdemex.Core.Modules;
using Obdemex.Core;

namespace Obdemex.Camera
{
    public class AndroidCamera : CameraManager
    {
        protected void Start()
        {
            NatCamU.NatCam.OnPreviewStart += OnPreviewStart;
            NatCamU.NatCam.Play();

            NotificationManager.Register(General.RotationObserver.ROTATION_CHANGED_LANDSCAPE, UpdateFOV);
            NotificationManager.Register(General.RotationObserver.ROTATION_CHANGED_PORTRAIT, UpdateFOV);
        }

        private void OnPreviewStart()
        {
            StartCoroutine(_OnPreviewStart());
        }

        private System.Collections.IEnumerator _OnPreviewStart()
        {
            // Waits two frames before announcing that the camera is loaded.
            yield return null;
            yield return null;

            NotificationManager.Invoke(ON_CAMERA_LOADED);
        }

        protected void UpdateFOV()
        {
            // Either landscape gets 37.5, and portrait 65.
            if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
            {
                // Landscape uses a field of view of 37.5 and every other orientation uses 65.
                camera.fieldOfView = 37.5f;
            }
            else
            {
                camera.fieldOfView = 65;
            }
        }
    }

    public abstract class CameraManager : IModule
    {
        public UnityEngine.Camera camera;
        public UnityEngine.UI.RawImage renderTextureTarget;

        /// <summary>
        /// A shared notification key that subclasses invoke once their camera feed is ready.
        /// </summary>
        public static Notification ON_CAMERA_LOADED = NotificationManager.Key();

        protected virtual void Awake()
        {
            GenerateRenderTexture();

            NotificationManager.Register(General.RotationObserver.ROTATION_CHANGED_LANDSCAPE, GenerateRenderTexture);
            NotificationManager.Register(General.RotationObserver.ROTATION_CHANGED_PORTRAIT, GenerateRenderTexture);
            NotificationManager.Register(Core.Bootstrapper.APPLICATION_REFOCUSED, GenerateRenderTexture);
        }

        /// <summary>
        /// Must be started as a coroutine. It waits 0.2 seconds, then deactivates the camera's
        /// GameObject.
        /// </summary>
        protected System.Collections.IEnumerator DisableCamera()
        {
            yield return new WaitForSeconds(0.2f);
            camera.gameObject.SetActive(false);
        }

        public void GenerateRenderTexture()
        {
            ResolutionUtility.VerifyResolution();
            // Example: a 1920x1080 resolution with a downsample of 2 gives a 960x540 texture.
            int width = ResolutionUtility.currentResolution.width / ResolutionUtility.CAMERA_RESOLUTION_DOWNSAMPLE;
            int height = ResolutionUtility.currentResolution.height / ResolutionUtility.CAMERA_RESOLUTION_DOWNSAMPLE;

            // When integer division yields a zero side, the full screen size is used instead.
            if(width == 0 | height == 0)
            {
                width = Screen.width;
                height = Screen.height;
            }

            // Swaps the sides so the long one matches the orientation. In landscape, 540x960
            // becomes 960x540, and in portrait the reverse.
            if(Screen.orientation == ScreenOrientation.Landscape | Screen.orientation == ScreenOrientation.LandscapeLeft | Screen.orientation == ScreenOrientation.LandscapeRight)
            {
                if (width < height)
                {
                    int temp = width;
                    width = height;
                    height = temp;
                }
            }
            else
            {
                if (width > height)
                {
                    int temp = width;
                    width = height;
                    height = temp;
                }
            }

            // A new texture is created with a 24-bit depth buffer. antiAliasing 1 means one sample
            // per pixel. The previous one's memory is released.
            if (camera.targetTexture != null)
                camera.targetTexture.Release();
            RenderTexture renderTexture = new RenderTexture(width, height, 24);
            renderTexture.antiAliasing = 1;

            // The camera and the RawImage share the same texture, so the UI shows exactly what the
            // camera renders.
            camera.targetTexture = renderTexture;
            renderTextureTarget.texture = renderTexture;
        }
    }
}
