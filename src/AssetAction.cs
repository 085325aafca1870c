using UnityEngine;

/// <summary>
/// One pose (scene) of a placed asset, on a child of its AssetMarker. Giving it a sceneObject
/// builds the pose's scene under that object, the way SceneDescriptorButton builds a scene for the
/// newer HologramMarker.
/// </summary>
public class AssetAction : MonoBehaviour {
	public string sceneDescriptorKey;
	public string assetName;
	public Material backgroundMaterial;

	private GameObject _sceneObject;
	private GameObject _scene;
	private float _height;

	/// <summary>
	/// The holder of the built scene. Setting a new holder builds the scene under it at once;
	/// setting null only forgets the old one.
	/// </summary>
	public GameObject sceneObject {
		get {
			return this._sceneObject;
		}
		set {
			this._sceneObject = value;

			if (this._sceneObject != null) {
				this.BuildScene();
			}
		}
	}

	/// <summary>
	/// True when this pose is shown and its scene is still built, so it can be reused.
	/// </summary>
	public bool isActionEnabled() {
		return this.gameObject.activeSelf && this._sceneObject != null;
	}

	/// <summary>
	/// Raises the built scene by heightIn inside sceneObject. The height is kept for a scene built
	/// later.
	/// </summary>
	public void SetHeight(float heightIn) {
		this._height = heightIn;

		if (this._scene != null) {
			this._scene.transform.localPosition = Vector3.up * this._height;
		}
	}

	/// <summary>
	/// Builds the scene under sceneObject and reapplies the marker's mute to the new audio sources.
	/// </summary>
	private void BuildScene() {
		SceneDescriptor sceneDescriptor = SceneDescriptor.GetSceneDescriptor(this.sceneDescriptorKey);

		this._scene = sceneDescriptor.BuildScene(this._sceneObject);
		this._scene.transform.localPosition = Vector3.up * this._height;
		this._scene.transform.localEulerAngles = Vector3.zero;
		this._scene.transform.localScale = Vector3.one;

		AssetMarker assetMarker = this.GetComponentInParent<AssetMarker>();

		if (assetMarker != null) {
			assetMarker.VerifyMuted();
		}
	}
}
