using UnityEngine;

/// <summary>
/// Interface for objects that need to hook into Tango state change events. When TangoApplication sees a state change event, these functions
/// are called such that objects in the scene can initialize or tear down as needed. OnTangoServiceConnected is guaranteed to be called on
/// the main Unity thread, so it is OK for subscribed objects to update the scene state.
/// </summary>
public interface ITangoLifecycle
{
    /// <summary>
    /// Only OnTangoServiceConnected is promised the main thread; do not assume it for this or the
    /// disconnect callback.
    /// </summary>
    void OnTangoPermissions(bool permissionsGranted);

    void OnTangoServiceConnected();

    void OnTangoServiceDisconnected();
}
