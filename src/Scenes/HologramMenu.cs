using Obdemex.Hologram;
using Obdemex.Hologram.Evdelia;
using Obdemex.Hologram.Misc;
using Obdemex.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Obdemex.Scenes
{
	/// <summary>
	/// The HologramMenuManager module scene: the reticle, the drawer button, the drawer with its main
	/// menu (the private local pack, then one button per pack) and hologram menu pages, and the pack,
	/// hologram and scene button prefabs with the children their scripts fill.
	/// </summary>
	internal static class HologramMenu
	{
		public static void Build()
		{
			HologramMenuManager manager = SceneKit.Go<HologramMenuManager>("HologramMenu", null);
			Transform canvas = SceneKit.Go<Canvas>("Canvas", manager.transform).transform;

			// Shown by SetReticleActive only while the drawer and a usable pack are open.
			CanvasGroupAnimator reticle = SceneKit.UI<CanvasGroupAnimator>("Reticle", canvas);
			reticle.isActive = false;
			reticle.gameObject.AddComponent<Image>();
			reticle.gameObject.AddComponent<SimpleSpinAnimation>().enabled = false;
			manager.reticle = reticle;

			// Shown on LOCAL_CONTENT_LOADED; opens the drawer.
			CanvasGroupAnimator drawerButton = SceneKit.UI<CanvasGroupAnimator>("DrawerButton", canvas);
			drawerButton.isActive = false;
			drawerButton.gameObject.AddComponent<Button>().onClick.AddPersistentListener(manager, "OpenDrawer");
			manager.hologramDrawerButton = drawerButton;

			CanvasGroupAnimator drawer = SceneKit.UI<CanvasGroupAnimator>("Drawer", canvas);
			drawer.isActive = false;
			SceneKit.Button("CloseDrawerButton", drawer.transform, manager, "CloseDrawer");

			// The pages switch by fading, so that a page's buttons keep running their coroutines.
			CanvasGroupAnimator mainPage = SceneKit.UI<CanvasGroupAnimator>("MainMenu", drawer.transform);
			RectTransform mainMenu = (RectTransform)mainPage.transform;
			manager.mainMenu = mainMenu;

			// BuildMenu keeps the page's last child at the end, below the scene buttons.
			CanvasGroupAnimator hologramPage = SceneKit.UI<CanvasGroupAnimator>("HologramPage", drawer.transform);
			hologramPage.isActive = false;
			SceneKit.Button("DoneButton", hologramPage.transform, manager, "HologramMenuClosed");
			manager.hologramMenu = (RectTransform)hologramPage.transform;

			// The private local pack: activated for the studio domain, destroyed for anyone else.
			GameObject genericObject = SceneKit.Prefab(SceneKit.Go("GenericObject", null));
			genericObject.AddComponent<BoxCollider>();
			GenericObjectButton privatePack = SceneKit.UI<GenericObjectButton>("PrivatePack", mainMenu);
			privatePack.obj = genericObject;
			privatePack.gameObject.AddComponent<Button>().onClick.AddPersistentListener(privatePack, "PlaceHologram");
			privatePack.gameObject.SetActive(false);
			manager.privateLocalPacks = new GameObject[] { privatePack.gameObject };

			manager.packButtonPrefab = PackButton(manager);
			manager.evdeliaHologramButtonPrefab = HologramButton();
			manager.sceneDescriptorButton = SceneButton();

			manager.showDrawer.AddPersistentListener(drawer, "SetActive", true);
			manager.hideDrawer.AddPersistentListener(drawer, "SetActive", false);
			manager.switchToMainMenu.AddPersistentListener(mainPage, "SetActive", true);
			manager.switchToMainMenu.AddPersistentListener(hologramPage, "SetActive", false);
			manager.switchToHologramMenu.AddPersistentListener(mainPage, "SetActive", false);
			manager.switchToHologramMenu.AddPersistentListener(hologramPage, "SetActive", true);
		}

		/// <summary>
		/// A pack: its header (child 0, which the hologram sort leaves in place) opens and closes the
		/// pack, and the menu checks the open pack for the reticle; hologram buttons are added after it.
		/// </summary>
		static EvdeliaPackButton PackButton(HologramMenuManager manager)
		{
			EvdeliaPackButton pack = SceneKit.Prefab(SceneKit.UI<EvdeliaPackButton>("PackButton", null));
			ChildExpander expander = pack.gameObject.AddComponent<ChildExpander>();
			expander.onToggled.AddPersistentListener(manager, "CheckForOpenPack");

			Button header = SceneKit.Button("Header", pack.transform, expander, "ToggleExpand");
			header.onClick.AddPersistentListener(pack, "RegisterInteraction");
			Image background = header.gameObject.AddComponent<Image>();
			background.material = new Material(Shader.Find("UI/Gradient"));
			pack.background = background;
			pack.thumbnail = SceneKit.UI<RawImage>("Thumbnail", header.transform);
			pack.title = SceneKit.Label("Title", header.transform, "");
			GameObject badge = SceneKit.Label("NewBadge", header.transform, "New").gameObject;
			badge.SetActive(false);

			pack.onIsNew.AddPersistentListener(badge, "SetActive", true);
			pack.onIsOld.AddPersistentListener(badge, "SetActive", false);
			return pack;
		}

		/// <summary>
		/// A hologram of a pack: a click places it; its background takes the pack's material.
		/// </summary>
		static EvdeliaHologramButton HologramButton()
		{
			EvdeliaHologramButton button = SceneKit.Prefab(SceneKit.UI<EvdeliaHologramButton>("HologramButton", null));
			button.gameObject.AddComponent<Button>().onClick.AddPersistentListener(button, "PlaceHologram");
			button.background = button.gameObject.AddComponent<Image>();
			button.thumbnail = SceneKit.UI<RawImage>("Thumbnail", button.transform);
			GameObject badge = SceneKit.Label("NewBadge", button.transform, "New").gameObject;
			badge.SetActive(false);
			SceneKit.Button("DeleteButton", button.transform, button, "DeleteLocalFiles");

			button.onIsNew.AddPersistentListener(badge, "SetActive", true);
			button.onIsOld.AddPersistentListener(badge, "SetActive", false);
			return button;
		}

		/// <summary>
		/// One scene (pose) of the selected hologram, in the hologram menu: a click selects it.
		/// </summary>
		static SceneDescriptorButton SceneButton()
		{
			SceneDescriptorButton button = SceneKit.Prefab(SceneKit.UI<SceneDescriptorButton>("SceneButton", null));
			button.gameObject.AddComponent<Button>().onClick.AddPersistentListener(button, "Select");
			button.background = button.gameObject.AddComponent<Image>();
			button.thumbnail = SceneKit.UI<RawImage>("Thumbnail", button.transform);
			button.text = SceneKit.Label("Description", button.transform, "");
			button.progressBar = SceneKit.UI<Image>("ProgressBar", button.transform);
			GameObject selected = SceneKit.UI("Selected", button.transform);
			selected.SetActive(false);

			button.onSelect.AddPersistentListener(selected, "SetActive", true);
			button.onDeselect.AddPersistentListener(selected, "SetActive", false);
			return button;
		}
	}
}
