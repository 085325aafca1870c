// Stands in for Google VR's GvrViewer (the viewer singleton and its head pose).
using UnityEngine;

/// <summary>
/// There is no head tracking here: the head pose stays at identity. HeadPose is read from
/// background threads too.
/// </summary>
public class GvrViewer : MonoBehaviour
{
	private static GvrViewer instance;
	private static readonly object instanceLock = new object();

	/// <summary>
	/// The viewer in the scene; one is made on first use if there is none.
	/// </summary>
	public static GvrViewer Instance
	{
		get
		{
			lock (instanceLock)
			{
				if (instance == null)
				{
					instance = new GameObject("GvrViewerMain").AddComponent<GvrViewer>();
				}
				return instance;
			}
		}
	}

	private Pose3D headPose = new Pose3D();

	public Pose3D HeadPose
	{
		get { return headPose; }
	}

	private void Awake()
	{
		lock (instanceLock)
		{
			if (instance == null)
			{
				instance = this;
			}
		}
	}
}

/// <summary>
/// A head pose: its rotation.
/// </summary>
public class Pose3D
{
	public Quaternion Orientation { get; protected set; }

	public Pose3D()
	{
		Orientation = Quaternion.identity;
	}
}
