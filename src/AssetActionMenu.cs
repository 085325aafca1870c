/*
 * Rebuilds the button list whenever a different AssetMarker is selected, making one
 * AssetActionButton per AssetAction under the marker, inactive ones included. Each button gets the
 * action's material, name, colour and thumbnail. Its selection is restored from the marker's
 * selectedAction, and its onSelected is forwarded to onActionSelected. After the loop, exactly one
 * of onIsActor or onIsObject fires, depending on whether any scene holds an "evdelia" component.
 */
using UnityEngine;

public class AssetActionMenu : MonoBehaviour {

	public AssetActionButton assetActionButtonPrefab;
	public AssetAction[] assetActions;

	/// <summary>
	/// Lets a repeat selection of the same marker skip the rebuild. It is null after a null
	/// selection, so the next non-null marker always rebuilds.
	/// </summary>
	private AssetMarker lastAssetMarker;

	public UnityEngine.Events.UnityEvent onIsObject;
	public UnityEngine.Events.UnityEvent onIsActor;
	public UnityEngine.Events.UnityEvent onActionSelected;

	public void AssetMarkerSelected(AssetMarker assetMarker) {
		if (assetMarker == this.lastAssetMarker) {
			return;
		}

		AssetActionButton[] children = this.GetComponentsInChildren<AssetActionButton>(true);

		foreach (AssetActionButton child in children) {
			Destroy(child.gameObject);
		}

		// A null marker only clears the old buttons and fires neither onIsActor nor onIsObject.
		if (assetMarker != null) {
			
			
			this.assetActions = assetMarker.GetComponentsInChildren<AssetAction>(true);

			int index = 0;

			bool isActor = false;


			foreach (AssetAction assetAction in this.assetActions) {
				AssetActionButton actionButton = Instantiate(this.assetActionButtonPrefab);
				actionButton.transform.SetParent(this.transform);
				actionButton.transform.localScale = Vector3.one;
				// After SetParent the button is the last child, and this moves it one place
				// earlier so the previous last child stays at the end. For example, [A, B] plus C
				// gives [A, B, C] with childCount 3, and index 1 gives [A, C, B].
				actionButton.transform.SetSiblingIndex(this.transform.childCount - 2);

				actionButton.assetAction = assetAction;

				if (actionButton.background != null) {
					actionButton.background.material = assetAction.backgroundMaterial;
				}

				actionButton.UpdateSceneName();
				// Tints the entry with the action's material colour at half alpha, via
				// UpdateColor.
				actionButton.UpdateColor(actionButton.background.material.color);

				SceneDescriptor sceneDescriptor = SceneDescriptor.GetSceneDescriptor(assetAction.sceneDescriptorKey);

				// Once any scene has an "evdelia" component the scan stops and the menu is treated as
				// an actor menu.
				if (!isActor) {
					foreach (SceneObject sceneObject in sceneDescriptor.sceneObjects) {
						foreach (SceneComponent component in sceneObject.components) {
							if (component.type == "evdelia") {
								isActor = true;
							}
						}
					}
				}

				if (actionButton.thumbnail != null) {
					Texture2D thumbnailTexture = sceneDescriptor.GetThumbnailTexture();
					actionButton.thumbnail.texture = thumbnailTexture;
					// Opaque white leaves the thumbnail texture untinted.
					actionButton.thumbnail.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
					actionButton.thumbnail.SetMaterialDirty();
				}

				actionButton.onSelected.AddListener(delegate {
                    onActionSelected.Invoke();
				});


				// If the action is already enabled, its current scene object is adopted. Otherwise
				// SetSelected(true) builds a new one.
				if (assetMarker.selectedAction == index) {
					if (actionButton.assetAction.isActionEnabled()){
						actionButton.SetExistingSelected();
					}
					else {
						actionButton.SetSelected(true);	
					}
				} else {
					// Deselecting also deactivates the other actions' GameObjects, so only the
					// selected scene is shown.
					actionButton.SetSelected(false);
				}

				actionButton.BroadcastMessage("Rotate", true);

				index++;
			}

			if (isActor) {
				this.onIsActor.Invoke();
			} else {
				this.onIsObject.Invoke();
			}
		}

		this.lastAssetMarker = assetMarker;
	}
}
