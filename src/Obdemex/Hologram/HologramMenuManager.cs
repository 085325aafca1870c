/*
 * Drives the main hologram menu. It keeps one pack button per pack id, fed by queues that the data
 * manager fills and that this class drains on load and delete notifications, and keeps the buttons
 * ordered by descending id. Each hologram group is routed to the pack button whose pack lists its
 * id. Three flags (drawer open, pack open, hologram selected) together decide whether the
 * placement reticle is shown, and each handler that changes one of them ends in SetReticleActive.
 * Selecting a marker builds its menu and opens the drawer, and deselecting returns to the main
 * menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obdemex.Core.Modules;
using UnityEngine;
using UnityEngine.Events;
using Obdemex.Core;
using Obdemex.UI;
using UnityEngine.Serialization;
using Obdemex.Hologram.Evdelia;
using Obdemex.Android;
using Obdemex.Network;
using UnityEngine.UI;

namespace Obdemex.Hologram {
	/// <summary>
	/// The Hologram menu manager.
	/// </summary>
	public class HologramMenuManager : IModule {

		/// <summary>
		/// The drawer opened notification.
		/// </summary>
		public static readonly Notification DRAWER_OPENED = NotificationManager.Key();
		/// <summary>
		/// The drawer closed notification.
		/// </summary>
		public static readonly Notification DRAWER_CLOSED = NotificationManager.Key();
		/// <summary>
		/// Private key that Start registers and then invokes once to log the main screen view.
		/// </summary>
		private static readonly Notification LOG_SCREEN_MAIN = NotificationManager.Key();

		public CanvasGroupAnimator reticle;

		[Header("Private Packs")]
		public GameObject[] privateLocalPacks;

		[Header("Menu Objects")]
		public RectTransform mainMenu;
		public RectTransform hologramMenu;
		public CanvasGroupAnimator hologramDrawerButton;

		[Header("Evdelia Hologram Prefabs")]
		public EvdeliaPackButton packButtonPrefab;
		public EvdeliaHologramButton evdeliaHologramButtonPrefab;
		public SceneDescriptorButton    sceneDescriptorButton;

		[Header("Events")]
		public UnityEvent showDrawer;
		public UnityEvent hideDrawer;

		/// <summary>
		/// These three flags are read by SetReticleActive. The reticle shows only when the drawer
		/// and a pack are open and no hologram is selected.
		/// </summary>
		protected bool _drawerOpen;
		protected bool _packOpen;
		protected bool _hologramSelected;

		[FormerlySerializedAs("showMainMenu")]
		public UnityEvent switchToMainMenu;
		[FormerlySerializedAs("showHologramMenu")]
		public UnityEvent switchToHologramMenu;

		/// <summary>
		/// Pack buttons keyed by pack id. The dictionary is created in Start before any handler
		/// that reads it is registered.
		/// </summary>
		protected Dictionary<int, EvdeliaPackButton> _evdeliaPackButtons;

		protected void Start() {
			_drawerOpen = false;
			_evdeliaPackButtons = new Dictionary<int, EvdeliaPackButton>();

			//bind events
			NotificationManager.Register(EvdeliaDataManager.LOADED_EVDELIA_PACK, RefreshPacks);
			NotificationManager.Register(EvdeliaDataManager.LOADED_HOLOGRAM, RefreshHolograms);

			//bind UI events
			NotificationManager.Register(HologramSceneManager.CURRENT_SELECTION_CHANGED, HologramSelectionChanged);
			// A failed placement re-evaluates the reticle, which also stops the spin started by an
			// add attempt or a hologram button click.
			NotificationManager.Register(HologramSceneManager.MARKER_PLACEMENT_FAILED, SetReticleActive);
			NotificationManager.Register(DRAWER_OPENED, ()=>{
				_drawerOpen = true;
				SetReticleActive();
			});

			NotificationManager.Register(DRAWER_CLOSED, ()=>{
				_drawerOpen = false;
				SetReticleActive();
			});

			//turn on reticle spin
			NotificationManager.Register(EvdeliaHologramButton.BUTTON_CLICKED, ()=>{
				reticle.GetComponent<SimpleSpinAnimation>().enabled = true;
			});

			//turn on reticle spin
			NotificationManager.Register(HologramSceneManager.ATTEMPTING_TO_ADD_MARKER, ()=>{
				reticle.GetComponent<SimpleSpinAnimation>().enabled = true;
			});

			NotificationManager.Register(LOG_SCREEN_MAIN, ()=> {
				GAUtility.LogScreen(new AppViewHitBuilder().SetScreenName("Main Screen"));
			});

			NotificationManager.Register(FileGroupDownloader.DOWNLOAD_COMPLETED, CheckForOpenPack);

			NotificationManager.Register(EvdeliaDataManager.DELETED_EVDELIA_PACK, CheckDeletedPacks);

			// Invoked right after registration, so the main screen is logged as soon as the
			// manager starts.
			NotificationManager.Invoke(LOG_SCREEN_MAIN);

			NotificationManager.Register(EvdeliaDataManager.LOCAL_CONTENT_LOADED, ()=> {
				hologramDrawerButton.SetActive(true);
			});

			// Runs after the handlers above are registered, so the load notifications it raises
			// can reach them.
			EvdeliaDataManager.instance.Initialise();

			NotificationManager.Register(Bootstrapper.APPLICATION_REFOCUSED_LONG_SLEEP, EvdeliaDataManager.instance.DownloadAllPacks);

			string username = Preferences.GetString("__USER_LOGGED_IN");
			// Private packs are activated only when the logged-in name ends with this suffix.
			// Otherwise they are destroyed at once.
			if(username.EndsWith("@studio.example")){
				foreach(var item in privateLocalPacks){
					item.SetActive(true);
				}
			}else{
				foreach(var item in privateLocalPacks){
					DestroyImmediate(item);
				}
			}

		}


		protected void SetReticleActive() {
			// Both branches stop the spin and reset the fill to 1. Showing goes through SetActive,
			// while hiding uses SetActiveNow.
			if (_drawerOpen && _packOpen && !_hologramSelected) {
				reticle.SetActive(true);
				reticle.GetComponent<SimpleSpinAnimation>().enabled = false;
				reticle.GetComponent<Image>().fillAmount = 1;
			}
			else {
				reticle.SetActiveNow(false);
				reticle.GetComponent<SimpleSpinAnimation>().enabled = false;
				reticle.GetComponent<Image>().fillAmount = 1;
			}
		}

		protected void RefreshPacks() {
			EvdeliaPack pack;
			// Drains the loaded-pack queue until it yields null. A known id updates its button in
			// place and a new id gets a new button, so reloading a pack never duplicates its
			// button.
			while ((pack = EvdeliaDataManager.instance.PopLoadedHologramPack()) != null) {
				print(pack.name+ "   "+pack.isNew);

				if (_evdeliaPackButtons.ContainsKey(pack.id)) {
					_evdeliaPackButtons[pack.id].SetAssetPack(pack);
				}
				else {
					//new button
					EvdeliaPackButton button = GetNewPackButton();
					button.SetAssetPack(pack);
					button.CheckForNewState();
					
					_evdeliaPackButtons[pack.id] = button;
				}
			}

			SortPacks();
		}

		protected void RefreshHolograms() {
			EvdeliaHologram group;
			while ((group = EvdeliaDataManager.instance.PopLoadedHologramGroup()) != null) {
				EvdeliaPackButton button = null;
				foreach (var kv in _evdeliaPackButtons) {
					// The first pack button whose action lists contain the group id is chosen.
					if(kv.Value.hologramPack.actionLists.Find(x=> x.id == group.id) != null){
						button = kv.Value;
						break;
					}
				}

				if (button == null) {
					Debug.LogError("Found no matching parent HologramPackButton for HologramGroup " + group.id);
					// The group is dropped; the remaining groups in this call are still processed.
					continue;
				}

				button.UpdateEvdeliaHologram(group, evdeliaHologramButtonPrefab);
			}
		}

		protected void CheckDeletedPacks(){
			
			int packId;
			// Drains the deleted-pack queue until the pop returns zero or less, so only positive
			// ids are removed.
			while((packId = EvdeliaDataManager.instance.PopDeletedHologramPack()) > 0){
				Destroy(_evdeliaPackButtons[packId].gameObject);
				_evdeliaPackButtons.Remove(packId);
			}

			SortPacks();
		}

		protected EvdeliaPackButton GetNewPackButton() {
			EvdeliaPackButton button = Instantiate(packButtonPrefab);

			// SetParent keeps world scale by default, so localScale is reset to one afterwards.
			button.transform.SetParent(mainMenu);
			button.transform.localScale = Vector3.one;
			button.gameObject.SetActive(true);

			return button;
		}

		public void CheckForOpenPack(){
			EvdeliaPackButton openButton = null;

			//find open button
			foreach(var button in _evdeliaPackButtons.Values){
				var expander = button.GetComponent<ChildExpander>();
				if(expander == null){
					continue;
				}
				if(expander.isOpen){
					openButton = button;
					break;
				}
			}

			// _packOpen ends true only when an expanded pack has at least one non-null hologram
			// button that needs no download. For example, an open pack whose buttons all need
			// downloading leaves it false and the reticle hidden.
			_packOpen = (openButton != null);

			if(openButton != null){
				//check for visible button;
				bool canOpenReticle = true;


				foreach(var hb in openButton.hologramButtons){
					if(hb == null){
						continue;
					}
					if(hb.IsDownloadRequired()){
						continue;
					}
					canOpenReticle = false;
					break;
				}

				if(canOpenReticle){
					_packOpen = false;
				}
				
			}

			SetReticleActive();
		}

		protected void SortPacks()
		{
			var sortedEvdeliaPackButtons = _evdeliaPackButtons.Values.OrderByDescending(x=>x.hologramPack.id).ToList();

			for(int i=0; i < sortedEvdeliaPackButtons.Count; i++)
			{
				// Pack ids 3, 7, 5 become 7, 5, 3 at sibling indices 1, 2, 3, leaving index 0 to
				// whatever child already holds it.
				sortedEvdeliaPackButtons[i].transform.SetSiblingIndex(i+1);
			}
		}

		protected void HologramSelectionChanged() {
			// The scene manager is reached through a callback. A null selectedMarker means the
			// current marker was deselected.
			ModuleManager.instance.GetModule<HologramSceneManager>(sceneManager => {
				if (sceneManager.selectedMarker == null) {
					switchToMainMenu.Invoke();
					_hologramSelected = false;
					SetReticleActive();
				}
				else {
					// The marker's menu is built into hologramMenu before the view switches to it.
					sceneManager.selectedMarker.BuildMenu(hologramMenu);
					switchToHologramMenu.Invoke();
					OpenDrawer();
					_hologramSelected = true;
					SetReticleActive();
				}
			});
		}

		public void HologramMenuClosed() {
			ModuleManager.instance.GetModule<HologramSceneManager>(sceneManager => {
				sceneManager.DeselectMarker();
			});
		}

		public void OpenDrawer() {
			_drawerOpen = true;
			// The DRAWER_OPENED handler registered in Start also sets the flag and calls
			// SetReticleActive, which applies the full three-flag rule.
			reticle.SetActive(_drawerOpen);
			showDrawer.Invoke();
			NotificationManager.Invoke(DRAWER_OPENED);

			// Registering CloseDrawer lets the back button close the drawer.
			BackButtonManager.AddToBackStack("HologramMenuManager.OpenDrawer", CloseDrawer);
		}

		public void CloseDrawer() {
			_drawerOpen = false;
			reticle.SetActive (_drawerOpen);
			hideDrawer.Invoke();
			NotificationManager.Invoke(DRAWER_CLOSED);

			BackButtonManager.ClearFromBackStack("HologramMenuManager");
		}

	}
}
