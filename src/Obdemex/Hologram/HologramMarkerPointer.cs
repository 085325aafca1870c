using UnityEngine;

namespace Obdemex.Hologram {
	/// <summary>
	/// Hologram marker pointer.
	/// </summary>
	public class HologramMarkerPointer : MonoBehaviour {

		/// <summary>
		/// Reference from this object to a HologramMarker, set in the inspector.
		/// </summary>
		public HologramMarker marker;

	}
}
