/*
 * Polls Screen.orientation each frame and publishes notifications when it changes. It turns on
 * auto rotation after login succeeds and when recording stops, and locks the screen to the last
 * seen orientation while recording.
 */
using Obdemex.Capture;
using Obdemex.Core;
using Obdemex.Login;
using UnityEngine;

namespace Obdemex.General
{
    public class RotationObserver : MonoBehaviour
    {

        /// <summary>
        /// Static, so it is shared by every instance and is the value LockRotation pins to.
        /// </summary>
        static ScreenOrientation screenOrientation;

        public static Notification ROTATION_CHANGED_PORTRAIT = NotificationManager.Key();
        public static Notification ROTATION_CHANGED_LANDSCAPE = NotificationManager.Key();
        public static Notification ROTATION_CHANGED_LANDSCAPE_RIGHT = NotificationManager.Key();
        public static Notification ROTATION_CHANGED_LANDSCAPE_LEFT = NotificationManager.Key();

        void Start()
        {
            NotificationManager.Register(LoginManager.ON_LOGIN_SUCCEEDED, delegate ()
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
            });

            NotificationManager.Register(Capture.CaptureManager.RECORDING_STARTED, delegate ()
            {
                LockRotation();
            });

            NotificationManager.Register(Capture.CaptureManager.RECORDING_STOPPED, delegate ()
            {
                UnlockRotation();
            });
        }

        void Update()
        {
            if (Screen.orientation != screenOrientation)
            {
                // Every change is recorded, but only the three cases below publish anything.
                screenOrientation = Screen.orientation;
                switch (screenOrientation)
                {

                    case ScreenOrientation.LandscapeLeft:
                        // Landscape sends the general notification first, then the side-specific
                        // one.
                        NotificationManager.Invoke(ROTATION_CHANGED_LANDSCAPE);
                        NotificationManager.Invoke(ROTATION_CHANGED_LANDSCAPE_LEFT);
                        break;
                    case ScreenOrientation.LandscapeRight:
                        NotificationManager.Invoke(ROTATION_CHANGED_LANDSCAPE);
                        NotificationManager.Invoke(ROTATION_CHANGED_LANDSCAPE_RIGHT);
                        break;
                    case ScreenOrientation.Portrait:
                        NotificationManager.Invoke(ROTATION_CHANGED_PORTRAIT);
                        break;
                }
            }
        }

        void LockRotation()
        {
            // Pins the last observed orientation; for any value other than these three the setting
            // is left unchanged.
            switch (screenOrientation)
            {
                case ScreenOrientation.LandscapeLeft:
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                    break;
                case ScreenOrientation.LandscapeRight:
                    Screen.orientation = ScreenOrientation.LandscapeRight;
                    break;
                case ScreenOrientation.Portrait:
                    Screen.orientation = ScreenOrientation.Portrait;
                    break;
            }
        }

        void UnlockRotation()
        {
            // Auto rotation returns control to the device, and Update then reports the new
            // orientation.
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
    }

}
