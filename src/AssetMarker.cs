/*
 * Controls one placed asset. It fans play, pause, mute and looping out to every AudioSource and
 * EvdeliaActor beneath it, and keeps selection, highlight and control state as flags that fire
 * UnityEvents. AssetActionButton and AssetActionMenu read and write selectedAction and
 * verticalPosition. SetHeight clamps the height and passes it to the one selected AssetAction,
 * chosen by that index. SetSelectionMaterial builds an emissive material and hands it out through
 * onMaterialLoaded.
 */
using System.Collections.Generic;
using UnityEngine;
using EVDELIA;

public class AssetMarker : MonoBehaviour {

	public enum ControlState : int {
		NONE = 0, ROTATE = 1, MOVE_HORIZONTAL = 2
	}

	private ControlState _controlState;



	/// <summary>
	/// Cached by IsPlaying, Play and Pause; IsPlaying recomputes it on every call.
	/// </summary>
	private bool isPlaying = true;
	public int selectedAction;
	public float verticalPosition;

	public Material material;

	private bool isMuted;

	private bool isSelected;
	private bool isSelectionEnabled = true;

	public GameObject colliderObject;

	public UnityEngine.Events.UnityEvent onSelected;
	public UnityEngine.Events.UnityEvent onUnselected;

	public UnityEngine.Events.UnityEvent onGainHighlight;
	public UnityEngine.Events.UnityEvent onLoseHighlight;


	/// <summary>
	/// Each assignment fires onControlStateChange with the enum's int value, even when the value
	/// does not change.
	/// </summary>
	public ControlState controlState {
		get {
			return this._controlState;
		}
		set {
			this._controlState = value;
			this.onControlStateChange.Invoke((int)this._controlState);
		}
	}

	public IntEvent onControlStateChange;

	public MaterialEvent onMaterialLoaded;

    /// <summary>
    /// Re-enabling reapplies looping to any actors now present and refires the selection events for
    /// the stored state.
    /// </summary>
    void OnEnable(){
		this.SetLooping();
		this.SetSelected(this.isSelected);
	}

	public void BuildScenes() {
		// The default overload skips inactive children, so only active actions get a fresh empty
		// scene object.
		AssetAction[] assetActions = this.GetComponentsInChildren<AssetAction>();

		foreach (AssetAction action in assetActions) {
			SceneDescriptor sceneDescriptor = SceneDescriptor.GetSceneDescriptor(action.sceneDescriptorKey);

			action.sceneObject = new GameObject();
			action.sceneObject.transform.SetParent(action.transform);
			action.sceneObject.transform.localPosition = Vector3.zero;
			action.sceneObject.transform.localEulerAngles = Vector3.zero;
			action.sceneObject.transform.localScale = Vector3.one;
		}
	}

	public void GetCurrentSceneNamesAndPoses(out List<string> nameList, out List<string> poseList){
		nameList = new List<string>();
		poseList = new List<string>();
		
		AssetAction[] assetActions = this.GetComponentsInChildren<AssetAction>();

		// The two lists line up by position: entry i of each describes the same action.
		foreach (AssetAction action in assetActions) {
			SceneDescriptor sceneDescriptor = SceneDescriptor.GetSceneDescriptor(action.sceneDescriptorKey);

			string assetName = action.assetName;
			string sceneDescription = sceneDescriptor.description;
			nameList.Add(assetName);
			poseList.Add(sceneDescription);
		}
	}

    public void LogCurrentScene(string category, string action) {
		AssetAction[] assetActions = this.GetComponentsInChildren<AssetAction>();

		foreach (AssetAction assetAction in assetActions) {
			SceneDescriptor sceneDescriptor = SceneDescriptor.GetSceneDescriptor(assetAction.sceneDescriptorKey);

			string assetName = assetAction.assetName;
			string sceneDescription = sceneDescriptor.description;
		}
	}

	public void Play() {
		AudioSource[] audioSources = this.GetComponentsInChildren<AudioSource>();

		foreach (AudioSource audioSource in audioSources) {
			audioSource.Play();
		}

		EvdeliaActor[] evdeliaActors = this.GetComponentsInChildren<EvdeliaActor>();

		foreach (EvdeliaActor evdeliaActor in evdeliaActors) {
			if (evdeliaActor.evdeliaAsset != null) {
				evdeliaActor.evdeliaAsset.Play();
			}
		}

		isPlaying = true;
	}

	public void Pause() {
		AudioSource[] audioSources = this.GetComponentsInChildren<AudioSource>();

		foreach (AudioSource audioSource in audioSources) {
			audioSource.Pause();
		}

		EvdeliaActor[] evdeliaActors = this.GetComponentsInChildren<EvdeliaActor>();

		foreach (EvdeliaActor evdeliaActor in evdeliaActors) {
			if (evdeliaActor.evdeliaAsset != null) {
				evdeliaActor.evdeliaAsset.Pause();
			}
		}

		isPlaying = false;
	}

	/// <summary>
	/// Wrapper for callers that do not need the count of affected sources.
	/// </summary>
	public void SetMuted(bool muted) {
		int audioSourceCount = 0;
		this.SetMuted(muted, out audioSourceCount);
	}

	public void SetMuted(bool muted, out int audioSourceCount) {
		AudioSource[] audioSources = this.GetComponentsInChildren<AudioSource>();

		foreach (AudioSource audioSource in audioSources) {
			audioSource.mute = muted;
		}

		this.isMuted = muted;
		// Reports how many sources were muted or unmuted. Zero means none exist yet, though
		// isMuted is still stored.
		audioSourceCount = audioSources.Length;
	}

	public bool VerifyMuted() {
		AudioSource[] audioSources = this.GetComponentsInChildren<AudioSource>();

		// Reapplies the stored state to whatever sources exist now, including ones added after
		// SetMuted.
		foreach (AudioSource audioSource in audioSources) {
			audioSource.mute = this.isMuted;
		}

		return this.isMuted;
	}

	public void SetLooping() {
		EvdeliaActor[] evdeliaActors = this.GetComponentsInChildren<EvdeliaActor>();

		foreach (EvdeliaActor evdeliaActor in evdeliaActors) {
			if (evdeliaActor.evdeliaAsset != null) {
				evdeliaActor.evdeliaAsset.SetLooping(true);
			}
		}
	}

	public bool IsPlaying() {
		// Starts true and ANDs in each actor's state, so any paused actor gives false. With no
		// actors, or only ones without an asset, it returns true.
		isPlaying = true;
		EvdeliaActor[] evdeliaActors = this.GetComponentsInChildren<EvdeliaActor>();

		foreach (EvdeliaActor evdeliaActor in evdeliaActors) {
			if (evdeliaActor.evdeliaAsset != null) {
				isPlaying &= evdeliaActor.evdeliaAsset.IsPlaying();
			}
		}

		return isPlaying;
	}

	public void SetSelected(bool selectedIn){
		this.isSelected = selectedIn;
		
		// onSelected fires only if the marker is selected and selection is enabled. Every other
		// case fires onUnselected.
		if (this.isSelected && this.isSelectionEnabled){
			this.onSelected.Invoke();
		}
		else {
			this.onUnselected.Invoke();
		}
	}

	public void GainHighlight(){
		this.onGainHighlight.Invoke();
	}

	public void LoseHighlight(){
		this.onLoseHighlight.Invoke();
	}

	public void SetSelectionEnabled(bool selectionEnabled){
		// This is true exactly when the flag flips, and only then are the selection events refired
		// with the new flag.
		bool changed = (!this.isSelectionEnabled && selectionEnabled) || (this.isSelectionEnabled && !selectionEnabled);

		this.isSelectionEnabled = selectionEnabled;

		if (changed){
			this.SetSelected(this.isSelected);
		}
	}

	public void SetHeight(float heightIn){
		this.verticalPosition = heightIn;

		// Clamped to 0–3: for example, 4.2 becomes 3 and -1 becomes 0. The clamped value is what
		// is stored and passed on.
		if (this.verticalPosition < 0.0f) {
			this.verticalPosition = 0.0f;
		}

		if (this.verticalPosition > 3.0f) {
			this.verticalPosition = 3.0f;
		}

		AssetAction[] assetActions = this.GetComponentsInChildren<AssetAction>(true);
		// selectedAction indexes all AssetAction children in hierarchy order, inactive ones
		// included, as AssetActionButton counts it; out of range throws IndexOutOfRangeException.
		AssetAction selectedAction = assetActions[this.selectedAction];
		selectedAction.SetHeight(this.verticalPosition);

		ActorProjectorShadow[] projectors = this.GetComponentsInChildren<ActorProjectorShadow>();

		foreach (ActorProjectorShadow projector in projectors) {
			
		}
	}

	public void SetSelectionMaterial(Color color) {
		
		// Shader.Find only finds shaders included in the build.
		this.material = new Material(Shader.Find("Standard"));
		this.material.EnableKeyword("_EMISSION");
		this.material.color = color;
		// Emission is the colour at 65%. Color multiplication also scales alpha, so (1, 0.5, 0, 1)
		// gives (0.65, 0.325, 0, 0.65).
		this.material.SetColor("_EmissionColor", color * 0.65f);

		this.onMaterialLoaded.Invoke(this.material);
	}
}
