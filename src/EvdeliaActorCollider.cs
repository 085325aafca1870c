/*
 * Each frame, moves and resizes the assigned box collider to match the bounds reported by the
 * assigned actor.
 */
using UnityEngine;

using Obdemex.AR;

public class EvdeliaActorCollider : MonoBehaviour {
    // Must be set in the inspector.
    public EVDELIA.EvdeliaActor actor;
    public BoxCollider boxCollider;

    protected void Update() {
        boxCollider.center = actor.GetBounds().center;
        boxCollider.size = actor.GetBounds().size;
    }
}
