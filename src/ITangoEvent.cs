using UnityEngine;
using Tango;

/// <summary>
/// Interface for classes to register for Tango Events callback.
/// </summary>
public interface ITangoEvent
{
    /// <summary>
    /// OnTangoEventAvailableEventHandler event. Should be called from the main thread.
    /// </summary>
    void OnTangoEventAvailableEventHandler(TangoEvent tangoEvent);
}
