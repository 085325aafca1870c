// Stands in for the Tango SDK's TangoApplication (service connection and callbacks).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Tango
{
	/// <summary>
	/// Connects on its first Update when the device has Tango (AndroidHelper.IsTangoCorePresent),
	/// then hands a depth frame to its listeners every frame while the depth rate is not DISABLED.
	/// Listeners are reached by their ITango* method names, since those interfaces live in src.
	/// </summary>
	public class TangoApplication : MonoBehaviour
	{
		private List<object> m_listeners = new List<object>();
		private bool m_connected = false;
		private TangoEnums.TangoDepthCameraRate m_depthCameraRate = TangoEnums.TangoDepthCameraRate.MAXIMUM;

		/// <summary>
		/// The Tango core version name, or an empty string without a Tango device.
		/// </summary>
		public static string GetTangoServiceVersion()
		{
			return AndroidHelper.IsTangoCorePresent() ? "1.0-obdemex-flat-floor" : string.Empty;
		}

		/// <summary>
		/// Adds an object that implements any of the ITango* callback interfaces.
		/// </summary>
		public void Register(object tangoObject)
		{
			if (!m_listeners.Contains(tangoObject))
			{
				m_listeners.Add(tangoObject);
			}
		}

		public void SetDepthCameraRate(TangoEnums.TangoDepthCameraRate rate)
		{
			m_depthCameraRate = rate;
		}

		private void Update()
		{
			if (!AndroidHelper.IsTangoCorePresent())
			{
				return;
			}

			if (!m_connected)
			{
				m_connected = true;
				// The device is held at the pose's origin, looking 30 degrees down at the floor.
				Camera.main.transform.localRotation = Quaternion.Euler(30, 0, 0);
				Raise("OnTangoPermissions", true);
				Raise("OnTangoServiceConnected");
				return;
			}

			if (m_depthCameraRate == TangoEnums.TangoDepthCameraRate.DISABLED)
			{
				return;
			}

			// The point clouds take the frame first, so a depth listener already reads the floor
			// this frame found.
			foreach (TangoPointCloud pointCloud in FindObjectsOfType<TangoPointCloud>())
			{
				pointCloud.OnDepthFrame();
			}
			Raise("OnTangoDepthAvailable", new TangoUnityDepth());
		}

		/// <summary>
		/// Calls the named public method on every listener that has it. Listeners may register
		/// more listeners meanwhile; those are called from the next event on.
		/// </summary>
		private void Raise(string method, params object[] args)
		{
			foreach (object listener in m_listeners.ToArray())
			{
				// A destroyed component gets no more calls.
				Object unityObject = listener as Object;
				if (!ReferenceEquals(unityObject, null) && unityObject == null)
				{
					continue;
				}
				MethodInfo info = listener.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public);
				if (info != null && info.GetParameters().Length == args.Length)
				{
					info.Invoke(listener, args);
				}
			}
		}
	}
}
