// Stand-in for the EVDELIA SDK's EvdeliaActorAudioSourceSync: it plays and pauses an AudioSource with its actor's clip.
using UnityEngine;

namespace EVDELIA
{
	/// <summary>
	/// Starts the audio when the clip starts, restarts it when the clip loops or seeks back, and
	/// pauses it when the clip stops.
	/// </summary>
	public class EvdeliaActorAudioSourceSync : MonoBehaviour
	{
		public EvdeliaActor actor;

		public AudioSource audioSource;

		private bool wasPlaying;

		private float lastTime;

		protected void Update()
		{
			if (this.actor == null || this.actor.evdeliaAsset == null || this.audioSource == null)
			{
				return;
			}
			bool playing = this.actor.evdeliaAsset.IsPlaying();
			float time = this.actor.evdeliaAsset.GetCurrentTime();
			if (playing && (!this.wasPlaying || time < this.lastTime))
			{
				this.audioSource.Play();
			}
			else if (!playing && this.wasPlaying)
			{
				this.audioSource.Pause();
			}
			this.wasPlaying = playing;
			this.lastTime = time;
		}
	}
}
