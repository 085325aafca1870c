/*
 * Represents one downloadable asset in the pack menu and turns its scene descriptors into an
 * AssetMarker. PrepareDownloadWatcher loads the descriptors' files into the DownloadWatcher and
 * then fires onDownloadRequired or calls DownloadFinished. DownloadFinished clones genericObject,
 * adds one child AssetAction per descriptor, and keeps the result inactive under this button as
 * assetMarker. Deletion is routed through a toast that receives both a delete action and an undo
 * action; undo rebuilds the marker through DownloadFinished.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AssetButton : MonoBehaviour {
	public GameObject genericObject;
	public UnityEngine.UI.Graphic background;
	public UnityEngine.UI.RawImage thumbnail;

	public string assetName;

	/// <summary>
	/// Filled from the pack's asset data; entries may be null, and PrepareDownloadWatcher treats a
	/// null entry as a reason to destroy this button.
	/// </summary>
	public List<SceneDescriptor> sceneDescriptors = new List<SceneDescriptor>();

	public ObdemexAsset obdemexAsset;

	public DownloadWatcher downloadWatcher;

	public AssetMarker assetMarker;

	public string thumbnailPath {
		get {
			return ObdemexPaths.ASSET_PACK_DIR + "/" + this.assetName + "/thumbnail.png";
		}
	}

	public Material material {
		get { 
			if (this.background == null) {
				return null;
			}

			return this.background.material;
		}

		set {
			if (this.background != null) {
				this.background.material = value;	
			}
		}
	}

	public UnityEngine.Events.UnityEvent onDownloadRequired;
	public UnityEngine.Events.UnityEvent onDownloadFinished;

	public UnityEngine.Events.UnityEvent onDeleteEnabled;
	public UnityEngine.Events.UnityEvent onDeleteDisabled;

	public ColorEvent onAssetIsNew;
	public UnityEngine.Events.UnityEvent onAssetIsOld;


	public void AssetEnableDelete() {
		if (this.downloadWatcher == null) {
			return;
		}

		bool downloadRequired = this.downloadWatcher.CheckDownloadRequired();

		// Delete is offered only when the watcher reports every file present.
		if (!downloadRequired) {
			this.onDeleteEnabled.Invoke();
		}
	}

	public void AssetDisableDelete() {
		this.onDeleteDisabled.Invoke();
	}

	public void DeleteLocalAssetFiles() {
		// Fires onDownloadRequired at once, so the button shows the download state before the
		// toast's actions run.
		this.FakeDownloadRequired();

		System.Action deleteFilesAction = delegate {
			this.downloadWatcher._ResetState();
			// Passing true forces onDownloadRequired and keeps DownloadFinished from running
			// inside the delete action.
			PrepareDownloadWatcher(true);
			foreach (SceneDescriptor sd in this.sceneDescriptors)
			{
				if (sd == null)
				{
					continue;
				}

				List<SceneFileMetaData> files = sd.GetFiles();
				foreach (SceneFileMetaData file in files)
				{
					File.Delete(file.localPath);
				}
			}
        };

		System.Action undoDeleteAction = delegate {
			this.DownloadFinished();
		};

        OldToastManager.instance.DisplayToast("Asset Deleted", "UNDO", deleteFilesAction, undoDeleteAction);
	}

	public UnityEngine.UI.RawImage GetThumbnail(bool forceNew = false) {
		// A cached texture is returned unless forceNew is set. The single & evaluates both sides,
		// which makes no difference here.
		if (this.thumbnail.texture != null & forceNew == false) {
			return this.thumbnail;
		}

		if (this.thumbnail.texture == null) {
			this.thumbnail.texture = new Texture2D(2, 2, TextureFormat.ARGB32, true);
		}

		if (File.Exists(this.thumbnailPath)) {
			byte[] bytes = File.ReadAllBytes(this.thumbnailPath);
			((Texture2D)this.thumbnail.texture).LoadImage(bytes);
			this.thumbnail.color = Color.white;
			this.thumbnail.SetAllDirty();
		}

		return this.thumbnail;
	}


	public void DownloadFinished() {
		this.onDownloadFinished.Invoke();

		// Every call makes a new clone and replaces the assetMarker reference.
		GameObject assetTransform = Instantiate(this.genericObject);
		int index = 0;
		foreach (SceneDescriptor sceneDescriptor in sceneDescriptors) {
			GameObject sceneTransform = new GameObject();
			sceneTransform.name = sceneDescriptor.name;
			sceneTransform.transform.SetParent(assetTransform.transform);
			sceneTransform.transform.localPosition = Vector3.zero;
			sceneTransform.transform.localEulerAngles = Vector3.zero;
			sceneTransform.transform.localScale = Vector3.one;

			AssetAction assetAction = sceneTransform.AddComponent<AssetAction>();
			assetAction.sceneDescriptorKey = sceneDescriptor.key;
			// Every action shares this button's material, which the pack sets to its own
			// background material.
			assetAction.backgroundMaterial =  this.material;
			assetAction.assetName = this.assetName;

			index++;
		}

		this.assetMarker = assetTransform.GetComponent<AssetMarker>();
		// Throws if the button has no background, because material is then null.
		this.assetMarker.SetSelectionMaterial(this.material.color);

		// The marker is kept inactive and parented here until it is placed.
		assetTransform.gameObject.SetActive(false);
		assetTransform.transform.SetParent(this.transform);
	}

	public GameObject GetAssetMarker() {
		// Unlike DownloadFinished, this returns a new active clone without parenting it or storing
		// it in assetMarker. It also looks each descriptor up again by key.
		GameObject assetTransform = Instantiate(this.genericObject);
        foreach (SceneDescriptor descriptor in sceneDescriptors)
        {
            SceneDescriptor sceneDescriptor = SceneDescriptor.GetSceneDescriptor(descriptor.key);
			GameObject sceneTransform = new GameObject(sceneDescriptor.name);
			sceneTransform.transform.SetParent(assetTransform.transform);
			sceneTransform.transform.localPosition = Vector3.zero;
			sceneTransform.transform.localEulerAngles = Vector3.zero;
			sceneTransform.transform.localScale = Vector3.one;

			AssetAction assetAction = sceneTransform.AddComponent<AssetAction>();
			assetAction.sceneDescriptorKey = sceneDescriptor.key;
			assetAction.backgroundMaterial =  this.material;
			assetAction.assetName = this.assetName;
		}

		return assetTransform;
	}

	public void PrepareDownloadWatcher() {
		this.PrepareDownloadWatcher(false);
	}

	private void PrepareDownloadWatcher(bool forceRequired) {
        // While a download is running, the watcher's file list and name are left as they are.
        if (!this.downloadWatcher.IsInDownloading()){
            this.downloadWatcher.ClearFiles();
            this.downloadWatcher.SetAssetName(this.assetName);
        }

		bool downloadRequired = forceRequired;

		foreach (SceneDescriptor sceneDescriptor in this.sceneDescriptors) {
			if (sceneDescriptor == null) {
				// Destroy is deferred to the end of the frame, so the loop finishes and the event
				// below still fires.
				Destroy(this.gameObject);
				continue;
			}

			List<SceneFileMetaData> files = sceneDescriptor.GetFiles();
            if (!downloadWatcher.IsInDownloading()){
				foreach (SceneFileMetaData file in files)
				{
					downloadWatcher.AddFile(file);
				}
            }

			if (files.Count > 0){
				// Once downloadRequired is true, the short-circuit skips any further
				// CheckDownloadRequired calls.
				downloadRequired = downloadRequired || downloadWatcher.CheckDownloadRequired();
			}
			else{
				Destroy(this.gameObject);
			}
		}

		if (downloadRequired || forceRequired) {
			onDownloadRequired.Invoke();
		} else {
			this.DownloadFinished();
		}
	}

	private void FakeDownloadRequired() {
		onDownloadRequired.Invoke();
	}

    public void RegisterInteraction() {
        MarkButtonAsOld();
    }

    public void MarkButtonAsOld() {
        this.onAssetIsOld.Invoke();
    }

    public void Drop(){
        // Throws if DownloadFinished has not yet set assetMarker.
        ARSceneManager.instance.DropAsset(this.assetMarker.gameObject);
        print("DROPPPPPPPED!");
    }
}
