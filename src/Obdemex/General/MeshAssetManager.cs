/*
 * Loads OBJ meshes once per path into a cache of inactive templates and clones them under a given
 * parent. The first request for a path starts PreloadObj; later requests wait in _LoadObj until
 * the cache entry, which holds null while loading, is filled. Both paths show an optional loading
 * placeholder, placed one frame later at the enclosing HologramMarker with its material. After
 * cloning, both add a HologramMarkerPointer and box colliders. Preloading spreads the loader's
 * steps over frames with a time budget and holds completion for at least one second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Obdemex.Core.Modules;
using Obdemex.General;
using Obdemex.Hologram;

namespace Obdemex.General
{
	public class MeshAssetManager : IModule
	{
		// #### Assets ####
		public GameObject loadingObjectPrefab;
		public Material baseMaterial;

		// #### Private ####
		private int _assetsLoading = 0;
		/// <summary>
		/// A null value means the path is still loading; a missing key means it was never
		/// requested.
		/// </summary>
		private Dictionary<string, GameObject> _objects = new Dictionary<string, GameObject>();
		/// <summary>
		/// Time budget per frame, in milliseconds, for stepping the OBJ loader.
		/// </summary>
		private int _maxMsPerFrame = 5;

		public GameObject LoadObj(string path, GameObject objParent)
		{
			// StartCoroutine runs _PreloadObj up to its first yield at once, so the null entry
			// exists before this call returns and a second request for the same path takes the
			// waiting branch.
			if (_objects.ContainsKey(path) == false)
			{
				GameObject loadingObject = null;
				if (loadingObjectPrefab != null)
				{
					loadingObject = GameObject.Instantiate(loadingObjectPrefab);
				}

				// Placement of the placeholder is deferred one frame inside the coroutine.
				StartCoroutine(AddLoadingObject(objParent, loadingObject));

				PreloadObj(path, delegate ()
				{
					GameObject.Destroy(loadingObject);
					GameObject objClone = GameObject.Instantiate(_objects[path]);
					if (objParent != null)
					{
						objClone.transform.SetParent(objParent.transform);
						objClone.transform.localPosition = Vector3.zero;
						objClone.transform.localEulerAngles = Vector3.zero;
						objClone.transform.localScale = Vector3.one;
						objClone.SetActive(true);

						AddHologramMarkerPointer(objParent);
					}
					else
					{
						// With no parent the clone is discarded at once.
						GameObject.Destroy(objClone);
					}
				});
			}
			else
			{
				StartCoroutine(_LoadObj(path, objParent));
			}
			// Returns the parent it was given, not the clone, which arrives later.
			return objParent;
		}

		IEnumerator _LoadObj(string path, GameObject objParent)
		{
			GameObject loadingObject = null;
			if (loadingObjectPrefab != null)
			{
				loadingObject = GameObject.Instantiate(loadingObjectPrefab);
			}

			StartCoroutine(AddLoadingObject(objParent, loadingObject));

			// Waits each frame while the preload for this path is still running.
			while (_objects[path] == null)
			{
				yield return null;
			}

			// With no parent nothing is kept, as on the first load.
			if (objParent == null)
			{
				GameObject.Destroy(loadingObject);
				yield break;
			}

			GameObject objClone = GameObject.Instantiate(_objects[path]);
			objClone.SetActive(true);
			objClone.transform.SetParent(objParent.transform);
			objClone.transform.localPosition = Vector3.zero;
			objClone.transform.localEulerAngles = Vector3.zero;
			objClone.transform.localScale = Vector3.one;

			AddHologramMarkerPointer(objParent);

			GameObject.Destroy(loadingObject);
		}

		IEnumerator AddLoadingObject(GameObject objParent, GameObject loadingObject)
		{
			// Waits one frame before placing the placeholder.
			yield return null;
			if (loadingObjectPrefab == null)
			{
				yield break;
			}

			if (objParent == null)
			{
				yield break;
			}

			if (loadingObject == null)
			{
				yield break;
			}

			// The placeholder goes under the nearest HologramMarker when there is one, taking its
			// material; otherwise it goes under objParent itself.
			HologramMarker marker = objParent.GetComponentInParent<HologramMarker>();
			GameObject loadingParent = objParent;
			if (marker != null)
			{
				loadingParent = marker.gameObject;
			}

			MeshRenderer[] meshRenderers = loadingObject.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer meshRenderer in meshRenderers)
			{
				if (marker != null)
				{
					meshRenderer.material = marker.material;
				}
			}

			loadingObject.transform.SetParent(loadingParent.transform);
			// Sits 0.5 units above the parent's origin at 5 percent scale.
			loadingObject.transform.localPosition = new Vector3(0.0f, 0.5f, 0.0f);
			loadingObject.transform.localEulerAngles = Vector3.zero;
			loadingObject.transform.localScale = Vector3.one * 0.05f;
			loadingObject.SetActive(true);
		}

		public void AddHologramMarkerPointer(GameObject objClone)
		{
			// marker is null when no HologramMarker is above; the pointer then gets null.
			HologramMarker marker = objClone.GetComponentInParent<HologramMarker>();

			HologramMarkerPointer pointer = objClone.gameObject.AddComponent<HologramMarkerPointer>();
			pointer.marker = marker;

			// Adds one BoxCollider to objClone for each child mesh, sized to that mesh's bounds.
			MeshFilter[] filters = objClone.GetComponentsInChildren<MeshFilter>();
			foreach (MeshFilter filter in filters)
			{
				if (filter.mesh == null)
				{
					continue;
				}

				filter.mesh.RecalculateBounds();

				BoxCollider collider = objClone.AddComponent<BoxCollider>();
				collider.center = new Vector3(filter.mesh.bounds.center.x * -1.0f, filter.mesh.bounds.center.y, filter.mesh.bounds.center.z);
				collider.center = filter.mesh.bounds.center;
				collider.size = filter.mesh.bounds.size;
				collider.gameObject.layer = LayerMask.NameToLayer("WorldObjects");
			}
		}

		public void PreloadObj(string path, System.Action onComplete)
		{
			StartCoroutine(_PreloadObj(path, onComplete));
		}

		IEnumerator _PreloadObj(string path, System.Action onComplete)
		{
			// Sets the loader's static material on every call, before the early exit.
			OBJLoader.baseMaterial = baseMaterial;
			if (_objects.ContainsKey(path))
			{
				// onComplete is not called when the path is already cached or loading.
				yield break;
			}
			float startTime = Time.realtimeSinceStartup;

			_assetsLoading++;
			_objects[path] = null;


			GameObject obj = new GameObject();
			IEnumerator asyncLoader = OBJLoader.LoadOBJFileAsync(path, obj);


			// The loader is stepped until 5 ms have passed, then yields a frame and starts a new 5
			// ms window.
			float maxTime = Time.realtimeSinceStartup + (_maxMsPerFrame / 1000.0f);
			while (asyncLoader.MoveNext())
			{
				if (maxTime < Time.realtimeSinceStartup)
				{
					yield return null;
					maxTime = Time.realtimeSinceStartup + (_maxMsPerFrame / 1000.0f);
				}
			}

			// The cached template stays inactive; clones are activated when placed.
			obj.SetActive(false);

			_objects[path] = obj;
			_assetsLoading--;

			float totalTime = Time.realtimeSinceStartup - startTime;
			if (totalTime < 1.0f)
			{
				// Example: a load that took 0.4 s waits a further 0.6 s before onComplete.
				yield return new WaitForSeconds(1.0f - totalTime);
			}

			if (onComplete != null)
			{
				onComplete();
			}
		}
	}

}
