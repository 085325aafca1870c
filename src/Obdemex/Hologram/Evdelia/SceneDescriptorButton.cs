/*
 * Each button stands for one scene descriptor of a hologram. Selecting it builds that scene under
 * the hologram's marker, replacing a scene of another descriptor, points each actor back to the
 * marker and announces SCENE_LOADED. While selected, Update turns the first actor's playback
 * position into the progress bar fill. On a selection change the button removes itself: at once if
 * there is no scene manager or a marker is selected, otherwise after a 0.3 s delay.
 */
using System.Collections;

using Obdemex.Core;
using Obdemex.Core.Modules;

using EVDELIA;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Obdemex.Hologram.Evdelia
{
	public class SceneDescriptorButton : MonoBehaviour
	{
		public static readonly Obdemex.Core.Notification SCENE_LOADED = new Obdemex.Core.Notification();
		#region Internal Members

		internal SceneDescriptor sceneDescriptor;
		internal EvdeliaHologram hologram;
		internal bool _selected;
		#endregion

		#region Public Properties

		public Material material
		{
			get {
				return this.background == null ? null : background.material;
			}
			set {
				if(this.background != null) {
					background.material = value;
				}
			}
		}

		#endregion

		#region Public Fields

		public Text text;
		public RawImage thumbnail;
		public Image background;
		public Image progressBar;

		#endregion

		#region Unity Inspector Fields

		public UnityEvent onSelect;
		public UnityEvent onDeselect;

		#endregion

		protected void Start ()
		{
			NotificationManager.RegisterSingle (HologramSceneManager.CURRENT_SELECTION_CHANGED,
				() => {
					var hsm = ModuleManager.instance.GetModuleNow<HologramSceneManager>();
					if ( hsm == null )
					{
						Destroy(gameObject);
						return;
					}

					if (hsm.selectedMarker != null)
					{
						Destroy (gameObject);
						return;
					}

					StartCoroutine (DestroyDelayed() );
				});
		}

		protected void Update ()
		{
			if (_selected && hologram._sceneInstance.actors.Length > 0) {
				var actor = hologram._sceneInstance.actors [0];
				// The fill is elapsed time over total time; for example, 3 s into a 12 s clip
				// gives 0.25. Any other state resets it to 0.
				progressBar.fillAmount = actor.evdeliaAsset.GetCurrentTime () / actor.evdeliaAsset.GetDuration ();
			}
			else {
				progressBar.fillAmount = 0;
			}
		}

		protected IEnumerator DestroyDelayed ()
		{
			yield return new WaitForSeconds (0.3f);
			DestroyImmediate (gameObject);
		}

		public void Select ()
		{
			Select (true);
		}

		internal void Select (bool resetPosition)
		{
			// The bar takes the button material's color at half opacity.
			var progressColor = this.material.color;
			progressColor.a = 0.5f;
			this.progressBar.color = progressColor;
			
			this._selected = true;
			// if a sceneInstance already exists...
			if ( hologram._sceneInstance != null )
			{
				// check if the existing scene uses the same SceneDescriptor
				if ( hologram._sceneInstance.sceneDescriptor == this.sceneDescriptor )
				{
					// if it's the same SceneDescriptor, just reset the timestamp and get out
					foreach( var actor in hologram._sceneInstance.actors ) {
						// The public Select always passes true, so only internal callers can keep
						// the current playback time.
						if (resetPosition) {
							actor.evdeliaAsset.Seek( 0.0f );
						}
					}
					return;
				}

				// if it's not, destroy it
				DestroyImmediate(this.hologram._sceneInstance.gameObject);
			}

			// build the new scene
			GameObject scene = this.sceneDescriptor.BuildScene(this.hologram.marker.gameObject);
			// On an active object, AddComponent runs the instance's Awake at once, which caches
			// the actors used below.
			hologram._sceneInstance = scene.AddComponent<SceneDescriptorInstance>();
			hologram._sceneInstance.sceneDescriptor = this.sceneDescriptor;

			hologram._sceneInstance.transform.localScale = Vector3.one;
			hologram._sceneInstance.transform.localEulerAngles = Vector3.zero;
			hologram._sceneInstance.transform.localPosition = Vector3.zero;

			hologram._sceneInstance.SetActorShadows();

			foreach(var actor in hologram._sceneInstance.actors)
			{
				var pointer = actor.gameObject.AddComponent<HologramMarkerPointer>();
				pointer.marker = hologram.marker;
			}

			// Reapplies the marker's current play, mute and height settings so the freshly built
			// actors match them.
			hologram.marker.SetPlaying(hologram.marker.playing);
			hologram.marker.SetMuted(hologram.marker.muted);
			hologram.marker.SetHeight(hologram.marker.floatingHeight);

			onSelect.Invoke ();

			Core.NotificationManager.Invoke (SCENE_LOADED);
		}

		public void Deselect()
		{
			this._selected = false;
			onDeselect.Invoke ();
		}
	}
}
