/*
 * Renders the actor into a small orthographic framebuffer from a point 10 units below this
 * transform, looking up. It then blurs the result in two shader passes into a texture shown by a
 * RawImage. Start must run before LateUpdate, since it creates the output texture, the framebuffer
 * and both blur materials. OnDestroy frees the output texture and both materials.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EVDELIA
{
	public class ActorProjectorShadow : MonoBehaviour
	{
		[Header("In/Out Objects")]
		public RawImage image;

		public EvdeliaActor actor;

		[Header("Shaders")]
		public Shader depthBlurShader;

		public Shader gatherBlurShader;

		private Material depthBlur;

		private Material gatherBlur;

		private RenderTexture imageTexture;

		private EVDELIA.Interface.EvdeliaFrameBufferInterface framebuffer;

		private EvdeliaViewportSwapChain viewportSwapChain = new EvdeliaViewportSwapChain(2);

		/// <summary>
		/// Holds the next frame number allowed to render. This limits LateUpdate to at most one
		/// render per frame, even if it is called again within the frame.
		/// </summary>
		private int lastFrameRendered;

		[Header("Render Sizes")]
		public int evdeliaRenderSize = 64;

		public int finalRenderSize = 64;

		public float viewportSize = 1f;

		[Header("Blur Variables")]
		public int spreadIterations = 1;

		public float spreadSize = 2f;

		public int gatherIterations = 4;

		public float gatherSize = 0.5f;

		private void Start()
		{
			this.imageTexture = new RenderTexture(this.finalRenderSize, this.finalRenderSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
			this.image.texture = this.imageTexture;
			this.framebuffer = new EVDELIA.Interface.EvdeliaFrameBufferInterface();
			this.depthBlur = new Material(this.depthBlurShader);
			this.gatherBlur = new Material(this.gatherBlurShader);
		}

		private void OnDestroy()
		{
			UnityEngine.Object.Destroy(this.imageTexture);
			UnityEngine.Object.Destroy(this.depthBlur);
			UnityEngine.Object.Destroy(this.gatherBlur);
		}

		private void LateUpdate()
		{
			if (this.lastFrameRendered > Time.frameCount)
			{
				return;
			}
			this.lastFrameRendered = Time.frameCount + 1;
			// This is the half-width of the orthographic box in world units, scaled by this
			// transform's x scale. For example, viewportSize 1 at scale 2 covers 4 units across.
			float size = this.viewportSize * base.transform.lossyScale.x;
			float near = 0.3f;
			float far = 100f;
			// The framebuffer is resized every frame, so evdeliaRenderSize can be changed at
			// runtime.
			this.framebuffer.Resize(this.evdeliaRenderSize, this.evdeliaRenderSize);
			Vector3 position = base.transform.position;
			position = position + base.transform.up * -10f;
			// The transform is pitched only to read the rotated orientation, then restored, so the
			// object itself never stays rotated.
			Quaternion originalRotation = base.transform.rotation;
			base.transform.Rotate(-90f, 0f, 0f);
			Quaternion pitchedRotation = base.transform.rotation;
			base.transform.rotation = originalRotation;
			Matrix4x4 viewMatrix = Matrix4x4.TRS(position, pitchedRotation, Vector3.one).inverse;
			// Flipping z gives the view-space convention Unity camera view matrices use, where the
			// view looks down -z.
			Matrix4x4 mirrorMatrix = Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
			viewMatrix = mirrorMatrix * viewMatrix;
			Matrix4x4 projectionMatrix = Matrix4x4.Ortho(-size, size, -size, size, near, far);
			// Passing true to GL.GetGPUProjectionMatrix adapts the projection to the current
			// graphics API for rendering into a texture.
			EVDELIA.Interface.EvdeliaViewportInterface viewport = this.viewportSwapChain.NextViewport(viewMatrix, GL.GetGPUProjectionMatrix(projectionMatrix, true), near, far, 0, 0, this.evdeliaRenderSize, this.evdeliaRenderSize);
			viewport.SetFrameBuffer(this.framebuffer);
			EVDELIA.Interface.EvdeliaStaticInterface.Self().RenderActor(this.actor.actorInterface, viewport);
			// The spread pass reads the depth buffer, and its _WH uses the framebuffer size, not
			// the output size.
			this.depthBlur.SetTexture("_DepthTex", this.framebuffer.renderDepthBuffer);
			this.depthBlur.SetFloat("_WH", this.evdeliaRenderSize);
			this.depthBlur.SetFloat("_Iter", this.spreadIterations);
			this.depthBlur.SetFloat("_Off", this.spreadSize);
			RenderTexture blurredTexture = RenderTexture.GetTemporary(this.finalRenderSize, this.finalRenderSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
			// First pass spreads using the depth buffer. The second softens into the displayed
			// texture. The temporary texture is released within the same frame.
			Graphics.Blit(this.framebuffer.renderColourBuffer, blurredTexture, this.depthBlur);
			// The gather pass uses the temporary texture's width, which equals finalRenderSize.
			this.gatherBlur.SetFloat("_WH", blurredTexture.width);
			this.gatherBlur.SetFloat("_Iter", this.gatherIterations);
			this.gatherBlur.SetFloat("_Off", this.gatherSize);
			Graphics.Blit(blurredTexture, this.imageTexture, this.gatherBlur);
			RenderTexture.ReleaseTemporary(blurredTexture);
		}
	}
}
