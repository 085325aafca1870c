/*
 * Places prefabs into the AR scene at touched screen points and manages one selected marker's
 * scale, rotation, movement, playback and mute state. Placement is a coroutine: _PlaceObject turns
 * depth on through _GetDepth and waits until OnTangoDepthAvailable clears waitingForDepth. It then
 * looks for a point-cloud plane under the touch, or falls back to a ray hit on a cached floor
 * height, and _InstantiatePlacedObject spawns, orients, scales and selects the object. Most other
 * methods act on selectedAssetMarker and report changes to the UI through the UnityEvent fields.
 * The static playing flag is shared by all markers and decides whether new ones start playing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Tango;
using Newtonsoft.Json;
using EVDELIA.Android;

/// <summary>
/// Registered with TangoApplication in Start, so the depth and lifecycle callbacks below reach this
/// object.
/// </summary>
public class ARSceneManager : MonoBehaviour, ITangoDepth, ITangoLifecycle {

    /// <summary>
    /// Assigned in Awake; if several instances exist, the last one to wake is kept.
    /// </summary>
    public static ARSceneManager instance;
    private TangoPointCloud pointCloud;
    private TangoApplication tangoApplication;
    /// <summary>
    /// Set true by _GetDepth and cleared only by OnTangoDepthAvailable; _GetDepth yields one frame
    /// at a time while it stays true.
    /// </summary>
    private bool waitingForDepth = false;
    public Vector2 reticleScreenPosition;
    public GameObject reticleObject;
    public GameObject reticleAnchor;
    private float floor;
    private bool userSetScale;
    private AssetMarker selectedAssetMarker;
    /// <summary>
    /// Handle of the timed highlight-removal coroutine, so either highlight method can cancel a
    /// pending removal.
    /// </summary>
    private Coroutine selectedAssetHighlightCooldown;

    /// <summary>
    /// Static, so it is shared across instances; newly placed markers read it to choose Play or
    /// Pause.
    /// </summary>
    public static bool playing = true;

    public float snappingAngle = 33.3f; // how close to level a marker must be to snap

    /// <summary>
    /// Bounds for globalScale; the 0..1 slider value maps into this range through the power curve
    /// in SetGlobalScale and NormalizedScale.
    /// </summary>
    public float maximumGlobalScale = 2f;
    public float minimumGlobalScale = 0.2f;

    public Vector2Event onPlaceObjectSucceeded;
    public Vector2Event onPlaceObjectFailed;

    public UnityEngine.Events.UnityEvent onPlay;
    public UnityEngine.Events.UnityEvent onPause;
    public AssetMarkerEvent onAssetMarkerSelected;

    public UnityEngine.Events.UnityEvent onAssetMarkerUnselected;
    public UnityEngine.Events.UnityEvent onAssetMarkerUnselectedJumpToHideDrawer;
    public UnityEngine.Events.UnityEvent onAssetMarkerMoveStart;
    public FloatEvent onGlobalScaleUpdated;

    public UnityEngine.Events.UnityEvent onActorMuted;
    public UnityEngine.Events.UnityEvent onActorUnmuted;
    public UnityEngine.Events.UnityEvent onActorNoAudio;

    public UnityEngine.Events.UnityEvent onActorsExist;
    public UnityEngine.Events.UnityEvent onNoActorsExist;

    public UnityEngine.Events.UnityEvent onActorPlay;
    public UnityEngine.Events.UnityEvent onActorPause;

    /// <summary>
    /// Non-null only between FreezeScene and UnfreezeScene, and holds just the markers that were
    /// playing when frozen, so unfreezing does not start markers that were already paused.
    /// </summary>
    private List<AssetMarker> frozenAssets;

    // We keep track of global scale in case we want scale to be consistent across multiple scenes
    private float globalScale = 1f;

    private bool selectionEnabled = true;

    /// <summary>
    /// Screen-space offset from the touch to the selected marker's projected position, added back
    /// in MoveSelectedMarker so the marker does not jump to sit under the finger.
    /// </summary>
    private Vector2 fingerDownOffset = Vector2.zero;

    public bool isSelectedAssetMarker {
        get {
            return selectedAssetMarker != null;
        }
    }

    void Awake() {
        // Read once here; it decides whether placement uses depth data or the fixed fallback
        // position.
        tangoState = TangoPresentController.GetTangoState();
        instance = this;
    }

    // Use this for initialization
    void Start() {
        pointCloud = FindObjectOfType<TangoPointCloud>();

        tangoApplication = FindObjectOfType<TangoApplication>();
        tangoApplication.Register(this);

        // Raises the actors-exist or no-actors event at start, so the UI begins in step with the
        // scene.
        VerifyActorsExist();
    }

    public void DropAsset(GameObject obj) {
        // Drops at the centre of the screen, using the same asynchronous placement path as a
        // touch.
        PlaceObject(new Vector2(0.5f * Screen.width, 0.5f * Screen.height), obj);
    }

    /// <summary>
    /// Depth stays off until _GetDepth raises the rate to MAXIMUM for a placement or a floor
    /// search.
    /// </summary>
    public void OnTangoServiceConnected() {
        // we don't need the depth data anymore and turning it off saves battery
        tangoApplication.SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.DISABLED);
    }

    public void OnTangoDepthAvailable(TangoUnityDepth tangoDepth) {
        // Any depth frame ends the wait in _GetDepth; the frame itself is not read here, because
        // the point cloud holds the data.
        waitingForDepth = false;
    }

    public void OnTangoPermissions(bool permissionsGranted) { }

    public void OnTangoServiceDisconnected() { }

    public void PlaceObjectFromAssetButton(GameObject obj) {
        AssetButton button = obj.GetComponent<AssetButton>();
        // The button's transform position is used directly as a screen point.
        Vector2 screenPos = obj.transform.position;

        if (button != null) {
            AssetMarker prefab = button.assetMarker;

            // Adjust for hand
            DragAndDropHandler dragAndDrop = button.GetComponent<DragAndDropHandler>();
            if (dragAndDrop != null) {
                screenPos -= dragAndDrop.dragOffset;
            }

            if (prefab != null) {
                // The callbacks run only once the coroutine has decided; on success the dragged
                // button is destroyed before the new object is instantiated.
                PlaceObject(screenPos, prefab.gameObject, () => {
                    // On success, remove the asset button object
                    if (dragAndDrop != null) {
                        Destroy(dragAndDrop.gameObject);
                    }
                }, () => {
                    // On fail, recenter asset button object
                    if (dragAndDrop != null) {
                        dragAndDrop.Recenter();
                    }
                });
            }
        }
    }

    public void DeleteAllAssets() {
        // Recorded first because a marker destroyed below compares equal to null, which would hide
        // that a selection existed.
        bool hadSelectedActor = (selectedAssetMarker != null);
        AssetMarker[] markers = FindObjectsOfType<AssetMarker>();
        foreach(AssetMarker am in markers) {
            // DestroyImmediate rather than Destroy, so that FindObjectsOfType in VerifyActorsExist
            // no longer finds these markers in the same frame.
            DestroyImmediate(am.gameObject);
        }
        if (hadSelectedActor) {
            SetSelectedMarker(null);
        }

        VerifyActorsExist();

        // Particle systems use deferred Destroy, so they disappear at the end of the frame.
        foreach(ParticleSystem ps in FindObjectsOfType<ParticleSystem>()) {
            Destroy(ps.gameObject);
        }
    }

    public void TogglePlayAllAssets() {
        TogglePlayAllAssets(!playing);
    }

    /// <summary>
    /// Applies the state to every marker before raising onPlay or onPause, so listeners see markers
    /// that already match.
    /// </summary>
    public void TogglePlayAllAssets(bool incomingValue) {
        playing = incomingValue;
        ExecutePlayState();
        InvokePlayStateEvent();
    }

    /// <summary>
    /// Acts only on the selected marker and leaves the global playing flag unchanged.
    /// </summary>
    public void TogglePlaySelectedAsset() {
        if (selectedAssetMarker != null) {
            if (!selectedAssetMarker.IsPlaying()) {
                selectedAssetMarker.Play();
                onActorPlay.Invoke();
            } else {
                selectedAssetMarker.Pause();
                onActorPause.Invoke();
            }
        }
    }

    public void TogglePlaySelectedAsset(bool play) {
        if (selectedAssetMarker != null) {
            if (play) {
                selectedAssetMarker.Play();
                onActorPlay.Invoke();
            } else {
                selectedAssetMarker.Pause();
                onActorPause.Invoke();
            }
        }
    }

    /// <summary>
    /// Re-raises the play or pause event that matches the marker's actual state without changing
    /// it.
    /// </summary>
    public void VerifySelectedAssetPlaying() {
        if(selectedAssetMarker != null) {
            if (selectedAssetMarker.IsPlaying()) {
                onActorPlay.Invoke();
            } else {
                onActorPause.Invoke();
            }
        }
    }

    /// <summary>
    /// Expects a selected marker; SetSelectedMarker calls this path only after assigning one. A
    /// zero audio-source count takes priority, so a silent marker reports no audio whatever isMuted
    /// says.
    /// </summary>
    public void SetSelectedAssetMuted(bool isMuted) {
        int originalAudioSourceCount = 0;
        selectedAssetMarker.SetMuted(isMuted, out originalAudioSourceCount);

        if(originalAudioSourceCount == 0) {
            onActorNoAudio.Invoke();
        } else if(isMuted) {
            onActorMuted.Invoke();
        } else {
            onActorUnmuted.Invoke();
        }
    }

    public void VerifySelectedAssetMuted() {
        // Reads the current mute state and applies it again, which refreshes the UI events.
        bool isMuted = selectedAssetMarker.VerifyMuted();
        SetSelectedAssetMuted(isMuted);
    }

    void ExecutePlayState() {
        AssetMarker[] markers = FindObjectsOfType<AssetMarker>();
        foreach (AssetMarker am in markers) {
            if (playing) {
				am.Play();
			} else {
				am.Pause();
			}
        }
    }

    /// <summary>
    /// playing becomes true if any marker is playing, and the loop stops at the first one found;
    /// with no markers it becomes false.
    /// </summary>
    public void VerifyPlayState() {
        bool assetIsPlaying = false;
        AssetMarker[] markers = FindObjectsOfType<AssetMarker>();
        foreach (AssetMarker am in markers) {
            assetIsPlaying |= am.IsPlaying();
            if(assetIsPlaying) {
                break;
            }
        }
        playing = assetIsPlaying;
    }

    public void VerifyActorsExist() {
        AssetMarker[] markers = FindObjectsOfType<AssetMarker>();

        if(markers.Length > 0) {
            onActorsExist.Invoke();
        } else {
            onNoActorsExist.Invoke();
        }
    }

    public void InvokePlayStateEvent() {
        if (playing) {
			onPlay.Invoke();
		} else {
			onPause.Invoke();
		}
    }

    public void VerifyAndUpdatePlayState() {
        VerifyPlayState();
        InvokePlayStateEvent();
    }

    /// <summary>
    /// A pinch change is turned into a step on the 0..1 curve. With min 0.2 and max 2, globalScale
    /// 1 normalizes to about 0.72; a magnitude of 15 adds 0.1, giving 0.82, which SetGlobalScale
    /// maps back to about 1.31.
    /// </summary>
    public void ScaleFromTouchZoom(float incomingTouchMagnitude) { 
        float incomingScaleFactor = incomingTouchMagnitude / 150f;
        float normalizedScale = GetNormalizedGlobalScale();
        normalizedScale += incomingScaleFactor;
        normalizedScale = Mathf.Clamp(normalizedScale, 0f, 1f);
        SetGlobalScale(normalizedScale);
    }

    float GetNormalizedGlobalScale() {
        float scale = globalScale;
        scale = NormalizedScale(scale);
        return scale;
    }

    float NormalizedScale(float scale) {
        // The exponent 0.4 is the inverse of the 2.5 in SetGlobalScale, so the two functions
        // round-trip a scale value.
        scale = Mathf.Pow((scale - minimumGlobalScale) / (maximumGlobalScale - minimumGlobalScale), 0.4f);
        return scale;
    }

    /// <summary>
    /// The argument is the normalized 0..1 value, not a world scale, and the event passes it on
    /// unchanged. Only the selected marker is resized; the next placement overwrites globalScale
    /// from its distance.
    /// </summary>
    public void SetGlobalScale(float scale) {
        userSetScale = true;
        globalScale = minimumGlobalScale + Mathf.Pow(scale, 2.5f) * (maximumGlobalScale - minimumGlobalScale);
        if (selectedAssetMarker != null) {
            selectedAssetMarker.transform.localScale = Vector3.one * globalScale;
        }

        onGlobalScaleUpdated.Invoke(scale);
    }

    /// <summary>
    /// The hit collider may be on the marker itself or below it, such as a loaded mesh's, or on an
    /// object whose AssetMarkerPointer leads back to it.
    /// </summary>
    AssetMarker GetAssetMarkerFromCollider(Collider collider) {
        AssetMarker assetMarker = null;

        if(collider != null) {
            // GetComponentInParent checks the collider's own object first and then its ancestors.
            assetMarker = collider.GetComponentInParent<AssetMarker>();
            if(assetMarker == null) {
                // The pointer is looked for only on the hit collider's own object.
                AssetMarkerPointer assetMarkerPointer = collider.GetComponent<AssetMarkerPointer>();
                if(assetMarkerPointer != null) {
                    assetMarker = assetMarkerPointer.assetMarker;
                }
            }
        }

        return assetMarker;
    }

    //A stronger check, where we require you to hit the asset to select it
    public void StronglyCheckForMarkerSelection(Vector2 position) {
        // Screen positions given to this class are divided by ObdemexConsts.SCREENSIZE_DIVISOR before
        // being used with the camera.
        Ray ray = Camera.main.ScreenPointToRay(position / ObdemexConsts.SCREENSIZE_DIVISOR);
        RaycastHit hit = new RaycastHit();

        // The return value is not used; if nothing is hit, hit keeps a null collider, and the
        // check below handles that.
        Physics.Raycast(ray, out hit);
        if (hit.collider != null) {
            AssetMarker assetMarker = GetAssetMarkerFromCollider(hit.collider);
            if (assetMarker) {
                SetSelectedMarker(assetMarker);
                // Chooses move or rotate depending on whether the press landed on the marker's own
                // collider object.
                SetSelectedControlState(position);
            } else {
                ClearSelectedMarkerShowDrawer();
            }
        } else {
            ClearSelectedMarkerShowDrawer();
        }
    }

    //A weaker check, where we only require you to touch near an asset to slightly elect it (particularly on mobile)
    public void WeaklyCheckForMarkerSelection(Vector2 position) {
        // Unlike the strong check, a miss keeps the current selection rather than clearing it.
        Ray ray = Camera.main.ScreenPointToRay(position / ObdemexConsts.SCREENSIZE_DIVISOR);
        RaycastHit hit = new RaycastHit();

        Physics.Raycast(ray, out hit);
        if (hit.collider != null) {
            AssetMarker assetMarker = GetAssetMarkerFromCollider(hit.collider);
            if (assetMarker != null) {
                SetSelectedMarker(assetMarker);
            }
        } 
 
        // Runs even when nothing new was hit, so it applies to a marker that was already selected.
        SetSelectedControlState(position);
    }

    public void SetSelectedControlState(Vector2 position) {
        if (selectedAssetMarker != null) {
            Ray ray = Camera.main.ScreenPointToRay(position / ObdemexConsts.SCREENSIZE_DIVISOR);
            RaycastHit hit = new RaycastHit();
            bool hitRingMarker = false;
            // Only colliders on colliderObject itself are tested, not those on its children.
            Collider[] colliders = selectedAssetMarker.colliderObject.GetComponents<Collider>();

            foreach(Collider collider in colliders) {
                // Collider.Raycast tests this one collider alone, out to 1000 units, so other
                // scene objects cannot block it.
                bool intersectedCollider = collider.Raycast(ray, out hit, 1000f);
                hitRingMarker |= intersectedCollider;
                if(hitRingMarker) {
                    break;
                }
            }

            // The mode is chosen only from NONE, so it holds for the whole gesture until
            // ResetSelectedMarkerControlState returns it to NONE.
            if (selectedAssetMarker.controlState == AssetMarker.ControlState.NONE) {
                if (hitRingMarker) {
                    selectedAssetMarker.controlState = AssetMarker.ControlState.MOVE_HORIZONTAL;
                } else {
                    selectedAssetMarker.controlState = AssetMarker.ControlState.ROTATE;
                }
            }
        }
    }

    public void ClearSelectedMarker() {
        SetSelectedMarker(null);
    }

    /// <summary>
    /// Unlike SetSelectedMarker(null), this always raises onAssetMarkerUnselected and pops any
    /// DeselectMarker entries from the top of the back stack.
    /// </summary>
    public void ClearSelectedMarkerShowDrawer() {
        if(selectedAssetMarker != null) {
            selectedAssetMarker.SetSelected(false);
        }
        selectedAssetMarker = null;
        onAssetMarkerUnselected.Invoke();

        OldBackButtonManager.ClearFromBackStack("DeselectMarker");
    }

    public void SetSelectedMarker(AssetMarker assetMarker) {
        // SetSelected is toggled only when the selection changes, so selecting the current marker
        // again does not call it.
        if (assetMarker != selectedAssetMarker) {
            if (assetMarker != null) {
                assetMarker.SetSelected(true);
            }
            if (selectedAssetMarker != null) {
                selectedAssetMarker.SetSelected(false);
            }
        }

        // Whether a marker was selected before this call decides which unselect event fires below.
        bool alreadySelectedMarker = selectedAssetMarker != null;

        selectedAssetMarker = assetMarker;
        if (selectedAssetMarker == null) {
            if(alreadySelectedMarker) {
                onAssetMarkerUnselectedJumpToHideDrawer.Invoke();
            } else {
                onAssetMarkerUnselected.Invoke();
            }
        } else {
            // Normalize scale and update the slider
            var normalizedScale = NormalizedScale(selectedAssetMarker.gameObject.transform.localScale.x);
            // A round trip: localScale.x 1.31 normalizes to about 0.82 and maps back to 1.31, so
            // the marker keeps its size while globalScale and the slider take its value.
            SetGlobalScale(normalizedScale);
            VerifySelectedAssetMuted();

            onAssetMarkerSelected.Invoke(selectedAssetMarker);
        }

        if (selectedAssetMarker != null) {
            // Carries the last value given to SetSelectionEnabled over to a newly selected marker.
            selectedAssetMarker.SetSelectionEnabled(selectionEnabled);
        }
    }

    public void ReceiveLongPress() {
        if (selectedAssetMarker != null) {
            // A short vibration confirms the mode switch; it only happens when a marker is
            // selected.
            AndroidUtils.Vibrate(30);
            // ROTATE switches to MOVE_HORIZONTAL; both NONE and MOVE_HORIZONTAL switch to ROTATE.
            if (selectedAssetMarker.controlState == AssetMarker.ControlState.ROTATE) {
                selectedAssetMarker.controlState = AssetMarker.ControlState.MOVE_HORIZONTAL;
                onAssetMarkerMoveStart.Invoke();
            } else {
                selectedAssetMarker.controlState = AssetMarker.ControlState.ROTATE;
            }
        }
    }

    public void ResetSelectedMarkerControlState() {
        if (selectedAssetMarker != null) {
            selectedAssetMarker.controlState = AssetMarker.ControlState.NONE;
        }
    }

    public void DragSelectedMarker(Touch touch) {
		if (selectedAssetMarker != null) {
			if (selectedAssetMarker.controlState == AssetMarker.ControlState.ROTATE) {
				// The horizontal delta is multiplied by 10, then RotateSelectedMarker negates it
				// and divides by 2.5. A 3-pixel drag to the right turns the marker -12 degrees
				// about world Y.
				RotateSelectedMarker(touch.deltaPosition.x * 10.0f);
			} 
            else if(selectedAssetMarker.controlState == AssetMarker.ControlState.MOVE_HORIZONTAL) {
                MoveSelectedMarker(touch);
            }
        } 
    }

	public void MoveSelectedMarker(Touch touch) {
		if(selectedAssetMarker != null) {
            // The touch is scaled first and the finger offset added after, because SetFingerOffset
            // computes that offset in the scaled space.
            Vector2 position = touch.position / ObdemexConsts.SCREENSIZE_DIVISOR + fingerDownOffset;

            //Move along a plane horizontal to the camera
            Ray ray = Camera.main.ScreenPointToRay(position);

            //adjacent/hypotenuse, cos
            //opposite/hypotenuse, sin
            float opposite = ray.origin.y - selectedAssetMarker.transform.position.y;
            // hypotenuse is how far the ray drops per unit of length, so the multiplier is the
            // length along the ray at which it reaches the marker's current height. With the
            // camera at y 1.5, the marker at y 0 and a drop of 0.5 per unit, the multiplier is 3,
            // and the marker slides at a constant height.
            float hypotenuse = ray.origin.y - ray.GetPoint(1).y;
            float hypotenuseMultiplier = opposite / hypotenuse;

            selectedAssetMarker.transform.position = ray.GetPoint(hypotenuseMultiplier);
        }
    }

    public void MoveSelectedMarkerVertical(Vector2 movementAmount) {
        if(selectedAssetMarker != null) {
            // Scaled by Time.deltaTime so that movementAmount.y acts as a rate per second.
            selectedAssetMarker.SetHeight(selectedAssetMarker.verticalPosition + movementAmount.y * Time.deltaTime);
        }
    }

    public void RotateSelectedMarker(float rotation) {
        rotation *= -1;
        rotation /= 2.5f;

        if (selectedAssetMarker != null) {
            selectedAssetMarker.transform.Rotate(0f, rotation, 0f, Space.World);
        }
    }

    public void DeleteSelectedMarker() {
        if (selectedAssetMarker != null) {
            // DestroyImmediate makes the destroyed marker compare equal to null at once.
            // SetSelectedMarker(null) then sees no prior selection and raises
            // onAssetMarkerUnselected, and VerifyActorsExist no longer counts the marker.
            DestroyImmediate(selectedAssetMarker.gameObject);
        }
        SetSelectedMarker(null);
        VerifyActorsExist();
    }

    public void PlaceObject(Vector2 position, GameObject obj, Action callback = null, Action onFail = null) {
        // Returns before the object exists; the result arrives later through the events and
        // callbacks.
        StartCoroutine(_PlaceObject(position, obj, callback, onFail));
    }

    public void FindFloor() {
        // With repeatForFloor, _GetDepth starts a new search after each depth frame until a floor
        // is found, but only while Tango is present.
        StartCoroutine(_GetDepth(repeatForFloor: true));
    }

    /// <summary>
    /// Floor height cached from the point cloud, used by _PlaceObject when no plane is found under
    /// the touch.
    /// </summary>
    bool floorFound;
    float floorY;
    private TangoPresentController.TangoState tangoState;

    IEnumerator _GetDepth(bool repeatForFloor = false) {
        waitingForDepth = true;
        // Takes any floor that is already known before waiting for fresh depth.
        if (pointCloud.m_floorFound) {
            floorY = pointCloud.m_floorPlaneY;
            floorFound = true;
        }

        pointCloud.FindFloor();

        // enable depth processing (processing depth is computationally expensive, that's why it's turned off by default)
        tangoApplication.SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.MAXIMUM);

        // wait until depth data has arrived
        while (waitingForDepth) {
            // Waits one frame per loop until OnTangoDepthAvailable clears the flag.
            yield return null;
        }

        if (pointCloud.m_floorFound) {
            floorY = pointCloud.m_floorPlaneY;
            floorFound = true;
        } else if (repeatForFloor & tangoState == TangoPresentController.TangoState.Present) {
            FindFloor();
        }
    }

    IEnumerator _PlaceObject(Vector2 touchPosition, GameObject obj, Action onSuccess, Action onFail) {
        // Find out where the position under the touch is in the the world
        Vector3 position = Vector3.one;
        Vector3 up = Vector3.up;
        bool positionFound = false;

        if (tangoState == TangoPresentController.TangoState.Present) {
            Vector3 localTouchPosition = touchPosition / ObdemexConsts.SCREENSIZE_DIVISOR;

            // update depth
            var depthRoutine = _GetDepth(false);
            // Steps the nested enumerator by hand and passes on its yields, so placement waits
            // within this coroutine until depth has arrived.
            while(depthRoutine.MoveNext()) {
                yield return depthRoutine.Current;
            }

            // we are using the Tango depth API directly. point cloud will not work if no data has been collected
            // from the depth sensor.
            Plane plane;
            // On success, FindPlane fills position with the hit point and plane with the surface
            // under the touch.
            bool foundPlane = pointCloud.FindPlane(Camera.main, localTouchPosition, out position, out plane);
            if (!foundPlane) {
                // probably no data from depth sensor
                // try to place at the floor
                if (floorFound) {
                    Ray ray = Camera.main.ScreenPointToRay(localTouchPosition);
                    float opposite = ray.origin.y - floorY;
                    float hypotenuse = ray.origin.y - ray.GetPoint(1).y;
                    float hypotenuseMultiplier = opposite / hypotenuse;
                    // The ray must reach the floor in front of the camera and within 50 units. A
                    // camera 1.4 above the floor with a ray dropping 0.1 per unit gives 14, which
                    // is accepted; an upward ray gives a negative value, and placement fails.
                    if (hypotenuseMultiplier > 0f && hypotenuseMultiplier < 50f) {
                        position = ray.GetPoint(hypotenuseMultiplier);
                        positionFound = true;
                    }
                }
            } else {
                // if the plane is found, align the object with the plane
                up = plane.normal;
                positionFound = true;
            }
        } else {
            // should only be in editor
            position = Camera.main.transform.position + Vector3.forward * 2 - Vector3.up;
            positionFound = true;
        }

        if (positionFound) {
            // The success event and callback fire before the object is instantiated.
            onPlaceObjectSucceeded.Invoke(touchPosition);

            if (onSuccess != null) {
                onSuccess();
            }

            _InstantiatePlacedObject(obj , position, up);
        } else {
            onPlaceObjectFailed.Invoke(touchPosition);

            if (onFail != null) {
                onFail();
            }
        }
    }

    void _InstantiatePlacedObject(GameObject obj, Vector3 position, Vector3 up) {
        // Scale grows with distance: 3 units away gives 1, 0.3 units gives 0.1, clamped to 0.2,
        // and 9 units gives 3, clamped to 2.
        globalScale = Mathf.Clamp(Vector3.Distance(position, Camera.main.transform.position) / 3f, minimumGlobalScale, maximumGlobalScale);

        // Instantiate Object
        Vector3 atRight;

        // When up and the camera's forward are nearly opposite, their cross product is almost
        // zero, so the camera's right vector is used instead.
        if (Vector3.Angle(up, Camera.main.transform.forward) < 175f) {
            Vector3 towardsCam = Vector3.Cross(up,       Camera.main.transform.forward).normalized;  // vector towards camera (horizontally)
            atRight = Vector3.Cross(towardsCam, up).normalized;                                      // vector pointing right from the object pov
        } else {
            atRight = Vector3.Cross(up, Camera.main.transform.right);
        }

        // NOTE: Quaternion.LookAt uses its forward vector as the 3rd parameter and its up vector as the 2nd parameter
        GameObject newObject = Instantiate(obj, position, Quaternion.LookRotation(-atRight, up));
        newObject.SetActive(true);
        // Detaching keeps the new object at the scene root, whatever the prefab's parent.
        newObject.transform.SetParent(null);
        newObject.transform.localScale = Vector3.one * globalScale;
        newObject.transform.position = position;

        float angleOffVertical = Vector3.Angle(newObject.transform.up, Vector3.up);

        // Surfaces tilted less than snappingAngle from level keep only their yaw, so the object
        // stands upright. A 20 degree slope is levelled, while a wall at 90 degrees keeps the
        // plane's orientation.
        if (angleOffVertical < snappingAngle) {
            newObject.transform.eulerAngles = new Vector3(0f, newObject.transform.eulerAngles.y, 0f);
        }

        AssetMarker assetMarker = newObject.GetComponent<AssetMarker>();
        if(assetMarker != null) {
            // New markers follow the global play state rather than the prefab's own.
            if(playing) {
                assetMarker.Play();
            } else {
                assetMarker.Pause();
            }
        }

        VerifyActorsExist();

        // Selecting the new marker syncs globalScale and the slider to its distance-based size; a
        // prefab without an AssetMarker passes null and clears the selection.
        SetSelectedMarker(assetMarker);
    }

    /// <summary>
    /// Draws the touch ray as a line from 0.5 to 100 units along it, reusing this object's
    /// LineRenderer or adding one.
    /// </summary>
    void _PlaceObjectDebugRay(Vector2 position) {
        Log.e("POSITION", string.Empty + position);
        Camera cam = Camera.main;
        Ray ray = cam.ScreenPointToRay(position / ObdemexConsts.SCREENSIZE_DIVISOR);
        ray.direction = ray.direction;

        LineRenderer lineRenderer = this.gameObject.GetComponent<LineRenderer>();
        if (lineRenderer == null) {
            lineRenderer = this.gameObject.AddComponent<LineRenderer>();
        }

        lineRenderer.material = new Material(Shader.Find("Mobile/Particles/Additive"));
        lineRenderer.material.color = Color.white;
        lineRenderer.useWorldSpace = true;
        lineRenderer.SetWidth(0.01f, 0.01f);
        lineRenderer.SetPositions(new Vector3[] { ray.GetPoint(0.5f), ray.GetPoint(100) });
        lineRenderer.SetColors(Color.red, Color.white);
    }

    public void HighlightCurrentMarker() {
        // Cancels any pending timed removal, so it cannot clear the highlight gained here.
        if (selectedAssetHighlightCooldown != null) {
            StopCoroutine(selectedAssetHighlightCooldown);
        }

        if (selectedAssetMarker != null) {
            selectedAssetMarker.GainHighlight();
        }
    }

    public void RemoveCurrentMarkerHighlight() {
        if (selectedAssetHighlightCooldown != null) {
            StopCoroutine(selectedAssetHighlightCooldown);
        }

        if (selectedAssetMarker != null) {
            selectedAssetMarker.LoseHighlight();
        }
    }

    void RemoveCurrentMarkerHighlight(float seconds) {
        // The handle is stored so the highlight methods can cancel this removal.
        selectedAssetHighlightCooldown = StartCoroutine(_RemoveCurrentMarkerHighlight(seconds));
    }

    IEnumerator _RemoveCurrentMarkerHighlight(float seconds) {
        if (selectedAssetHighlightCooldown != null) {
            StopCoroutine(selectedAssetHighlightCooldown);
        }

        // After the wait, the highlight is removed from whichever marker is selected at that
        // moment.
        yield return new WaitForSeconds(seconds);
        if (selectedAssetMarker != null) {
            selectedAssetMarker.LoseHighlight();
        }
    }

    /// <summary>
    /// Applies to every existing marker and remembers the value for markers selected later.
    /// </summary>
    public void SetSelectionEnabled(bool visible) {
        AssetMarker[] markers = FindObjectsOfType<AssetMarker>();

        foreach (AssetMarker marker in markers) {
            marker.SetSelectionEnabled(visible);
        }

        this.selectionEnabled = visible;
    }

    public void FreezeScene() {
        // A second freeze while already frozen is ignored, which keeps the original list.
        if (frozenAssets != null) { return; }

        frozenAssets = new List<AssetMarker>();

        AssetMarker[] markers = FindObjectsOfType<AssetMarker>();

        foreach(AssetMarker marker in markers) {
            if(!marker.IsPlaying()) { continue; }

            frozenAssets.Add(marker);
            marker.Pause();
        }
    }

    public void UnfreezeScene() {
        if (frozenAssets == null) { return; }

        foreach (AssetMarker marker in frozenAssets) {
            marker.Play();
        }

        frozenAssets.Clear();
        // Null marks the scene as unfrozen, so FreezeScene can run again.
        frozenAssets = null;
    }

    public int GetAssetMarkerCount() {
        AssetMarker[] markers = FindObjectsOfType<AssetMarker>();
        if(markers != null) {
            return markers.Length;
        }
        return 0;
    }

    public void SetFingerOffset(Vector2 offset) {
        if(selectedAssetMarker != null) {
            offset /= ObdemexConsts.SCREENSIZE_DIVISOR;

            // Marker screen position minus the scaled touch position. For a marker at (400, 300)
            // and a touch at (380, 310) the offset is (20, -10), which MoveSelectedMarker adds
            // back so the ray passes through the marker.
            fingerDownOffset = (Vector2)Camera.main.WorldToScreenPoint(selectedAssetMarker.transform.position) - offset;
        }
    }

    public void ClearFingerOffset() {
        fingerDownOffset = Vector2.zero;
    }
}
