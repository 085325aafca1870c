/*
 * Acts as a list entry for one pack: it shows the pack's name, colors and thumbnail, raises a
 * new-or-old event, and owns one child hologram button per hologram id. SetAssetPack must run
 * first, because CheckForNewState, GetNewEvdeliaHologramButton and UpdateEvdeliaHologram all read
 * hologramPack. UpdateEvdeliaHologram creates or reuses a button, hands it the hologram and
 * re-sorts the children. The same sort reruns on every download-completed notification for as long
 * as the component exists.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Obdemex.Hologram.Evdelia
{
	public class EvdeliaPackButton : MonoBehaviour
	{
		#region Static Fields

		public static bool isOpenPack;

		#endregion

		#region Public Properties

		public EvdeliaPack hologramPack { get; private set; }

		public List<EvdeliaHologramButton> hologramButtons
		{
			get
			{
				return this._hologramButtons.Values.ToList ();
			}
		}

		#endregion

		#region Public Fields

		public Text title;
		public Graphic background;
		public RawImage thumbnail;

		#endregion

		#region Unity Inspector Fields

		public ColorEvent onIsNew;
		public UnityEvent onIsOld;

		#endregion

		#region Private Members

		Material material;
		/// <summary>
		/// Keyed by hologram id, so repeated updates for one hologram reuse its button.
		/// </summary>
		Dictionary<int, EvdeliaHologramButton> _hologramButtons = new Dictionary<int, EvdeliaHologramButton>();

		#endregion

		#region Unity Methods

		protected void Awake() 
		{
			Core.NotificationManager.Register (Network.FileGroupDownloader.DOWNLOAD_COMPLETED, SortHologramButtons);
		}

		protected void OnDestroy ()
		{
			Core.NotificationManager.Deregister (Network.FileGroupDownloader.DOWNLOAD_COMPLETED, SortHologramButtons);
		}

		#endregion

		#region Public Methods

		public void SortHologramButtons ()
		{
			var buttons = GetComponentsInChildren<EvdeliaHologramButton>();

			// OrderBy is stable, so the second key decides and names only break ties: buttons
			// needing no download come first (false sorts before true), in name order, followed by
			// those that need a download, also in name order.
			var sortedList = buttons.
				OrderBy(x => x.name).
				OrderBy(x => x.IsDownloadRequired()).
				ToList();

			for (int i = 0; i < sortedList.Count ; i ++)
			{
				// Positions start at 1, so index 0 stays outside the button order.
				sortedList [i].transform.SetSiblingIndex (i + 1);
			}
		}

		public void SetAssetPack(EvdeliaPack assetPack) {
			if ( this.hologramPack != null )
			{
				// we don't want to set an object as new again only because
				// it's new again locally when, for example, the game is restarted.
				assetPack.isNew = false;
			}

			// feed the pack object
			this.hologramPack = assetPack;

			// set up the background's material by recasting its values
			if(this.background != null) {
				// Copies the material so that per-pack colors don't change a material shared with
				// other graphics.
				this.background.material = Instantiate(this.background.material);
				// A zero color value leaves the material's own color untouched.
				if(assetPack.topColor > 0) {
					this.background.material.SetColor("_Color", assetPack.topColorColor);
				}
				if(assetPack.bottomColor > 0) {
					this.background.material.SetColor("_Color2", assetPack.bottomColorColor);
				}
			}

			// set up the title
			if(this.title != null) {
				this.title.text = assetPack.name;
			}

			// get the thumbnail
			Network.ThumbnailDownloader.LoadThumbnail(this);

			// check for the new state
			this.CheckForNewState();
		}

		public void CheckForNewState ()
		{
			// The pack counts as new if it is flagged itself or if any scene in any action list
			// has a new descriptor; the first hit raises onIsNew with the top color and stops.
			if ( this.hologramPack.isNew )
			{
				this.onIsNew.Invoke(this.hologramPack.topColorColor);
				return;
			}
			
			foreach(var actionList in this.hologramPack.actionLists)
			{
				foreach (var scene in actionList.scenes)
				{
					var sceneDescriptor = SceneDescriptor.GetSceneDescriptor (scene.key);
					if ( sceneDescriptor.isNew )
					{
						this.onIsNew.Invoke(this.hologramPack.topColorColor);
						return;
					}
				}
			}

			this.onIsOld.Invoke();
		}

		public void UpdateEvdeliaHologram (EvdeliaHologram evdeliaHologram, EvdeliaHologramButton buttonPrefab)
		{
			if ( ! _hologramButtons.ContainsKey( evdeliaHologram.id ) )
			{
				_hologramButtons.Add( evdeliaHologram.id , GetNewEvdeliaHologramButton (buttonPrefab) );
			}

			_hologramButtons [evdeliaHologram.id].SetHologramGroup (this, evdeliaHologram);

			evdeliaHologram.packMaterial = _hologramButtons [evdeliaHologram.id].material;

			SortHologramButtons ();
		}

		protected EvdeliaHologramButton GetNewEvdeliaHologramButton (EvdeliaHologramButton buttonPrefab)
		{
			EvdeliaHologramButton instance = Instantiate (buttonPrefab);
			instance.transform.SetParent (this.transform);
			instance.transform.localScale = Vector3.one;
			instance.transform.localEulerAngles = Vector3.zero;
			instance.gameObject.SetActive (true);

			// Each hologram button gets its own tinted copy of the background material, which
			// UpdateEvdeliaHologram then stores on the hologram.
			instance.material = Instantiate (this.background.material);

			if(this.hologramPack.topColor > 0) {
				instance.material.SetColor("_Color", hologramPack.topColorColor);
			}
			if(this.hologramPack.bottomColor > 0) {
				instance.material.SetColor("_Color2", hologramPack.bottomColorColor);
			}

			return instance;
		}

		public void RegisterInteraction ()
		{
			// The old state is shown even when no pack is set; only a pack still flagged new is
			// saved.
			onIsOld.Invoke ();

			if ( this.hologramPack == null )
				return;

			if ( ! this.hologramPack.isNew)
				return;

			this.hologramPack.Save();
		}

		#endregion
	}
}
