using UnityEngine;
using Tango;

/// <summary>
/// Interface for classes that want to know when an area description export or import has finished.
/// </summary>
public interface ITangoAreaDescriptionEvent
{
    /// <summary>
    /// isSuccessful alone reports whether the export worked.
    /// </summary>
    void OnAreaDescriptionExported(bool isSuccessful);

    void OnAreaDescriptionImported(bool isSuccessful, AreaDescription areaDescription);
}
