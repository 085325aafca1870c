using EVDELIA;
using Obdemex.AR;
using Obdemex.General;
using Obdemex.Hologram;
using Obdemex.Hologram.UI;
using Obdemex.UI;
using Tango;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Scenes
{
	/// <summary>
	/// The module scenes that placing holograms loads on demand: the hologram scene (markers, their
	/// controls and the gesture surface), the depth sensors, the mesh loader and the toasts.
	/// </summary>
	internal static class Holograms
	{
		/// <summary>
		/// HologramSceneManager with its marker prefab, the play/mute/clear and scale controls, and
		/// a full-screen TouchManager whose gestures reach the selected marker.
		/// </summary>
		public static void HologramScene()
		{
			HologramSceneManager manager = SceneKit.Go<HologramSceneManager>("HologramScene", null);
			manager.markerPrefab = Marker();
			Transform canvas = SceneKit.Go<Canvas>("Canvas", manager.transform).transform;

			// First child, so every control lies above it.
			TouchManager touch = SceneKit.UI<TouchManager>("TouchSurface", canvas);
			touch.onClicked.AddPersistentListener(manager, "StronglyCheckForMarkerSelection");
			touch.onPointerDown.AddPersistentListener(manager, "SetFingerOffset");
			touch.onPointerDown.AddPersistentListener(manager, "SetSelectedControlState");
			touch.onDrag.AddPersistentListener(manager, "DragSelectedMarker");
			touch.onZoom.AddPersistentListener(manager, "ScaleSelectedMarkerFromZoom");
			touch.onTwoFingerDrag.AddPersistentListener(manager, "MoveSelectedMarkerVertical");
			touch.onPointerUp.AddPersistentListener(manager, "ResetSelectedMarkerControlState");

			// Shown while there are holograms; the controls then act on the selection, or on all.
			CanvasGroupAnimator controls = SceneKit.UI<CanvasGroupAnimator>("Controls", canvas);
			controls.isActive = false;
			manager.hologramNameText = SceneKit.Label("HologramNameText", controls.transform, "");
			manager.noHologramText = SceneKit.Label("NoHologramText", controls.transform, "");
			manager.playButton = Control("PlayButton", controls.transform, manager, "SetPlaying", true);
			manager.pauseButton = Control("PauseButton", controls.transform, manager, "SetPlaying", false);
			manager.muteButton = Control("MuteButton", controls.transform, manager, "SetMuted", true);
			manager.unMuteButton = Control("UnMuteButton", controls.transform, manager, "SetMuted", false);
			manager.noAudioButton = SceneKit.UI<CanvasGroupAnimator>("NoAudioButton", controls.transform);
			manager.noAudioButton.isActive = false;
			SceneKit.Button("ClearButton", controls.transform, manager, "Clear");

			// Shown while a marker is selected. The steps are per second of holding.
			CanvasGroupAnimator scaleControls = SceneKit.UI<CanvasGroupAnimator>("ScaleControls", canvas);
			scaleControls.isActive = false;
			SceneKit.UI<HoldButton>("ScaleDownButton", scaleControls.transform).onHold.AddPersistentListener(manager, "ScaleFromButton", -0.5f);
			manager.scaleText = SceneKit.Label("ScaleText", SceneKit.Button("ScaleResetButton", scaleControls.transform, manager, "ResetScale").transform, "");
			SceneKit.UI<HoldButton>("ScaleUpButton", scaleControls.transform).onHold.AddPersistentListener(manager, "ScaleFromButton", 0.5f);

			SceneStateListener state = controls.gameObject.AddComponent<SceneStateListener>();
			state.onNoHolograms.AddPersistentListener(controls, "SetActive", false);
			state.onNoHolograms.AddPersistentListener(scaleControls, "SetActive", false);
			state.onNoHologramSelected.AddPersistentListener(controls, "SetActive", true);
			state.onNoHologramSelected.AddPersistentListener(scaleControls, "SetActive", false);
			state.onHologramSelected.AddPersistentListener(controls, "SetActive", true);
			state.onHologramSelected.AddPersistentListener(scaleControls, "SetActive", true);
		}

		/// <summary>
		/// A control that HologramSceneManager shows or hides, and whose click calls it.
		/// </summary>
		static CanvasGroupAnimator Control(string name, Transform parent, HologramSceneManager manager, string method, bool arg)
		{
			CanvasGroupAnimator control = SceneKit.Button(name, parent, manager, method, arg).gameObject.AddComponent<CanvasGroupAnimator>();
			control.isActive = false;
			return control;
		}

		/// <summary>
		/// One placed hologram: the selection ring, which is also the move hitbox, and both actor
		/// shadows, switched on by SceneDescriptorInstance.SetActorShadows.
		/// </summary>
		static HologramMarker Marker()
		{
			HologramMarker marker = SceneKit.Prefab(SceneKit.Go<HologramMarker>("HologramMarker", null));

			// Shown only while selected. Its pointer keeps a tap on the ring on this marker.
			GameObject ring = SceneKit.Go("SelectionRing", marker.transform);
			marker.selectionRenderers = new Renderer[] { ring.AddComponent<MeshRenderer>() };
			ring.AddComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 1f);
			ring.AddComponent<HologramMarkerPointer>().marker = marker;
			ring.SetActive(false);
			marker.moveHitbox = ring;
			marker.onSelected.AddPersistentListener(ring, "SetActive", true);
			marker.onDeselected.AddPersistentListener(ring, "SetActive", false);

			// Both start off: a plain object has no actor to shade.
			ActorProjectorShadow projector = SceneKit.Go<ActorProjectorShadow>("ProjectorShadow", marker.transform);
			projector.depthBlurShader = Shader.Find("Hidden/EVDELIA/DepthBlur");
			projector.gatherBlurShader = Shader.Find("Hidden/EVDELIA/GatherBlur");
			projector.image = SceneKit.UI<RawImage>("Image", projector.transform);
			projector.image.gameObject.SetActive(false);
			projector.enabled = false;

			ActorProjectorBlobShadow blob = SceneKit.Go<ActorProjectorBlobShadow>("BlobShadow", marker.transform);
			blob.shadow = SceneKit.Go<MeshRenderer>("Shadow", blob.transform);
			blob.shadow.material = new Material(Shader.Find("Unlit/Transparent"));
			blob.shadow.gameObject.SetActive(false);
			blob.enabled = false;

			return marker;
		}

		/// <summary>
		/// The depth sensor without Tango: a fixed point in front of the start pose.
		/// </summary>
		public static void Depth()
		{
			SceneKit.Go<AndroidDepthSensor>("DepthSensor", null);
		}

		/// <summary>
		/// The Tango depth sensor and the point cloud it finds; the TangoApplication is the camera
		/// scene's.
		/// </summary>
		public static void DepthTango()
		{
			SceneKit.Go<TangoDepthSensor>("DepthSensor", null);
			SceneKit.Go<TangoPointCloud>("TangoPointCloud", null);
		}

		/// <summary>
		/// MeshAssetManager with the object it shows under a marker while a mesh loads, and the
		/// material the OBJ loader gives loaded meshes.
		/// </summary>
		public static void MeshAsset()
		{
			MeshAssetManager manager = SceneKit.Go<MeshAssetManager>("MeshAssetManager", null);
			manager.baseMaterial = new Material(Shader.Find("Standard"));
			// Takes the marker's material while it shows.
			GameObject loading = SceneKit.Prefab(SceneKit.Go("LoadingObject", null));
			loading.AddComponent<MeshRenderer>();
			manager.loadingObjectPrefab = loading;
		}

		/// <summary>
		/// ToastManager with its toast template, which it hides and clones beside itself.
		/// </summary>
		public static void Toast()
		{
			ToastManager manager = SceneKit.Go<ToastManager>("ToastManager", null);
			Transform canvas = SceneKit.Go<Canvas>("Canvas", manager.transform).transform;

			global::Toast toast = SceneKit.UI<global::Toast>("Toast", canvas);
			toast.animator = toast.gameObject.AddComponent<CanvasGroupAnimator>();
			toast.animator.isActive = false;
			// It slides in to the place ToastManager gives it, as it slides out.
			toast.animator.enterAnimation = CanvasGroupAnimator.AnimationEnter.SLIDE_FADE_IN;
			toast.onTitleSet.AddPersistentListener(SceneKit.Label("Title", toast.transform, ""), "text");
			Text label = SceneKit.Label("Label", SceneKit.Button("ActionButton", toast.transform, toast, "ButtonClicked").transform, "");
			toast.onButtonSet.AddPersistentListener(label, "text");
			manager.toastPrefab = toast;
		}
	}
}
