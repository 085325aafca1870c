/*
 * Manages the placed holograms in the AR scene. It creates markers, places them where the depth
 * sensor reports a surface, tracks which marker is selected, and turns touch gestures into moving,
 * rotating, lifting and scaling that marker. The shared state is the _markers list plus
 * _selectedMarker. Play, mute, scale and clear act on the selected marker, or on every marker when
 * none is selected. After any change to the selection or the list, UpdateSceneState, UpdatePlaying
 * and UpdateMuted recompute the state and button visibility and fire notifications. Start must
 * have delivered _cameraManager before placement or touch methods run, because they dereference
 * it.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Obdemex.AR;
using Obdemex.Android;
using Obdemex.Camera;
using Obdemex.Core;
using Obdemex.Core.Modules;
using Obdemex.Gallery;
using Obdemex.General;
using Obdemex.Hologram;
using Obdemex.Hologram.Evdelia;
using Obdemex.UI;

namespace Obdemex.Hologram {

	public class HologramSceneManager : IModule {

		public static readonly Notification ATTEMPTING_TO_ADD_MARKER = NotificationManager.Key();
		public static readonly Notification CURRENT_SELECTION_CHANGED = NotificationManager.Key();
		public static readonly Notification MARKER_PLACEMENT_FAILED = NotificationManager.Key();
		public static readonly Notification STATE_CHANGED_NO_HOLOGRAMS = NotificationManager.Key();
		public static readonly Notification STATE_CHANGED_NO_HOLOGRAM_SELECTED = NotificationManager.Key();
		public static readonly Notification STATE_CHANGED_HOLOGRAM_SELECTED = NotificationManager.Key();
		public static readonly Notification HOLOGRAM_ADDED_TO_SCENE = NotificationManager.Key();
		public static readonly Notification HOLOGRAM_REMOVED_FROM_SCENE = NotificationManager.Key();

		/// <summary>
		/// Derived only in UpdateSceneState from the selection and the marker count; each
		/// transition fires the matching STATE_CHANGED notification.
		/// </summary>
		public enum SceneState {
			NO_HOLOGRAMS,
			NO_HOLOGRAM_SELECTED,
			HOLOGRAM_SELECTED
		}

		public HologramMarker markerPrefab;

		public CanvasGroupAnimator playButton;
		public CanvasGroupAnimator pauseButton;
		public Text scaleText;
		public CanvasGroupAnimator muteButton;
		public CanvasGroupAnimator unMuteButton;
		public CanvasGroupAnimator noAudioButton;
		public Text noHologramText;
		public Text hologramNameText;

		/// <summary>
		/// Bounds for the placement scale, pinch zoom and button scaling; ResetScale writes 1
		/// directly.
		/// </summary>
		protected float minimumScale = 0.05f;
		protected float maximumScale = 10f;

		/// <summary>
		/// Screen-space gap between the finger and the selected marker's projected position.
		/// MoveSelectedMarker adds it back so the marker keeps its place relative to the finger
		/// instead of snapping under it.
		/// </summary>
		protected Vector2 fingerDragOffset;

		protected List<HologramMarker> _markers = new List<HologramMarker>();
		protected bool _playing;
		protected bool _muted;

		/// <summary>
		/// Non-null only between FreezeScene and UnfreezeScene; holds exactly the markers the
		/// freeze paused.
		/// </summary>
		private List<HologramMarker> _frozenAssets;

		protected HologramMarker _selectedMarker;
		protected CameraManager _cameraManager;

		protected SceneState _sceneState;

		/// <summary>
		/// Allows one pending depth request at a time; both the success and failure callbacks reset
		/// it.
		/// </summary>
		private bool _markerBeingAdded;

		private string lastPlacedHologramName;

		public int hologramCount { get { return _markers.Count; } }
		public HologramMarker selectedMarker { get { return _selectedMarker; } }
		public SceneState sceneState { get { return _sceneState; } }

		protected void Start() {
			// The camera manager arrives through a callback; until then, code that dereferences
			// _cameraManager throws.
			ModuleManager.instance.GetModule<CameraManager>((CameraManager x) => { _cameraManager = x; });

			NotificationManager.Register(HologramMenuManager.DRAWER_CLOSED, () => { SetSelectedMarker(null); });
			NotificationManager.Register(GalleryManager.GALLERY_OPENED, FreezeScene);
			NotificationManager.Register(GalleryManager.GALLERY_CLOSED, UnfreezeScene);
			NotificationManager.Register(SceneDescriptorButton.SCENE_LOADED, UpdateMuted);
			NotificationManager.Register(HOLOGRAM_ADDED_TO_SCENE, () => {
				GAUtility.LogEvent(new EventHitBuilder()
					.SetEventCategory("Create")
					.SetEventAction("AddCharacter")
					.SetEventLabel(GetLastPlacedHologramName())
					.SetEventValue(0)
				);
			});
		}

		public void AddHologram(Hologram hologram) {
			// Kept inactive until OnDepthSuccess positions it, so it never shows at its spawn
			// pose.
			HologramMarker marker = GameObject.Instantiate(markerPrefab);
			marker.gameObject.SetActive(false);
			marker.SetSelectionMaterial(Color.red);
			marker.BuildHologram(hologram);
			AddMarker(marker);
		}

		public void AddMarker(HologramMarker marker) {
			// A call made while a placement is pending returns without adding or destroying the
			// given marker.
			if (_markerBeingAdded) {
				return;
			}

			_markerBeingAdded = true;

			NotificationManager.Invoke(ATTEMPTING_TO_ADD_MARKER);

			System.Action<Vector3, Vector3> onSuccess = (Vector3 position, Vector3 up) => {
				OnDepthSuccess(marker, position, up);
				_markerBeingAdded = false;
			};

			// One toast callback destroys the marker, which was never placed; the other runs
			// AddMarker again with the same marker.
			System.Action onFailure = () => {
				SetSelectedMarker(null);
				NotificationManager.Invoke(MARKER_PLACEMENT_FAILED);
				_markerBeingAdded = false;

				ModuleManager.instance.GetModule<ToastManager>((ToastManager toastManager) => {
					toastManager.DisplayToast("Couldn't find depth", "RETRY", delegate () {
						GameObject.Destroy(marker.gameObject);
					}, delegate () {
						AddMarker(marker);
					});
				});
			};

			ModuleManager.instance.GetModule<DepthSensor>((DepthSensor depthSensor) => {
				depthSensor.GetDepth(onSuccess, onFailure);
			});
		}

		protected void OnDepthSuccess(HologramMarker marker, Vector3 position, Vector3 up) {
			// A marker joins _markers only here, after depth succeeds.
			_markers.Add(marker);
			marker.transform.position = position;

			Vector3 lookDir;
			// Crossing twice projects the camera's forward onto the surface plane, so the marker
			// stands upright and faces the camera. For example, up (0,1,0) and forward (0,0,1)
			// give cross (1,0,0) and lookDir (0,0,1); -lookDir turns the marker toward the camera.
			// When up and forward are nearly opposite (175° or more), that projection is close to
			// zero, so the camera's right axis is used instead.
			if (Vector3.Angle(up, _cameraManager.camera.transform.forward) < 175) {
				Vector3 cross = Vector3.Cross(up, _cameraManager.camera.transform.forward).normalized;
				lookDir = Vector3.Cross(cross, up).normalized;
			} else {
				lookDir = Vector3.Cross(up, _cameraManager.camera.transform.right);
			}
			marker.transform.rotation = Quaternion.LookRotation(-lookDir, up);

			marker.gameObject.SetActive(true);

			// Distance divided by 3, clamped, with values between 0.5 and 2 snapped to 1. At 4.5
			// units away, 1.5 becomes 1. At 9 units the scale is 3. At 0.1 units, 0.033 clamps to
			// 0.05.
			float initialScale = Mathf.Clamp(Vector3.Distance(position, _cameraManager.camera.transform.position) / 3, minimumScale, maximumScale);
			if (initialScale > 0.5f && initialScale < 2f) {
				initialScale = 1;
			}

			marker.SetScale(initialScale);
			SetSelectedMarker(marker);

			// Only EVDELIA holograms are reported. The name is stored before the notification fires
			// because the analytics listener reads it back.
			EvdeliaHologram evdeliaHologram = marker.hologram as EvdeliaHologram;
			if (evdeliaHologram != null) {
				lastPlacedHologramName = evdeliaHologram.name;
				NotificationManager.Invoke(HOLOGRAM_ADDED_TO_SCENE);
			}

		}

		protected string GetLastPlacedHologramName() {
			return lastPlacedHologramName;
		}

		/// <summary>
		/// Returns one "name - description" entry per EVDELIA marker. Other hologram kinds are skipped.
		/// </summary>
		public string[] GetCurrentScenePoseList() {
			List<string> retval = new List<string>();
			string name = string.Empty;
			string nickname = string.Empty;
			foreach (HologramMarker marker in _markers) {
				EvdeliaHologram evdeliaHologram = marker.hologram as EvdeliaHologram;
				if (evdeliaHologram == null) { continue; }
				name = evdeliaHologram.name;
				nickname = evdeliaHologram._sceneInstance.sceneDescriptor.description;
				retval.Add(name + " - " + nickname);
			}
			return retval.ToArray();
		}

		/// <summary>
		/// Applies the value to every marker when none is selected, else only to the selected one.
		/// UpdatePlaying then recomputes _playing from the markers.
		/// </summary>
		public void SetPlaying(bool playing) {
			if (_selectedMarker == null) {
				_playing = playing;
				foreach (HologramMarker marker in _markers) { marker.SetPlaying(_playing); }
			} else {
				_selectedMarker.SetPlaying(playing);
			}

			UpdatePlaying();
		}

		/// <summary>
		/// UpdateMuted overwrites _muted from the markers' own state, so the value set here only
		/// lasts until then.
		/// </summary>
		public void SetMuted(bool muted) {
			_muted = muted;

			if (_selectedMarker == null) {
				foreach (HologramMarker marker in _markers) {
					marker.SetMuted(_muted);
				}
			} else {
				_selectedMarker.SetMuted(_muted);
			}

			UpdateMuted();
		}

		/// <summary>
		/// Removes only the selected marker if there is one, otherwise every marker. Deselecting
		/// first resets the highlight, back-stack entry and texts. The state refresh inside that
		/// call still counts the old markers, so UpdateSceneState runs again after removal.
		/// </summary>
		public void Clear() {
			HologramMarker currentMarker = _selectedMarker;
			SetSelectedMarker(null);

			if (currentMarker != null) {
				_markers.Remove(currentMarker);
				DestroyImmediate(currentMarker.gameObject);
			} else {
				foreach (HologramMarker marker in _markers) {
					DestroyImmediate(marker.gameObject);
				}
				_markers.Clear();
			}

			UpdateSceneState();
			UpdatePlaying();
			UpdateMuted();
			NotificationManager.Invoke(HOLOGRAM_REMOVED_FROM_SCENE);
		}

		public void SetFingerOffset(Vector2 offset) {
			if (_selectedMarker == null) {
				return;
			}

			// Touch coordinates are divided by the downsample factor to match the camera's screen
			// space; the other ray methods do the same.
			offset /= ResolutionUtility.CAMERA_RESOLUTION_DOWNSAMPLE;

			// With the marker projected at (300,400) and the finger at (280,350), the offset is
			// (20,50).
			fingerDragOffset = (Vector2)_cameraManager.camera.WorldToScreenPoint(_selectedMarker.transform.position) - offset;
		}

		public void ClearFingerOffset() {
			fingerDragOffset = Vector2.zero;
		}

		internal void DeselectMarker() {
			SetSelectedMarker(null);
		}

		/// <summary>
		/// Maps a hit collider to its marker through a HologramMarkerPointer component; returns
		/// null when there is no collider or no pointer.
		/// </summary>
		private HologramMarker GetHologramMarkerFromCollider(Collider collider) {
			HologramMarker marker = null;

			if (collider != null && marker == null) {
				HologramMarkerPointer pointer = collider.GetComponent<HologramMarkerPointer>();
				if (pointer != null) {
					marker = pointer.marker;
				}
			}
			return marker;
		}

		/// <summary>
		/// Draws the ray from 0.5 to 100 units along it, adding a LineRenderer on first use.
		/// </summary>
		void _DebugRay(Ray ray) {
			ray.direction = ray.direction;

			LineRenderer lr = gameObject.GetComponent<LineRenderer>();
			if (lr == null) {
				lr = gameObject.AddComponent<LineRenderer>();
			}
			lr.material.color = Color.white;
			lr.useWorldSpace = true;
			lr.SetWidth(0.01f, 0.01f);
			lr.SetPositions(new Vector3[] { ray.GetPoint(0.5f), ray.GetPoint(100.0f) });
			lr.SetColors(Color.red, Color.white);
		}

		/// <summary>
		/// A hit on a collider that has no HologramMarkerPointer yields a null marker, so it clears
		/// the selection just as a miss does.
		/// </summary>
		public void StronglyCheckForMarkerSelection(Vector2 position) {
			Ray ray = _cameraManager.camera.ScreenPointToRay(position / ResolutionUtility.CAMERA_RESOLUTION_DOWNSAMPLE);

			RaycastHit hitResult = new RaycastHit();
			Physics.Raycast(ray, out hitResult);

			if (hitResult.collider != null) {
				HologramMarker marker = GetHologramMarkerFromCollider(hitResult.collider);

				SetSelectedMarker(marker);
			} else {
				SetSelectedMarker(null);
			}
		}

		/// <summary>
		/// The highlight toggles only on a real change. The state refresh, texts and back stack
		/// update on every call, including null to null.
		/// </summary>
		public void SetSelectedMarker(HologramMarker marker) {
			bool currentSelectionChanged = false;

			if (marker != _selectedMarker) {
				if (marker != null) {
					marker.SetSelected(true);
				}
				if (_selectedMarker != null) {
					_selectedMarker.SetSelected(false);
				}

				currentSelectionChanged = true;
			}

			bool previousMarkerSelected = _selectedMarker != null;
			HologramMarker previousSelectedMarker = _selectedMarker;
			_selectedMarker = marker;

			if (currentSelectionChanged) {
				NotificationManager.Invoke(CURRENT_SELECTION_CHANGED);
			}

			UpdateSceneState();
			UpdatePlaying();
			UpdateMuted();

			if (_selectedMarker != null) {
				// The "###,###" pattern turns scale 1 into "100%" and scale 10 into "1,000%".
				scaleText.text = (_selectedMarker.scale * 100.0f).ToString("###,###") + "%";
				// Pressing back deselects; the same key is cleared on deselection below.
				BackButtonManager.AddToBackStack("HologramSceneManager.SetSelectedMarker", () => { SetSelectedMarker(null); });
				hologramNameText.text = _selectedMarker.hologram.name;
				noHologramText.text = string.Empty;
			} else {
				BackButtonManager.ClearFromBackStack("HologramSceneManager.SetSelectedMarker");
				hologramNameText.text = string.Empty;
				noHologramText.text = "ALL";
			}
		}

		/// <summary>
		/// Notifications fire only when the state actually changes, not on every refresh.
		/// </summary>
		protected void UpdateSceneState() {
			SceneState previousState = _sceneState;
			if (_selectedMarker == null) {
				if (GetHologramCount() > 0) {
					_sceneState = SceneState.NO_HOLOGRAM_SELECTED;
					if (previousState != _sceneState) {
						NotificationManager.Invoke(STATE_CHANGED_NO_HOLOGRAM_SELECTED);
					}
				} else {
					_sceneState = SceneState.NO_HOLOGRAMS;
					if (previousState != _sceneState) {
						NotificationManager.Invoke(STATE_CHANGED_NO_HOLOGRAMS);
					}
				}
			} else {
				_sceneState = SceneState.HOLOGRAM_SELECTED;
				if (previousState != _sceneState) {
					NotificationManager.Invoke(STATE_CHANGED_HOLOGRAM_SELECTED);
				}
			}
		}

		/// <summary>
		/// With no selection, the pause button shows if any marker is playing.
		/// </summary>
		protected void UpdatePlaying() {
			if (_selectedMarker != null) {
				_playing = _selectedMarker.playing;
			} else {
				_playing = false;
				foreach (HologramMarker marker in _markers) {
					if (marker.playing) {
						_playing = true;
					}
				}
			}

			if (_playing) {
				playButton.SetActive(false);
				pauseButton.SetActive(true);
			} else {
				playButton.SetActive(true);
				pauseButton.SetActive(false);
			}
		}

		/// <summary>
		/// With no selection, the scene counts as muted if any marker is muted and has audio if any
		/// marker does. Exactly one of the three audio buttons ends up active.
		/// </summary>
		protected void UpdateMuted() {
			bool hasAudio = false;
			if (_selectedMarker != null) {
				_muted = _selectedMarker.muted;
				hasAudio = _selectedMarker.hasAudio;
			} else {
				_muted = false;
				foreach (HologramMarker marker in _markers) {
					if (marker.muted) {
						_muted = true;
					}
					if (marker.hasAudio) {
						hasAudio = true;
					}
				}
			}

			if (!hasAudio) {
				noAudioButton.SetActive(true);
				muteButton.SetActive(false);
				unMuteButton.SetActive(false);
			} else if (_muted) {
				noAudioButton.SetActive(false);
				muteButton.SetActive(false);
				unMuteButton.SetActive(true);
			} else {
				noAudioButton.SetActive(false);
				muteButton.SetActive(true);
				unMuteButton.SetActive(false);
			}
		}

		/// <summary>
		/// From READY_TO_ROTATE, rotation begins only once a frame's horizontal drag exceeds 0.5.
		/// Each unit of drag turns the marker 5 degrees, negated, so deltaPosition.x 4 turns it
		/// -20° about world Y.
		/// </summary>
		public void DragSelectedMarker(Touch touch) {
			if (_selectedMarker != null) {
				if (_selectedMarker.GetControlState() == HologramMarker.ControlState.READY_TO_ROTATE) {
					if (Mathf.Abs(touch.deltaPosition.x) > 0.5f) {
						_selectedMarker.SetControlState(HologramMarker.ControlState.ROTATE);
					}
				}

				if (_selectedMarker.GetControlState() == HologramMarker.ControlState.ROTATE) {
					RotateSelectedMarker(touch.deltaPosition.x * 5.0f);
				} else if (_selectedMarker.GetControlState() == HologramMarker.ControlState.MOVE_HORIZONTAL) {
					MoveSelectedMarker(touch);
				}
			}
		}

		/// <summary>
		/// Intersects the finger ray with the horizontal plane at the marker's height. deltaS is
		/// the camera's height above the marker and deltaR is how much the ray drops per unit
		/// length, so their ratio is the distance along the ray. A camera 1.5 above the marker with
		/// a ray dropping 0.5 per unit gives 3. A ratio of 0 or less (the ray never comes down to
		/// the marker) or 50 or more keeps the marker's height but takes x and z from 50 units out.
		/// </summary>
		protected void MoveSelectedMarker(Touch touch) {
			if (_selectedMarker != null) {
				Vector2 pointerPosition = touch.position / ResolutionUtility.CAMERA_RESOLUTION_DOWNSAMPLE;
				pointerPosition += fingerDragOffset;

				Ray ray = _cameraManager.camera.ScreenPointToRay(pointerPosition);

				float deltaS = ray.origin.y - _selectedMarker.transform.position.y;
				float deltaR = ray.origin.y - ray.GetPoint(1).y;
				float deltaRatio = deltaS / deltaR;

				if (deltaRatio > 0 && deltaRatio < 50) {
					_selectedMarker.transform.position = ray.GetPoint(deltaRatio);
				} else {
					Vector3 rayPointAtRatio = ray.GetPoint(deltaRatio);
					Vector3 rayPointAt50 = ray.GetPoint(50);
					_selectedMarker.transform.position = new Vector3(rayPointAt50.x, rayPointAtRatio.y, rayPointAt50.z);
				}
			}
		}

		/// <summary>
		/// Height rises by 0.3 times the vertical movement, clamped to 0..10; a movement of 10 adds
		/// 3.
		/// </summary>
		public void MoveSelectedMarkerVertical(Vector2 movementAmount) {
			if (_selectedMarker == null) {
				return;
			}

			_selectedMarker.SetControlState(HologramMarker.ControlState.MOVE_VERTICAL);

			movementAmount /= 5.0f;
			float height = Mathf.Clamp(_selectedMarker.floatingHeight + (movementAmount.y * 1.5f), 0, 10);
			_selectedMarker.SetHeight(height);
		}

		protected void RotateSelectedMarker(float rotation) {
			if (_selectedMarker == null) {
				return;
			}

			rotation *= -1.0f;
			_selectedMarker.transform.Rotate(0, rotation, 0, Space.World);
		}


		/// <summary>
		/// An idle marker goes into horizontal move when the touch ray hits any move-hitbox
		/// collider within 1000 units, else it becomes ready to rotate. A marker already in any
		/// other control state switches to ZOOMING.
		/// </summary>
		public void SetSelectedControlState(Vector2 position) {
			if (_selectedMarker == null) {
				return;
			}

			Ray ray = _cameraManager.camera.ScreenPointToRay(position / ResolutionUtility.CAMERA_RESOLUTION_DOWNSAMPLE);

			RaycastHit hitResult = new RaycastHit();

			bool hitMoveHitbox = false;

			Collider[] allMoveHitboxColliders = _selectedMarker.moveHitbox.GetComponents<Collider>();
			foreach (Collider childCollider in allMoveHitboxColliders) {
				hitMoveHitbox = childCollider.Raycast(ray, out hitResult, 1000.0f);
				if (hitMoveHitbox) {
					break;
				}
			}

			if (_selectedMarker.GetControlState() == HologramMarker.ControlState.NONE) {
				if (hitMoveHitbox) {
					_selectedMarker.SetControlState(HologramMarker.ControlState.MOVE_HORIZONTAL);
				} else {
					_selectedMarker.SetControlState(HologramMarker.ControlState.READY_TO_ROTATE);
				}
			} else {
				_selectedMarker.SetControlState(HologramMarker.ControlState.ZOOMING);
			}
		}

		public void ResetSelectedMarkerControlState() {
			if (_selectedMarker != null) {
				_selectedMarker.SetControlState(HologramMarker.ControlState.NONE);
			}
		}

		public void ScaleSelectedMarkerFromZoom(float touchMagnitude) {
			if (_selectedMarker == null) {
				return;
			}

			_selectedMarker.SetControlState(HologramMarker.ControlState.ZOOMING);
			ScaleFromButton(touchMagnitude);

			scaleText.text = (_selectedMarker.scale * 100.0f).ToString("###,###") + "%";
		}

		public void ResetScale() {
			if (_selectedMarker == null) {
				return;
			}

			_selectedMarker.SetScale(1.0f);
			scaleText.text = (_selectedMarker.scale * 100.0f).ToString("###,###") + "%";
		}

		public void ScaleFromButton(float scaleStep) {
			if (_selectedMarker == null) {
				return;
			}

			// The step grows with scale^1.1 and frame time, keeping growth roughly proportional
			// and independent of frame rate. At scale 1, dt 0.02 and step 5, scale rises by 0.1.
			// At scale 4 it rises by about 0.46.
			scaleStep = Mathf.Pow(_selectedMarker.scale, 1.1f) * Time.deltaTime * scaleStep;
			float scale = Mathf.Clamp(_selectedMarker.scale + scaleStep, minimumScale, maximumScale);
			_selectedMarker.SetScale(scale);

			scaleText.text = (_selectedMarker.scale * 100.0f).ToString("###,###") + "%";
		}

		public int GetHologramCount() {
			return _markers.Count;
		}

		/// <summary>
		/// A second freeze while frozen is ignored, keeping the first snapshot. Only markers that
		/// are playing are recorded and paused.
		/// </summary>
		public void FreezeScene() {
			if (_frozenAssets != null) {
				return;
			}

			_frozenAssets = new List<HologramMarker>();

			foreach (HologramMarker marker in _markers) {
				if (marker.playing) {
					_frozenAssets.Add(marker);

					marker.SetPlaying(false);
				}
			}
		}

		/// <summary>
		/// Resumes only the markers the freeze paused; markers already paused before it stay
		/// paused.
		/// </summary>
		public void UnfreezeScene() {
			if (_frozenAssets == null) {
				return;
			}

			foreach (HologramMarker marker in _frozenAssets) {
				marker.SetPlaying(true);
			}

			_frozenAssets.Clear();
			_frozenAssets = null;
		}
	}
}
