/*
 * Turns the hologram scene manager's state into one of three UnityEvents. Start fires the event
 * for the current state, treating a missing manager as no holograms. It then subscribes each event
 * to the matching state-change notification so later changes fire it too. OnDestroy removes those
 * subscriptions.
 */
using Obdemex.Core.Modules;

using UnityEngine;
using UnityEngine.Events;

namespace Obdemex.Hologram.UI
{
	public class SceneStateListener : MonoBehaviour 
    {
        public UnityEvent onNoHolograms;
        public UnityEvent onNoHologramSelected;
        public UnityEvent onHologramSelected;

        protected void Start()
        {
        	var hsm = ModuleManager.instance.GetModuleNow<HologramSceneManager>();

        	if (hsm == null)
        	{
                this.onNoHolograms.Invoke();
            }
            else
            {
                // A state outside the three listed cases fires nothing.
                switch (hsm.sceneState)
                {
                    case HologramSceneManager.SceneState.NO_HOLOGRAMS: this.onNoHolograms.Invoke(); break;
                    case HologramSceneManager.SceneState.NO_HOLOGRAM_SELECTED: this.onNoHologramSelected.Invoke(); break;
                    case HologramSceneManager.SceneState.HOLOGRAM_SELECTED: this.onHologramSelected.Invoke(); break;
                }
            }

			// The events' Invoke method groups are registered directly, so listeners added in the
			// Inspector run on each notification.
			Core.NotificationManager.Register (HologramSceneManager.STATE_CHANGED_NO_HOLOGRAMS,
				onNoHolograms.Invoke);
			Core.NotificationManager.Register (HologramSceneManager.STATE_CHANGED_NO_HOLOGRAM_SELECTED,
				onNoHologramSelected.Invoke);
			Core.NotificationManager.Register (HologramSceneManager.STATE_CHANGED_HOLOGRAM_SELECTED,
				onHologramSelected.Invoke);
        }

        protected void OnDestroy()
        {
			Core.NotificationManager.Deregister (HologramSceneManager.STATE_CHANGED_NO_HOLOGRAMS, onNoHolograms.Invoke);
			Core.NotificationManager.Deregister (HologramSceneManager.STATE_CHANGED_NO_HOLOGRAM_SELECTED, onNoHologramSelected.Invoke);
			Core.NotificationManager.Deregister (HologramSceneManager.STATE_CHANGED_HOLOGRAM_SELECTED, onHologramSelected.Invoke);
        }
    }
}
