/*
 * Loads OBJ models once per path into hidden template objects and places fresh copies under
 * requested parents. An entry in objects is null while its path is loading. LoadObj therefore
 * either starts a preload with a placeholder, waits for another load to finish, or instantiates
 * the cached template at once. Preloading steps the OBJ loader about 5 ms per frame and takes at
 * least one second before its callback runs. Each parent that receives a copy gets a pointer to
 * the nearest AssetMarker and one box collider per mesh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class OBJManager : MonoBehaviour {
	public static OBJManager instance;

	private Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

	private int assetsLoading = 0;

	private int millisecondsAllowed = 5;
	
	public GameObject loadingObjectPrefab;

	public Material baseMaterial;
	
	private void Awake(){
		instance = this;
	}

	/// <summary>
	/// Always returns objParent. For an uncached or still loading path, the instance appears
	/// later, after the preload finishes.
	/// </summary>
	public GameObject LoadObj(string path, GameObject objParent){
		if (!objects.ContainsKey(path)) {
			GameObject loadingObject = null;
			if (loadingObjectPrefab != null){
				loadingObject = Object.Instantiate(loadingObjectPrefab);

				GameObject markerObj;

				// The placeholder goes under the nearest AssetMarker at or above objParent and
				// takes its material; without one it sits directly under objParent.
				AssetMarker marker = objParent.GetComponentInParent<AssetMarker>();
				print (marker);
				if (marker == null){
					markerObj = objParent;
				}
				else {
					markerObj = marker.gameObject;

					MeshRenderer[] meshRenderers = loadingObject.GetComponentsInChildren<MeshRenderer>();
					
					foreach(MeshRenderer mr in meshRenderers){
						mr.material = marker.material;
					}
					print (marker.material);
				}

				loadingObject.transform.SetParent(markerObj.transform);
				// Half a unit up in the parent's local space, with identity rotation and the
				// prefab's own scale.
				loadingObject.transform.localPosition = new Vector3(0.0f, 0.5f, 0.0f);
				loadingObject.transform.localRotation = new Quaternion();
				loadingObject.transform.localScale = loadingObjectPrefab.transform.localScale;
			}
			// StartCoroutine runs _PreloadObj up to its first yield, so the null entry is stored
			// before this returns and later calls for the path take the waiting branch.
			PreloadObj(path, ()=>{
				Object.Destroy(loadingObject);
				GameObject o = Object.Instantiate(objects[path]);
				o.SetActive(true);
				o.transform.SetParent(objParent.transform);
				o.transform.localPosition = Vector3.zero;
				o.transform.localEulerAngles = Vector3.zero;
				o.transform.localScale = Vector3.one;
				AddAssetMarkerPointer(objParent);
			});
		} else if (objects[path] == null){
			StartCoroutine(_LoadObjWhenLoaded(path, objParent));
		} else{
			GameObject o = Object.Instantiate(objects[path]);
			o.SetActive(true);
			o.transform.SetParent(objParent.transform);
			o.transform.localPosition = Vector3.zero;
			o.transform.localEulerAngles = Vector3.zero;
			o.transform.localScale = Vector3.one;
			AddAssetMarkerPointer(objParent);
		}
		return objParent;
	}

	/// <summary>
	/// Another call is still loading the path; the instance is made once its entry is stored.
	/// </summary>
	private IEnumerator _LoadObjWhenLoaded(string path, GameObject objParent){
		// Polls once a frame. When the entry is filled, the recursive LoadObj takes the cached
		// branch.
		while (objects[path] == null){
			yield return null;
		}
		LoadObj(path, objParent);
	}

	public void AddAssetMarkerPointer(GameObject objClone){
		AssetMarker amarker = objClone.GetComponentInParent<AssetMarker>();
		
		// The pointer and colliders are added to objClone itself, which LoadObj passes as the
		// parent, not the instantiated copy.
		AssetMarkerPointer amp = objClone.gameObject.AddComponent<AssetMarkerPointer>();
		amp.assetMarker = amarker;
		
		MeshFilter[] meshFilters = objClone.GetComponentsInChildren<MeshFilter>();

		foreach(MeshFilter meshFilter in meshFilters){
			if(meshFilter.mesh == null){
				continue;
			}

			meshFilter.mesh.RecalculateBounds();
			BoxCollider bc = objClone.AddComponent<BoxCollider>();
			
			// The collider takes the mesh bounds with the x of the center negated, e.g. a center
			// of (0.2, 1, 0) becomes (-0.2, 1, 0).
			bc.center = new Vector3(meshFilter.mesh.bounds.center.x * -1, meshFilter.mesh.bounds.center.y, meshFilter.mesh.bounds.center.z);
			bc.size = meshFilter.mesh.bounds.size;
		}
	}
	
				
	public void PreloadObj(string path, System.Action onComplete){
		StartCoroutine(_PreloadObj(path, onComplete));
	}
	
	private IEnumerator _PreloadObj(string path, System.Action onComplete){
		OBJLoader.baseMaterial = baseMaterial;
		
		// A path already present, loading or loaded, ends here without calling onComplete.
		if(objects.ContainsKey(path)){
			yield break;
		}
		
		float startTime = Time.realtimeSinceStartup;
		
		assetsLoading ++;
		objects[path] = null;
		GameObject obj = new GameObject();
		IEnumerator asyncLoader = OBJLoader.LoadOBJFileAsync(path, obj);

		// Budget per frame: 5 / 1000f = 0.005 s; the float divisor keeps it from rounding to zero.
		float maxTime = Time.realtimeSinceStartup + millisecondsAllowed/1000f;

		// Loader steps run back to back until the budget passes, then one frame is yielded and the
		// budget restarts.
		while (asyncLoader.MoveNext()){			
			if(maxTime < Time.realtimeSinceStartup){
				yield return null;
				maxTime = Time.realtimeSinceStartup + millisecondsAllowed/1000f;
			}
		}
		// The template stays inactive; LoadObj activates each copy it makes.
		obj.SetActive(false);
		objects[path] = obj;
		assetsLoading --;

		float totalTime = Time.realtimeSinceStartup - startTime;
		if(totalTime < 1){
			// Pads the callback to at least one second after the start, e.g. a 0.3 s load waits
			// 0.7 s more.
			yield return new WaitForSeconds(1 - totalTime);
		}
		
		if(onComplete != null){
			onComplete();
		}
	}
	
}
