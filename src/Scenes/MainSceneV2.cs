using Obdemex.Core;
using Obdemex.Core.Modules;
using Obdemex.UI;
using Tango;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Scenes
{
	/// <summary>
	/// "mainscene_v2", the older main screen that FirstScreen and OnboardScreen load: the camera
	/// with the old capture utility, Tango, ARSceneManager and its gesture surface, which is also
	/// the drop target, the pack drawer with the pose menu, the capture, gallery, settings and help
	/// panels that UIManager switches, and the managers and prefabs that the old scripts name.
	/// </summary>
	internal static class MainSceneV2
	{
		public static void Build()
		{
			// First, as its Start sets OldToastManager.instance: ConnectivityManager toasts from
			// ObdemexPackManager's Start when there is no connection.
			OldToastManager toasts = SceneKit.Go<OldToastManager>("OldToastManager", null);
			SceneKit.Go<OldBackButtonManager>("OldBackButtonManager", null);
			SceneKit.Go<ConnectivityManager>("ConnectivityManager", null);
			SceneUtilities utilities = SceneKit.Go<SceneUtilities>("SceneUtilities", null);
			UIManager ui = SceneKit.Go<UIManager>("UIManager", null);

			// RotationManager rolls this camera, found by name, when there is no Tango device.
			UnityEngine.Camera camera = SceneKit.Go<UnityEngine.Camera>("Obdemex_MainCamera_NoTango", null);
			camera.tag = "MainCamera";
			camera.gameObject.AddComponent<AudioListener>();
			EVDELIA.Android.CaptureUtility capture = camera.gameObject.AddComponent<EVDELIA.Android.CaptureUtility>();
			capture.watermarkTexture = new Texture2D(1, 1) { name = "Watermark" };
			// Records the listener's output with the microphone, for the videos.
			camera.gameObject.AddComponent<AudioAdditiveMixRecorder>();

			// ARSceneManager registers with the TangoApplication even without a Tango device.
			GameObject tango = SceneKit.Go("Tango", null);
			tango.AddComponent<TangoApplication>();
			tango.AddComponent<TangoPointCloud>();
			ARSceneManager ar = SceneKit.Go<ARSceneManager>("ARSceneManager", null);
			MeshModule();

			Transform canvas = SceneKit.Go<Canvas>("UICanvas", null).transform;
			Orientable(canvas.gameObject);
			capture.rawImage = SceneKit.UI<RawImage>("CameraView", canvas);

			// The gesture surface over the view, which also takes the dragged asset buttons.
			GameObject view = SceneKit.UI("ARView", canvas);
			view.AddComponent<Image>();
			TouchManager touch = view.AddComponent<TouchManager>();
			touch.onClicked.AddPersistentListener(ar, "StronglyCheckForMarkerSelection");
			touch.onPointerDown.AddPersistentListener(ar, "SetFingerOffset");
			touch.onPointerDown.AddPersistentListener(ar, "SetSelectedControlState");
			touch.onDrag.AddPersistentListener(ar, "DragSelectedMarker");
			touch.onZoom.AddPersistentListener(ar, "ScaleFromTouchZoom");
			touch.onTwoFingerDrag.AddPersistentListener(ar, "MoveSelectedMarkerVertical");
			touch.onLongClick.AddPersistentListener(ar, "ReceiveLongPress");
			touch.onPointerUp.AddPersistentListener(ar, "ResetSelectedMarkerControlState");
			touch.onPointerUp.AddPersistentListener(ar, "ClearFingerOffset");
			DragAndDropReceiver drop = view.AddComponent<DragAndDropReceiver>();
			// The dropped copy shrinks into the view, which keeps it alive while Tango looks for depth.
			drop.dragAndDropAnimationOverride = DragAndDropHandler.FinishAnimation.DROP;
			drop.onDropObject.AddPersistentListener(ar, "PlaceObjectFromAssetButton");

			ActorControls(canvas, ar, ui);
			global::CaptureManager captureManager;
			GameObject recording = Recording(canvas, camera.gameObject, ar, out captureManager);
			Gallery(canvas, ui, ar, recording, captureManager);
			GameObject drawer = Drawer(canvas, ui, ar);

			GameObject help = Panel("HelpTips", canvas, ui, "_HelpTipsShow", "_HelpTipsHide");
			ui.helpTipsShow.AddPersistentListener(help, "SetActive", true);
			ui.helpTipsHide.AddPersistentListener(help, "SetActive", false);
			GameObject settings = Panel("SettingsPage", canvas, ui, "_SettingsPageShow", "_SettingsPageHide");
			SceneKit.Button("SendFeedbackButton", settings.transform, utilities, "SendFeedback");
			SceneKit.Button("LogoutButton", settings.transform, SceneKit.Go<GoogleAccountManager>("GoogleAccountManager", null), "Logout");
			ui.settingsPageShow.AddPersistentListener(settings, "SetActive", true);
			ui.settingsPageHide.AddPersistentListener(settings, "SetActive", false);

			// Cloned for each toast beside itself; OldToastManager hides it at start.
			Toast toast = SceneKit.UI<Toast>("Toast", canvas);
			Orientable(toast.gameObject);
			toast.animator = toast.gameObject.AddComponent<CanvasGroupAnimator>();
			toast.animator.isActive = false;
			toast.onTitleSet.AddPersistentListener(SceneKit.Label("Title", toast.transform, ""), "text");
			toast.onButtonSet.AddPersistentListener(SceneKit.Label("Label", SceneKit.Button("ActionButton", toast.transform, toast, "ButtonClicked").transform, ""), "text");
			toasts.toastPrefabs = new Toast[] { toast };

			// The packs fill the drawer's list; each pack's asset buttons download, drag and drop.
			ObdemexPackManager packs = SceneKit.Go<ObdemexPackManager>("ObdemexPackManager", null);
			packs.assetPackMenu = (RectTransform)drawer.transform.Find("MainActorMenu/PackList");
			packs.genericAssetPackButton = PackButton(AssetButton());

			ar.onActorsExist.AddPersistentListener(ui, "_ActorControlsActorInScene");
			ar.onNoActorsExist.AddPersistentListener(ui, "_ActorControlsNoActor");
			ar.onAssetMarkerSelected.AddPersistentListener(ui, "_ActorDrawerOpenAndSwapToSingleActorMenu");
			ar.onAssetMarkerSelected.AddPersistentListener(drawer.GetComponentInChildren<AssetActionMenu>(true), "AssetMarkerSelected");
			ar.onAssetMarkerSelected.AddPersistentListener(ui, "_ActorControlsSingleActorSelected");
			ar.onAssetMarkerUnselected.AddPersistentListener(ui, "_ActorDrawerSwapToMainActorMenu");
			ar.onAssetMarkerUnselected.AddPersistentListener(ui, "_ActorControlsActorInScene");
			ar.onAssetMarkerUnselectedJumpToHideDrawer.AddPersistentListener(ui, "_ActorDrawerHide");
			ar.onAssetMarkerUnselectedJumpToHideDrawer.AddPersistentListener(ui, "_ActorDrawerSwapToMainActorMenu");
			ar.onAssetMarkerUnselectedJumpToHideDrawer.AddPersistentListener(ui, "_ActorControlsActorInScene");
			ar.onPlay.AddPersistentListener(ui, "_ActorControlsSwapToPause");
			ar.onPause.AddPersistentListener(ui, "_ActorControlsSwapToPlay");

			// The capture texture follows the screen: RotationManager raises one of these at start.
			RotationManager rotation = SceneKit.Go<RotationManager>("RotationManager", null);
			rotation.onOrientationChangedPortrait.AddPersistentListener(capture, "GenerateRenderTexture");
			rotation.onOrientationChangedLandscapeLeft.AddPersistentListener(capture, "GenerateRenderTexture");
			rotation.onOrientationChangedLandscapeRight.AddPersistentListener(capture, "GenerateRenderTexture");
		}

		/// <summary>
		/// The shared SceneDescriptor.BuildScene loads a pose's OBJ meshes through ModuleManager's
		/// MeshAssetManager module.
		/// </summary>
		static void MeshModule()
		{
			ModuleManager modules = SceneKit.Go<ModuleManager>("ModuleManager", null);
			ModuleDescription mesh = ScriptableObject.CreateInstance<ModuleDescription>();
			mesh.scene = new SceneField();
			SceneKit.Set(mesh.scene, "m_SceneName", "MeshAsset");
			mesh.moduleType = new TypeReferences.ClassTypeReference(typeof(Obdemex.General.MeshAssetManager));
			mesh.platformBitsMustHave = Platform.Android;
			modules.availableModules = new System.Collections.Generic.List<ModuleDescription> { mesh };
		}

		/// <summary>
		/// UI that OnScreenRotate turns: RotationManager, the "Rotate" broadcasts and "InitRotation"
		/// reach it, and its animator plays the layout of the orientation.
		/// </summary>
		static void Orientable(GameObject target)
		{
			Animator animator = target.AddComponent<Animator>();
			OnScreenRotate rotate = target.AddComponent<OnScreenRotate>();
			rotate.onPortrait.AddPersistentListener(animator, "Play", "Portrait");
			rotate.onLandscape.AddPersistentListener(animator, "Play", "Landscape");
		}

		/// <summary>
		/// A panel that UIManager shows, with its open button beside it and its close button in it.
		/// </summary>
		static GameObject Panel(string name, Transform canvas, UIManager ui, string show, string hide)
		{
			SceneKit.Button(name.Replace("Page", string.Empty) + "Button", canvas, ui, show);
			GameObject panel = SceneKit.UI(name, canvas);
			SceneKit.Button("Close" + name + "Button", panel.transform, ui, hide);
			panel.SetActive(false);
			return panel;
		}

		/// <summary>
		/// Play/pause for all, and for the selected marker delete, mute and the scale it was given.
		/// </summary>
		static void ActorControls(Transform canvas, ARSceneManager ar, UIManager ui)
		{
			GameObject controls = SceneKit.UI("ActorControls", canvas);
			GameObject play = SceneKit.Button("PlayButton", controls.transform, ar, "TogglePlayAllAssets", true).gameObject;
			play.SetActive(false);
			GameObject pause = SceneKit.Button("PauseButton", controls.transform, ar, "TogglePlayAllAssets", false).gameObject;

			GameObject selected = SceneKit.UI("SelectedControls", controls.transform);
			SceneKit.Button("DeleteButton", selected.transform, ar, "DeleteSelectedMarker");
			GameObject mute = SceneKit.Button("MuteButton", selected.transform, ar, "SetSelectedAssetMuted", true).gameObject;
			GameObject unmute = SceneKit.Button("UnmuteButton", selected.transform, ar, "SetSelectedAssetMuted", false).gameObject;
			ar.onGlobalScaleUpdated.AddPersistentListener(SceneKit.UI<Slider>("ScaleSlider", selected.transform), "value");

			ar.onActorMuted.AddPersistentListener(mute, "SetActive", false);
			ar.onActorMuted.AddPersistentListener(unmute, "SetActive", true);
			ar.onActorUnmuted.AddPersistentListener(mute, "SetActive", true);
			ar.onActorUnmuted.AddPersistentListener(unmute, "SetActive", false);
			ar.onActorNoAudio.AddPersistentListener(mute, "SetActive", false);
			ar.onActorNoAudio.AddPersistentListener(unmute, "SetActive", false);

			ui.actorControlsNoActor.AddPersistentListener(controls, "SetActive", false);
			ui.actorControlsActorsInScene.AddPersistentListener(controls, "SetActive", true);
			ui.actorControlsActorsInScene.AddPersistentListener(selected, "SetActive", false);
			ui.actorControlsActorSelected.AddPersistentListener(controls, "SetActive", true);
			ui.actorControlsActorSelected.AddPersistentListener(selected, "SetActive", true);
			ui.actorControlsSwapToPlay.AddPersistentListener(play, "SetActive", true);
			ui.actorControlsSwapToPlay.AddPersistentListener(pause, "SetActive", false);
			ui.actorControlsSwapToPause.AddPersistentListener(play, "SetActive", false);
			ui.actorControlsSwapToPause.AddPersistentListener(pause, "SetActive", true);
		}

		/// <summary>
		/// The global CaptureManager: a tap takes a photo, and holding the record button records a
		/// clip (at least a second), which is saved on release. The bar stops it at the maximum
		/// length. Markers hide their selection while capturing.
		/// </summary>
		static GameObject Recording(Transform canvas, GameObject camera, ARSceneManager ar, out global::CaptureManager manager)
		{
			manager = SceneKit.Go<global::CaptureManager>("CaptureManager", null);
			manager.captureUtilities.Add(camera.GetComponent<EVDELIA.Android.CaptureUtility>());

			GameObject controls = SceneKit.UI("RecordingControls", canvas);
			SceneKit.Button("CaptureImageButton", controls.transform, manager, "CaptureImage");
			HoldButton record = SceneKit.UI<HoldButton>("RecordButton", controls.transform);
			record.onStartHold.AddPersistentListener(manager, "StartRecording");
			record.onEndHold.AddPersistentListener(manager, "PauseRecording");
			manager.onRecordingTimeUpdated.AddPersistentListener(SceneKit.Label("RecordingTime", controls.transform, ""), "text");
			manager.recordingIcons.Add(SceneKit.UI<CanvasGroup>("RecordingIcon", controls.transform));
			manager.progressBar = SceneKit.UI<ProgressBar>("ProgressBar", controls.transform);
			manager.progressBar.fillImage = SceneKit.UI<Image>("Fill", manager.progressBar.transform);
			manager.progressBar.fillImage.fillAmount = 0f;
			manager.progressBar.onProgressFinished.AddPersistentListener(manager, "PauseRecording");

			manager.onCaptureImage.AddPersistentListener(ar, "SetSelectionEnabled", false);
			manager.onPostCaptureImage.AddPersistentListener(ar, "SetSelectionEnabled", true);
			manager.onStartRecording.AddPersistentListener(ar, "SetSelectionEnabled", false);
			manager.onStartSaveRecording.AddPersistentListener(ar, "SetSelectionEnabled", true);
			return controls;
		}

		/// <summary>
		/// PreviewManager: the gallery button with the newest capture, and the gallery with its
		/// swipe scroll of GalleryItem pages, "n/N", share, delete and close. Holograms freeze while
		/// it is open. A new capture shows in the gallery button once its file is there.
		/// </summary>
		static void Gallery(Transform canvas, UIManager ui, ARSceneManager ar, GameObject recording, global::CaptureManager capture)
		{
			PreviewManager manager = SceneKit.Go<PreviewManager>("PreviewManager", null);
			capture.onPostCaptureImage.AddPersistentListener(manager, "WaitToSetSmallPreivew");
			capture.onSaveRecordingSuccess.AddPersistentListener(manager, "WaitToSetSmallPreivew");

			Button open = SceneKit.Button("GalleryButton", canvas, manager, "OpenLargePreview");
			manager.previewImageSmall = SceneKit.UI<RawImage>("Preview", open.transform);
			manager.previewVideoSmall = SceneKit.UI<MediaPlayerCtrl>("PreviewVideo", open.transform);
			manager.previewVideoSmall.gameObject.SetActive(false);

			GameObject gallery = SceneKit.UI("Gallery", canvas);
			OnDemandSwipeScrollController scroll = SceneKit.UI<OnDemandSwipeScrollController>("Scroll", gallery.transform);
			scroll.positionText = SceneKit.Label("Position", gallery.transform, "");
			scroll.targetPrefab = GalleryItem();
			manager.galleryScroll = scroll;
			SceneKit.Button("ShareButton", gallery.transform, manager, "ShareCurrentPreview");
			SceneKit.Button("DeleteButton", gallery.transform, manager, "DeleteCurrentPreviewFile");
			SceneKit.Button("CloseGalleryButton", gallery.transform, manager, "CloseLargePreview");
			gallery.SetActive(false);

			manager.onGalleryShow.AddPersistentListener(ui, "_GalleryShow");
			manager.onGalleryHide.AddPersistentListener(ui, "_GalleryHide");
			ui.galleryShowGallery.AddPersistentListener(gallery, "SetActive", true);
			ui.galleryShowGallery.AddPersistentListener(recording, "SetActive", false);
			ui.galleryShowGallery.AddPersistentListener(ar, "FreezeScene");
			ui.galleryHideGallery.AddPersistentListener(gallery, "SetActive", false);
			ui.galleryHideGallery.AddPersistentListener(recording, "SetActive", true);
			ui.galleryHideGallery.AddPersistentListener(ar, "UnfreezeScene");
		}

		/// <summary>
		/// A gallery page: the image or the video of the file at its position. The scroll places
		/// its pages, and drags on the image reach the scroll.
		/// </summary>
		static GalleryItem GalleryItem()
		{
			GalleryItem item = SceneKit.Prefab(SceneKit.UI<GalleryItem>("GalleryItem", null));
			item.autoSetPosition = false;
			item.gameObject.AddComponent<CanvasGroup>();
			item.image = SceneKit.UI<RawImage>("Image", item.transform);
			item.image.gameObject.AddComponent<DragPassThrough>();
			item.video = SceneKit.UI<MediaPlayerCtrl>("Video", item.transform);
			item.gameObject.SetActive(false);
			return item;
		}

		/// <summary>
		/// The actor drawer: the pack list (main actor menu) with its handle, which closes the drawer
		/// with a tap or a flick, and the clear button, which removes every placed asset when held;
		/// and the pose menu of the selected marker (single actor menu).
		/// </summary>
		static GameObject Drawer(Transform canvas, UIManager ui, ARSceneManager ar)
		{
			GameObject open = SceneKit.Button("DrawerButton", canvas, ui, "_ActorDrawerShow").gameObject;

			// Faded rather than deactivated, so that the pack buttons made while it is closed get
			// their "InitRotation".
			CanvasGroupAnimator fade = SceneKit.UI<CanvasGroupAnimator>("Drawer", canvas);
			fade.isActive = false;
			GameObject drawer = fade.gameObject;
			SceneKit.Button("CloseDrawerButton", drawer.transform, ui, "_ActorDrawerHide");
			ScrollRect main = SceneKit.UI<ScrollRect>("MainActorMenu", drawer.transform);
			SceneKit.UI<Image>("DrawerHandle", main.transform).gameObject.AddComponent<DragButton>().onClicked.AddPersistentListener(ui, "_ActorDrawerHide");
			LongPressButton clear = SceneKit.UI<Image>("ClearAllButton", main.transform).gameObject.AddComponent<LongPressButton>();
			GameObject clearHint = SceneKit.Label("ClearAllHint", clear.transform, "Hold to clear all").gameObject;
			clearHint.SetActive(false);
			clear.onLongPressStart.AddPersistentListener(clearHint, "SetActive", true);
			clear.onLongPressFail.AddPersistentListener(clearHint, "SetActive", false);
			clear.onLongPressSuccess.AddPersistentListener(clearHint, "SetActive", false);
			clear.onLongPressSuccess.AddPersistentListener(ar, "DeleteAllAssets");
			main.content = (RectTransform)SceneKit.UI("PackList", main.transform).transform;
			// Pack buttons go after this first child.
			SceneKit.Label("PacksTitle", main.content, "Holograms");

			AssetActionMenu poses = SceneKit.UI<AssetActionMenu>("SingleActorMenu", drawer.transform);
			poses.assetActionButtonPrefab = ActionButton();
			// The pose buttons go before this last child.
			SceneKit.Button("DoneButton", poses.transform, ar, "ClearSelectedMarker");
			poses.gameObject.SetActive(false);

			ui.actorDrawerShowActorDrawer.AddPersistentListener(fade, "SetActive", true);
			ui.actorDrawerShowActorDrawer.AddPersistentListener(open, "SetActive", false);
			ui.actorDrawerHideActorDrawer.AddPersistentListener(fade, "SetActive", false);
			ui.actorDrawerHideActorDrawer.AddPersistentListener(open, "SetActive", true);
			ui.actorDrawerSwapToMainActorMenu.AddPersistentListener(main.gameObject, "SetActive", true);
			ui.actorDrawerSwapToMainActorMenu.AddPersistentListener(poses.gameObject, "SetActive", false);
			ui.actorDrawerSwapToSingleActorMenu.AddPersistentListener(main.gameObject, "SetActive", false);
			ui.actorDrawerSwapToSingleActorMenu.AddPersistentListener(poses.gameObject, "SetActive", true);
			ui.actorDrawerOpenAndSwapToSingleActorMenu.AddPersistentListener(fade, "SetActive", true);
			ui.actorDrawerOpenAndSwapToSingleActorMenu.AddPersistentListener(open, "SetActive", false);
			ui.actorDrawerOpenAndSwapToSingleActorMenu.AddPersistentListener(main.gameObject, "SetActive", false);
			ui.actorDrawerOpenAndSwapToSingleActorMenu.AddPersistentListener(poses.gameObject, "SetActive", true);
			return drawer;
		}

		/// <summary>
		/// One pose of the selected marker: a click makes it the marker's action; it shows the
		/// pose's name, the pack's colour at half alpha and the playback progress.
		/// </summary>
		static AssetActionButton ActionButton()
		{
			AssetActionButton button = SceneKit.Prefab(SceneKit.UI<AssetActionButton>("AssetActionButton", null));
			button.gameObject.AddComponent<Button>().onClick.AddPersistentListener(button, "Clicked");
			Image background = button.gameObject.AddComponent<Image>();
			button.background = background;
			button.thumbnail = SceneKit.UI<RawImage>("Thumbnail", button.transform);
			button.onUpdateSceneName.AddPersistentListener(SceneKit.Label("SceneName", button.transform, ""), "text");
			button.onUpdateColor.AddPersistentListener(background, "color");
			Image progress = SceneKit.UI<Image>("Progress", button.transform);
			button.onUpdateProgress.AddPersistentListener(progress, "fillAmount");
			GameObject selected = SceneKit.UI("Selected", button.transform);
			selected.SetActive(false);
			button.onSelected.AddPersistentListener(selected, "SetActive", true);
			button.onUnselected.AddPersistentListener(selected, "SetActive", false);
			Orientable(button.gameObject);
			return button;
		}

		/// <summary>
		/// A pack: its header (child 0) opens and closes it with a tap, and a drag on it scrolls the
		/// list; the asset buttons follow the header.
		/// </summary>
		static AssetPackButton PackButton(AssetButton assetButton)
		{
			AssetPackButton pack = SceneKit.Prefab(SceneKit.UI<AssetPackButton>("AssetPackButton", null));
			pack.genericAssetButton = assetButton;
			ChildExpander expander = pack.gameObject.AddComponent<ChildExpander>();
			expander.onToggled.AddPersistentListener(pack, "CheckForOpenAssetPacks");

			// A drag on it is no tap, and scrolls the list instead.
			GameObject header = SceneKit.UI("Header", pack.transform);
			TapOnlyButton tap = header.AddComponent<TapOnlyButton>();
			tap.threshold = 10f;
			tap.onClicked.AddPersistentListener(expander, "ToggleExpand");
			tap.onClicked.AddPersistentListener(pack, "RegisterInteraction");
			header.AddComponent<DragPassThrough>();
			Image background = header.AddComponent<Image>();
			background.material = new Material(Shader.Find("UI/Gradient"));
			pack.background = background;
			pack.thumbnail = SceneKit.UI<RawImage>("Thumbnail", header.transform);
			pack.title = SceneKit.Label("Title", header.transform, "");
			GameObject badge = SceneKit.Label("NewBadge", header.transform, "New").gameObject;
			badge.SetActive(false);
			pack.onAssetPackIsNew.AddPersistentListener(badge, "SetActive", true);
			pack.onAssetPackIsOld.AddPersistentListener(badge, "SetActive", false);
			Orientable(pack.gameObject);

			pack.gameObject.SetActive(false);
			return pack;
		}

		/// <summary>
		/// An asset of a pack. While files are missing its downloader covers it (a click starts or
		/// cancels); then a click drops the asset in the middle of the view, a drag carries a copy
		/// onto the view, and the delete button (also shown by a long press) deletes the files with
		/// UNDO. ChildExpander plays its Expand and Contract clips; pressing it plays Expand.
		/// </summary>
		static AssetButton AssetButton()
		{
			AssetButton button = SceneKit.Prefab(SceneKit.UI<AssetButton>("AssetButton", null));
			button.background = button.gameObject.AddComponent<Image>();
			button.gameObject.AddComponent<DragAndDropHandler>();
			button.gameObject.AddComponent<Animation>();
			button.gameObject.AddComponent<AnimationCaller>();
			Orientable(button.gameObject);
			button.genericObject = Marker();

			// The face: TouchManager takes the long press, and hands drags to the drag handler
			// above it; OnDragAndDropStarted stops its long press during a drag.
			GameObject face = SceneKit.UI("Face", button.transform);
			Button click = face.AddComponent<Button>();
			click.onClick.AddPersistentListener(button, "RegisterInteraction");
			click.onClick.AddPersistentListener(button, "Drop");
			face.AddComponent<TouchManager>().onLongClick.AddPersistentListener(button, "AssetEnableDelete");
			face.AddComponent<Animation>();
			face.AddComponent<ButtonExpander>();
			button.thumbnail = SceneKit.UI<RawImage>("Thumbnail", face.transform);
			GameObject badge = SceneKit.Label("NewBadge", face.transform, "New").gameObject;
			badge.SetActive(false);
			button.onAssetIsNew.AddPersistentListener(badge, "SetActive", true);
			button.onAssetIsOld.AddPersistentListener(badge, "SetActive", false);

			// Saved inactive: it wakes only once the button has given it the files, so its first
			// sync does not finish an empty set.
			DownloadWatcher watcher = SceneKit.UI<DownloadWatcher>("DownloadWatcher", button.transform);
			watcher.gameObject.AddComponent<Button>().onClick.AddPersistentListener(watcher, "ToggleDownloadState");
			watcher.onProgressUpdate.AddPersistentListener(SceneKit.UI<Image>("ProgressBar", watcher.transform), "fillAmount");
			watcher.onProgressStringUpdate.AddPersistentListener(SceneKit.Label("Progress", watcher.transform, ""), "text");
			watcher.onFinishDownloading.AddPersistentListener(button, "DownloadFinished");
			watcher.gameObject.SetActive(false);
			button.downloadWatcher = watcher;

			GameObject delete = SceneKit.UI("DeleteButton", button.transform);
			Button deleteClick = delete.AddComponent<Button>();
			deleteClick.onClick.AddPersistentListener(button, "DeleteLocalAssetFiles");
			deleteClick.onClick.AddPersistentListener(button, "AssetDisableDelete");
			delete.SetActive(false);

			button.onDownloadRequired.AddPersistentListener(watcher.gameObject, "SetActive", true);
			button.onDownloadRequired.AddPersistentListener(button, "AssetDisableDelete");
			button.onDownloadFinished.AddPersistentListener(watcher.gameObject, "SetActive", false);
			button.onDownloadFinished.AddPersistentListener(button, "AssetEnableDelete");
			button.onDeleteEnabled.AddPersistentListener(delete, "SetActive", true);
			button.onDeleteDisabled.AddPersistentListener(delete, "SetActive", false);
			return button;
		}

		/// <summary>
		/// A placed asset. AssetButton adds one AssetAction child per pose. The ring shows the
		/// selection in the asset's colour; a touch on it moves the marker, elsewhere rotates.
		/// </summary>
		static GameObject Marker()
		{
			AssetMarker marker = SceneKit.Prefab(SceneKit.Go<AssetMarker>("AssetMarker", null));
			GameObject ring = SceneKit.Go("Ring", marker.transform);
			MeshRenderer renderer = ring.AddComponent<MeshRenderer>();
			ring.AddComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 1f);
			ring.AddComponent<AssetMarkerPointer>().assetMarker = marker;
			AnimatorCaller state = ring.AddComponent<AnimatorCaller>();
			state.animator = ring.AddComponent<Animator>();
			state.parameterName = "ControlState";
			ring.SetActive(false);
			marker.colliderObject = ring;

			marker.onSelected.AddPersistentListener(ring, "SetActive", true);
			marker.onUnselected.AddPersistentListener(ring, "SetActive", false);
			marker.onMaterialLoaded.AddPersistentListener(renderer, "material");
			marker.onControlStateChange.AddPersistentListener(state, "SetIntParameter");
			return marker.gameObject;
		}
	}
}
