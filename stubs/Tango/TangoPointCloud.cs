// Stands in for the Tango SDK's TangoPointCloud (floor and plane finding from depth).
using UnityEngine;

namespace Tango
{
	/// <summary>
	/// The Tango device sees one flat floor, 1.4 units below the start of the device's pose.
	/// FindFloor asks for it; the next depth frame finds it. FindPlane hits that floor once a
	/// depth frame has arrived. With OBDEMEX_TANGO=nofloor the device sees no floor.
	/// </summary>
	public class TangoPointCloud : MonoBehaviour
	{
		private const float FLOOR_Y = -1.4f;

		/// <summary>
		/// Planes farther than this from the camera are not found.
		/// </summary>
		private const float MAX_PLANE_DISTANCE = 10f;

		public bool m_floorFound = false;
		public float m_floorPlaneY = 0f;

		private bool m_findFloor = false;
		private bool m_hasDepth = false;

		private static bool HasFloor
		{
			get { return System.Environment.GetEnvironmentVariable("OBDEMEX_TANGO") != "nofloor"; }
		}

		public void FindFloor()
		{
			m_findFloor = true;
		}

		/// <summary>
		/// Finds the plane under a screen position, with its point in planeCenter.
		/// </summary>
		public bool FindPlane(Camera cam, Vector2 pos, out Vector3 planeCenter, out Plane plane)
		{
			planeCenter = Vector3.zero;
			plane = new Plane();
			if (!m_hasDepth || !HasFloor)
			{
				return false;
			}

			Ray ray = cam.ScreenPointToRay(pos);
			Plane floor = new Plane(Vector3.up, new Vector3(0, FLOOR_Y, 0));
			float enter;
			if (!floor.Raycast(ray, out enter) || enter > MAX_PLANE_DISTANCE)
			{
				return false;
			}

			planeCenter = ray.GetPoint(enter);
			plane = floor;
			return true;
		}

		/// <summary>
		/// Called by TangoApplication for each depth frame.
		/// </summary>
		internal void OnDepthFrame()
		{
			m_hasDepth = true;
			if (m_findFloor && HasFloor)
			{
				m_findFloor = false;
				m_floorFound = true;
				m_floorPlaneY = FLOOR_Y;
			}
		}
	}
}
