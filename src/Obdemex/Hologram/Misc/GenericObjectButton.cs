/*
 * A button that adds a hologram wrapping a fixed GameObject to the scene manager. The wrapper
 * built in Awake acts as a template. Its Instantiate clones the object under the given marker,
 * resets the clone's local transform and adds a pointer back to the marker on every collider,
 * inactive ones included.
 */
using Obdemex.Core.Modules;

using UnityEngine;

namespace Obdemex.Hologram.Misc
{
	public class GenericObjectButton : MonoBehaviour 
	{
		public GameObject obj;

		GenericObjectHologram _objectHologram;

		protected void Awake ()
		{
			this._objectHologram = new GenericObjectHologram (obj);
		}

		public void PlaceHologram()
		{
			// GetModule takes a callback, so the hologram is added when that callback runs with
			// the manager.
			ModuleManager.instance.GetModule<HologramSceneManager> (x => x.AddHologram (_objectHologram));
		}

		class GenericObjectHologram : Hologram
		{
			public GenericObjectHologram (GameObject obj)
			{
				this._obj = obj;
			}

			public override void BuildMenu (RectTransform menu)
			{
			}

			public override Hologram Instantiate (HologramMarker marker)
			{
				var clone = GameObject.Instantiate (this._obj);

				var result = new GenericObjectHologram(clone);

				result._obj.gameObject.SetActive (true);
				result._obj.transform.SetParent(marker.transform);
				result._obj.transform.localRotation = Quaternion.identity;
				result._obj.transform.localScale = Vector3.one;
				result._obj.transform.localPosition = Vector3.zero;

				var colliders = result._obj.GetComponentsInChildren<Collider>(true);
				foreach (var collider in colliders)
				{
					var ptr = collider.gameObject.AddComponent<HologramMarkerPointer>();
					ptr.marker = marker;
				}

				return result;
			}

			public override void SetHeight (float height)
			{
				base.SetHeight (height);
				// Height is divided by the inherited _scale; for example, height 0.6 at _scale 2
				// lifts the object 0.3 local units.
				this._obj.transform.localPosition = Vector3.zero + Vector3.up * (height / this._scale);
			}

			protected override bool ParseJsonProperty (string propertyName, Newtonsoft.Json.JsonReader reader)
			{
				// Has no JSON of its own, so every property, object and array is reported as
				// unhandled.
				return false;
			}

			protected override bool ParseJsonObject (string propertyName, Newtonsoft.Json.JsonReader reader)
			{
				return false;
			}

			protected override bool ParseJsonArray (string propertyName, Newtonsoft.Json.JsonReader reader)
			{
				return false;
			}

			GameObject _obj;
		}
	} // class GenericObjectButton
} // namespace Obdemex.Hologram.Misc
