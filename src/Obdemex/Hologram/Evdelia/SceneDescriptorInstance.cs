/*
 * Caches the actors and audio sources under a built scene and decides which of the parent's two
 * shadow components is shown. SetActorShadows runs when called directly and again each time a
 * hologram is added to or removed from the scene, with those subscriptions held for the
 * component's lifetime. The choice depends on the logged-in email stored in preferences.
 */
using Obdemex.Core;
using Obdemex.Core.Modules;

using EVDELIA;

using UnityEngine;

namespace Obdemex.Hologram.Evdelia
{
	public class SceneDescriptorInstance : MonoBehaviour
	{
		#region Inspector Fields

		public SceneDescriptor sceneDescriptor;

		#endregion

		#region Internal Fields

		internal EvdeliaActor[] actors;
		internal AudioSource[] audioSources;

		#endregion

		#region Unity Methods
		protected void Awake ()
		{
			// cache these members
			this.actors = this.GetComponentsInChildren<EvdeliaActor>();
			this.audioSources = this.GetComponentsInChildren<AudioSource>();

			Core.NotificationManager.Register (HologramSceneManager.HOLOGRAM_ADDED_TO_SCENE, SetActorShadows);
			Core.NotificationManager.Register (HologramSceneManager.HOLOGRAM_REMOVED_FROM_SCENE, SetActorShadows);
		}

		void OnDestroy ()
		{
			Core.NotificationManager.Deregister (HologramSceneManager.HOLOGRAM_ADDED_TO_SCENE, SetActorShadows);
			Core.NotificationManager.Deregister (HologramSceneManager.HOLOGRAM_REMOVED_FROM_SCENE, SetActorShadows);
		}

		#endregion

		#region Internal Methods

		internal void SetActorShadows ()
		{
			var userLoggedIn = Core.Preferences.GetString ("__USER_LOGGED_IN");
			// Emails without the fixed domain suffix always get the blob shadow, bound to the
			// first actor if there is one, with the projector hidden.
			if ( ! userLoggedIn.EndsWith("@company.example"))
			{
				// obtain the components
				var shadow = transform.parent.GetComponentInChildren<ActorProjectorShadow>(true);
				var shadowBlob = transform.parent.GetComponentInChildren<ActorProjectorBlobShadow>(true);

				// enable the blob shadow and apply it the new actor
				shadowBlob.enabled = true;
				shadowBlob.shadow.gameObject.SetActive(true);
				if ( this.actors.Length > 0 )
				{
					shadowBlob.actor = this.actors [0];
				}

				// disable the projector
				shadow.enabled = false;
				shadow.image.gameObject.SetActive (false);
			}

			else
			{
				// obtain the components
				var shadow = transform.parent.GetComponentInChildren<ActorProjectorShadow>(true);
				var shadowBlob = transform.parent.GetComponentInChildren<ActorProjectorBlobShadow>(true);

				// disable them
				shadowBlob.enabled = false;
				shadowBlob.shadow.gameObject.SetActive (false);
				shadow.enabled = false;
				shadow.image.gameObject.SetActive (false);

				// With no scene manager the blob shadow is chosen; otherwise the blob is used
				// above two holograms (three, say), and the projector shadow at two or fewer.
				var useProjectors = true;
				var hsm = ModuleManager.instance.GetModuleNow<HologramSceneManager>();
				if ( hsm != null)
				{
					useProjectors = hsm.hologramCount > 2;
				}

				// assign the actors as needed
				foreach (var actor in this.actors)
				{
					if (shadow != null)
					{
						shadow.actor = actor;
					}

					if (shadowBlob != null)
					{
						shadowBlob.actor = actor;
					}

					// enable necessary components
					if (useProjectors)
					{
						if (shadow != null)
						{
							shadow.enabled = false;
							shadow.image.gameObject.SetActive (false);
						}

						if (shadowBlob != null) {
							shadowBlob.enabled = true;
							shadowBlob.shadow.gameObject.SetActive (true);
						}
					}
					else
					{
						if (shadow != null)
						{
							shadow.enabled = true;
							shadow.image.gameObject.SetActive (true);
						}

						if (shadowBlob != null)
						{
							shadowBlob.enabled = false;
							shadowBlob.shadow.gameObject.SetActive (false);
						}
					}
				}
			}
		}

		#endregion
	}
}
