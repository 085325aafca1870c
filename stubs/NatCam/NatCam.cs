// Stands in for NatCam's NatCam (the static camera API) and its DeviceCamera.
using System;
using UnityEngine;

namespace NatCamU
{
	/// <summary>
	/// The preview starts when Play is called: the active camera is set, Preview becomes a blank
	/// 1280 x 720 texture, and OnPreviewStart is raised.
	/// </summary>
	public static class NatCam
	{
		public static event Action OnPreviewStart;

		public static Texture Preview { get; private set; }

		public static bool IsPlaying { get; private set; }

		public static DeviceCamera ActiveCamera { get; private set; }

		/// <summary>
		/// Starts the preview of the device's rear camera (CameraManager.Start calls it).
		/// </summary>
		public static void Play()
		{
			ActiveCamera = ActiveCamera ?? new DeviceCamera();
			Preview = new Texture2D(1280, 720);
			IsPlaying = true;
			if (OnPreviewStart != null)
			{
				OnPreviewStart();
			}
		}
	}

	/// <summary>
	/// A device camera without optical zoom.
	/// </summary>
	public class DeviceCamera
	{
		public FocusMode FocusMode { get; set; }

		public bool IsZoomSupported
		{
			get { return false; }
		}

		public float ZoomRatio { get; set; }

		/// <summary>
		/// Focuses at a viewport point, (0, 0) to (1, 1).
		/// </summary>
		public void SetFocus(Vector2 viewportPoint)
		{
		}
	}
}
