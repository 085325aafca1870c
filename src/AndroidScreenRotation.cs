using UnityEngine;

/// <summary>
/// Utility class to expose display/screen orientation from the Android OS in terms that Java likes.
/// This is more or less a enum to map to the values in `Surface.java`
/// </summary>
public enum AndroidScreenRotation
{
    /// <summary>
    /// The default Android screen orientation where power & volume button are on the right side.
    /// </summary>
    ROTATION_0 = 0,

    /// <summary>
    /// The Android screen orientation tuned left, i.e. (upside down made right) where the power & volume buttons are on the left side.
    /// </summary>
    ROTATION_90 = 1,

    /// <summary>
    /// Upside down, power & volume buttons on bottom.
    /// </summary>
    ROTATION_180 = 2,

    /// <summary>
    /// Android screen rotatted right, i.e. (upside down made left) where the power & volume buttons are on the right side.
    /// Like the real walk in the park, namely just the opposit of ROTATION_90.
    /// </summary>
    ROTATION_270 = 3,
}
