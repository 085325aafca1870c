using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Interface for objects that subscribe to the Tango 3D reconstruction for updated grid
/// indices event. When this event fires, the callback will give the list of grid indices that
/// are considered to be "dirty" meaning the underlying mesh has been updated (deleted or changed)
/// since the last update.
/// </summary>
public interface ITango3DReconstruction
{
    /// <summary>
    /// The list holds only indices changed since the last call; untouched grid cells are absent, so
    /// handlers update just these.
    /// </summary>
    void OnTango3DReconstructionGridIndicesDirty(List<Tango.Tango3DReconstruction.GridIndex> gridIndexList);
}
