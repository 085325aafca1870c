using UnityEngine;
using Tango;

/// <summary>
/// Callback handler of the Tango Cloud events. Every script that is interested in Tango Cloud events should implement this interface.
/// OnTangoCloudEventAvailableEventHandler will be called from the main thread. The listening script has the option to
/// test for new event in the OnTangoCloudEventAvailableEventHandler callback or in it own Update().
/// </summary>
internal interface ITangoCloudEvent
{
    /// <summary>
    /// Internal, so only code in this assembly can implement it; key and value arrive as raw
    /// integers.
    /// </summary>
    void OnTangoCloudEventAvailableEventHandler(int key, int value);
}
