/*
 * A component that holds only a public reference to an AssetMarker, linking its object to that
 * marker.
 */
using UnityEngine;

public class AssetMarkerPointer : MonoBehaviour {
	public AssetMarker assetMarker;
}
