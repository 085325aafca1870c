/*
 * Turns orientation notifications into UnityEvents. It registers in Awake and fires once in Start
 * from Screen.orientation, so listeners get an initial state even without a rotation.
 */
using Obdemex.Core;
using UnityEngine;
using UnityEngine.Events;

namespace Obdemex.General
{
	public class RotationListener : MonoBehaviour
	{

		public UnityEvent onLandscape;
		public UnityEvent onPortrait;


		protected void Awake () 
		{
			NotificationManager.Register(RotationObserver.ROTATION_CHANGED_LANDSCAPE, delegate()
			{
				onLandscape.Invoke();
			});

			NotificationManager.Register(RotationObserver.ROTATION_CHANGED_PORTRAIT, delegate()
			{
				onPortrait.Invoke();
			});
		}

        protected void Start()
        {
			// Update immediately.
            if ((Screen.orientation == ScreenOrientation.LandscapeLeft)||
                (Screen.orientation == ScreenOrientation.LandscapeRight))
            {
                onLandscape.Invoke ();
			}
			else
			{
				onPortrait.Invoke ();
			}

        }
			
	}

}
