/*
 * Abstract base for hologram content. Subclasses supply their own menu and create a per-marker
 * instance. The virtual setters store playback, mute, scale and height state, which overrides can
 * extend.
 */
using UnityEngine;
using Obdemex.Core;

namespace Obdemex.Hologram {
	/// <summary>
	/// Hologram.
	/// </summary>
	public abstract class Hologram : JsonCustomizedDeserializer<Hologram> {

		public string name;

		protected bool _playing;
		protected bool _muted;
		protected bool _selected;
		protected float _scale;
		protected float _floatingHeight;

		public abstract void BuildMenu (RectTransform menu);
		public abstract Hologram Instantiate (HologramMarker marker);

		public virtual void SetPlaying(bool playing) {
			_playing = playing;
		}
			
		public virtual void SetMuted(bool muted) {
			_muted = muted;
		}

		public virtual void SetScale(float scale) {
			_scale = scale;
		}

		public virtual void SetHeight(float height) {
			_floatingHeight = height;
		}

	}
}
