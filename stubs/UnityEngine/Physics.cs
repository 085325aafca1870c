// Stand-in for UnityEngine's cameras and physics: camera rays from the transform and field of view, and
// raycasts against BoxColliders and layers.
using System;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's camera projection and raycasting, where only box colliders can be hit.
	/// </summary>
	public class Camera : Behaviour
	{
		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); } }
		public float fieldOfView { get; set; } = 60;
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }
		public RenderTexture targetTexture { get; set; }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		/// <summary>
		/// Render does nothing in this stub; in Unity it renders the camera's view into its target.
		/// </summary>
		public void Render() { }

		/// <summary>Ray through a viewport point (0..1 each way), from the camera's pose and vertical field of view.</summary>
		public Ray ViewportPointToRay(Vector3 p)
		{
			float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			Vector3 local = new Vector3((p.x * 2 - 1) * t * aspect, (p.y * 2 - 1) * t, 1);
			return new Ray(transform.position, transform.rotation * local);
		}
		public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
		public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z); }
		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			if (Math.Abs(l.z) < 1e-6f) return new Vector3(0.5f, 0.5f, l.z);
			return new Vector3((l.x / (l.z * t * aspect) + 1) / 2, (l.y / (l.z * t) + 1) / 2, l.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w) { return ViewportToScreenPoint(WorldToViewportPoint(w)); }
	}

	public class Collider : Component
	{
		bool _enabled = true;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		/// <summary>
		/// Only BoxCollider overrides this, so every other collider never reports a hit, unlike
		/// Unity, where each collider shape is tested.
		/// </summary>
		public virtual bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { hit = new RaycastHit(); return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
		/// <summary>Tests the box in its own space, so rotated boxes hit where they stand.</summary>
		public override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = new RaycastHit();
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			float dist;
			if (!enabled || !new Bounds(center, size).IntersectRay(new Ray(o, d), out dist)) return false;
			Vector3 local = o + d.normalized * dist;
			hit.point = transform.TransformPoint(local);
			hit.distance = Vector3.Distance(ray.origin, hit.point);
			// normal is never set and stays at zero, whereas Unity reports the surface normal at
			// the hit point.
			hit.collider = this;
			return hit.distance <= maxDistance;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "WorldObjects" };
		public static int NameToLayer(string name) { return Array.IndexOf(names, name); }
		public static int GetMask(params string[] layers) { int m = 0; foreach (string l in layers) { int i = NameToLayer(l); if (i >= 0) m |= 1 << i; } return m; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~4;
		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray, out hit, maxDistance, DefaultRaycastLayers); }
		/// <summary>The nearest hit among the active colliders on the given layers.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
		{
			hit = new RaycastHit();
			bool any = false;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				RaycastHit h;
				if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.Raycast(ray, out h, maxDistance)) continue;
				if (!any || h.distance < hit.distance) { hit = h; any = true; }
			}
			return any;
		}
	}
}
