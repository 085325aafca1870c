using UnityEngine;
using Tango;

/// <summary>
/// Interface for classes to register for Tango Events callback.
/// </summary>
public interface ITangoEventMultithreaded
{
    /// <summary>
    /// Counterpart of ITangoEvent without its main-thread note; treat calls as possibly off the
    /// main thread.
    /// </summary>
    void OnTangoEventMultithreadedAvailableEventHandler(TangoEvent tangoEvent);
}
