/*
 * Drives one menu entry for an AssetAction: it sets the entry's label, tint and progress through
 * UnityEvents, and builds or tears down the action's scene object as selection changes. Clicked
 * runs a fixed sequence: it deselects every sibling button and pauses each one's action, selects
 * this button, stores its position as the marker's selectedAction, then reapplies the marker's
 * height and earlier play state. Update reports progress only while actor is set;
 * SetSelected(true) and SetExistingSelected set it, and deselecting clears it.
 */
using UnityEngine;
using EVDELIA;

/// <summary>
/// Menu button for one AssetAction. While its action is selected it reports the EvdeliaActor's playback
/// progress each frame.
/// </summary>
public class AssetActionButton : MonoBehaviour {
	public AssetAction assetAction;

	public UnityEngine.UI.Graphic background;
	public UnityEngine.UI.RawImage thumbnail;

	public UnityEngine.Events.UnityEvent onSelected;
	public UnityEngine.Events.UnityEvent onUnselected;

	public StringEvent onUpdateSceneName;
	public ColorEvent onUpdateColor;
	public FloatEvent onUpdateProgress;

	/// <summary>
	/// Set only while this button is selected; while it is null, Update skips progress reporting.
	/// </summary>
	private EvdeliaActor actor;

	void Start() {
		this.onUpdateProgress.Invoke(0.0f);
	}

	void Update() {
		if (this.actor != null) {
			float current = this.actor.evdeliaAsset.GetCurrentTime();
			float duration = this.actor.evdeliaAsset.GetDuration();

			// Progress is the fraction of the asset's length already played. For example, 3 s into
			// a 12 s asset gives 0.25.
			this.onUpdateProgress.Invoke(current / duration);
		}
	}

	public void UpdateSceneName() {
		string name = SceneDescriptor.GetSceneDescriptor(this.assetAction.sceneDescriptorKey).description;
		this.onUpdateSceneName.Invoke(name);
	}

	public void UpdateColor(Color color) {
		// Color is a struct, so only this copy gets alpha 0.5 and the caller's value is unchanged.
		color.a = 0.5f;
		this.onUpdateColor.Invoke(color);
	}

	public void SetSelected(bool selected) {
		// With no action bound, the button still reports itself unselected, so listeners see a
		// consistent state.
		if (this.assetAction == null) {
			this.actor = null;
			this.onUnselected.Invoke();
			return;
		}

		Destroy(this.assetAction.sceneObject);

		if (selected) {
			this.assetAction.gameObject.SetActive(true);

			SceneDescriptor sceneDescriptor = SceneDescriptor.GetSceneDescriptor(this.assetAction.sceneDescriptorKey);

			// The new empty child has an identity local transform, so it sits exactly on the
			// action's own transform.
			this.assetAction.sceneObject = new GameObject();
			this.assetAction.sceneObject.transform.SetParent(this.assetAction.transform);
			this.assetAction.sceneObject.transform.localPosition = Vector3.zero;
			this.assetAction.sceneObject.transform.localEulerAngles = Vector3.zero;
			this.assetAction.sceneObject.transform.localScale = Vector3.one;

			this.actor = this.assetAction.sceneObject.GetComponentInChildren<EvdeliaActor>();

			this.onSelected.Invoke();
		} else {
			this.actor = null;
			// Resets the bar to zero, because Update stops reporting once actor is null.
			this.onUpdateProgress.Invoke(0.0f);

			this.onUnselected.Invoke();

			this.assetAction.gameObject.SetActive(false);
		}
	}

	public void SetExistingSelected() {
		if (this.assetAction == null) {
			this.actor = null;
			this.onUnselected.Invoke();
			return;
		}

		// Reuses the action's existing scene object instead of destroying and rebuilding it.
		this.actor = this.assetAction.sceneObject.GetComponentInChildren<EvdeliaActor>();
		this.onSelected.Invoke();
	}

	public void Clicked() {
		AssetMarker assetMarker = this.assetAction.GetComponentInParent<AssetMarker>();

		if (!assetMarker) {
			return;
		}
		// Read before the loop, because otherwise it would be read after every action had been
		// sent Pause.
		bool shouldPlay = assetMarker.IsPlaying();

		int index = 0;
		// Includes inactive buttons. The menu makes one button per action in the marker's order,
		// so index lines up with the action list that AssetMarker.SetHeight indexes.
		AssetActionButton[] actionButtons = this.transform.parent.GetComponentsInChildren<AssetActionButton>(true);
		foreach (AssetActionButton actionButton in actionButtons) {
			actionButton.SetSelected(false);
			// DontRequireReceiver keeps the broadcast silent when nothing in the action's
			// hierarchy has a Pause method.
			actionButton.assetAction.BroadcastMessage("Pause", SendMessageOptions.DontRequireReceiver);

			if (actionButton == this) {
				assetMarker.selectedAction = index;
			}

			index++;
		}

		this.SetSelected(true);
		// Reapplies the marker's stored height to the newly shown action.
		this.assetAction.SetHeight(assetMarker.verticalPosition);

		if (shouldPlay) {
			assetMarker.Play();
		} else {
			assetMarker.Pause();
		}
	}
}
