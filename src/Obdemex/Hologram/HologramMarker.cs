/*
 * Scene component that owns one hologram instance and passes playback, mute, scale and height
 * changes on to it, keeping its own copy for reads. BuildHologram must run before any setter or
 * BuildMenu, because each of them dereferences the stored instance. Capture notifications show or
 * hide the selection renderers, and a static flag shared by all markers lets a marker started
 * mid-capture begin hidden. Selection and control-state changes are announced through UnityEvents
 * configured on the component.
 */
using UnityEngine;
using UnityEngine.Events;

using Obdemex.Core;
using Obdemex.Capture;

namespace Obdemex.Hologram {
	/// <summary>
	/// Hologram marker.
	/// </summary>
	public class HologramMarker : MonoBehaviour {



		/// <summary>
		/// The control state.
		/// </summary>
		public enum ControlState{
			NONE,
			ZOOMING,
			READY_TO_ROTATE,
			ROTATE,
			MOVE_HORIZONTAL,
			MOVE_VERTICAL
		}

		#region Public fields

		/// <summary>
		/// Changed only through SetControlState, which also fires the event for the new state.
		/// </summary>
		protected ControlState _controlState;

		public GameObject moveHitbox;

		public Renderer[] selectionRenderers;

		//these are for centralised configurtaion of add on scripts
		public UnityEvent onSelected;
		public UnityEvent onDeselected;
		public UnityEvent onDestroyed;

		public UnityEvent onRotateControlState;
		public UnityEvent onMoveVerticalControlState;

		public UnityEvent onScaleSizeControlState;
		public UnityEvent onOtherControlState;

		public Material material;

		#endregion

		#region Private fields

		protected Hologram _hologram;
		protected bool _playing = true;
		protected bool _muted;
		protected bool _selected = false;
		protected float _scale;
		protected float _floatingHeight;

		/// <summary>
		/// Filled lazily by the shadow property below.
		/// </summary>
		private EVDELIA.ActorProjectorShadow _shadow;

		#endregion

		#region Properties

		public Hologram hologram {
			get {
				return _hologram;
			}
		}

		/// <summary>
		/// Static, so every marker shares it. Start applies it, so a marker created during a
		/// recording or image capture starts with its selection hidden.
		/// </summary>
		protected static bool globalSelectionVisible = true;

		internal EVDELIA.ActorProjectorShadow shadow{
			get {
				if (_shadow == null) {
					// The child search repeats on each access until something is found, then the
					// result is cached.
					_shadow = GetComponentInChildren<EVDELIA.ActorProjectorShadow>();
				}
				return _shadow;
			}
		}

		public bool playing {
			get {
				return _playing;
			}
		}

		public bool muted {
			get {
				return _muted;
			}
		}

		public bool hasAudio {
			get {
				// Searches the children on every call rather than caching, so audio sources added
				// later are counted.
				return GetComponentsInChildren<AudioSource>().Length > 0;
			}
		}

		public bool selected {
			get {
				return _selected;
			}
		}

		public float scale {
			get {
				return _scale;
			}
		}

		public float floatingHeight {
			get {
				return _floatingHeight;
			}
		}

		#endregion

		protected void Awake() {
			// The start of a recording or image capture hides the selection renderers and the end
			// shows them again. OnDestroy deregisters the same four pairs.
			NotificationManager.Register(Capture.CaptureManager.RECORDING_STARTED, HideSelection);
			NotificationManager.Register(Capture.CaptureManager.RECORDING_STOPPED, ShowSelection);
			NotificationManager.Register(Capture.CaptureManager.IMAGE_CAPTURE_STARTED, HideSelection);
			NotificationManager.Register(Capture.CaptureManager.IMAGE_CAPTURE_STOPPED, ShowSelection);
		}

		protected void OnDestroy() {
			NotificationManager.Deregister(Capture.CaptureManager.RECORDING_STARTED, HideSelection);
			NotificationManager.Deregister(Capture.CaptureManager.RECORDING_STOPPED, ShowSelection);
			NotificationManager.Deregister(Capture.CaptureManager.IMAGE_CAPTURE_STARTED, HideSelection);
			NotificationManager.Deregister(Capture.CaptureManager.IMAGE_CAPTURE_STOPPED, ShowSelection);
		}

		protected void Start() {
			SetSelectionVisible(globalSelectionVisible);
		}
			

		protected void ShowSelection() {
			globalSelectionVisible = true;
			SetSelectionVisible(true);
		}

		protected void HideSelection() {
			globalSelectionVisible = false;
			SetSelectionVisible(false);
		}

		/// <summary>
		/// Sets the selection visible.
		/// </summary>
		/// <param name="visible">If set to <c>true</c> visible.</param>
		protected void SetSelectionVisible(bool visible) {
			// A null array or null entries are skipped, so a marker with no selection renderers is
			// left unchanged.
			if (selectionRenderers == null) {
				return;
			}
			foreach (Renderer r in selectionRenderers) {
				if (r == null) {
					continue;
				}
				r.enabled = visible;
			}
		}

		#region Hologram varibles

		public void SetPlaying (bool playing) {
			_playing = playing;
			_hologram.SetPlaying(_playing);
		}

		public void SetMuted(bool muted) {
			_muted = muted;
			_hologram.SetMuted(_muted);
		}

		public void SetScale(float scale) {
			_scale = scale;
			_hologram.SetScale(_scale);
			// Scale is uniform, so 2 gives a localScale of (2, 2, 2). The stored height is then
			// sent again so the hologram can reapply it after scaling.
			transform.localScale = Vector3.one * _scale;
			SetHeight(_floatingHeight);
		}

		public void SetSelected(bool selected) {
			_selected = selected;

			if (_selected){
				onSelected.Invoke();
			}else{
				onDeselected.Invoke();
			}
		}

		public void SetHeight(float height) {
			_floatingHeight = height;
			_hologram.SetHeight(height);


		}

		#endregion

		#region Selection

		public void SetSelectionMaterial(Color color){
			// Creates a new material on every call and replaces the field. Emission is 15% of the
			// colour, alpha included, so (1, 0.5, 0, 1) gives (0.15, 0.075, 0, 0.15).
			material = new Material (Shader.Find ("Standard"));
			material.EnableKeyword ("_EMISSION");
			material.color = color;
			material.SetColor ("_EmissionColor", color * 0.15f);
			foreach (Renderer r in selectionRenderers) {
                r.material = material;
			}


		}
		
		#endregion

		#region Hologram

		/// <summary>
		/// Builds the hologram instance for this marker.
		/// </summary>
		internal void BuildHologram(Hologram hologram) {
			// Stores the per-marker instance that the passed hologram returns, not the passed
			// hologram itself.
			_hologram = hologram.Instantiate(this);
		}

		//builds the menu from the hologram
		public virtual void BuildMenu(RectTransform menu) {
			_hologram.BuildMenu(menu);
		}

		#endregion

		#region Control State Management

		public void SetControlState(ControlState controlState)
		{
			_controlState = controlState;

			//handles callbacks for each type of control state
			switch(_controlState){
				case ControlState.ROTATE: onRotateControlState.Invoke(); break;
				case ControlState.ZOOMING: onScaleSizeControlState.Invoke(); break;
				case ControlState.MOVE_VERTICAL: onMoveVerticalControlState.Invoke(); break;
				// NONE, READY_TO_ROTATE and MOVE_HORIZONTAL all reach this shared event.
				default:	onOtherControlState.Invoke(); break;
			}

		}

		public ControlState GetControlState()
		{
			return _controlState;
		}

		#endregion






	}
}
