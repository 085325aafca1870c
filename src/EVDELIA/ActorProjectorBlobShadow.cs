/*
 * Keeps a flat shadow mesh under an actor. While the actor and its asset exist, Update centres the
 * shadow under the actor's bounds each frame. SetHeight fades the shadow's own material copy as
 * height rises.
 */
using System;
using UnityEngine;

namespace EVDELIA
{
	public class ActorProjectorBlobShadow : MonoBehaviour
	{
		public EvdeliaActor actor;

		public MeshRenderer shadow;

		private Material _shadowMaterial;

		private float sizeMultiplier = 0.6f;

		protected void Awake()
		{
			// SetHeight writes to this copy, so Awake must run before SetHeight or the material
			// field is still null.
			this._shadowMaterial = UnityEngine.Object.Instantiate<Material>(this.shadow.material);
			this.shadow.material = this._shadowMaterial;
		}

		protected void Update()
		{
			if (this.actor == null)
			{
				// With no actor, the shadow is scaled to nothing rather than hidden.
				this.shadow.transform.localScale = Vector3.zero;
				return;
			}
			if (this.actor.evdeliaAsset == null)
			{
				return;
			}
			Bounds bounds = this.actor.GetBounds();
			Vector3 size = bounds.size / this.actor.transform.lossyScale.x;
			this.shadow.transform.localPosition = new Vector3(bounds.center.x, 0f, bounds.center.z);
			this.shadow.transform.localEulerAngles = new Vector3(90f, 0f, 90f);
			this.shadow.transform.localScale = Vector3.one * 1.3f;
		}

		public void SetHeight(float heightIn)
		{
			this.sizeMultiplier = 0.6f + heightIn * 0.5f;
			// Alpha halves for each unit of height: height 0 gives 0.5, 1 gives 0.25, and 2 gives
			// 0.125.
			float alpha = 0.5f * Mathf.Pow(0.5f, heightIn);
			alpha = Mathf.Clamp01(alpha);
			this._shadowMaterial.color = new Color(0f, 0f, 0f, alpha);
		}
	}
}
