/*
 * Builds and tracks one pack's entry in the menu. SetAssetPack tints the background, creates one
 * AssetButton per asset, registers the button under its pack id and re-sorts all packs by
 * descending id. SceneLoaded runs per loaded scene descriptor: it finds the asset button holding
 * that key, prepares its download once every scene is published, and marks the asset and pack new
 * or old. Asset buttons are kept ordered so ones with nothing to download come first, each group
 * in name order.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// One pack in the menu, with one AssetButton per ObdemexAsset. A static registry maps pack id to its
/// button.
/// </summary>
public class AssetPackButton : MonoBehaviour {
	public AssetButton genericAssetButton;

	/// <summary>
	/// Null until SetAssetPack runs; RegisterInteraction and OnDestroy check for that.
	/// </summary>
	public ObdemexAssetPack obdemexAssetPack { get; private set; }

	public UnityEngine.UI.Text title;
	public UnityEngine.UI.Graphic background;
	public UnityEngine.UI.RawImage thumbnail;

	private Material material;

	private List<AssetButton> assetButtons;

	public ColorEvent onAssetPackIsNew;
	public UnityEngine.Events.UnityEvent onAssetPackIsOld;

	static private Dictionary<int, AssetPackButton> assetPackButtons = new Dictionary<int, AssetPackButton>();

	/// <summary>
	/// Recomputed by _CheckForOpenAssetPacks, and true when any registered pack's ChildExpander is
	/// open.
	/// </summary>
	public static bool isOpenPack;

	public void SceneLoaded(SceneDescriptor sceneDescriptor) {
        // Id 0 marks a scene that is not published, and such a descriptor is ignored.
        if (sceneDescriptor.id == 0)
			return;

		AssetButton assetButton = this.FindMatchingButton(sceneDescriptor);
        if (assetButton != null) {
            bool allPublished = true;
            bool anyNew = false;
            int index = 0;
            foreach (SceneDescriptor sd in assetButton.sceneDescriptors)
            {
                // A single unpublished scene holds back the download for the whole asset.
                if (sd.id == 0){
                    allPublished = false;
                }
                anyNew |= sd.isNew;
                index++;
            }

			// After a download finishes or becomes required, the list is sorted again so the
			// button moves to its new group.
			assetButton.onDownloadFinished.AddListener(this.SortAssets);
            assetButton.onDownloadRequired.AddListener(this.SortAssets);

            if (allPublished) {
                assetButton.PrepareDownloadWatcher();
                OldThumbnailDownloader.LoadThumbnail(assetButton, this.obdemexAssetPack.id + string.Empty);
            }
            if (anyNew){
                ConnectivityManager.NewContentDownloaded();
                this.obdemexAssetPack.isNew = true;
				this.onAssetPackIsNew.Invoke(this.obdemexAssetPack.topColorColor);
				assetButton.onAssetIsNew.Invoke(this.obdemexAssetPack.topColorColor);
            }
            else{
				assetButton.MarkButtonAsOld();
            }
            SortAssets();
        }
	}

	public void SortAssets() {
		var sorted = this.assetButtons
			.OrderBy (x => x.name)
            .OrderBy(x => x.downloadWatcher.CheckDownloadRequired())
			.ToList ();

		for (int i = 0; i < sorted.Count; i++) {
			// Positions start at 1, so sibling slot 0 stays with the child that already holds it.
			sorted [i].transform.SetSiblingIndex (i+1);
		}
	}

	public void SetAssetPack(ObdemexAssetPack assetPack) {
		if (this.assetButtons != null) {
			foreach (AssetButton b in this.assetButtons) {
				Destroy (b.gameObject);
			}
		}

		// Clears any entry for this id so the Add below does not throw on a duplicate key.
		assetPackButtons.Remove (assetPack.id);

		this.obdemexAssetPack = assetPack;

		this.assetButtons = new List<AssetButton>();

		if(this.background != null) {
			// A per-pack copy, so the colour changes do not alter the shared material.
			this.background.material = Instantiate(this.background.material);
			// Zero or negative counts as unset, so a pure black 0x000000 keeps the material's own
			// colour.
			if(assetPack.topColor > 0) {
				this.background.material.SetColor("_Color", assetPack.topColorColor);
			}
			if(assetPack.bottomColor > 0) {
				this.background.material.SetColor("_Color2", assetPack.bottomColorColor);
			}
		}

		foreach(ObdemexAsset obdemexAsset in this.obdemexAssetPack.actionLists){
			AssetButton assetButton = Instantiate(this.genericAssetButton);

			assetButton.transform.SetParent(this.transform);
			assetButton.transform.localScale = Vector3.one;


			assetButton.obdemexAsset = obdemexAsset;
			foreach(SceneDescriptor descriptor in obdemexAsset.scenes){
				assetButton.sceneDescriptors.Add(descriptor);
			}

			assetButton.name = obdemexAsset.name;
			assetButton.assetName = obdemexAsset.name;
			
			if(this.background != null) {
				// Asset buttons share the pack's tinted material, and through DownloadFinished so
				// do the actions.
				assetButton.material = this.background.material;
			}

			assetButtons.Add(assetButton);
		}

		UnityEngine.UI.ScrollRect scrollRect = this.GetComponentInParent<UnityEngine.UI.ScrollRect>();

		DragPassThrough[] passthroughs = this.GetComponentsInChildren<DragPassThrough>();
		foreach (DragPassThrough passthrough in passthroughs) {
			passthrough.target = scrollRect.gameObject;
		}

		if (title != null) {
			title.text = assetPack.name;
		}

		OldThumbnailDownloader.LoadThumbnail(this);

		assetPackButtons.Add (assetPack.id, this);

		SortAllAssetPacks();

        if (obdemexAssetPack.isNew) {
			this.onAssetPackIsNew.Invoke(assetPack.topColorColor);
            ConnectivityManager.NewContentDownloaded();
		}
        else{
			this.onAssetPackIsOld.Invoke();
        }
	}

	/// <summary>
	/// Returns the first button holding a descriptor with the same key, or null.
	/// </summary>
	private AssetButton FindMatchingButton(SceneDescriptor sceneDescriptor) {
		foreach (AssetButton button in assetButtons) {
			foreach (SceneDescriptor sd in button.sceneDescriptors) {
                if (sd.key == sceneDescriptor.key)
					return button;
			}
		}

		return null;
	}

    public void RegisterInteraction() {
        
        if (obdemexAssetPack == null) {
            return;
        }
        
        // The flag is cleared only once, so the pack is saved only on the first interaction after
        // it becomes new.
        if (!obdemexAssetPack.isNew) {
            return;
        }

        obdemexAssetPack.isNew = false;
        obdemexAssetPack.Save();

        onAssetPackIsOld.Invoke();
    }

	/// <summary>
	/// Highest id first, e.g. ids 3, 7, 5 are placed 7, 5, 3 at sibling indices 1, 2, 3.
	/// </summary>
	public static void SortAllAssetPacks() {
		var sorted = assetPackButtons.Values
			.OrderByDescending (x => x.obdemexAssetPack.id)
			.ToList ();

		for (int i = 0; i < sorted.Count; i++) {
			sorted [i].transform.SetSiblingIndex (i+1);
		}
	}

	public static AssetPackButton GetAssetPackButton(int id) {
		if (assetPackButtons.ContainsKey (id)) {
			return assetPackButtons [id];
		}

		return null;
	}

	/// <summary>
	/// The list is static: a button destroyed with its scene leaves it, so that the scene can be
	/// loaded again.
	/// </summary>
	void OnDestroy() {
		// The entry is removed only if it still points to this instance, so a newer button already
		// registered for the same id keeps its entry.
		if (obdemexAssetPack != null && GetAssetPackButton (obdemexAssetPack.id) == this) {
			assetPackButtons.Remove (obdemexAssetPack.id);
		}
	}

	public void CheckForOpenAssetPacks() {
		AssetPackButton._CheckForOpenAssetPacks();
	}

	public static void _CheckForOpenAssetPacks() {
		// Reset first, so with no packs, or none open, the flag ends up false.
		AssetPackButton.isOpenPack = false;

		foreach (AssetPackButton assetPackButton in assetPackButtons.Values) {
			ChildExpander childExpander = assetPackButton.GetComponent<ChildExpander>();
			if (childExpander != null) {
				AssetPackButton.isOpenPack |= childExpander.isOpen;
			}
		}
	}
}
