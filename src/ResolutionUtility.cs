using Obdemex.General;
using UnityEngine;

/// <summary>
/// Keeps the screen size for the current orientation. Callers read currentResolution after
/// VerifyResolution; before the first call its width and height are 0.
/// </summary>
public static class ResolutionUtility
{
	/// <summary>
	/// The camera renders into a texture of currentResolution divided by this, and screen
	/// positions are divided by it to reach that texture's pixels.
	/// </summary>
	public const int CAMERA_RESOLUTION_DOWNSAMPLE = 1;

	public static Resolution currentResolution;

	/// <summary>
	/// Reads the screen size and orders its sides to match Screen.orientation, because the size
	/// can still report the previous orientation right after an orientation change. For example,
	/// 1080×1920 read in landscape becomes 1920×1080.
	/// </summary>
	public static void VerifyResolution()
	{
		int width = Screen.width;
		int height = Screen.height;

		ScreenOrientation orientation = Screen.orientation;
		bool landscape = orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight;
		bool portrait = orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown;

		// AutoRotation and unknown values keep the size as read.
		if ((landscape && width < height) || (portrait && width > height))
		{
			int swap = width;
			width = height;
			height = swap;
		}

		Resolution resolution = new Resolution();
		resolution.width = width;
		resolution.height = height;
		currentResolution = resolution;

		LogUtility.D("Resolution verified: " + width + "x" + height);
	}
}
